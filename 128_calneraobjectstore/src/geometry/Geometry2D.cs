/*
 * Provides planar building blocks: a double-precision point, integer 2D bounds, and a polygon made
 * of an outer contour plus holes that can be copied, shifted and rescaled from one pixel frame
 * into another. PolygonValidator gives contour and holes opposite windings by testing a shoelace
 * sum and reversing lists in place. BasicExtensions supplies the offset and bounding-box routines
 * that Polygon builds on. Those routines turn a null list into a null result rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using calnera.objectstore.math;
using System.Drawing;
using Newtonsoft.Json;

namespace calnera.objectstore.geometry
{
    #region Point2DD
    /// <summary>
    /// Equality compares both doubles exactly, with no tolerance, so values that differ only by
    /// rounding are unequal.
    /// </summary>
    [DebuggerDisplay("X={X}, Y={Y}")]
    public struct Point2DD
    {
        public Point2DD(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }

        /// <summary>
        /// These implicit conversions let System.Drawing Point and PointF values be passed wherever
        /// a Point2DD is expected.
        /// </summary>
        public static implicit operator Point2DD(Point p) => new Point2DD(p.X, p.Y);

        public static implicit operator Point2DD(PointF p) => new Point2DD(p.X, p.Y);

        public static bool operator ==(Point2DD left, Point2DD right) => left.X == right.X && left.Y == right.Y;

        public static bool operator !=(Point2DD left, Point2DD right) => left.X != right.X || left.Y != right.Y;

        public override bool Equals(object obj) => obj is Point2DD p2d && p2d.X == X && p2d.Y == Y;

        public override int GetHashCode() => X.GetHashCode() ^ Y.GetHashCode();
    }
    #endregion

    /// <summary>
    /// Opt-in serialization writes only the four corner values; SizeX and SizeY are recomputed on
    /// read.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public struct Bounds2D
    {
        [JsonProperty]
        public int X1 { get; set; }

        [JsonProperty]
        public int Y1 { get; set; }

        [JsonProperty]
        public int X2 { get; set; }

        [JsonProperty]
        public int Y2 { get; set; }

        public Bounds2D(int x1, int y1, int x2, int y2)
        {
            this.X1 = x1;
            this.Y1 = y1;
            this.X2 = x2;
            this.Y2 = y2;
        }

        /// <summary>
        /// Sizes count inclusive pixels: X1 = 2 and X2 = 5 give SizeX 4, and equal corners give 1.
        /// </summary>
        public int SizeX => X2 - X1 + 1;

        public int SizeY => Y2 - Y1 + 1;

        /// <summary>
        /// Takes the per-axis minimum of the low corners and the maximum of the high corners,
        /// giving the smallest box that covers both inputs.
        /// </summary>
        public static Bounds2D Union(Bounds2D a, Bounds2D b) => new Bounds2D
        {
            X1 = Math.Min(a.X1, b.X1),
            Y1 = Math.Min(a.Y1, b.Y1),
            X2 = Math.Max(a.X2, b.X2),
            Y2 = Math.Max(a.Y2, b.Y2)
        };
    }

    #region Polygon
    public class Polygon
    {
        #region Gegeben

        /// <summary>
        /// The outer boundary of the polygon
        /// </summary>
        public List<Point2D> Contour { get; set; }

        /// <summary>
        /// List of inner polygons, must not overlap with each other
        /// </summary>
        public List<List<Point2D>> Holes { get; set; }

        #endregion

        #region Functions
        /// <summary>
        /// A null contour becomes an empty list, null Holes stays null, and null entries inside
        /// Holes are dropped. Every list is new, so adding or removing points on the copy leaves
        /// the source lists unchanged.
        /// </summary>
        public Polygon DeepCopy()
        {
            var deepCopy = new Polygon();
            if (Contour != null) deepCopy.Contour = new List<Point2D>(Contour);
            else deepCopy.Contour = new List<Point2D>();
            if (Holes != null)
            {
                deepCopy.Holes = new List<List<Point2D>>(Holes.Count);
                foreach (var hole in Holes)
                {
                    if (hole != null)  deepCopy.Holes.Add(new List<Point2D>(hole));
                }
            }
            return deepCopy;
        }

        /// <summary>
        /// Only the contour counts, because holes lie inside it; the result is null when the
        /// contour is null or empty.
        /// </summary>
        public Bounds2D? GetBounds()
        {
            return Contour.GetBoundsOrNull();
        }

        #region Offset
        /// <summary>
        /// This method is to move a polygon inside the raster rectangle
        /// The outlines will get inside a new rectangle, the pixels will keep
        /// their positions
        /// </summary>
        /// <param name="original"></param>
        /// <param name="dx"></param>
        /// <param name="dy"></param>
        /// <returns></returns>
        public static Polygon WithOffset(Polygon original, int dx, int dy)
        {
            // Even with no shift a copy is returned, so callers never share lists with the
            // original.
            if (dx == 0 && dy == 0) return original.DeepCopy();
            // A null contour or null Holes stays null here, because the list extensions map null
            // to null.
            var newPolygon = new Polygon
             {
                 Contour = original.Contour.WithOffset(dx, dy),
                 Holes =    original.Holes.WithOffset(dx, dy),
             };
            return newPolygon;
        }
        #endregion

        #region Zoom
        public static Polygon Zoom(

            Polygon polygon,

            int sourceOffsetX,
            int sourceOffsetY,

            int targetOffsetX,
            int targetOffsetY,

            double zoomX,
            double zoomY)
        {
            // Identical frames at scale 1 need no arithmetic, so the method returns a plain copy.
            if (sourceOffsetX == targetOffsetX && sourceOffsetY == targetOffsetY && zoomX == 1 && zoomY == 1) return polygon.DeepCopy();
            // At scale 1 rescaling reduces to a pure shift by the difference of the two offsets.
            if (zoomX == 1 && zoomY == 1) return Polygon.WithOffset(polygon, targetOffsetX - sourceOffsetX, targetOffsetY - sourceOffsetY);

            var newPolygon = new Polygon();

            newPolygon.Contour = Zoom(polygon.Contour, sourceOffsetX, sourceOffsetY, targetOffsetX, targetOffsetY, zoomX, zoomY);

            if (polygon.Holes != null)
            {
                newPolygon.Holes = new List<List<Point2D>>();
                foreach (var hole in polygon.Holes)
                {
                    newPolygon.Holes.Add(Zoom(hole, sourceOffsetX, sourceOffsetY, targetOffsetX, targetOffsetY, zoomX, zoomY));
                }
            }

            return newPolygon;
        }

        public static List<Point2D> Zoom(
            List<Point2D> polyline,

            int sourceOffsetX,
            int sourceOffsetY,

            int targetOffsetX,
            int targetOffsetY,

            double zoomX,
            double zoomY)
        {
            var newPolyline = new List<Point2D>();

            foreach (var pt in polyline)
            {
                newPolyline.Add(new Point2D(Zoom(pt.X, sourceOffsetX, targetOffsetX, zoomX), Zoom(pt.Y, sourceOffsetY, targetOffsetY, zoomY)));
            }

            return newPolyline;
        }

        private static int Zoom(int coord, int sourceOffset, int targetOffset, double zoom)
        {
            // Maps a coordinate from the source frame to the target frame. With coord 10, source
            // 4, target 100 and zoom 2.5 the result is 100 + 2.5 * 6 = 115. Math.Round defaults to
            // rounding halves to even, so an exact 2.5 becomes 2.
            return (int)Math.Round(targetOffset + zoom * (coord - sourceOffset));
        }
        #endregion
        #endregion
    }

    public static class PolygonValidator
    {
        /// <summary>
        /// Checks if a polyline is clockwise 
        /// </summary>
        /// <param name="polyline"></param>
        /// <returns></returns>
        public static bool IsClockWise(List<Point2D> polyline) // http://stackoverflow.com/questions/1165647/how-to-determine-if-a-list-of-polygon-points-are-in-clockwise-order
        {
            // Null or fewer than three points have no meaningful winding and are reported as
            // clockwise.
            if (polyline == null || polyline.Count < 3) return true;

            double sum = 0;
            int count = polyline.Count;

            // Starts with the closing edge from the last point back to the first, so the sum
            // covers the whole ring.
            Point2D p0 = polyline[count - 1];
            Point2D p1 = polyline[0];
            sum += p0.X * p1.Y;
            sum -= p1.X * p0.Y;

            for (int i = 1; i < count; i++)
            {
                p0 = polyline[i - 1];
                p1 = polyline[i];
                sum += p0.X * p1.Y;
                sum -= p1.X * p0.Y;
            }

            // For (0,0), (1,0), (1,1) the edge terms are 0, 1 and 0, so the sum is 1 and the
            // method returns true. A zero-area ring also returns true.
            return sum >= 0;
        }

        /// <summary>
        /// Create a Polygon with checks on the winding order (order of the points) of the contour and the holes
        /// </summary>
        /// <param name="contour"></param>
        /// <param name="holes"></param>
        /// <returns></returns>
        public static Polygon CreatePolygon(List<Point2D> contour, List<List<Point2D>> holes = null)
        {
            var polygon = new Polygon();

            // The caller's contour and hole lists are reversed in place and stored directly, not
            // copied, so the caller sees the new order.
            if (!IsClockWise(contour))
            {
                contour.Reverse();
            }
            polygon.Contour = contour;

            if (holes != null)
            {
                foreach (var hole in holes)
                {
                    // Holes are given the opposite winding to the contour, so any hole that tests
                    // clockwise is flipped.
                    if (IsClockWise(hole)) hole.Reverse();
                }
                polygon.Holes = holes;
            }

            return polygon;
        }

        /// <summary>
        /// Makes sure that  the order of points in a polygon is the desired direction
        /// </summary>
        /// <param name="polygon"></param>
        public static void RevisePolygon(Polygon polygon)
        {
            // Applies the same winding rules as CreatePolygon to an existing polygon, changing its
            // lists in place.
            if (polygon == null) return;
            if (!IsClockWise(polygon.Contour))
            {
                polygon.Contour.Reverse();
            }
            if (polygon.Holes != null)
            {
                foreach (var hole in polygon.Holes)
                {
                    if (IsClockWise(hole)) hole.Reverse();
                }
            }
        }
    }

    public static class BasicExtensions
    {
        /// <summary>
        /// A null line yields null. Otherwise each point is shifted by dx and dy and added to a new
        /// list of the same length.
        /// </summary>
        public static List<Point2D> WithOffset(this List<Point2D> line2D, int dx, int dy)
        {
            if (line2D == null) return null;
            var n = line2D.Count;
            var offsetedLine2D = new List<Point2D>(n);
            for (var i = 0; i < n; i++)
            {
                var point = line2D[i];
                point.X += dx;
                point.Y += dy;
                offsetedLine2D.Add(point);
            }
            return offsetedLine2D;
        }

        public static List<Point3D> WithOffset(this List<Point3D> line3D, int dx, int dy, int dz)
        {
            if (line3D == null) return null;
            var n = line3D.Count;
            var offsetedLine3D = new List<Point3D>(n);
            for (var i = 0; i < n; i++)
            {
                var point = line3D[i];
                point.X += dx;
                point.Y += dy;
                point.Z += dz;
                offsetedLine3D.Add(point);
            }
            return offsetedLine3D;
        }

        /// <summary>
        /// Each inner line is shifted through the single-line overload, so a null inner entry stays
        /// null.
        /// </summary>
        public static List<List<Point2D>> WithOffset(this List<List<Point2D>> multiLine, int dx, int dy)
        {
            if (multiLine == null) return null;
            var n = multiLine.Count;
            var offsetedMultiLine = new List<List<Point2D>>(n);
            for (var i = 0; i < n; i++)
            {
                offsetedMultiLine.Add(WithOffset(multiLine[i], dx, dy));
            }
            return offsetedMultiLine;
        }

        /// <summary>
        /// For (3,7), (1,9), (5,8) the result is X1 = 1, X2 = 5, Y1 = 7, Y2 = 9, giving SizeX 5 and
        /// SizeY 3.
        /// </summary>
        public static Bounds2D? GetBoundsOrNull(this List<Point2D> line)
        {
            if (line == null || line.Count == 0)
            {
                return null;
            }

            var initialPoint = line[0];
            var result = new Bounds2D
            {
                X1 = initialPoint.X, X2 = initialPoint.X,
                Y1 = initialPoint.Y, Y2 = initialPoint.Y,
            };

            for (var i = 1; i < line.Count; i++)
            {
                var point = line[i];
                result.X1 = Math.Min(result.X1, point.X);
                result.X2 = Math.Max(result.X2, point.X);
                result.Y1 = Math.Min(result.Y1, point.Y);
                result.Y2 = Math.Max(result.Y2, point.Y);
            }

            return result;
        }

        public static Bounds2D GetBoundsOrEmpty(this List<Point2D> line)
        {
            if (line == null || line.Count == 0)
            {
                // Unlike GetBoundsOrNull, empty input gives a default Bounds2D with all four
                // coordinates 0, which reports SizeX and SizeY of 1.
                return new Bounds2D();
            }
          
            var initialPoint = line[0];
            var result = new Bounds2D
            {
                X1 = initialPoint.X,
                X2 = initialPoint.X,
                Y1 = initialPoint.Y,
                Y2 = initialPoint.Y,
            };

            for (var i = 1; i < line.Count; i++)
            {
                var point = line[i];
                result.X1 = Math.Min(result.X1, point.X);
                result.X2 = Math.Max(result.X2, point.X);
                result.Y1 = Math.Min(result.Y1, point.Y);
                result.Y2 = Math.Max(result.Y2, point.Y);
            }

            return result;
        }
    }


        #endregion

}
