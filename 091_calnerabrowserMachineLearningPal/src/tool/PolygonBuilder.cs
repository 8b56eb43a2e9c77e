/*
 * Builds one polygon outline from a region mask by walking the first run of each scanline: right
 * ends from top to bottom, then left ends from bottom to top. For rows 3 to 5 with runs [2,6],
 * [1,7] and [3,5], the contour is (6,3), (7,4), (5,5), (3,5), (1,4), (2,3).
 */
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using System.Collections.Generic;

namespace calnera.browser.MachineLearningPalette.tool
{
    public class PolygonBuilder
    {
        public static Polygon CreatePolygon(RegionMask regionMask)
        {
            // Scanline i is taken as row Bounds.Y1 + i. The mask needs at least one scanline, and
            // each scanline needs at least one item.
            Scanline[] scanlines = regionMask.GetAllScanLines();
            int y = regionMask.Bounds.Y1;
            List<Point2D> point2Ds = new List<Point2D>();
            for (int i = 0; i < scanlines.Length; i++)
            {
                ScanlineItem scanlineItem = scanlines[i].Items[0];
                point2Ds.Add(new Point2D(scanlineItem.X2, y + i));
            }
            ScanlineItem scanlineItem2 = scanlines[scanlines.Length - 1].Items[0];
            // The bottom row's left end is added only when it differs from its right end, so no
            // point is repeated there.
            if (scanlineItem2.X1 != scanlineItem2.X2)
            {
                point2Ds.Add(new Point2D(scanlineItem2.X1, y + scanlines.Length - 1));
            }
            for (int j = scanlines.Length - 2; j >= 0; j--)
            {
                ScanlineItem scanlineItem3 = scanlines[j].Items[0];
                point2Ds.Add(new Point2D(scanlineItem3.X1, y + j));
            }
            return new Polygon { Contour = point2Ds };
        }
    }
}
