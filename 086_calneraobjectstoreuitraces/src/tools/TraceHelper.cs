/*
 * Simplifies a polyline of trace points with the Douglas-Peucker method. A small 3D vector type
 * does the geometry. The simplifier scales positions by an optional pixel size and radii by its
 * smallest axis, then splits segments while any interior point deviates too far. It pushes
 * segments on a stack so the kept points come out in their original order. Its error measure
 * combines the distance from the chord with the difference between the point's radius and the
 * radius interpolated along the chord.
 */
using calnera.ImageAbstraction;
using calnera.objectstore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.objectstoreui.traces.tools
{
    class TraceHelper
    {
        #region ----- Douglas-Peucker simplifier -----
        /// <summary>
        /// Returns null, not the input, for null or for two points or fewer, so callers must handle
        /// null. The result comes from an iterator and is computed only when enumerated, reading
        /// the list at that time.
        /// </summary>
        public static IEnumerable<TracePoint> Simplify(IList<TracePoint> points, double errorThreshold = 0.25, PixelSize? pixelSize = null)
        {
            if(points == null || points.Count <= 2)
            {
                return null;
            }

            var simplifier = new Simplifier(points, errorThreshold, pixelSize);
            return simplifier.Run();
        }

        /// Stupid implementation of 3D vector math
        ///
        public struct Vector3
        {
            /// <summary>
            /// Fills all three components with one value, e.g. Vector3(1) is (1, 1, 1).
            /// </summary>
            public Vector3(double all) : this (all,all,all) { }

            public Vector3(double x, double y, double z)
            {
                X = x;
                Y = y;
                Z = z;
            }

            public double X { get; set; }
            public double Y { get; set; }
            public double Z { get; set; }

            public double LengthSquared => X * X + Y * Y + Z * Z;
            public double Length => Math.Sqrt(LengthSquared);

            public static Vector3 operator -(Vector3 lhs)
            {
                return new Vector3(-lhs.X, -lhs.Y, -lhs.Z);
            }

            public static Vector3 operator +(Vector3 lhs, Vector3 rhs)
            {
                return new Vector3(lhs.X + rhs.X, lhs.Y + rhs.Y, lhs.Z + rhs.Z);
            }

            public static Vector3 operator +(Vector3 lhs, double rhs)
            {
                return new Vector3(lhs.X + rhs, lhs.Y + rhs, lhs.Z + rhs);
            }

            public static Vector3 operator +(double lhs, Vector3 rhs)
            {
                return new Vector3(lhs + rhs.X, lhs + rhs.Y, lhs + rhs.Z);
            }

            public static Vector3 operator -(Vector3 lhs, Vector3 rhs)
            {
                return new Vector3(lhs.X - rhs.X, lhs.Y - rhs.Y, lhs.Z - rhs.Z);
            }

            public static Vector3 operator -(Vector3 lhs, double rhs)
            {
                return new Vector3(lhs.X - rhs, lhs.Y - rhs, lhs.Z - rhs);
            }

            public static Vector3 operator -(double lhs, Vector3 rhs)
            {
                return new Vector3(lhs - rhs.X, lhs - rhs.Y, lhs - rhs.Z);
            }

            /// <summary>
            /// Multiplies component by component, not a dot or cross product. This is how positions
            /// are scaled by the pixel size.
            /// </summary>
            public static Vector3 operator *(Vector3 lhs, Vector3 rhs)
            {
                return new Vector3(lhs.X * rhs.X, lhs.Y * rhs.Y, lhs.Z * rhs.Z);
            }

            public static Vector3 operator *(Vector3 lhs, double rhs)
            {
                return new Vector3(lhs.X * rhs, lhs.Y * rhs, lhs.Z * rhs);
            }

            public static Vector3 operator *(double lhs, Vector3 rhs)
            {
                return new Vector3(lhs * rhs.X, lhs * rhs.Y, lhs * rhs.Z);
            }

            public static Vector3 operator /(Vector3 lhs, Vector3 rhs)
            {
                return new Vector3(lhs.X / rhs.X, lhs.Y / rhs.Y, lhs.Z / rhs.Z);
            }

            public static Vector3 operator /(Vector3 lhs, double rhs)
            {
                // Multiplies by the reciprocal, so each component is divided by rhs.
                return lhs * (1 / rhs);
            }

            public static Vector3 operator /(double lhs, Vector3 rhs)
            {
                return new Vector3(lhs / rhs.X, lhs / rhs.Y, lhs / rhs.Z);
            }

            public static double Dot(Vector3 v1, Vector3 v2)
            {
                return v1.X * v2.X + v1.Y * v2.Y + v1.Z * v2.Z;
            }

            public static Vector3 Normalize(Vector3 v)
            {
                return v / v.Length;
            }

            public static Vector3 Cross(Vector3 a, Vector3 b)
            {
                return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
            }
        }

        /// Douglas-Peucker algorithm
        ///
        private class Simplifier
        {
            /// <summary>
            /// Example: a pixel size of (0.5, 0.5, 2) scales positions per axis and radii by 0.5,
            /// the smallest of the three.
            /// </summary>
            public Simplifier(IList<TracePoint> points, double errorThreshold, PixelSize? pixelSize = null)
            {
                // The core algorithm works in image space, using apparent distances
                // as world distance measure. This only works if the points are isotropic.

                // Optionally we can accept an non-isotropic pixel size to translate the points.
                // So a line running along the z-axis may be discarded as redundant by the
                // algorithm because it is flat both in x- and y-, just because there is no
                // pixel size given.

                PointScale = pixelSize.HasValue
                    ? new Vector3(pixelSize.Value.X, pixelSize.Value.Y, pixelSize.Value.Z)
                    : new Vector3(1);

                // We need a scale to translate the size of trace points
                RadiusScale = Math.Min(PointScale.X, Math.Min(PointScale.Y, PointScale.Z));

                Points = points;
                ErrorThreshold = errorThreshold;
            }

            public Vector3 PointScale { get; }
            public double RadiusScale { get; }
            public IList<TracePoint> Points { get; }
            public double ErrorThreshold { get; }

            /// <summary>
            /// Starts with the whole range. Every segment that needs no split emits its First
            /// point, and the last point is added at the end. Example with five points where only
            /// index 2 is off the chord: the trace is (0,4) split at 2, then (0,2) emits 0, (2,4)
            /// emits 2, and the end emits 4, giving 0, 2, 4.
            /// </summary>
            public IEnumerable<TracePoint> Run()
            {
                var worklist = new Stack<Segment>();
                worklist.Push(new Segment(0, Points.Count - 1));

                while (worklist.Count > 0)
                {
                    var segment = worklist.Pop();

                    if (Refine(segment) is int index)
                    {
                        // The right half is pushed before the left half so the left is popped
                        // first. This keeps the output in index order.
                        worklist.Push(new Segment(index, segment.Last));
                        worklist.Push(new Segment(segment.First, index));
                    }
                    else
                    {
                        yield return Points[segment.First];
                    }
                }

                yield return Points.Last();
            }

            /// Refine an interval [first, last].
            ///
            /// Returns null if the interval can be represented by a line
            /// within <see cref="ErrorThreshold"/>. Otherwise returns the
            /// index of the point that caused the highest error.
            private int? Refine(Segment segment)
            {
                int? result = null;
                double maxError = 0.0;

                // Endpoints and radii are moved into scaled world units, so ErrorThreshold is
                // measured in those units.
                var start = new Vector3(Points[segment.First].X, Points[segment.First].Y, Points[segment.First].Z) * this.PointScale;

                var end = new Vector3(Points[segment.Last].X, Points[segment.Last].Y, Points[segment.Last].Z) * this.PointScale;

                var startRadius = Points[segment.First].Radius * this.RadiusScale;

                var radiusSpan = Points[segment.Last].Radius * this.RadiusScale - startRadius;

                var spanLine = end - start;

                for (int index = segment.First + 1; index < segment.Last; index++)
                {
                    var point = new Vector3(Points[index].X, Points[index].Y, Points[index].Z) * this.PointScale;

                    var pointRadius = Points[index].Radius * this.RadiusScale;

                    // Projects the point onto the chord as a fraction of its length. Clamping
                    // keeps the nearest position within the segment's endpoints.
                    var x = -Vector3.Dot(start - point, spanLine) / spanLine.LengthSquared;

                    x = Math.Min(1, Math.Max(0, x));

                    // Interpolates the radius linearly along the chord. Example: radii 1 and 3 at
                    // x = 0.5 give an expected radius of 2.
                    var expectedRadius = startRadius + radiusSpan * x;

                    // The error is the point's distance from the chord plus its own radius, minus
                    // the interpolated radius. A point lying on the chord with radius 2, where 2
                    // is expected, scores 0.
                    var rr = Math.Abs((start + spanLine * x - point).Length + pointRadius - expectedRadius);

                    if (rr > ErrorThreshold)
                    {
                        // Only errors above the threshold compete. The strict comparison keeps the
                        // lowest index when errors tie.
                        if (rr > maxError)
                        {
                            result = index;
                            maxError = rr;
                        }
                    }
                }

                return result;
            }

            /// <summary>
            /// An inclusive index range. Its endpoints are always kept, and only the indices
            /// strictly between them are tested.
            /// </summary>
            private struct Segment
            {
                public Segment(int first, int last)
                {
                    First = first;
                    Last = last;
                }

                public int First { get; }
                public int Last { get; }
            }
        }
        #endregion
    }
}
