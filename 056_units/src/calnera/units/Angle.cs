using System;

namespace calnera.units
{
    /// <summary>
    /// Angle stored in radians.
    /// </summary>
    public struct Angle
    {
        public const double NinetyDegreeInRadians = Math.PI / 2;

        public readonly double Value;

        private Angle(double value)
        {
            this.Value = value;
        }

        public static Angle Radians(double value)
        {
            return new Angle(value);
        }

        public static Angle Degrees(double value)
        {
            return new Angle(value * Math.PI / 180.0);
        }

        /// <summary>
        /// An orientation without direction: the angle is brought into [0, π), so θ and θ + π give the same value.
        /// </summary>
        public static Angle RadiansHalfAngle(double value)
        {
            var half = value % Math.PI;
            if (half < 0)
                half += Math.PI;
            return new Angle(half);
        }
    }
}
