/*
 * Represents a plane by one point on it and a normal vector, and intersects it with a line or with
 * another plane. Parallel cases return values built from Point3D.Invalid.
 */
using System;

namespace calnera.objectstore.math
{
	public struct Plane3D
	{
		public Point3D Point;
		public Vector3D NormalVector;

		public Plane3D(Point3D p, Vector3D v)
		{
			Point = p;
			NormalVector = v;
		}

		public double C
		{
			get
			{
				return Vector3D.ScalarProduct(NormalVector, Point);
			}
		}

		public static Point3D Intersection(Plane3D plane, Line3D line)
		{
			if (Vector3D.ScalarProduct(plane.NormalVector, line.Vector) == 0.0) { return Point3D.Invalid; }
			double c1 = plane.C - Vector3D.ScalarProduct(plane.NormalVector, line.Point);
			double c2 = Vector3D.ScalarProduct(plane.NormalVector, line.Vector);
			// Solves n·(P + t·v) = C for t. For example, normal (0,0,1) through (0,0,2) gives C =
			// 2, and a line from the origin along (0,0,4) yields t = 0.5 and the point (0,0,2).
			double t = c1 / c2;
			return line.Point + t * line.Vector;
		}

		public static Line3D Intersection(Plane3D p1, Plane3D p2)
		{
			Vector3D v = Vector3D.CrossProduct(p1.NormalVector, p2.NormalVector);
			if (v.IsZero)
			{
				return new Line3D(Point3D.Invalid, v);
			}
			// The line direction is nonzero on the chosen axis, so setting that coordinate to zero
			// leaves the two plane equations in the other two unknowns.
			Point3D p = Point3D.Zero;
			if (v.X != 0.0)
			{
				Algebra.SolveAxPlusByEqualsC(p1.NormalVector.Y, p1.NormalVector.Z, p1.C, p2.NormalVector.Y, p2.NormalVector.Z, p2.C, out p.Y, out p.Z);
			}
			else if (v.Y != 0.0)
			{
				Algebra.SolveAxPlusByEqualsC(p1.NormalVector.X, p1.NormalVector.Z, p1.C, p2.NormalVector.X, p2.NormalVector.Z, p2.C, out p.X, out p.Z);
			}
			else
			{
				Algebra.SolveAxPlusByEqualsC(p1.NormalVector.X, p1.NormalVector.Y, p1.C, p2.NormalVector.X, p2.NormalVector.Y, p2.C, out p.X, out p.Y);
			}
			return new Line3D(p, v);
		}

		public static bool IsParallel(Plane3D p1, Plane3D p2)
		{
			return Vector3D.CrossProduct(p1.NormalVector, p2.NormalVector).IsZero;
		}


		public override string ToString()
		{
			return String.Format("({0},{1},{2}), P({3},{4},{5})", NormalVector.X, NormalVector.Y, NormalVector.Z, Point.X, Point.Y, Point.Z);
		}
	}
}
