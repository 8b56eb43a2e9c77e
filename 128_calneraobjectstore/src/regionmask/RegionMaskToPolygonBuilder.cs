/*
 * Traces the runs of a RegionMask into Polygon objects, each an outer ring of integer points plus
 * optional hole rings. The static GetPolygons copies the mask into an EnhancedRegionMask whose
 * runs carry a VisitedPart mark. It then repeatedly takes the first untouched run, scanning rows
 * from the top, and walks its boundary row by row with ExtractPolyline (pixel positions) or
 * ExtractPolyoutline (pixel corners). After each outer ring, runs whose right end was reached but
 * whose left end was not seed hole traces until none remain. The visit marks on the shared copy
 * are the only state linking one trace to the next, so the outer ring must be traced before its
 * holes are searched, and the cancellation token is polled after every step.
 */
using calnera.objectstore.geometry;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace calnera.objectstore.regionmask
{
    /// <summary>
    /// Creates Polygons of RegionMask. Each polygon have an exterior contour and any number of closed contours. Doesn't contain nested polygons.
    /// </summary>
    public class RegionMaskToPolygonBuilder
    {
        /// <summary>
        /// Chooses ExtractPolyoutline (pixel-corner outline) over ExtractPolyline (pixel positions)
        /// for every ring of every polygon.
        /// </summary>
        private bool m_outline;
        /// <summary>
        /// When set, AddToPolyline drops middle points of straight stretches; when clear, it fills
        /// in the integer points along horizontal and vertical steps.
        /// </summary>
        private bool m_aggregateStraigthLines;
        /// <summary>
        /// Polled after each trace step; once cancelled, the public GetPolygons returns an empty
        /// array rather than a partial result.
        /// </summary>
        private CancellationToken m_token;

        /// <summary>
        /// Creates Polygons of RegionMask.
        /// </summary>
        /// <param name="regionMask">Input RegionMask.</param>
        /// <param name="outline"><code>true</code> outline, <code>false</code> polyline</param>
        public static Polygon[] GetPolygons(RegionMask regionMask, bool outline, CancellationToken token)
        {
            // Straight-line aggregation is on by default.
            return GetPolygons(regionMask, outline, true, token);
        }

        /// <summary>
        /// Creates Polygons of RegionMask.
        /// </summary>
        /// <param name="regionMask">Input RegionMask.</param>
        /// <param name="outline"><code>true</code> outline, <code>false</code> polyline</param>
        public static Polygon[] GetPolygons(RegionMask regionMask, bool outline, bool aggregateStraigthLines, CancellationToken token)
        {
            // A null mask or one with Count below 1 yields an empty array without building
            // anything.
            if (regionMask == null || regionMask.Count < 1)
                return new Polygon[0];

            // A fresh builder and mask copy per call keep the visit marks of one call from leaking
            // into another.
            var builder = new RegionMaskToPolygonBuilder(outline, aggregateStraigthLines, token);
            return builder.GetPolygons(regionMask);
        }

        private RegionMaskToPolygonBuilder(bool outline, bool aggregateStraighLines, CancellationToken token)
        {
            m_outline = outline;
            m_aggregateStraigthLines = aggregateStraighLines;
            m_token = token;
        }

        private Polygon[] GetPolygons(RegionMask regionMask)
        {
            var polygons = new List<Polygon>();

            // The copy carries the visit marks, so tracing never writes to the caller's
            // RegionMask.
            var reqRegionMask = new EnhancedRegionMask(regionMask);
            while (true)
            {
                // Each call consumes one outer ring and its holes; null means no untouched run is
                // left, or cancellation.
                var polygon = ExtractPolygon(reqRegionMask);
                // Cancellation is checked before the null test, so a cancelled run returns an
                // empty array instead of the polygons gathered so far.
                if (m_token.IsCancellationRequested)
                    return new Polygon[0];

                if (polygon == null)
                    break;

                polygons.Add(polygon);
            }
            return polygons.ToArray();
        }

        private Polygon ExtractPolygon(EnhancedRegionMask regionMask)
        {
            var contourStart = ExtractContourStart(regionMask);
            if (contourStart == null)
                return null;

            if (m_token.IsCancellationRequested)
                return null;

            var polygon = new Polygon();
            // The outer ring is traced with hole = false, so its walk begins along the top edge of
            // the start run.
            polygon.Contour = m_outline ? ExtractPolyoutline(regionMask, contourStart, false) : ExtractPolyline(regionMask, contourStart, false);

            if (m_token.IsCancellationRequested)
                return null;

            var holes = new List<List<Point2D>>();
            while (!m_token.IsCancellationRequested)
            {
                // Hole starts are searched over the whole mask on each pass; a hole trace marks
                // its start run's left end at once, turning Right into Both, so the same run is
                // not picked again.
                var holeStart = ExtractHoleStart(regionMask);
                if (holeStart == null)
                    break;

                if (m_token.IsCancellationRequested)
                    return null;

                holes.Add(m_outline ? ExtractPolyoutline(regionMask, holeStart, true) : ExtractPolyline(regionMask, holeStart, true));
            }

            // cancelation was requested
            if (m_token.IsCancellationRequested)
                return null;

            // Holes is assigned only when at least one hole was traced; otherwise the Polygon
            // keeps its default value.
            if(holes.Count > 0)
                polygon.Holes = holes;

            return polygon;
        }

        /// <summary>
        /// Scans rows from Bounds.Y1 downward and runs in array order, returning the first run with
        /// neither end visited. Every run in the rows above has therefore been touched by an
        /// earlier trace.
        /// </summary>
        private static YScanlineItem ExtractContourStart(EnhancedRegionMask regionMask)
        {
            for (int y = regionMask.Bounds.Y1; y <= regionMask.Bounds.Y2; ++y)
            {
                var items = regionMask.GetScanLineAt(y);
                foreach(var item in items.Items)
                {
                    if (item.VisitedPart != VisitedPart.None)
                        continue;

                    var start = new YScanlineItem { Y = y, Item = item };
                    return start;
                }
            }

            // No more entries
            return null;
        }

        /// <summary>
        /// Picks the first run, in the same scan order, whose right end has been marked but whose
        /// left end has not; tracing from that left end with hole = true yields a hole ring.
        /// Untouched runs (None) are skipped and left for a later ExtractContourStart.
        /// </summary>
        private static YScanlineItem ExtractHoleStart(EnhancedRegionMask regionMask)
        {
            for (int y = regionMask.Bounds.Y1; y <= regionMask.Bounds.Y2; ++y)
            {
                var items = regionMask.GetScanLineAt(y);
                foreach (var item in items.Items)
                {
                    if (item.VisitedPart != VisitedPart.Right)
                        continue;

                    var start = new YScanlineItem { Y = y, Item = item };
                    return start;
                }
            }

            // No more entries
            return null;
        }

        /// <summary>
        /// Walks one closed boundary through pixel positions, starting at the start run's left end.
        /// Each loop pass moves to a neighbouring run or switches direction, appending vertices and
        /// marking run ends as visited. The loop ends once the walk marks the start run's left end
        /// again at start.Y. Example: a lone run 2..4 in row 5, with nothing above or below, traces
        /// (2,5), (4,5), (2,5).
        /// </summary>
        private List<Point2D> ExtractPolyline(EnhancedRegionMask regionMask, YScanlineItem start, bool hole)
        {
            var polyline = new List<Point2D>();
            polyline.Add(new Point2D(start.Item.X1, start.Y));
            start.Item.MarkVisited(true);

            // Holes begin by climbing from the start run's left end; outer rings begin along the
            // start run's top edge.
            var direction = hole ? Direction.UpLeft : Direction.UpRight;

            var current = start.Item;
            int currentX = current.X1;
            int currentY = start.Y;
            bool finished = false;

            do
            {
                Direction newDirection;
                EnhancedScanlineItem newCurrent;
                int newX, newY;

                if (direction == Direction.UpLeft || direction == Direction.UpRight)
                {
                    // fromLeft is true while walking a top edge rightward, so the search runs from
                    // the front of the row above; while climbing it runs from the back.
                    var upper = GetUpperItem(regionMask, currentX, current, currentY, direction == Direction.UpRight);
                    // Empty compares equal by extent (0, -1), which is how a missing neighbour is
                    // detected.
                    if (upper == EnhancedScanlineItem.Empty)
                    {
                        // Top edge ends: the run's right end becomes a vertex, is marked visited,
                        // and the walk turns to descend the right side.
                        if (direction == Direction.UpRight)
                        {
                            AddToPolyline(polyline, current.X2, currentY);
                            current.MarkVisited(false);
                            newDirection = Direction.DownRight;
                            newCurrent = current;
                            newX = current.X2;
                            newY = currentY;
                        }
                        else
                        {
                            // Nothing above the left end: no vertex, just switch to walking the
                            // top edge from the same spot.
                            newDirection = Direction.UpRight;
                            newCurrent = current;
                            newX = currentX;
                            newY = currentY;
                        }
                    }
                    else
                    {
                        newCurrent = upper;

                        newY = currentY - 1;
                        // Left ends line up: step straight up and mark the upper run's left end.
                        if (newCurrent.X1 == currentX)
                        {
                            AddToPolyline(polyline, currentX, newY);
                            newCurrent.MarkVisited(true);

                            newDirection = Direction.UpLeft;
                            newX = currentX;
                            // Runs are compared by extent only, so the row check keeps a run with
                            // equal extent in another row from ending the trace.
                            if (start.Item == newCurrent && start.Y == newY)
                                finished = true;
                        }
                        else if (newCurrent.X1 < currentX)
                        {
                            // The upper run reaches further left than currentX: step diagonally to
                            // (currentX - 1, newY) and walk its underside leftward.
                            newDirection = Direction.DownLeft;
                            newX = currentX - 1;

                            AddToPolyline(polyline, newX, newY);
                        }
                        else
                        {
                            // The upper run starts further right: walk the current top edge to
                            // newX - 1, then step diagonally up to the upper run's left end and
                            // climb. Example: current run 2..6 in row 5 at x 2, upper run 4..7 in
                            // row 4, adds (3,5) and (4,4).
                            newX = newCurrent.X1;
                            newDirection = Direction.UpLeft;

                            AddToPolyline(polyline, newX - 1, currentY);
                            AddToPolyline(polyline, newX, newY);

                            newCurrent.MarkVisited(true);

                            if (start.Item == newCurrent && start.Y == newY)
                                finished = true;
                        }
                    }
                }
                else
                {
                    // Mirror of the upward case: while descending, the row below is searched from
                    // the front; while walking a bottom edge leftward, from the back.
                    var lower = GetLowerItem(regionMask, currentX, current, currentY, direction == Direction.DownRight);
                    if (lower == EnhancedScanlineItem.Empty)
                    {
                        if (direction == Direction.DownLeft)
                        {
                            // Bottom edge ends at the left end: it becomes a vertex and is marked,
                            // which can close the ring at the start run; the walk then climbs.
                            AddToPolyline(polyline, current.X1, currentY);
                            current.MarkVisited(true);

                            if (start.Item == current && start.Y == currentY)
                                finished = true;

                            newDirection = Direction.UpLeft;
                            newCurrent = current;
                            newX = current.X1;
                            newY = currentY;
                        }
                        else
                        {
                            // Nothing below the right end: switch to walking the bottom edge
                            // leftward without a vertex.
                            newDirection = Direction.DownLeft;
                            newCurrent = current;
                            newX = currentX;
                            newY = currentY;
                        }
                    }
                    else
                    {
                        newCurrent = lower;

                        newY = currentY + 1;
                        // Right ends line up: step straight down and mark the lower run's right
                        // end.
                        if (newCurrent.X2 == currentX)
                        {
                            AddToPolyline(polyline, currentX, newY);
                            newCurrent.MarkVisited(false);

                            newDirection = Direction.DownRight;
                            newX = currentX;
                        }
                        else if (newCurrent.X2 > currentX)
                        {
                            // The lower run reaches further right: step diagonally to (currentX +
                            // 1, newY) and walk its top edge rightward.
                            newDirection = Direction.UpRight;
                            newX = currentX + 1;

                            AddToPolyline(polyline, newX, newY);
                        }
                        else
                        {
                            // The lower run ends further left: walk the current bottom edge to
                            // newX + 1, then step diagonally down to the lower run's right end and
                            // keep descending.
                            newX = newCurrent.X2;
                            newDirection = Direction.DownRight;

                            AddToPolyline(polyline, newX + 1, currentY);
                            AddToPolyline(polyline, newX, newY);

                            newCurrent.MarkVisited(false);
                        }
                    }
                }

                // prepare next iteration.
                direction = newDirection;
                current = newCurrent;
                currentX = newX;
                currentY = newY;

                // Abort, when cancelation was requested
                if (m_token.IsCancellationRequested)
                    return null;

            } while (!finished);

            return polyline;
        }

        /// <summary>
        /// Same walk and branch choices as ExtractPolyline, but vertices are pixel corners: a pixel
        /// at (x, y) spans x to x + 1 and y to y + 1, so right and bottom sides sit one further
        /// out. Example: a lone run 2..4 in row 5 gives (2,5), (5,5), (5,6), (2,6), (2,5), the
        /// rectangle around its three pixels.
        /// </summary>
        private List<Point2D> ExtractPolyoutline(EnhancedRegionMask regionMask, YScanlineItem start, bool hole)
        {
            // We basically extract polylines but with one additional point to make sure, that both the left and right border between white and black are included in the outline. 
            var polyline = new List<Point2D>();
            polyline.Add(new Point2D(start.Item.X1, start.Y));
            start.Item.MarkVisited(true);

            var direction = hole ? Direction.UpLeft : Direction.UpRight;

            var current = start.Item;
            int currentX = current.X1;
            int currentY = start.Y;
            bool finished = false;

            do
            {
                Direction newDirection;
                EnhancedScanlineItem newCurrent;
                int newX, newY;

                if (direction == Direction.UpLeft || direction == Direction.UpRight)
                {
                    var upper = GetUpperItem(regionMask, currentX, current, currentY, direction == Direction.UpRight);
                    if (upper == EnhancedScanlineItem.Empty)
                    {
                        if (direction == Direction.UpRight)
                        {
                            // Top-right corner of the last pixel, then its bottom-right corner,
                            // before descending.
                            AddToPolyline(polyline, current.X2 + 1, currentY);
                            AddToPolyline(polyline, current.X2 + 1, currentY + 1);
                            current.MarkVisited(false);

                            newDirection = Direction.DownRight;
                            newCurrent = current;
                            newX = current.X2;
                            newY = currentY;
                        }
                        else
                        {
                            newDirection = Direction.UpRight;
                            newCurrent = current;
                            newX = currentX;
                            newY = currentY;
                        }
                    }
                    else
                    {
                        newCurrent = upper;

                        newY = currentY - 1;
                        if (newCurrent.X1 == currentX)
                        {
                            AddToPolyline(polyline, currentX, newY);
                            newCurrent.MarkVisited(true);

                            newDirection = Direction.UpLeft;
                            newX = currentX;
                            if (start.Item == newCurrent && start.Y == newY)
                                finished = true;
                        }
                        else if (newCurrent.X1 < currentX)
                        {
                            // Corner at the top-left of pixel currentX, where the overhanging
                            // upper run's underside begins.
                            AddToPolyline(polyline, currentX, newY + 1);

                            newDirection = Direction.DownLeft;
                            newX = currentX - 1;
                        }
                        else
                        {
                            newX = newCurrent.X1;
                            newDirection = Direction.UpLeft;

                            // Corners make this an axis-aligned step, along the top edge to x =
                            // newX and then up one row, where ExtractPolyline steps diagonally.
                            AddToPolyline(polyline, newX, currentY);
                            AddToPolyline(polyline, newX, newY);

                            newCurrent.MarkVisited(true);

                            if (start.Item == newCurrent && start.Y == newY)
                                finished = true;
                        }
                    }
                }
                else
                {
                    var lower = GetLowerItem(regionMask, currentX, current, currentY, direction == Direction.DownRight);
                    if (lower == EnhancedScanlineItem.Empty)
                    {
                        if (direction == Direction.DownLeft)
                        {

                            // Bottom-left, then top-left corner of the run's first pixel,
                            // mirroring the step at the top-right.
                            AddToPolyline(polyline, current.X1, currentY + 1);
                            AddToPolyline(polyline, current.X1, currentY);
                            current.MarkVisited(true);

                            if (start.Item == current && start.Y == currentY)
                                finished = true;

                            newDirection = Direction.UpLeft;
                            newCurrent = current;
                            newX = current.X1;
                            newY = currentY;
                        }
                        else
                        {
                            newDirection = Direction.DownLeft;
                            newCurrent = current;
                            newX = currentX;
                            newY = currentY;
                        }
                    }
                    else
                    {
                        newCurrent = lower;

                        newY = currentY + 1;
                        if (newCurrent.X2 == currentX)
                        {
                            // Right ends line up: extend the right side down to the bottom-right
                            // corner of the lower run's last pixel.
                            AddToPolyline(polyline, currentX + 1, newY + 1);
                            newCurrent.MarkVisited(false);

                            newDirection = Direction.DownRight;
                            newX = currentX;
                        }
                        else if (newCurrent.X2 > currentX)
                        {
                            // Corner at the bottom-right of the current pixel, where the lower
                            // run's top edge continues rightward.
                            AddToPolyline(polyline, currentX + 1, newY);
                            newDirection = Direction.UpRight;
                            newX = currentX + 1;
                        }
                        else
                        {
                            newX = newCurrent.X2;
                            newDirection = Direction.DownRight;

                            // Three corners make an axis-aligned inward step: down to the current
                            // bottom edge, left along it to the lower run's last pixel, then down
                            // that pixel's right side.
                            AddToPolyline(polyline, currentX + 1, currentY + 1);
                            AddToPolyline(polyline, newX + 1, currentY + 1);
                            AddToPolyline(polyline, newX + 1, newY + 1);
                            newCurrent.MarkVisited(false);
                        }
                    }
                }

                // prepare next iteration.
                direction = newDirection;
                current = newCurrent;
                currentX = newX;
                currentY = newY;

                // Abort, when cancelation was requested
                if (m_token.IsCancellationRequested)
                    return null;

            } while (!finished);

            return polyline;
        }

        /// <summary>
        /// Appends (x, y) unless it equals the last point, so the list must already hold a point;
        /// both extract methods seed it with the start point.
        /// </summary>
        private void AddToPolyline(List<Point2D> polyline, int x, int y)
        {
            Point2D last = polyline[polyline.Count - 1];
            if(last.X == x && last.Y == y)
                return;

            // Aggregate straight lines, by keeping only the start and 
            // end point of points, that lie on a horizontal, vertical
            // or diagonal line.
            if (m_aggregateStraigthLines)
            {
                // The previous point is dropped when both steps, last2 to last and last to the new
                // point, match in sign on each axis. Example: (2,5), (4,5), then (6,5) gives dx1 =
                // dx2 = -2 and dy1 = dy2 = 0, so (4,5) is removed.
                if (polyline.Count > 1)
                {
                    Point2D last2 = polyline[polyline.Count - 2];
                    int deltaX1 = last2.X - last.X;
                    int deltaX2 = last.X - x;
                    int deltaY1 = last2.Y - last.Y;
                    int deltaY2 = last.Y - y;

                    bool same = IsSameDirection(deltaX1, deltaX2, deltaY1, deltaY2);
                    if(same)
                        polyline.RemoveAt(polyline.Count - 1);
                }
            }
            else
            {
                // create intermediate points, if not all lines are to be aggregated.
                if(last.X == x)
                {
                    // Vertical step; only vertical and horizontal steps are filled, diagonal steps
                    // add just the end point.
                    if (last.Y < y)
                    {
                        for (int i = last.Y + 1; i < y; ++i)
                            polyline.Add(new Point2D(x, i));
                    }
                    else
                    {
                        for (int i = y +1; i < last.Y; ++i)
                            polyline.Add(new Point2D(x, i));
                    }
                }
                else if (last.Y == y)
                {
                    // Horizontal step. Example: from (2,5) to (5,5) adds (3,5) and (4,5) before
                    // (5,5).
                    if (last.X < x) 
                    {
                        for (int i = last.X + 1; i < x; ++i)
                            polyline.Add(new Point2D(i, y));
                    }
                    else
                    {
                        for (int i = x + 1; i < last.X; ++i)
                            polyline.Add(new Point2D(i, y));
                    }
                }
            }

            polyline.Add(new Point2D(x, y));
       }

        /// <summary>
        /// Compares the two steps axis by axis: they count as one direction when each axis has the
        /// same sign in both steps, both zero, both positive or both negative.
        /// </summary>
        private static bool IsSameDirection(int dx1, int dx2, int dy1, int dy2)
        {
            // Different signs mean lines either go one way then the other way in the same dimension.
            if(dx1*dx2 < 0)
                return false;
            if(dy1*dy2 < 0)
                return false;

            // A zero on one side and a nonzero on the other means the path turns, for instance
            // from horizontal to diagonal.
            if (dx1 == 0 && dx2 != 0)
                return false;
            if (dx1 != 0 && dx2 == 0)
                return false;
            if (dy1 == 0 && dy2 != 0)
                return false;
            if (dy1 != 0 && dy2 == 0)
                return false;

            // same direction.
            return true;
        }
        /// <summary>
        /// No row lies above Bounds.Y1, so the top row returns Empty without a lookup.
        /// </summary>
        private static EnhancedScanlineItem GetUpperItem(EnhancedRegionMask regionMask, int currentX, EnhancedScanlineItem currentItem, int y, bool fromLeft)
        {
            if (y <= regionMask.Bounds.Y1)
                return EnhancedScanlineItem.Empty;

            var sl = regionMask.GetScanLineAt(y-1);
            return GetOverlappingItem(sl, currentX, currentItem, fromLeft);
        }

        private static EnhancedScanlineItem GetLowerItem(EnhancedRegionMask regionMask, int currentX, EnhancedScanlineItem currentItem, int y, bool fromLeft)
        {
            // Mirrors GetUpperItem: the bottom row Bounds.Y2 has nothing below it.
            if (y >= regionMask.Bounds.Y2)
                return EnhancedScanlineItem.Empty;

            var sl = regionMask.GetScanLineAt(y + 1);
            return GetOverlappingItem(sl, currentX, currentItem, fromLeft);
        }

        /// <summary>
        /// Searches the neighbouring row for a run touching a window one pixel wider than the
        /// current span. With fromLeft the window is currentX to X2 + 1 and items are scanned from
        /// the front; otherwise it is X1 - 1 to currentX, scanned from the back, and the first
        /// match wins. The extra pixel lets runs that meet only at a corner join one ring. Example:
        /// run 3..5 at x 3 with fromLeft reaches an upper run 6..8 through x 6.
        /// </summary>
        private static EnhancedScanlineItem GetOverlappingItem(EnhancedScanline scanline, int currentX, EnhancedScanlineItem currentItem, bool fromLeft)
        {
            if (fromLeft)
            {
                int x1 = currentX;
                int x2 = currentItem.X2 + 1;
                foreach(var item in scanline.Items)
                {
                    if (Overlaps(item, x1, x2))
                        return item;
                }
            }
            else
            {
                int x1 = currentItem.X1 - 1;
                int x2 = currentX;
                for (int i = scanline.Items.Length - 1; i >= 0; --i)
                {
                    var item = scanline.Items[i];
                    if (Overlaps(item, x1, x2))
                        return item;
                }
            }

            return EnhancedScanlineItem.Empty;
        }

        /// <summary>
        /// Both ranges are inclusive: they overlap unless one ends before the other starts, so
        /// touching ends such as 2..4 and 4..6 count.
        /// </summary>
        private static bool Overlaps(EnhancedScanlineItem item, int x1, int x2)
        {
            if (item.X2 < x1)
                return false;
            if (x2 < item.X1)
                return false;

            return true;
        }

        /// <summary>
        /// Mutable copy of the mask: one EnhancedScanline per row, indexed from Bounds.Y1, with
        /// every run starting at VisitedPart None.
        /// </summary>
        class EnhancedRegionMask
        {
            private EnhancedScanline[] m_scanlines;
            public Bounds2D Bounds { get; }
            public EnhancedRegionMask(RegionMask regionMask)
            {
                m_scanlines = regionMask.GetAllScanLines()
                    .Select(s =>
                         new EnhancedScanline {
                            Items = s.Items.Select(i =>
                                new EnhancedScanlineItem
                                {
                                    X1 = i.X1,
                                    X2 = i.X2,
                                    VisitedPart = VisitedPart.None
                                }).ToArray()
                        }).ToArray();

                Bounds = regionMask.Bounds;
            }

            public EnhancedScanline GetScanLineAt(int y)
            {
                // Rows outside the copied range return the shared Empty scanline, so lookups there
                // see no runs.
                int i = y - Bounds.Y1;
                if (i >= m_scanlines.Length || i < 0)
                    return EnhancedScanline.Empty;

                return m_scanlines[i];
            }
        }

        class EnhancedScanline
        {
            public EnhancedScanlineItem[] Items;
            /// <summary>
            /// Shared instance with no items; since it holds no runs, nothing in it is ever marked.
            /// </summary>
            public static readonly EnhancedScanline Empty = new EnhancedScanline{Items = new EnhancedScanlineItem[0]};
        }

        class EnhancedScanlineItem
        {
            public int X1;
            public int X2;
            public VisitedPart VisitedPart;
            /// <summary>
            /// Value GetOverlappingItem returns when nothing matches; its X2 lies below X1, and ==
            /// compares only extents.
            /// </summary>
            public static readonly EnhancedScanlineItem Empty = new EnhancedScanlineItem { X1 = 0, X2 = -1 };

            /// <summary>
            /// Records which end of the run a trace has passed: true for the left end, false for
            /// the right. Marks only accumulate, None to Left or Right and then to Both; Both has
            /// no case, so it stays as it is.
            /// </summary>
            public void MarkVisited(bool left)
            {
                switch (VisitedPart)
                {
                    case VisitedPart.None:
                        VisitedPart = left ? VisitedPart.Left : VisitedPart.Right; 
                        break;

                    case VisitedPart.Left:
                        VisitedPart = left ? VisitedPart.Left : VisitedPart.Both;
                        break;

                    case VisitedPart.Right:
                        VisitedPart = left ? VisitedPart.Both : VisitedPart.Right;
                        break;
                }
            }

            /// <summary>
            /// Equality is by extent only, ignoring VisitedPart and row, which is why the trace
            /// loops pair it with a Y check.
            /// </summary>
            public static bool operator ==(EnhancedScanlineItem left, EnhancedScanlineItem right)
            {
                return left.X1 == right.X1 && left.X2 == right.X2;
            }

            public static bool operator !=(EnhancedScanlineItem left, EnhancedScanlineItem right)
            {
                return left.X1 != right.X1 || left.X2 != right.X2;
            }


            public override bool Equals(object obj)
            {
                var other = obj as EnhancedScanlineItem;
                return !(other is null) && X1 == other.X1 && X2 == other.X2;
            }

            /// <summary>
            /// Hashes the same two fields Equals compares, so equal items hash alike.
            /// </summary>
            public override int GetHashCode()
            {
                var hashCode = -697803419;
                hashCode = hashCode * -1521134295 + X1.GetHashCode();
                hashCode = hashCode * -1521134295 + X2.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// UpLeft climbs left ends, UpRight walks a top edge rightward, DownRight descends right
        /// ends and DownLeft walks a bottom edge leftward; the Up pair queries the row above, the
        /// Down pair the row below.
        /// </summary>
        enum Direction
        {
            UpLeft,
            UpRight,
            DownLeft,
            DownRight
        }

        /// <summary>
        /// None: untouched, so an outer ring may start here; Right only: a hole may start at its
        /// left end; Both: both ends traced.
        /// </summary>
        enum VisitedPart
        {
            None,
            Left,
            Right,
            Both
        }

        /// <summary>
        /// Pairs a run with its row, since runs don't store their own Y.
        /// </summary>
        class YScanlineItem
        {
            public int Y;
            public EnhancedScanlineItem Item;
        } 
    }
}
