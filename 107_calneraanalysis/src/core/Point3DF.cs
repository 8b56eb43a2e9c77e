/*
 * A mutable value type holding three double coordinates, with componentwise addition, subtraction
 * and exact equality.
 */
using System.Runtime.CompilerServices;

namespace calnera.analysis.core
{
    /// <summary>
    /// Defines a 'three-dimensional' take on the Point type to be used with the SVG interface.
    /// </summary>
    public struct Point3DF
    {
        public static readonly Point3DF Zero = new Point3DF(0, 0, 0);

        public double X;
        public double Y;
        public double Z;

        public Point3DF(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// Coordinates are compared with double ==, so a point with a NaN coordinate is unequal to
        /// itself, and 0.0 equals -0.0.
        /// </summary>
        public static bool operator ==(Point3DF left, Point3DF right) => left.X == right.X && left.Y == right.Y && left.Z == right.Z;

        public static bool operator !=(Point3DF left, Point3DF right) => left.X != right.X || left.Y != right.Y || left.Z != right.Z;

        public static Point3DF operator +(Point3DF left, Point3DF right) => new Point3DF(left.X + right.X, left.Y + right.Y, left.Z + right.Z);
        public static Point3DF operator -(Point3DF left, Point3DF right) => new Point3DF(left.X - right.X, left.Y - right.Y, left.Z - right.Z);

        public override bool Equals(object? other)
        {
            // Null or any other type is unequal.
            if (other == null || !(other is Point3DF))
            {
                return false;
            }

            Point3DF point3DF = (Point3DF)other;
            return this == point3DF;
        }

        public override string ToString() => $"{{X={this.X}, Y={this.Y}, Z={this.Z}}}";

        public override int GetHashCode()
        {
            // Folds the three coordinate hashes into a fixed seed with one multiplier, so swapping
            // X and Y usually changes the hash.
            return ((unchecked(-307843816 * -1521134295) + X.GetHashCode()) * -1521134295 + Y.GetHashCode()) * -1521134295
                + Z.GetHashCode();
        }
    }
}
