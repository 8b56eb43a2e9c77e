/*
 * Holds a 3D point with NaN-or-infinity validity checks borrowed from Point2D. It also offers
 * scalar and element-wise arithmetic, an implicit conversion from TracePoint and a tolerance
 * comparison, and subtracting two points yields a Vector3D.
 */
using System;


namespace calnera.objectstore.math
{
	public struct Point3D
	{
		public static Point3D Zero = new Point3D(0, 0, 0);
		/// <summary>
		/// Returned by the plane and rectangle intersection methods when no point exists.
		/// </summary>
		public static Point3D Invalid = new Point3D(Double.NaN, Double.NaN, Double.NaN);
		public double X;
		public double Y;
		public double Z;

		public Point3D(double x, double y, double z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public bool IsValid
		{
			get
			{
				return Point2D.IsValidValue(X) && Point2D.IsValidValue(Y) && Point2D.IsValidValue(Z);
			}
		}

		public bool IsInvalid
		{
			get
			{
				return Point2D.IsInvalidValue(X) || Point2D.IsInvalidValue(Y) || Point2D.IsInvalidValue(Z);
			}
		}


		public static implicit operator Point3D(TracePoint tracePoint)
		{
			return new Point3D(tracePoint.X, tracePoint.Y, tracePoint.Z);
		}

		public static Point3D operator *(Point3D p, double scalar)
		{
			return new Point3D(p.X * scalar, p.Y * scalar, p.Z * scalar);
		}

		public static Point3D operator /(Point3D p, double scalar)
		{
			return new Point3D(p.X / scalar, p.Y / scalar, p.Z / scalar);
		}

		public static Vector3D operator -(Point3D p1, Point3D p2)
		{
			return new Vector3D(p2, p1);
		}

		public static double SquaredDistance(Point3D p1, Point3D p2)
		{
			double x = p1.X - p2.X;
			double y = p1.Y - p2.Y;
			double z = p1.Z - p2.Z;
			return x * x + y * y + z * z;
		}

		public static double Distance(Point3D p1, Point3D p2)
		{
			return Math.Sqrt(SquaredDistance(p1, p2));
		}

		public static Point3D AddElementWise(Point3D point1, Point3D point2)
		{
			return new Point3D(point1.X + point2.X, point1.Y + point2.Y, point1.Z + point2.Z);
		}

		/// <summary>
		/// Scales each axis by its own factor. For example, (2,3,4) with factors 0.5, 1 and 2 gives
		/// (1,3,8).
		/// </summary>
		public static Point3D MultiplyElementWise(Point3D point, double x, double y, double z)
		{
			return new Point3D(point.X * x, point.Y * y, point.Z * z);
		}

		/// <summary>
		/// Each axis is tested on its own against epsilon, not the Euclidean distance. Offsets of
		/// 1e-9 on all three axes pass, even though the points lie about 1.7e-9 apart.
		/// </summary>
		public static Boolean AlmostEquals(Point3D left, Point3D right, double epsilon = 1e-09)
		{
			if (Math.Abs(left.X - right.X) > epsilon)
				return false;
			if (Math.Abs(left.Y - right.Y) > epsilon)
				return false;
			if (Math.Abs(left.Z - right.Z) > epsilon)
				return false;
			return true;
		}

		public override string ToString()
		{
			return String.Format("Point3D(X={0},Y={1},Z={2})", X, Y, Z);
		}


	}
}
