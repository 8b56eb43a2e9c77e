/*
 * Builds a RegionMask, one Scanline per row, from a polygon contour and its optional holes by
 * scanline filling. GetRegionMask fills in missing bounds from the contour's extreme points and
 * passes the polygon to ScanlineAlgorithm. That algorithm turns each path into integer edges
 * sorted by first row, then visits rows top to bottom and fills between edges paired after sorting
 * by x. The edge list is shared state across rows: finished edges are removed and the rest are
 * stepped in x with an integer error term, so rows must be produced in ascending y.
 * BuilderInstance is a separate builder that walks path segments and writes left and right row
 * boundaries into intermediate scanlines.
 */
using calnera.objectstore.geometry;

using System.Numerics;
using System.Runtime.CompilerServices;

namespace calnera.objectstore.regionmask;

public class PolygonRegionMaskBuilder
{
    /// <summary>
    /// A null geometry yields the shared empty mask; otherwise the geometry's stored 2D bounds, not
    /// bounds recomputed from the points, decide which rows are produced.
    /// </summary>
    public RegionMask GetRegionMask(PolygonGeometry geometry)
    {
        if (geometry == null)
        {
            return RegionMask.Empty;
        }

        return GetRegionMask(geometry.Polygon, geometry.Bounds.Bounds2D);
    }

    public RegionMask GetRegionMask(Polygon polygon)
    {
        if (polygon == null || polygon.Contour == null || polygon.Contour.Count == 0)
        {
            return RegionMask.Empty;
        }

        // Starting at the opposite extremes lets the first point set all four values; e.g. contour
        // (2,5),(8,1),(6,9) gives X 2..8 and Y 1..9. Hole points are not looked at.
        int minX = int.MaxValue;
        int maxX = int.MinValue;
        int minY = int.MaxValue;
        int maxY = int.MinValue;

        foreach (Point2D p in polygon.Contour)
        {
            minX = Math.Min(minX, p.X);
            maxX = Math.Max(maxX, p.X);
            minY = Math.Min(minY, p.Y);
            maxY = Math.Max(maxY, p.Y);
        }

        var bounds = new Bounds2D(minX, minY, maxX, maxY);

        return GetRegionMask(polygon, bounds);
    }

    /// <summary>
    /// The empty-contour check is repeated because callers can pass their own bounds; bounds.Y1 is
    /// the first row produced and SizeY the number of scanlines.
    /// </summary>
    public RegionMask GetRegionMask(Polygon polygon, Bounds2D bounds2D)
    {
        if (polygon == null || polygon.Contour == null || polygon.Contour.Count == 0)
        {
            return RegionMask.Empty;
        }

        return ScanlineAlgorithm.CreateRegionMask(polygon, bounds2D);
    }

    #region Classes

    /// <summary>
    /// Working state of one y-changing polygon edge during filling: it covers rows yMin up to but
    /// not including yMax, x is its integer position on the current row, sign is the x step as y
    /// grows, dX and dY are absolute extents driving the error term sum, and slope is read only
    /// when sorting by x.
    /// </summary>
    internal class Edge
    {
        public int yMin;
        public int yMax;
        public int x;
        public int sign;
        public int dX;
        public int dY;
        public double slope;
        public double sum;
    }

    /// <summary>
    /// IsGoingDown means y increases from P1 to P2; a level segment counts as going up.
    /// </summary>
    internal class SimpleEdge
    {
        public bool IsGoingDown { get; private set; }
        public bool IsGoingUp => !IsGoingDown;

        public Point2D P1;
        public Point2D P2;

        public SimpleEdge(Point2D p1, Point2D p2)
        {
            P1 = p1;
            P2 = p2;
            IsGoingDown = p1.Y < p2.Y;
        }
    }

    /// <summary>
    /// Walks a closed path as alternating horizontal runs and y-changing edges, wrapping around the
    /// point list with modulo indexing.
    /// </summary>
    internal class EdgeIterator
    {
        private List<Point2D> m_path;
        private int m_startIndex;
        private int m_index;

        public SimpleEdge HorizontalEdge;
        public SimpleEdge VerticalEdge;
        public bool IsAtEnd;

