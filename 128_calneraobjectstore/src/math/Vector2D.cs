/*
 * A mutable 2D double vector with the usual arithmetic, length, normalization and angle helpers.
 * Its Scalar overloads also accept Point2D, so a point can be treated as a vector from the origin.
 */
using System;
namespace calnera.objectstore.math
{
    public struct Vector2D
    {
        public static readonly Vector2D Zero = new Vector2D(0, 0);
        public static readonly Vector2D Right = new Vector2D(1, 0);
        public static readonly Vector2D Left = new Vector2D(-1, 0);
        public static readonly Vector2D Up = new Vector2D(0, 1);
        public static readonly Vector2D Down = new Vector2D(0, -1);
        public double X;
        public double Y;

  
        public bool IsZero { get { return X == 0 && Y == 0; } }
        /// <summary>
        /// Divides by Length, so for the zero vector each component becomes 0/0, which is NaN. The
        /// vector (3,4) has length 5 and unit vector (0.6,0.8).
        /// </summary>
        public Vector2D UnitVector { get { return this / this.Length; } }
        public double Length { get { return Math.Sqrt(Scalar(this, this)); } }
        /// <summary>
		/// calculates the angle of this vector from 0,0
		/// in radians
		/// </summary>
        public double Angle
        {
            get
            {
                // Atan2 returns values from -π to π; for example (0,-1) gives -π/2.
                return Math.Atan2(Y, X);
            }
        }
        public Vector2D(double x, double y)
        {
            X = x;
            Y = y;
        }
        /// <summary>
        /// Builds the vector that points from p1 to p2.
        /// </summary>
        public Vector2D(Point2D p1, Point2D p2)
        {
            X = p2.X - p1.X;
            Y = p2.Y - p1.Y;
        }

        public static Point2D operator +(Point2D p, Vector2D v)
        {
            return new Point2D(p.X + v.X, p.Y + v.Y);
        }

        public static Vector2D operator *(Vector2D v, double scalar)
        {
            return new Vector2D(v.X * scalar, v.Y * scalar);
        }

        public static Vector2D operator *(double scalar, Vector2D v)
        {
            return new Vector2D(v.X * scalar, v.Y * scalar);
        }

        public static Vector2D operator /(Vector2D v, double scalar)
        {
            return new Vector2D(v.X / scalar, v.Y / scalar);
        }

        public static double AngleBetween(Vector2D vector1, Vector2D vector2)
        {
            // The cosine is the dot product over both lengths, so the angle runs from 0 to π with
            // no sign. For (1,0) and (0,1) it is π/2. A zero-length input gives NaN.
            var a = Scalar(vector1, vector2) / (vector1.Length * vector2.Length);
            return Math.Acos(a);
        }

        public static double Scalar(Vector2D v1, Vector2D v2) { return v1.X * v2.X + v1.Y * v2.Y; }
        public static double Scalar(Vector2D v1, Point2D v2) { return v1.X * v2.X + v1.Y * v2.Y; } // casting to Vector
        public static double Scalar(Point2D v1, Vector2D v2) { return v1.X * v2.X + v1.Y * v2.Y; }
        public static double Scalar(Point2D v1, Point2D v2) { return v1.X * v2.X + v1.Y * v2.Y; } // casting to Vector
        public override string ToString()
        {
            return $"Vector2D(X={X},Y={Y})";
        }
    }
}
