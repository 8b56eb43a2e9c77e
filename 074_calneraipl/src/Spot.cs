/*
 * One detected spot, made of a position, a radius and a correlation value, each exposed as a plain
 * get/set property.
 */
namespace calnera.ipl
{
    public struct Spot
    {
        Float3 position;
        float radius;
        float correlation;

        public Float3 Position
        {
            get => position;
            set => position = value;
        }

        public float Radius
        {
            get => radius;
            set => radius = value;
        }

        public float Correlation
        {
            get => correlation;
            set => correlation = value;
        }
    }
}
