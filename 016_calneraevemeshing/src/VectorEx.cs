/*
 * Vector3 extension helpers for rotating about an axis and for picking a unit vector perpendicular
 * to a given one.
 */
using System;
using SharpDX;

namespace calnera.eve.meshing
{
    public static class VectorEx
    {
        public static Vector3 Rotated(this Vector3 v, float angle, Vector3 axis)
        {
            return Rotated(v, angle, axis.X, axis.Y, axis.Z);
        }

        /// <summary>
        /// Applies the axis–angle rotation matrix for an angle in radians. The formula assumes
        /// (x,y,z) has unit length, which this method does not enforce. Angles under 0.001 return v
        /// unchanged. Example: (1,0,0) rotated by π/2 about (0,0,1) gives (0,1,0).
        /// </summary>
        public static Vector3 Rotated(this Vector3 v, float angle, float x, float y, float z)
        {
            if (Math.Abs(angle) < 0.001f) return v;
            float x1, y1, z1;

            float cosA = (float)Math.Cos(angle);
            float sinA = (float)Math.Sin(angle);

            x1 = (cosA + (1 - cosA) * x * x) * v.X;
            x1 += ((1 - cosA) * x * y - z * sinA) * v.Y;
            x1 += ((1 - cosA) * x * z + y * sinA) * v.Z;

            y1 = ((1 - cosA) * x * y + z * sinA) * v.X;
            y1 += (cosA + (1 - cosA) * y * y) * v.Y;
            y1 += ((1 - cosA) * y * z - x * sinA) * v.Z;

            z1 = ((1 - cosA) * x * z - y * sinA) * v.X;
            z1 += ((1 - cosA) * y * z + x * sinA) * v.Y;
            z1 += (cosA + (1 - cosA) * z * z) * v.Z;

            v.X = x1;
            v.Y = y1;
            v.Z = z1;

            return v;
        }

        /// <summary>
        /// v is a copy, so normalizing it leaves the caller's vector as it was. Crossing with
        /// ForwardLH when v is nearly perpendicular to it, and with Right otherwise, gives a
        /// nonzero cross product for any nonzero v.
        /// </summary>
        public static Vector3 SomeNormal(this Vector3 v)
        {
            v.Normalize();
            Vector3 normal;
            if (Math.Abs(Vector3.Dot(v, Vector3.ForwardLH)) < 0.001f) normal = Vector3.Cross(v, Vector3.ForwardLH);
            else normal = Vector3.Cross(v, Vector3.Right);

            normal.Normalize();
            return normal;
        }
    }
}