        public EdgeIterator(List<Point2D> path)
        {
            m_path = path;
            Initialize();
        }

        /// <summary>
        /// Finds the first point whose y differs from its predecessor and uses that pair as the
        /// first vertical edge and as the stop index. If every point shares one y, or there is a
        /// single point, IsAtEnd is set and VerticalEdge stays null.
        /// </summary>
        private void Initialize()
        {
            Point2D last = m_path[0];

            for (int i = 1; i < m_path.Count; i++)
            {
                var point = m_path[i];
                if (last.Y != point.Y)
                {
                    m_startIndex = i;
                    m_index = m_startIndex;

                    HorizontalEdge = null;
                    VerticalEdge = new SimpleEdge(last, point);

                    return;
                }
                last = point;
            }
            IsAtEnd = true;
        }

        /// <summary>
        /// From the end of the current vertical edge, consumes points with the same y to measure a
        /// run, then takes the next y change as the new vertical edge. The point before
        /// m_startIndex always differs in y, so the loop breaks there at the latest and the last
        /// call re-emits the edge Initialize found. Example: square (0,0),(4,0),(4,4),(0,4) starts
        /// at index 2 with (4,0)-(4,4); the first call yields run 0..4 at y 4 and edge (0,4)-(0,0),
        /// the second yields run 0..4 at y 0, edge (4,0)-(4,4), and IsAtEnd.
        /// </summary>
        public void SeekNextVerticalEdge()
        {
            Point2D last = m_path[m_index];
            Point2D point = last;

            int xMin, xMax;
            xMin = xMax = last.X;
            int y = last.Y;

            do
            {
                m_index = (m_index + 1) % m_path.Count;

                point = m_path[m_index];
                if (last.Y != point.Y)
                {
                    break;
                }

                xMin = Math.Min(xMin, point.X);
                xMax = Math.Max(xMax, point.X);
                last = point;
            }
            while (m_index != m_startIndex);

            // A zero-width run, such as a single vertex between two y-changing edges, is reported
            // as null.
            HorizontalEdge = xMin != xMax
                ? new SimpleEdge(new Point2D(xMin, y), new Point2D(xMax, y))
                : null;

            VerticalEdge = new SimpleEdge(last, point);
            IsAtEnd = m_index == m_startIndex;
        }
    }

    internal class EdgeYSorter : IComparer<Edge>
    {
        /// <summary>
        /// Sorting by first row lets GetScanline stop at the first edge that starts below the
        /// current row.
        /// </summary>
        public static EdgeYSorter Instance = new EdgeYSorter();

        public int Compare(Edge edge1, Edge edge2)
        {
            return edge1.yMin.CompareTo(edge2.yMin);
        }
    }

    internal class EdgeXSorter : IComparer<Edge>
    {
        public static EdgeXSorter Instance = new EdgeXSorter();

        public int Compare(Edge edge1, Edge edge2)
        {
            int cmp = edge1.x.CompareTo(edge2.x);
            if (cmp == 0)
            {
                // Edges at the same x, such as two leaving one vertex, are ordered by signed
                // slope, so the one drifting toward smaller x sorts first.
                cmp = edge1.slope.CompareTo(edge2.slope);
            }
            return cmp;
        }
    }

    internal class ScanlineAlgorithm
    {
        /// <summary>
        /// Edges are built once and consumed row by row, because GetScanline removes finished edges
        /// and steps the others; the loop must run from bounds.Y1 upward without skipping rows.
        /// </summary>
        public static RegionMask CreateRegionMask(Polygon polygon, Bounds2D bounds)
        {
            Scanline[] scanlines = new Scanline[bounds.SizeY];

            List<Edge> edges = CreateEdges(polygon);

            int yInBounds = bounds.Y1;
            for (int i = 0; i < scanlines.Length; i++)
            {
                scanlines[i] = GetScanline(edges, yInBounds);
                yInBounds++;
            }

            return new RegionMask(bounds, scanlines);
        }

