using System;

namespace calnera.objectstore.math
{
    /// <summary>
    /// represents a triangle with 3 points
    /// </summary>
    public class Triangle3D
    {
        /// <summary>
        /// Always three points; the single-array constructor keeps the caller's array, so later
        /// writes to it show through here.
        /// </summary>
        public Point3D[] Points { get; init; }
        
        #region Constructors
        
        public Triangle3D(Point3D a, Point3D b, Point3D c)
        {
            this.Points = [a, b, c];
        }
        
        public Triangle3D(Point3D[] points)
        {
            if (points == null)
            {
                throw new ArgumentNullException("The array of points for a Triangle3D cannot be null.");
            }
            if (points.Length != 3)
            {
                throw new ArgumentException("An array of points for a Triangle3D must have exactly 3 elements.");
            }

            // The array is kept as given, not copied; the cached Normal is not recomputed if its
            // elements change afterwards.
            this.Points = points;
        }
        #endregion

        #region AlmostEquals

        /// <summary>
        /// Treats triangles as equal when the same corners appear in the same cyclic order, so
        /// (A,B,C) matches (B,C,A) but not the reversed (A,C,B), whose normal points the other way.
        /// </summary>
        public static bool AlmostEquals(Triangle3D left, Triangle3D right, double epsilon = 1e-9)
        {
            if (left == null && right == null) return true;
            if (left == null || right == null) return false;

            // Find matching starting point
            int offset = -1;
            // Takes the first left corner close to right's first corner; with near-duplicate
            // corners a later corner might have matched better and is not tried.
            for (int i = 0; i < 3; i++)
            {
                if (Point3D.AlmostEquals(left.Points[i], right.Points[0], epsilon))
                {
                    offset = i;
                    break;
                }
            }
            if (offset == -1)
                return false;

            // Compare points in order (rotated)
            bool result = true;
            for (int i = 0; i < 3; i++)
            {
                int leftIdx = (offset + i) % 3;
                result = result && Point3D.AlmostEquals(left.Points[leftIdx], right.Points[i], epsilon);
            }
            return result;
        }
        #endregion

        public override string ToString()
        {
            return string.Join(",", Points);
        }

        /// <summary>
        /// Cached on first read; the corners are expected not to change after that.
        /// </summary>
        private Vector3D? m_normal;
        public Vector3D Normal
        {
            get
            {
                if (!m_normal.HasValue)
                {
                    // The operand order (P2-P0) x (P1-P0) fixes the side the normal points to,
                    // which InFront and InFrontOrContains depend on. Three points on one line give
                    // a zero cross product, and dividing it by its zero length makes the result
                    // invalid.
                    m_normal = Vector3D.CrossProduct(Points[2] - Points[0], Points[1] - Points[0]).UnitVector;
                }
                return m_normal.Value;
            }
        }

        /// <summary>
        /// True if triangle is valid (not containing the same point 2 or more times)
        /// </summary>
        public bool IsValid
        {
            get
            {
                // Checked before IsZero because a degenerate triangle yields a non-valid normal
                // rather than a zero one.
                if (!Normal.IsValid) return false;
                return !Normal.IsZero;
            }
        }


        #region calculations

        public double Area()
        {
            double a = (Points[1] - Points[0]).Length;
            double b = (Points[2] - Points[1]).Length;
            double c = (Points[0] - Points[2]).Length;
            return Area(a, b, c);
        }

        /// <summary>
        /// Heron's formula from side lengths, e.g. sides 3, 4, 5 give 0.25*sqrt(12*6*4*2) = 6.
        /// Rounding on very thin triangles can make the product slightly negative, and Sqrt then
        /// returns NaN.
        /// </summary>
        public static double Area(double a, double b, double c)
        {
            return 0.25 * Math.Sqrt((a + b + c) * (-a + b + c) * (a - b + c) * (a + b - c));
        }

        /// <summary>
        /// Signed volume of the tetrahedron from the origin to the triangle, det(P2,P1,P0)/6. The
        /// sign follows the winding, so summing over a closed mesh gives its enclosed volume.
        /// </summary>
        public double VolumeBelowTriangle()
        {
            var p1 = Points[2]; // 1st vertex of triangle
            var p2 = Points[1]; // 2nd vertex of triangle
            var p3 = Points[0]; // 3rd vertex of triangle

            var term1 = (p3.Z * p2.Y) - (p3.Y * p2.Z);
            var term2 = (p3.X * p2.Z) - (p3.Z * p2.X);
            var term3 = (p3.Y * p2.X) - (p3.X * p2.Y);

            var volume = ((p1.X * term1) + (p1.Y * term2) + (p1.Z * term3)) / 6d;

            return volume;
        }
        
