using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>Geometry of the graphic elements: distances, parallels, markers, Bezier curves and polygons.</summary>
    public static class GeometryHelper
    {
        /// <summary>A copy of the geometry with the transform applied to its points.</summary>
        public static Geometry GetTransformedGeometry(this Geometry geometry, Transform transform)
        {
            if (geometry == null)
            {
                return null;
            }

            if (transform == null || transform.Value.IsIdentity)
            {
                return geometry;
            }

            return Geometry.Combine(Geometry.Empty, geometry, GeometryCombineMode.Union, transform);
        }

        public static double PointDistance(Point p1, Point p2)
        {
            return (p2 - p1).Length;
        }

        /// <summary>The distance of the point from the (endless) line through start and end.</summary>
        public static double PointToLineDistance(Point start, Point end, Point point)
        {
            Vector line = end - start;
            if (line.Length == 0)
            {
                return PointDistance(start, point);
            }

            return Math.Abs(Vector.CrossProduct(line, point - start)) / line.Length;
        }

        /// <summary>The foot of the perpendicular from the point onto the line through start and end.</summary>
        public static void NormalPoint(Point start, Point end, Point point, out Point foot)
        {
            Vector line = end - start;
            double lengthSquared = line.LengthSquared;
            if (lengthSquared == 0)
            {
                foot = start;
                return;
            }

            double t = Vector.Multiply(point - start, line) / lengthSquared;
            foot = start + (line * t);
        }

        /// <summary>The foot of the perpendicular from the point onto the (infinite) line through start and end.</summary>
        public static Point GetOrthogonalProjectionPointOnLine(Point start, Point end, Point point)
        {
            NormalPoint(start, end, point, out Point foot);
            return foot;
        }

        /// <summary>
        /// The normal of the line start–end at its end: it runs from end for the given length,
        /// turned a quarter turn from the direction start to end.
        /// </summary>
        public static void NormalLine(Point start, Point end, double length, out Point normalStart, out Point normalEnd)
        {
            Vector direction = end - start;
            normalStart = end;
            if (direction.LengthSquared == 0)
            {
                normalEnd = end;
                return;
            }

            direction.Normalize();
            normalEnd = end + (new Vector(-direction.Y, direction.X) * length);
        }

        /// <summary>The line parallel to start–end through the point, with the ends opposite start and end.</summary>
        public static void ParallelLinePoint(Point start, Point end, Point point, out Point parallelStart, out Point parallelEnd)
        {
            NormalPoint(start, end, point, out Point foot);
            Vector shift = point - foot;
            parallelStart = start + shift;
            parallelEnd = end + shift;
        }

        /// <summary>The line parallel to start–end at the distance, on the side of the given point.</summary>
        public static void ParallelLineDistance(Point start, Point end, Point side, double distance, out Point parallelStart, out Point parallelEnd)
        {
            Vector line = end - start;
            Vector normal = new Vector(-line.Y, line.X);
            if (normal.Length == 0)
            {
                parallelStart = start;
                parallelEnd = end;
                return;
            }

            normal.Normalize();
            if (Vector.Multiply(side - start, normal) < 0)
            {
                normal = -normal;
            }

            parallelStart = start + (normal * distance);
            parallelEnd = end + (normal * distance);
        }

        /// <summary>The mean of the points.</summary>
        public static Point GetGeometryCenter(IList<Point> points)
        {
            if (points == null || points.Count == 0)
            {
                return new Point();
            }

            return new Point(points.Average(p => p.X), points.Average(p => p.Y));
        }

        /// <summary>The closed, filled polygon through the points.</summary>
        public static Geometry GetGeometryFromPoints(IList<Point> points)
        {
            StreamGeometry geometry = new StreamGeometry();
            if (points != null && points.Count > 0)
            {
                using (StreamGeometryContext context = geometry.Open())
                {
                    context.BeginFigure(points[0], true, true);
                    context.PolyLineTo(points.Skip(1).ToList(), true, false);
                }
            }

            geometry.Freeze();
            return geometry;
        }

        /// <summary>Adds the edges of the closed polygon to the lines.</summary>
        public static void GetLineSegmentsFromPolygon(IList<Point> points, IList<InterLine> lines)
        {
            if (points == null || points.Count < 2)
            {
                return;
            }

            for (int i = 0; i < points.Count; i++)
            {
                Point next = points[(i + 1) % points.Count];
                if (next != points[i])
                {
                    lines.Add(new InterLine(new LineGeometry(points[i], next)));
                }
            }
        }

        /// <summary>The corner points of the flattened geometry.</summary>
        public static IList<Point> GetPointsFromFlattenedGeometry(Geometry geometry)
        {
            List<Point> points = new List<Point>();
            PathGeometry flattened = geometry.GetFlattenedPathGeometry();
            foreach (PathFigure figure in flattened.Figures)
            {
                points.Add(figure.StartPoint);
                foreach (PathSegment segment in figure.Segments)
                {
                    if (segment is PolyLineSegment polyLine)
                    {
                        points.AddRange(polyLine.Points);
                    }
                    else if (segment is LineSegment line)
                    {
                        points.Add(line.Point);
                    }
                }
            }

            return points;
        }

        /// <summary>The circle as a polygon of points one pixel apart (at least 8).</summary>
        public static IList<Point> ConvertCircleToPolygon(double centerX, double centerY, double radius)
        {
            int count = Math.Max(8, (int)Math.Ceiling(2 * Math.PI * Math.Abs(radius)));
            List<Point> points = new List<Point>(count);
            for (int i = 0; i < count; i++)
            {
                double angle = 2 * Math.PI * i / count;
                points.Add(new Point(centerX + (radius * Math.Cos(angle)), centerY + (radius * Math.Sin(angle))));
            }

            return points;
        }

        /// <summary>The marker of the style at the point; size is its full width.</summary>
        public static Geometry CreateMarkerGeometry(MarkerStyle style, Point point, double size)
        {
            double half = size / 2.0;
            switch (style)
            {
                case MarkerStyle.Rect:
                    return new RectangleGeometry(new Rect(point.X - half, point.Y - half, size, size));
                case MarkerStyle.Circle:
                    return new EllipseGeometry(point, half, half);
                case MarkerStyle.Triangle:
                    {
                        StreamGeometry geometry = new StreamGeometry();
                        using (StreamGeometryContext context = geometry.Open())
                        {
                            context.BeginFigure(new Point(point.X, point.Y - half), true, true);
                            context.LineTo(new Point(point.X + half, point.Y + half), true, false);
                            context.LineTo(new Point(point.X - half, point.Y + half), true, false);
                        }

                        geometry.Freeze();
                        return geometry;
                    }

                default:
                    return CreateCrossMarkerGeometry(point, size);
            }
        }

        /// <summary>The markers of the style at all points, as one geometry.</summary>
        public static Geometry CreateMarkerGeometry(MarkerStyle style, IEnumerable<Point> points, double size)
        {
            GeometryGroup group = new GeometryGroup();
            foreach (Point point in points)
            {
                group.Children.Add(CreateMarkerGeometry(style, point, size));
            }

            return group;
        }

        /// <summary>A cross of two lines through the point; size is its full width.</summary>
        public static Geometry CreateCrossMarkerGeometry(Point point, double size)
        {
            double half = size / 2.0;
            GeometryGroup group = new GeometryGroup();
            group.Children.Add(new LineGeometry(new Point(point.X - half, point.Y), new Point(point.X + half, point.Y)));
            group.Children.Add(new LineGeometry(new Point(point.X, point.Y - half), new Point(point.X, point.Y + half)));
            return group;
        }

        /// <summary>
        /// The points and control points of a smooth open curve through the points: the first
        /// point, then control, control and point for each segment, then the last point again.
        /// </summary>
        public static void ComputeOpenBezierControlPoints(IList<Point> points, IList<Point> allControlPoints)
        {
            int n = points.Count;
            if (n < 2)
            {
                return;
            }

            allControlPoints.Add(points[0]);
            for (int i = 0; i < n - 1; i++)
            {
                Vector t0 = Tangent(points, i, false);
                Vector t1 = Tangent(points, i + 1, false);
                allControlPoints.Add(points[i] + (t0 / 3.0));
                allControlPoints.Add(points[i + 1] - (t1 / 3.0));
                allControlPoints.Add(points[i + 1]);
            }

            allControlPoints.Add(points[n - 1]);
        }

        /// <summary>
        /// The points and control points of a smooth closed curve through the points: the first
        /// point, then control, control and point for each segment, the last segment back to the first point.
        /// </summary>
        public static void ComputeCloseBezierControlPoints(IList<Point> points, IList<Point> allControlPoints)
        {
            int n = points.Count;
            if (n < 2)
            {
                return;
            }

            allControlPoints.Add(points[0]);
            for (int i = 0; i < n; i++)
            {
                int next = (i + 1) % n;
                Vector t0 = Tangent(points, i, true);
                Vector t1 = Tangent(points, next, true);
                allControlPoints.Add(points[i] + (t0 / 3.0));
                allControlPoints.Add(points[next] - (t1 / 3.0));
                allControlPoints.Add(points[next]);
            }
        }

        /// <summary>The points of the smooth curve through the points, flattened to the tolerance.</summary>
        public static List<Point> ComputeBezierCurvePoints(IList<Point> points, bool closed, bool includeEnds, double tolerance)
        {
            List<Point> result = new List<Point>();
            if (points == null || points.Count == 0)
            {
                return result;
            }

            if (points.Count < 2)
            {
                result.AddRange(points);
                return result;
            }

            List<Point> controlPoints = new List<Point>();
            if (closed)
            {
                ComputeCloseBezierControlPoints(points, controlPoints);
            }
            else
            {
                ComputeOpenBezierControlPoints(points, controlPoints);
            }

            int used = ((controlPoints.Count - 1) / 3) * 3;
            PathFigure figure = new PathFigure { StartPoint = controlPoints[0], IsClosed = closed };
            figure.Segments.Add(new PolyBezierSegment(controlPoints.Skip(1).Take(used), true));
            PathGeometry geometry = new PathGeometry(new[] { figure });
            List<Point> flattened = GetPointsFromFlattenedGeometry(geometry.GetFlattenedPathGeometry(tolerance, ToleranceType.Absolute)).ToList();
            if (!includeEnds && flattened.Count > 2)
            {
                flattened = flattened.Skip(1).Take(flattened.Count - 2).ToList();
            }

            result.AddRange(flattened);
            return result;
        }

        /// <summary>The tangent at the point: the chord of its neighbours (one-sided at the ends of an open curve).</summary>
        private static Vector Tangent(IList<Point> points, int index, bool closed)
        {
            int n = points.Count;
            if (closed)
            {
                return (points[(index + 1) % n] - points[(index - 1 + n) % n]) / 2.0;
            }

            if (index == 0)
            {
                return points[1] - points[0];
            }

            if (index == n - 1)
            {
                return points[n - 1] - points[n - 2];
            }

            return (points[index + 1] - points[index - 1]) / 2.0;
        }
    }
}
