/*
 * Rasterizes an integer segment into a RegionMask over its bounding box, with one single-span
 * Scanline per row. Vertical and horizontal segments are built directly. Other segments use
 * Bresenham: RunVertical when the segment is at least as tall as it is wide, otherwise
 * RunHorizontal, whose first and last X per row become the span.
 */
using System;
using System.Linq;
using calnera.objectstore.geometry;

namespace calnera.objectstore.regionmask
{
    public class LineRegionMaskBuilder
    {
        public static RegionMask GetRegionMask(Point2D p1, Point2D p2)
        {
            int bx1 = Math.Min(p1.X, p2.X);
            int bx2 = Math.Max(p1.X, p2.X);
            int by1 = Math.Min(p1.Y, p2.Y);
            int by2 = Math.Max(p1.Y, p2.Y);
            var bounds = new Bounds2D(bx1, by1, bx2, by2);

            int dx = p1.X - p2.X;
            int dy = p1.Y - p2.Y;


            Scanline[] scanlines;
            if (dx == 0)
            {
                // The same one-pixel span at the shared X is repeated for bounds.SizeY rows.
                scanlines = Enumerable.Repeat(new Scanline(
                                new ScanlineItem
                                {
                                    X1 = bx1,
                                    X2 = bx1
                                }), bounds.SizeY).ToArray();
            }
            else if (dy == 0)
            {
                scanlines = new Scanline[] {
                                    new Scanline(
                                        new ScanlineItem
                                                    {
                                                        X1 = bx1,
                                                        X2 = bx2
                                                    })
                                    };
            }
            else if (Math.Abs(dy) >= Math.Abs(dx))
            {
                scanlines = Bresenham.RunVertical(p1, p2).Select(x => new Scanline(new ScanlineItem { X1 = x, X2 = x })).ToArray();
            }
            else
            {
                scanlines = Bresenham.RunHorizontal(p1, p2).Select(item => new Scanline(new ScanlineItem { X1 = item.First, X2 = item.Last })).ToArray();
            }

            return new RegionMask(bounds, scanlines);
        }
    }
}
