/*
 * A three-float vector value type for mesh geometry that supports scaling by a scalar.
 */
namespace calnera.eve.opengl.geometry
{
    public struct MeshVec3
    {
        public float X, Y, Z;
        // Handy constructor for initializing the values
        public MeshVec3(float x, float y, float z)
        {
            X = x; Y = y; Z = z;
        }
        /// <summary>
        /// Multiplies each component by s, so (1, 2, 3) * 2 yields (2, 4, 6).
        /// </summary>
        public static MeshVec3 operator *(MeshVec3 v, float s)
        {
            MeshVec3 result;
            result.X = (float)(v.X * s);
            result.Y = (float)(v.Y * s);
            result.Z = (float)(v.Z * s);
            return result;
        }
    }
}
