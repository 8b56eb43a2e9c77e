/*
 * Holds 2D points with distance and scaling helpers; a coordinate counts as invalid when it is NaN
 * or infinite. The comparer orders points by X and then by Y.
 */
using System;
using System.Collections.Generic;

namespace calnera.objectstore.math
{
	public class Point2DXYComparer : Comparer<Point2D>
	{
		public override int Compare(Point2D p1, Point2D p2)
		{
			int comparison = p1.X.CompareTo(p2.X);

			if (comparison != 0)
				return comparison;

			return p1.Y.CompareTo(p2.Y);
		}
	}
	public struct Point2D
	{
		public static readonly Point2D Zero = new Point2D(0, 0);
		/// <summary>
		/// Invalid is the NaN value that IsInvalid reports. IsValid and IsInvalid are exact
		/// opposites.
		/// </summary>
		public static readonly Point2D Invalid = new Point2D(Double.NaN, Double.NaN);
		public double X;
		public double Y;

		public Point2D(double x, double y)
		{
			X = x;
			Y = y;
		}

		public bool IsValid
		{
			get
			{
				return IsValidValue(X) && IsValidValue(Y);
			}
		}

		public bool IsInvalid
		{
			get
			{
				return IsInvalidValue(X) || IsInvalidValue(Y);
			}
		}

		public static Point2D operator *(Point2D p, double scalar)
		{
			return new Point2D(p.X * scalar, p.Y * scalar);
		}

		public static Vector2D operator -(Point2D p1, Point2D p2)
		{
			return new Vector2D(p2, p1);
		}

		/// <summary>
		/// Skips the square root, so it suits comparing distances. Points 3 apart in X and 4 in Y
		/// give 25 here and 5 from Distance.
		/// </summary>
		public static double SquaredDistance(Point2D p1, Point2D p2)
		{
			double x = p1.X - p2.X;
			double y = p1.Y - p2.Y;
			return x * x + y * y;
		}

		public static double Distance(Point2D p1, Point2D p2)
		{
			return Math.Sqrt(SquaredDistance(p1, p2));
		}

		public override string ToString()
		{
			return String.Format("Point2D(X={0},Y={1})", X, Y);
		}

		public static bool IsValidValue(double value)
		{
			return !Double.IsNaN(value) && !Double.IsInfinity(value);
		}

		public static bool IsInvalidValue(double value)
		{
			return Double.IsNaN(value) || Double.IsInfinity(value);
		}
	}
}
