/*
 * Converts between quaternions and roll, pitch and yaw angles in radians, with roll about X, pitch
 * about Y and yaw about Z. ToEuler(Quaternion) widens the float components to double and delegates
 * to the double overload. FromEuler narrows its results back to float.
 */
using System;
using System.Numerics;

namespace calnera.browser.CameraPanel
{
    /// <summary>
    /// Angles are in radians, as produced by Atan2 and Asin below.
    /// </summary>
    internal struct EulerSet
    {
        public double Roll { get; set; }
        public double Yaw { get; set; }
        public double Pitch { get; set; }
    }

    internal static class QuaternionEulerConverter
    {
        public static EulerSet ToEuler(Quaternion q)
        {
            return ToEuler(q.X, q.Y, q.Z, q.W);
        }

        public static EulerSet ToEuler(double x, double y, double z, double w)
        {
            // roll (x-axis rotation)
            double sinr_cosp = 2 * (w * x + y * z);
            double cosr_cosp = 1 - 2 * (x * x + y * y);
            // Atan2 keeps roll in the range -π to π, using both signs to pick the quadrant.
            double roll = Math.Atan2(sinr_cosp, cosr_cosp);

            // pitch (y-axis rotation)
            double sinp = 2 * (w * y - z * x);
            double pitch = Math.Asin(sinp);

            // Rounding can push sinp just past ±1, where Asin returns NaN; snapping pitch to ±π/2
            // keeps it defined at gimbal lock.
            if (Math.Abs(sinp) >= 1)
            {
                // use 90 degrees if out of range
                pitch = Math.Sign(sinp) * Math.PI / 2;
            }

            // yaw (z-axis rotation)
            double siny_cosp = 2 * (w * z + x * y);
            double cosy_cosp = 1 - 2 * (y * y + z * z);
            // Yaw, like roll, lies between -π and π.
            double yaw = Math.Atan2(siny_cosp, cosy_cosp);

            return new EulerSet() { Roll = roll, Yaw = yaw, Pitch = pitch };
        }

        public static Quaternion FromEuler(EulerSet euler)
        {
            // Abbreviations for the various angular functions
            double cy = Math.Cos(euler.Yaw * 0.5);
            double sy = Math.Sin(euler.Yaw * 0.5);
            double cr = Math.Cos(euler.Roll * 0.5);
            double sr = Math.Sin(euler.Roll * 0.5);
            double cp = Math.Cos(euler.Pitch * 0.5);
            double sp = Math.Sin(euler.Pitch * 0.5);

            // Example: all angles zero gives cy = cr = cp = 1 and the sines 0, so W = 1 and X = Y
            // = Z = 0, the identity rotation.
            double resultW = cy * cr * cp + sy * sr * sp;
            double resultX = cy * sr * cp - sy * cr * sp;
            double resultY = cy * cr * sp + sy * sr * cp;
            double resultZ = sy * cr * cp - cy * sr * sp;

            // The float casts lose precision, so a ToEuler then FromEuler round trip matches only
            // approximately.
            return new Quaternion((float)resultX, (float)resultY, (float)resultZ, (float)resultW);
        }
    }
}
