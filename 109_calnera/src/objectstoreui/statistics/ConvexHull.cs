/*
 * Computes a convex hull with the monotone chain method. The caller's list is sorted in place by
 * X, then by Y. A lower chain and then an upper chain are built into one array, giving the corners
 * counter-clockwise in Y-up coordinates, with the first point optionally repeated at the end.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace calnera.objectstoreui.statistics
{
    public class ConvexHull
    {
        /// <summary>
        /// This is the Z component of the cross product of OA and OB: positive for a
        /// counter-clockwise turn and zero for collinear points.
        /// </summary>
        static double Cross(PointF O, PointF A, PointF B)
        {
            return (A.X - O.X) * (B.Y - O.Y) - (A.Y - O.Y) * (B.X - O.X);
        }

        public static PointF[] CalculateHull(List<PointF> points, bool close)
        {
            int n = points.Count();
            int k = 0;

            PointF[] H = new PointF[2 * n];

            points.Sort(new HullPointComparer());

            // Build lower hull
            for (int i = 0; i < n; ++i)
            {
                // Using <= 0 also pops collinear points, so only true corners stay.
                while (k >= 2 && Cross(H[k - 2], H[k - 1], points[i]) <= 0)
                {
                    k--;
                }
                H[k++] = points[i];
            }

            // Build upper hull
            for (int i = n - 2, t = k + 1; i >= 0; i--)
            {
                while (k >= t && Cross(H[k - 2], H[k - 1], points[i]) <= 0)
                {
                    k--;
                }
                H[k++] = points[i];
            }

            if (close && n > 0)
            {
                H[k] = H[0];
                return H.Take(k).ToArray();
            }
            
            // For the corners of a unit square, k ends at 5 with (0,0) at both ends, so Take(k -
            // 1) returns the four corners and the close branch's Take(k) keeps the repeat.
            return H.Take(k - 1).ToArray();
        }

        class HullPointComparer : Comparer<PointF>
        {
            public override int Compare(PointF p1, PointF p2)
            {
                int xComparisonValue = p1.X.CompareTo(p2.X);

                if (xComparisonValue != 0)
                    return xComparisonValue;

                return p1.Y.CompareTo(p2.Y);
            }
        }
    }
}
