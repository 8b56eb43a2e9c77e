/*
 * Builds a 2D convex hull from points by the monotone chain method and scans it with rotating
 * calipers. FromPoints stores the contour in the reverse of its construction order. GetPoint wraps
 * indices, so the other methods can step past the end. GetAntipodalPointPairs lazily walks two
 * indices around the contour, comparing triangle areas.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.objectstore.math
{
    public class ConvexHull2D
    {
        private static double Cross(Point2D O, Point2D A, Point2D B)
        {
            return (A.X - O.X) * (B.Y - O.Y) - (A.Y - O.Y) * (B.X - O.X);
        }

        /// <summary>
        /// Sorts the caller's array in place. Points where the chain turns clockwise or goes
        /// straight are popped, so collinear points are dropped. Example: (0,0),(1,0),(0,1) yield
        /// [(0,1),(1,0),(0,0)]; fewer than two points yield an empty contour.
        /// </summary>
        public static ConvexHull2D FromPoints(Point2D[] points)
        {
            int n = points.Length;
            int k = 0;
            Point2D[] H = new Point2D[2 * n];
            Array.Sort<Point2D>(points, new Point2DXYComparer());

            // Build lower hull
            for (int i = 0; i < n; ++i)
            {
                while (k >= 2 && Cross(H[k - 2], H[k - 1], points[i]) <= 0)
                {
                    k--;
                }
                H[k++] = points[i];
            }

            // Build upper hull
            for (int i = n - 2, t = k + 1; i >= 0; i--)
            {
                // The bound t keeps the upper pass from popping points of the finished lower hull.
                while (k >= t && Cross(H[k - 2], H[k - 1], points[i]) <= 0)
                {
                    k--;
                }
                H[k++] = points[i];
            }

            // The final point repeats the first, so only k−1 points are kept before the order is
            // reversed.
            return new ConvexHull2D(H.Take(k - 1).Reverse().ToArray());
        }


        public Point2D[] Contour { get; init; }

        public Point2D GetPoint(int index)
        {
            var i = index % Contour.Length;
            return Contour[i];
        }

        public ConvexHull2D(Point2D[] contour)
        {
            Contour = contour;
        }

        /// <summary>
        /// First advances j to the vertex farthest from edge (0,1), measured by triangle area, and
        /// remembers it as j0. Then moves i forward, advancing j while the area still grows and
        /// yielding each pair. Equal areas mean an edge parallel to the current one, which adds one
        /// extra pair. Stops when i reaches j0.
        /// </summary>
        public IEnumerable<AntipodalPointPair> GetAntipodalPointPairs()
        {
            int i0 = Contour.Length - 1;
            int i = 0;
            int j0;
            int j = i + 1;
            while (Area(i, i + 1, j + 1) > Area(i, i + 1, j))
            {
                j++;
            }
            j0 = j;
            while (i != j0)
            {
                i++;

                yield return new AntipodalPointPair(this, i, j);
                while (Area(i, i + 1, j + 1) > Area(i, i + 1, j))
                {
                    j++;
                    if (i == j0 && j == i0)
                    {
                        yield break;
                    }
                    yield return new AntipodalPointPair(this, i, j);
                }
                if (Area(i, i + 1, j + 1) == Area(i, i + 1, j))
                {
                    if (i == j0 && j == i0)
                    {
                        yield return new AntipodalPointPair(this, i + 1, j);
                    }
                    else
                    {
                        yield return new AntipodalPointPair(this, i, j + 1);
                    }
                }
            }
        }

        private double Area(int i, int j, int k)
        {
            var p1 = GetPoint(i);
            var p2 = GetPoint(j);
            var p3 = GetPoint(k);

            var x1 = p2.X - p1.X;
            var y1 = p2.Y - p1.Y;
            var x2 = p3.X - p1.X;
            var y2 = p3.Y - p1.Y;

            var n = x1 * y2 - x2 * y1;
            return 0.5 * Math.Abs(n);
        }
    }
}