        private static List<Edge> CreateEdges(Polygon polygon)
        {
            List<Edge> edges = new();

            // Contour and hole edges share one list, so holes are cut out by the alternating
            // pairing of x-sorted edges.
            CreateEdges(edges, polygon.Contour, false);

            if (polygon.Holes != null)
            {
                foreach (var hole in polygon.Holes)
                {
                    CreateEdges(edges, hole, true);
                }
            }

            edges.Sort(EdgeYSorter.Instance);

            return edges;
        }

        private static void CreateEdges(List<Edge> edges, List<Point2D> path, bool isHole)
        {
            if (path.Count == 0)
            {
                return;
            }

            EdgeIterator edgeIterator = new EdgeIterator(path);

            if (edgeIterator.IsAtEnd && !isHole)
            {
                // In this case, the polygon contour does not contain any corner.
                // Therefore the scanline algorithm cannot detect the upper edge.
                // If the polygon contours forms a (soon to be) filled rectangle.
                // In this case, we will create two pseudo edges.

                int xMin, xMax;
                xMin = xMax = path[0].X;
                int y = path[0].Y;

                foreach (Point2D point in path)
                {
                    xMin = Math.Min(xMin, point.X);
                    xMax = Math.Max(xMax, point.X);
                }

                AddCorrectionEdges(edges, y, xMin, xMax);
            }

            // The first vertical edge only seeds lastVerticalEdge; it is added to the list when
            // the iterator comes back to it as the final edge, so each vertical edge is added
            // once.
            var lastVerticalEdge = edgeIterator.VerticalEdge;

            while (!edgeIterator.IsAtEnd)
            {
                edgeIterator.SeekNextVerticalEdge();
                var SimpleHorizontalEdge = edgeIterator.HorizontalEdge;
                var SimpleVerticalEdge = edgeIterator.VerticalEdge;

                // Edges stop one row before yMax, so rows at horizontal runs and at lowest
                // vertices need correction spans; l is where the previous edge meets the run and n
                // is where the next edge leaves it.
                if (SimpleHorizontalEdge != null)
                {
                    int l = lastVerticalEdge.P2.X;
                    int n = SimpleVerticalEdge.P1.X;
                    int y = SimpleHorizontalEdge.P1.Y;

                    // Example: for the square (0,0),(4,0),(4,4),(0,4) both vertical edges fill
                    // rows 0..3 from x 0 to 4; at the run at y 4, l is 4 and n is 0, so this adds
                    // span 0..4 for row 4.
                    if (n < l)
                    {
                        AddCorrectionEdges(edges, y, l, n);
                    }

                    // When l lies left of n no joining span is added; only a run end beyond l or
                    // beyond n is added, depending on which way the adjoining edge moves in y.
                    if (l < n)
                    {
                        if ((lastVerticalEdge.IsGoingUp) && (SimpleHorizontalEdge.P1.X < l))
                        {
                            AddCorrectionEdges(edges, y, SimpleHorizontalEdge.P1.X, l);
                        }
                        if ((SimpleVerticalEdge.IsGoingDown) && (SimpleHorizontalEdge.P2.X > n))
                        {
                            AddCorrectionEdges(edges, y, n, SimpleHorizontalEdge.P2.X);
                        }
                    }
                    else
                    {
                        // Here n is left of or equal to l, the n..l span was added above, and the
                        // same overhang checks run with the two edges' roles swapped.
                        if ((SimpleVerticalEdge.IsGoingUp) && (SimpleHorizontalEdge.P1.X < n))
                        {
                            AddCorrectionEdges(edges, y, SimpleHorizontalEdge.P1.X, n);
                        }
                        if ((lastVerticalEdge.IsGoingDown) && (SimpleHorizontalEdge.P2.X > l))
                        {
                            AddCorrectionEdges(edges, y, l, SimpleHorizontalEdge.P2.X);
                        }
                    }
                }
                else if ((lastVerticalEdge.IsGoingDown) && (SimpleVerticalEdge.IsGoingUp))
                {
                    AddCorrectionEdges(edges, lastVerticalEdge.P2.Y, lastVerticalEdge.P2.X);
                }

                AddEdge(edges, SimpleVerticalEdge);
                lastVerticalEdge = SimpleVerticalEdge;
            }
        }

