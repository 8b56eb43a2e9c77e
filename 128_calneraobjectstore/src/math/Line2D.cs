/*
 * Represents a segment as a start Point plus a direction Vector whose far end is Point2. The
 * intersection, ray and Intersects helpers share one parametric setup: d is the position along the
 * first segment and s the position along the second. A zero denominator, from parallel or
 * degenerate segments, ends the test. plumb and distance clamp to the segment, and liesOnLine
 * checks the positionOnLine parameter against [0,1].
 */
using System;

namespace calnera.objectstore.math
{
    public struct Line2D
    {
        public Point2D Point;
        public Vector2D Vector;

        public Point2D Point2 => new Point2D(X2, Y2);

        public Line2D(Point2D p, Vector2D v)
        {
            Point = p;
            Vector = v;
        }

        public Line2D(Point2D p1, Point2D p2)
        {
            Point = p1;
            Vector = new Vector2D(p1, p2);
        }

        public double X1 => Point.X;
        public double Y1 => Point.Y;
        public double X2 => Point.X + Vector.X;
        public double Y2 => Point.Y + Vector.Y;

        public override string ToString()
        {
            return $"Line2D(P={Point}, V={Vector})";
        }

        public static Point2D Intersection(Line2D line1, Line2D line2)
        {
            return Intersection(line1.X1, line1.Y1, line1.X2, line1.Y2, line2.X1, line2.Y1, line2.X2, line2.Y2);
        }

        public static Point2D Intersection(Line2D line1, Point2D p21, Point2D p22)
        {
            return Intersection(line1.X1, line1.Y1, line1.X2, line1.Y2, p21.X, p21.Y, p22.X, p22.Y);
        }

        /// <summary>
        /// Returns the crossing point only when both parameters lie in [0,1], else Point2D.Invalid.
        /// Example: (0,0)-(2,0) and (1,-1)-(1,1) give den = 4 and d = s = 0.5, so the result is
        /// (1,0). Collinear overlapping segments also return Invalid, because den is 0.
        /// </summary>
        public static Point2D Intersection(double x11, double y11, double x12, double y12, double x21, double y21, double x22, double y22)
        {
            //http://scienceprimer.com/javascript-code-calculate-if-and-where-line-segments-intersect

            double v1_x = x12 - x11;
            double v2_x = x22 - x21;
            double v1_y = y12 - y11;
            double v2_y = y22 - y21;
            double v3_x = x11 - x21;
            double v3_y = y11 - y21;

            // den is the cross product of the two direction vectors; d and s are cross products
            // that become segment parameters after division by den.
            var d = v2_x * v3_y - v2_y * v3_x;
            var s = v1_x * v3_y - v1_y * v3_x;
            var den = v1_x * v2_y - v2_x * v1_y;
            if (den == 0)
            {
                return Point2D.Invalid;
            }
            d /= den;
            s /= den;

            if (d < 0 || d > 1)
            {
                return Point2D.Invalid;
            }

            if (s < 0 || s > 1)
            {
                return Point2D.Invalid;
            }

            return new Point2D(x11 + d * v1_x, y11 + d * v1_y);
        }

        /// <summary>
        /// Returns the foot of the perpendicular from point onto the segment, clamped to its ends;
        /// alpha works out to v·(point−Point)/|v|². Example: start (0,0), v (4,0) and point (1,3)
        /// give alpha 0.25 and result (1,0); point (9,3) gives alpha &gt; 1 and returns Point2. A
        /// zero vector makes alpha NaN.
        /// </summary>
        public static Point2D plumb(Line2D line, Point2D point)
        {
            double cp_x = line.X1 - point.X;
            double cp_y = line.Y1 - point.Y;
            double v_x = line.Vector.X;
            double v_y = line.Vector.Y;

            double w_x = v_y;
            double w_y = -v_x;

            double nominator = (w_x * cp_y - w_y * cp_x);
            double den = (w_y * v_x - w_x * v_y);
            double alpha = nominator / den;
            if (alpha < 0)
            {
                return line.Point;
            }

            if (alpha > 1)
            {
                return line.Point2;
            }

            return new Point2D(line.X1 + alpha * v_x, line.Y1 + alpha * v_y);
        }

