using System;

namespace calnera.objectstore.math
{
    /// <summary>
    /// A direction in 3D space with double components.
    /// </summary>
    public struct Vector3D
    {
        public static readonly Vector3D Zero = new Vector3D(0, 0, 0);
        public static readonly Vector3D Right = new Vector3D(1, 0, 0);
        public static readonly Vector3D Up = new Vector3D(0, 1, 0);
        public static readonly Vector3D Forward = new Vector3D(0, 0, 1);
        public double X;
        public double Y;
        public double Z;

        public Vector3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// The vector pointing from p1 to p2.
        /// </summary>
        public Vector3D(Point3D p1, Point3D p2)
        {
            X = p2.X - p1.X;
            Y = p2.Y - p1.Y;
            Z = p2.Z - p1.Z;
        }

        public bool IsZero => X == 0 && Y == 0 && Z == 0;

        public bool IsValid => Point2D.IsValidValue(X) && Point2D.IsValidValue(Y) && Point2D.IsValidValue(Z);

        public double Length => Math.Sqrt(ScalarProduct(this, this));

        public double SquaredLength => ScalarProduct(this, this);

        public Vector3D UnitVector => this / Length;

        public static double ScalarProduct(Vector3D v1, Vector3D v2) => v1.X * v2.X + v1.Y * v2.Y + v1.Z * v2.Z;

        public static double ScalarProduct(Vector3D v, Point3D p) => v.X * p.X + v.Y * p.Y + v.Z * p.Z;

        public static Vector3D CrossProduct(Vector3D v1, Vector3D v2) =>
            new Vector3D(v1.Y * v2.Z - v1.Z * v2.Y, v1.Z * v2.X - v1.X * v2.Z, v1.X * v2.Y - v1.Y * v2.X);

        public static Point3D operator +(Point3D p, Vector3D v) => new Point3D(p.X + v.X, p.Y + v.Y, p.Z + v.Z);

        public static Point3D operator -(Point3D p, Vector3D v) => new Point3D(p.X - v.X, p.Y - v.Y, p.Z - v.Z);

        public static Vector3D operator +(Vector3D v1, Vector3D v2) => new Vector3D(v1.X + v2.X, v1.Y + v2.Y, v1.Z + v2.Z);

        public static Vector3D operator -(Vector3D v1, Vector3D v2) => new Vector3D(v1.X - v2.X, v1.Y - v2.Y, v1.Z - v2.Z);

        public static Vector3D operator -(Vector3D v) => new Vector3D(-v.X, -v.Y, -v.Z);

        public static Vector3D operator *(Vector3D v, double scalar) => new Vector3D(v.X * scalar, v.Y * scalar, v.Z * scalar);

        public static Vector3D operator *(double scalar, Vector3D v) => new Vector3D(v.X * scalar, v.Y * scalar, v.Z * scalar);

        public static Vector3D operator /(Vector3D v, double scalar) => new Vector3D(v.X / scalar, v.Y / scalar, v.Z / scalar);

        public override string ToString() => $"Vector3D(X={X},Y={Y},Z={Z})";
    }
}
