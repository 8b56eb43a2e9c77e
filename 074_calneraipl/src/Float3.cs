/*
 * Plain mutable three-component float vector that trace nodes and spots use as a position.
 */
namespace calnera.ipl
{
    public struct Float3
    {
        public float X;
        public float Y;
        public float Z;

        public Float3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }
}