        /// <summary>
        /// Builds the Edge from the smaller-y endpoint. Example: (2,0) to (5,6) gives yMin 0, yMax
        /// 6, x 2, sign +1, dX 3, dY 6, slope 0.5; a vertical segment gets sign -1, which
        /// UpdateEdge never reads because it returns early for dX 0.
        /// </summary>
        private static void AddEdge(List<Edge> edges, SimpleEdge edge)
        {
            int dX = Math.Abs(edge.P1.X - edge.P2.X);
            int dY = Math.Abs(edge.P1.Y - edge.P2.Y);

            int yMin, yMax, x, sign;

            if (edge.P1.Y < edge.P2.Y)
            {
                yMin = edge.P1.Y;
                yMax = edge.P2.Y;

                x = edge.P1.X;
                sign = edge.P1.X < edge.P2.X ? +1 : -1;
            }
            else
            {
                yMin = edge.P2.Y;
                yMax = edge.P1.Y;

                x = edge.P2.X;
                sign = edge.P2.X < edge.P1.X ? +1 : -1;
            }

            edges.Add(new Edge()
            {
                yMin = yMin,
                yMax = yMax,
                x = x,
                sign = sign,
                dX = dX,
                dY = dY,
                slope = sign * dX / (double)dY,
                sum = 0,
            });
        }

        /// <summary>
        /// One pixel edge.
        /// Used in cases where the polygon does not contains a point at the specified scanline
        /// </summary>
        private static void AddCorrectionEdges(List<Edge> edges, int y, int x)
        {
            AddCorrectionEdges(edges, y, x, x);
        }

        /// <summary>
        /// Two zero-slope edges that live for row y only; after the x sort they form the span
        /// between x1 and x2 when no other active edge lies between them, and both are removed
        /// after that row, whichever argument is larger.
        /// </summary>
        private static void AddCorrectionEdges(List<Edge> edges, int y, int x1, int x2)
        {
            edges.Add(new Edge()
            {
                yMin = y,
                yMax = y + 1,
                x = x1,
                sign = 1,
                dX = 0,
                dY = 1,
                slope = 0,
                sum = 0
            });

            edges.Add(new Edge()
            {
                yMin = y,
                yMax = y + 1,
                x = x2,
                sign = 1,
                dX = 0,
                dY = 1,
                slope = 0,
                sum = 0
            });
        }

        /// <summary>
        /// Takes the prefix of started edges, sorts it by x and fills between the first and second,
        /// third and fourth, and so on. Iterating a copy lets finished edges be removed from the
        /// shared list; an edge whose last row is y (yMax at most y+1) is dropped, any other is
        /// stepped to its x for row y+1.
        /// </summary>
        private static Scanline GetScanline(List<Edge> edges, int y)
        {
            int yUpperBound = y + 1;

            IntermediateScanline scanline = new IntermediateScanline();

            List<Edge> edgesAtScanline = new List<Edge>();
            foreach (var edge in edges)
            {
                if (edge.yMin > y)
                {
                    break;
                }
                edgesAtScanline.Add(edge);
            }

            edgesAtScanline.Sort(EdgeXSorter.Instance);

            Edge startEdge = null;

            foreach (var edge in edgesAtScanline)
            {
                if (startEdge == null)
                {
                    startEdge = edge;
                }
                else
                {
                    scanline.Add(startEdge.x, edge.x);

                    if (startEdge.yMax <= yUpperBound)
                    {
                        edges.Remove(startEdge);
                    }
                    else
                    {
                        UpdateEdge(startEdge, true);
                    }

                    if (edge.yMax <= yUpperBound)
                    {
                        edges.Remove(edge);
                    }
                    else
                    {
                        UpdateEdge(edge, false);
                    }

                    startEdge = null;
                }
            }

            return scanline.Compile();
        }