        /// <summary>
        /// Strictly in front: the point must lie more than epsilon along the normal, measured from
        /// P0.
        /// </summary>
        public bool InFront(Point3D point, double epsilon = 1e-8)
        {
            var v = point - Points[0];
            var pr = Vector3D.ScalarProduct(Normal, v);
            return pr > epsilon;
        }

        /// <summary>
        /// Is triangle in front of or contains point
        /// </summary>
        /// <param name="point"></param>
        /// <param name="epsilon"></param>
        /// <returns></returns>
        public bool InFrontOrContains(Point3D point, double epsilon = 1e-8)
        {
            var v = point - Points[0];
            var pr = Vector3D.ScalarProduct(Normal, v);
            if (pr > epsilon) return true;
            // Points within epsilon of the plane fall through to the edge tests below.
            if (pr < -epsilon) return false;

            var crossP1P0 = Vector3D.CrossProduct(Points[1] - Points[0], v);
            var crossP2P1 = Vector3D.CrossProduct(Points[2] - Points[1], point - Points[1]);
            var crossP0P2 = Vector3D.CrossProduct(Points[0] - Points[2], point - Points[2]);
            // The point is inside or on the edge when the three edge cross products all point the
            // same way (pairwise non-negative dot products).
            return Vector3D.ScalarProduct(crossP1P0, crossP2P1) >= 0 && Vector3D.ScalarProduct(crossP1P0, crossP0P2) >= 0 && Vector3D.ScalarProduct(crossP2P1, crossP0P2) >= 0;
        }         
      
        /// <summary>
        /// Only segments lying in the triangle's plane can hit; a segment crossing the plane from
        /// outside returns false.
        /// </summary>
        public bool Intersects(Point3D l1, Point3D l2, bool includeCorners = true, double epsilon = 1e-8)
        {
            Vector3D n = Normal, l = l1 - Points[0];

            if (Math.Abs(Vector3D.ScalarProduct(n, l)) > epsilon)
            {
                return false; // l1 is not on the plane of the triangle
            }

            l = l2 - Points[0];
            if (Math.Abs(Vector3D.ScalarProduct(n, l)) > epsilon)
            {
                return false; // l2 is not on the plane of the triangle
            }

            // Project the points on S onto the XY plane of the triangle's plane

            Vector3D d0 = Points[1] - Points[0],
                   d1 = Points[2] - Points[0],
                   nd0 = d0.UnitVector,
                   nd1 = Vector3D.CrossProduct(nd0, Normal);   // This gives us a second coordinate system on the triangle

            Point2D av = new Point2D(0, 0);  // These are coordinates from the three triangle corner points -   
            Point2D bv = new Point2D(Vector3D.ScalarProduct(d0, nd0), Vector3D.ScalarProduct(d0, nd1)); // projected
            Point2D cv = new Point2D(Vector3D.ScalarProduct(d1, nd0), Vector3D.ScalarProduct(d1, nd1)); //  onto the trianlge XY plane -
            Vector3D l1v = l1 - Points[0], l2v = l2 - Points[0];                  // however, these points are relative to the triangle,
                                                                                //  we need them to be relative to point zero
            Point2D dv = new Point2D(Vector3D.ScalarProduct(l1v, nd0), Vector3D.ScalarProduct(l1v, nd1)); // This is the first point on S projected onto
                                                                              //  the triangles's plane

            Point2D ev = new Point2D(Vector3D.ScalarProduct(l2v, nd0), Vector3D.ScalarProduct(l2v, nd1));

            // we can now work in 2D euclidean space

            /* 
             *   A
             *   |
             *   D
             *    \
             *     E
             *    / \
             *   B---C
            */
            if (Line2D.Intersects(av.X, av.Y, bv.X, bv.Y, dv.X, dv.Y, ev.X, ev.Y, includeCorners, epsilon)) return true;
            // The segment counts as intersecting only if it crosses an edge; a segment lying
            // wholly inside the triangle touches no edge and returns false.
            if (Line2D.Intersects(bv.X, bv.Y, cv.X, cv.Y, dv.X, dv.Y, ev.X, ev.Y, includeCorners, epsilon)) return true;
            if (Line2D.Intersects(cv.X, cv.Y, av.X, av.Y, dv.X, dv.Y, ev.X, ev.Y, includeCorners, epsilon)) return true;
            return false;
        }
        #endregion
    }
}