        /// <summary>
        /// Returns t with point = Point + t·Vector, read from x, or from y when Vector.X is 0; it
        /// assumes the point is on the line. Example: start (1,1), v (2,4) and point (2,3) give
        /// 0.5.
        /// </summary>
        public static double positionOnLine(Line2D line, Point2D point)
        {
            if (line.Point.IsInvalid || line.Vector.IsZero)
            {
                return double.NaN;
            }

            if (line.Vector.X != 0)
            {
                return (point.X - line.Point.X) / line.Vector.X;
            }

            return (point.Y - line.Point.Y) / line.Vector.Y;
        }

        /// <summary>
        /// With rangeCheckOnly set, the distance test is skipped. double.Epsilon is the smallest
        /// positive double, so the distance test effectively needs an exact hit.
        /// </summary>
        public static Boolean liesOnLine(Line2D line, Point2D point, Boolean rangeCheckOnly)
        {
            if (!rangeCheckOnly)
            {
                if (distance(line, point) > double.Epsilon)
                {
                    return false;
                }
            }
            double pos = positionOnLine(line, point);
            if (double.IsNaN(pos))
            {
                return false;
            }

            // Accepts parameters in [-double.Epsilon, 1], that is, between the two ends inclusive.
            if (pos < -double.Epsilon)
            {
                return false;
            }

            if (pos > 1)
            {
                return false;
            }

            return true;
        }

        public static double distance(Line2D line, Point2D point)
        {
            return Point2D.Distance(point, plumb(line, point));
        }

        public static double IntersectionOnRay(Line2D ray, double x21, double y21, double x22, double y22)
        {
            return IntersectionOnRay(ray.X1, ray.Y1, ray.X2, ray.Y2, x21, y21, x22, y22);
        }

        /// <summary>
        /// Works like Intersection but returns the raw d along the first line. d is not bounded:
        /// values below 0 mean hits behind the start, and values above 1 mean hits beyond the end.
        /// Returns NaN when the lines are parallel or when the second segment is missed.
        /// </summary>
        public static double IntersectionOnRay(double x11, double y11, double x12, double y12, double x21, double y21, double x22, double y22)
        {
            //http://scienceprimer.com/javascript-code-calculate-if-and-where-line-segments-intersect

            double v1_x = x12 - x11;
            double v2_x = x22 - x21;
            double v1_y = y12 - y11;
            double v2_y = y22 - y21;
            double v3_x = x11 - x21;
            double v3_y = y11 - y21;

            var d = v2_x * v3_y - v2_y * v3_x;
            var s = v1_x * v3_y - v1_y * v3_x;
            var den = v1_x * v2_y - v2_x * v1_y;
            if (den == 0)
            {
                return double.NaN;
            }
            d /= den;
            s /= den;

            if (s < 0 || s > 1)
            {
                return double.NaN;
            }

            return d;
        }

        /// <summary>
        /// With includeCorners, the ranges are closed and widened by epsilon, so segments touching
        /// at their ends count. Without it, the ranges shrink by epsilon, so meeting at an endpoint
        /// (d or s of 0 or 1) gives false. Parallel segments, even overlapping ones, return false.
        /// </summary>
        public static bool Intersects(double x11, double y11, double x12, double y12, double x21, double y21, double x22, double y22, bool includeCorners = true, double epsilon = 0)
        {
            //http://scienceprimer.com/javascript-code-calculate-if-and-where-line-segments-intersect

            double v1_x = x12 - x11;
            double v2_x = x22 - x21;
            double v1_y = y12 - y11;
            double v2_y = y22 - y21;
            double v3_x = x11 - x21;
            double v3_y = y11 - y21;

            var d = v2_x * v3_y - v2_y * v3_x;
            var s = v1_x * v3_y - v1_y * v3_x;
            var den = v1_x * v2_y - v2_x * v1_y;
            if (den == 0)
            {
                return false;
            }
            d /= den;
            s /= den;

            if (includeCorners)
            {
                if (d < -epsilon || d > 1+epsilon)
                {
                    return false;
                }

                if (s < -epsilon || s > 1+epsilon)
                {
                    return false;
                }
            }
            else
            {
                if (d < epsilon || d > 1-epsilon)
                {
                    return false;
                }

                if (s < epsilon || s > 1-epsilon)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
