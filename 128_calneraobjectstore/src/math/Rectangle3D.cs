/*
 * Models a rectangle in 3D space as a top-left point with Right and Down edge vectors. It offers
 * signed distance, a front-side test and clipping of a plane against the rectangle's edges.
 * Intersection runs each of the four edges through RestrictedIntersection, which keeps only hits
 * inside the edge segment.
 */
using System;
using System.Linq;

namespace calnera.objectstore.math
{
	public struct Rectangle3D
	{
		public Point3D Point;
		public Vector3D Right;
		public Vector3D Down;
		public Vector3D NormalVector;

		public Rectangle3D(Point3D topLeftPoint, Vector3D right, Vector3D down)
		{
			Point = topLeftPoint;
			Right = right;
			Down = down;
			// The unit normal follows cross(Right, Down), so Distance and IsFront depend on the
			// order of these two vectors.
			NormalVector = Vector3D.CrossProduct(this.Right, this.Down).UnitVector;
		}

		public double C
		{
			get
			{
				return Vector3D.ScalarProduct(NormalVector, Point);
			}
		}

		public bool IsInvalid
		{
			get
			{
				if (this.Point.IsInvalid) { return true; }
				if (this.Right.IsZero) { return true; }
				if (this.Down.IsZero) { return true; }
				return false;
			}
		}

		public static bool IsParallel(Rectangle3D r, Plane3D p)
		{
			return Vector3D.CrossProduct(r.NormalVector, p.NormalVector).IsZero;
		}

		public static double Distance(Rectangle3D r, Point3D p)
		{
			// The result is signed: positive on the side the normal points to and zero on the
			// plane.
			return (Vector3D.ScalarProduct(r.NormalVector, p) - r.C);
		}

		public static bool IsFront(Rectangle3D r, Point3D p)
		{
			return Distance(r, p) >= 0.0;
		}

		public static Line3D Intersection(Rectangle3D r, Plane3D p)
		{
			if (IsParallel(r, p)) { return new Line3D(Point3D.Invalid, Vector3D.Zero); }
			int count = 0;
			Line3D l;
			Point3D x;
			Point3D[] S = new Point3D[4];
			l = new Line3D(r.Point, r.Right);
			x = RestrictedIntersection(p, l);
			if (x.IsValid) { S[count] = x; count++; }
			l = new Line3D(r.Point, r.Down);
			x = RestrictedIntersection(p, l);
			if (x.IsValid) { S[count] = x; count++; }
			l = new Line3D(r.Point + r.Down, r.Right);
			x = RestrictedIntersection(p, l);
			if (x.IsValid) { S[count] = x; count++; }
			l = new Line3D(r.Point + r.Right, r.Down);
			x = RestrictedIntersection(p, l);
			if (x.IsValid) { S[count] = x; count++; }
			// A plane through a corner hits two edges at the same point, so three or four hits can
			// occur. In that case the hit farthest from the first is paired with it.
			switch (count)
			{
				case 0:
					return new Line3D(Point3D.Invalid, Vector3D.Zero);
				case 1:
					return new Line3D(S[0], Vector3D.Zero);
				case 2:
					return new Line3D(S[0], S[1]);
				default:
					Point3D p2 = S[0];
					double d = 0;
					foreach (Point3D q in S.Skip(1).Take(count - 1))
					{
						double t = Point3D.SquaredDistance(S[0], q);
						if (t > d) { d = t; p2 = q; }
					}
					return new Line3D(S[0], p2);
			}
		}

		public static Point3D RestrictedIntersection(Plane3D plane, Line3D line)
		{
			if (Vector3D.ScalarProduct(plane.NormalVector, line.Vector) == 0.0) { return Point3D.Invalid; }
			double c1 = plane.C - Vector3D.ScalarProduct(plane.NormalVector, line.Point);
			double c2 = Vector3D.ScalarProduct(plane.NormalVector, line.Vector);
			double t = c1 / c2;
			// Only t from 0 to 1 counts, which keeps the hit between line.Point and line.Point +
			// line.Vector.
			if (t < 0 || t > 1) { return Point3D.Invalid; }
			return line.Point + t * line.Vector;
		}

		public override string ToString()
		{
			return String.Format("Rectangle3D(P={0}, V1={1}, V2={2})", Point, Right, Down);
		}

	}
}