        private static void UpdateEdge(Edge edge, bool left)
        {
            if (edge.dX == 0)
            {
                return;
            }

            Predicate<double> compare;
            // A left boundary moving left or a right boundary moving right steps on an exact tie,
            // an edge moving inward does not, so ties widen the span.
            if ((left && edge.sign < 0) || (!left && edge.sign > 0))
            {
                compare = (d) => d >= edge.dY;
            }
            else
            {
                compare = (d) => d > edge.dY;
            }

            // Doubling both terms keeps the half-pixel rounding test in integers: after k rows x
            // has moved by sign times the rounded value of k*dX/dY. Example dX 1, dY 2: after one
            // row sum is 2, an outward edge steps and sum drops to -2, an inward one waits.
            edge.sum += edge.dX * 2;

            // A loop rather than a single step handles edges with dX larger than dY, which move
            // several pixels per row.
            while (compare(edge.sum))
            {
                edge.x += edge.sign;
                edge.sum -= edge.dY * 2;
            }
        }
    }

    /// <summary>
    /// Writes boundary x values straight into per-row intermediate scanlines indexed by y minus
    /// m_y0; paths go through ProcessPath, then Compile turns every row into a Scanline, so all
    /// path points must lie in the rows of the bounds.
    /// </summary>
    internal class BuilderInstance
    {
        /// <summary>
        /// Direction from p1 to p2. It ends on the right when moving to larger y or, if level, to
        /// larger x, and on the left in the mirror cases; ProcessSegment uses the previous
        /// segment's class to avoid writing a shared vertex row twice.
        /// </summary>
        internal struct Delta
        {
            public int DX;
            public int DY;

            public Delta(Point2D p1, Point2D p2)
            {
                DX = p2.X - p1.X;
                DY = p2.Y - p1.Y;
            }

            public bool IsSteep
            {
                get { return Math.Abs(DY) >= Math.Abs(DX); }
            }

            public bool IsEndpointLeft
            {
                get { return (DY < 0 || (DY == 0 && DX < 0)); }
            }

            public bool IsEndpointRight
            {
                get { return (DY > 0 || (DY == 0 && DX > 0)); }
            }
        }

        private IntermediateScanline[] m_scanlines;
        private int m_y0;

        public BuilderInstance(Bounds2D bounds2d)
        {
            m_y0 = bounds2d.Y1;
            m_scanlines = ArrayHelper.Create<IntermediateScanline>(bounds2d.SizeY);
        }

        public Scanline[] Compile()
        {
            Scanline[] ret = new Scanline[m_scanlines.Length];
            for (int i = 0; i < ret.Length; i++)
            {
                ret[i] = m_scanlines[i].Compile();
            }
            return ret;
        }

        public void ProcessPath(List<Point2D> path)
        {
            if (path == null || path.Count == 0)
            {
                return;
            }

            Point2D p0 = path[0];
            // Searching for the last index whose point differs from path[0] ignores trailing
            // copies of the start point, such as a closing duplicate.
            int idxP2 = path.FindLastIndex(x => x != p0);
            if (idxP2 < 0)
            {
                // whole path contains same point 
                // create a scanline with 1 pixel
                m_scanlines[0].Add(path[0].X, path[0].X);
                return;
            }
            Point2D p1 = path[idxP2];

            // The previous direction is seeded with the closing segment from the last distinct
            // point back to the first, so the first segment sees its real predecessor.
            Delta d01 = new Delta(p1, p0);

            // process line from last point to first point (close path)
            for (int i = 1; i <= idxP2; i++)
            {
                Point2D p2 = path[i];
                // Consecutive duplicates are skipped so no zero-length segment reaches
                // ProcessSegment.
                if (p0 == p2)
                {
                    continue;
                }

                // Arguments are the previous, current and next point; the returned delta becomes
                // the predecessor of the following segment.
                d01 = ProcessSegment(p1, p0, p2, d01);
                p1 = p0;
                p0 = p2;
            }
            // Closes the path from the last distinct point back to path[0].
            ProcessSegment(p1, p0, path[0], d01);
        }

