/*
 * Turns a region mask into an outline. It walks the right ends of the rows from top to bottom,
 * then the left ends from bottom to top, using only the first span of each row.
 */
using System.Collections.Generic;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;

namespace calnera.objectstoreui.tools
{
    public class PolygonBuilder
    {
        public static Polygon CreatePolygon(RegionMask regionMask)
        {
            var allScanlines = regionMask.GetAllScanLines();
            var offsetY = regionMask.Bounds.Y1;

            List<Point2D> points = new List<Point2D>();

            for (int i = 0; i < allScanlines.Length; i++)
            {
                var item = allScanlines[i].Items[0];
                points.Add(new Point2D(item.X2, offsetY + i));
            }

            ScanlineItem lastItem = allScanlines[allScanlines.Length - 1].Items[0];
            // This is skipped for a one-pixel last row so X2 is not repeated; rows [2,5] and [1,6]
            // starting at Y 10 give (5,10), (6,11), (1,11), (2,10).
            if (lastItem.X1 != lastItem.X2)
                points.Add(new Point2D(lastItem.X1, offsetY + allScanlines.Length - 1));

            for (int i = allScanlines.Length - 2; i >= 0; i--)
            {
                var item = allScanlines[i].Items[0];
                points.Add(new Point2D(item.X1, offsetY + i));
            }

            return new Polygon() { Contour = points };
        }
    }
}