        /// <summary>
        /// Segments moving to larger y write right boundaries, those moving to smaller y write left
        /// boundaries, and level segments write both ends. The row of p1 is skipped when d01 shows
        /// the previous segment already wrote that side there.
        /// </summary>
        internal Delta ProcessSegment(Point2D p0, Point2D p1, Point2D p2, Delta d01)
        {
            // p0 ---[-X]---> p1 ---[+X]---> p2

            Delta d12 = new Delta(p1, p2);

            if (d12.DX == 0)
            {
                if (d12.DY > 0)
                {
                    int startY = p1.Y;
                    int endY = p2.Y;
                    if (d01.IsEndpointRight)
                    {
                        // Example: after a downward segment, (3,2) to (3,5) writes right boundary
                        // 3 on rows 3..5, because row 2 was written by the previous segment.
                        startY++;
                    }

                    for (int i = startY; i <= endY; i++)
                    {
                        m_scanlines[i - m_y0].AddRight(p1.X);
                    }
                }
                else
                {
                    int startY = p2.Y;
                    int endY = p1.Y;
                    if (d01.IsEndpointLeft)
                    {
                        endY--;
                    }

                    for (int i = startY; i <= endY; i++)
                    {
                        m_scanlines[i - m_y0].AddLeft(p1.X);
                    }
                }
                return d12;
            }

            if (d12.DY == 0)
            {
                if (d12.DX > 0)
                {
                    // A rightward level run gets a left boundary at its start only when the
                    // previous segment ended on the right, and always a right boundary at its end.
                    if (d01.IsEndpointRight)
                    {
                        m_scanlines[p1.Y - m_y0].AddLeft(p1.X);
                    }
                    m_scanlines[p2.Y - m_y0].AddRight(p2.X);
                }
                else
                {
                    if (d01.IsEndpointLeft)
                    {
                        m_scanlines[p1.Y - m_y0].AddRight(p1.X);
                    }
                    m_scanlines[p2.Y - m_y0].AddLeft(p2.X);
                }
                return d12;
            }

            if (d12.IsSteep)
            {
                // The code reads xs as one x per row starting at the smaller y, hence the offset
                // from p1.Y going down and from p2.Y going up; the entry for p1's row is skipped
                // when the previous segment already wrote it.
                int[] xs = Bresenham.RunVertical(p1, p2);

                if (d12.DY > 0)
                {
                    int startIdx = d01.IsEndpointRight ? 1 : 0;
                    int offset = p1.Y - m_y0;
                    for (int i = startIdx; i < xs.Length; i++)
                    {
                        m_scanlines[i + offset].AddRight(xs[i]);
                    }
                }
                else
                {
                    int endIdx = d01.IsEndpointLeft ? xs.Length - 1 : xs.Length;
                    int offset = p2.Y - m_y0;
                    for (int i = 0; i < endIdx; i++)
                    {
                        m_scanlines[i + offset].AddLeft(xs[i]);
                    }
                }
            }
            else
            {
                // Shallow segments give one run per row starting at the smaller y; going down
                // writes each run's last x as the right boundary, going up each run's first x as
                // the left.
                SimpleScanline[] scans = Bresenham.RunHorizontal(p1, p2);
                int offset = Math.Min(p1.Y, p2.Y) - m_y0;
                int startIdx = 0;
                int endIdx = scans.Length;

                if (d12.DY > 0)
                {
                    if (d01.IsEndpointRight)
                    {
                        // In the shared first row the run is written as both left and right
                        // boundary only when it reaches right of p1.
                        if (scans[startIdx].Last > p1.X)
                        {
                            m_scanlines[startIdx + offset].AddLeft(scans[startIdx].First);
                            m_scanlines[startIdx + offset].AddRight(scans[startIdx].Last);
                        }
                        startIdx++;
                    }

                    for (int i = startIdx; i < endIdx; i++)
                    {
                        int x2 = scans[i].Last;
                        m_scanlines[i + offset].AddRight(x2);
                    }
                }
                else
                {
                    if (d01.IsEndpointLeft)
                    {
                        endIdx--;
                        // Mirror case for an upward segment: the shared row at p1 is written in
                        // full only when the run reaches left of p1.
                        if (scans[endIdx].First < p1.X)
                        {
                            m_scanlines[endIdx + offset].AddLeft(scans[endIdx].First);
                            m_scanlines[endIdx + offset].AddRight(scans[endIdx].Last);
                        }
                    }

                    for (int i = startIdx; i < endIdx; i++)
                    {
                        int x1 = scans[i].First;
                        m_scanlines[i + offset].AddLeft(x1);
                    }
                }
            }

            return d12;
        }
    }

    #endregion
}
