using System;
using System.Linq;
using System.Collections.Generic;
using calnera.objectstore.geometry;
using ConvexHull2D = calnera.objectstore.math.ConvexHull2D;

namespace calnera.objectstore.regionmask
{
    /// <summary>
    /// Calculates the convexhull of a <see cref="RegionMask"/>.
    /// </summary>
    public class RegionMaskToConvexHullBuilder
    {
        /// <summary>
        /// Returns the <see cref="ConvexHull2D"/> of a <see cref="RegionMask"/>.
        /// </summary>
        /// <param name="mask">The <see cref="RegionMask"/>.</param>
        /// <param name="outline">True if the hull shall follow the outer pixel edges of the region mask, false if the pixel positions shall be used.</param>
        /// <param name="pixelSize">The size of the pixel, PixelSize.X and PixelSize.Y of <see cref="Channel"/> (in meter). Indexing from left=0 top=1.</param>
        /// <returns>Returns a <see cref="ConvexHull2D"/> of the given <see cref="RegionMask"/> with the <paramref name="pixelSize"/> scalingFactor applied. When the mask is outlined the points are shifted by half a pixel before scaling.</returns>
        public static ConvexHull2D GetConvexHull(RegionMask mask, bool outline, double[] pixelSize)
        {
            // The pixel size is checked before the mask, so a null mask with a bad pixel size
            // still throws.
            if (pixelSize == null || pixelSize.Length < 2)
                throw new ArgumentException("pixelSize has to contain at least two entries");
            if (mask == null || mask.IsEmpty) return null;

            var upperCorners = new List<Point2D>();
            var lowerCorners = new List<Point2D>();

            // The right chain runs bottom to top along each row's right end; the left chain then
            // runs top to bottom, so joining the two lists gives one closed loop.
            for (int y = mask.Bounds.Y2; y >= mask.Bounds.Y1; y--)
            {
                var scanline = mask.GetScanLineAt(y);
                if (!scanline.IsEmpty())
                {
                    // In outline mode, x and y mark pixel edges, so the right edge is one past the
                    // last pixel and the lower edge is y + 1.
                    int x = scanline.X2 + (outline ? 1 : 0);
                    // Only run ends that stick out past the neighbouring row can be hull corners;
                    // this skips points hidden inside the outline.
                    var corners = RightCorners(mask, x, y);
                    if (corners != CornersToConsider.None)
                    {
                        if (outline)
                        {
                            if ((corners & CornersToConsider.Lower) == CornersToConsider.Lower)
                            {
                                while (upperCorners.Count >= 2 && Cross(upperCorners, x, y + 1)) upperCorners.RemoveAt(upperCorners.Count - 1);
                                upperCorners.Add(new Point2D(x, y + 1));
                            }
                        }
                        // In outline mode, the upper corner is only added when that side is
                        // exposed.
                        if (outline && (corners & CornersToConsider.Upper) != CornersToConsider.Upper)
                            continue;
                        while (upperCorners.Count >= 2 && Cross(upperCorners, x, y)) upperCorners.RemoveAt(upperCorners.Count - 1);
                        upperCorners.Add(new Point2D(x, y));
                    }
                }
            }

            for (int y = mask.Bounds.Y1; y <= mask.Bounds.Y2; y++)
            {
                var scanline = mask.GetScanLineAt(y);
                if (!scanline.IsEmpty())
                {
                    int x = scanline.X1;
                    var leftCorners = LeftCorners(mask, x, y);
                    if (leftCorners != CornersToConsider.None)
                    {
                        if (!outline || (leftCorners & CornersToConsider.Upper) == CornersToConsider.Upper)
                        {
                            while (lowerCorners.Count >= 2 && Cross(lowerCorners, x, y)) lowerCorners.RemoveAt(lowerCorners.Count - 1);
                            lowerCorners.Add(new Point2D(x, y));
                        }
                        if (outline)
                        {
                            if ((leftCorners & CornersToConsider.Lower) == CornersToConsider.Lower)
                            {
                                while (lowerCorners.Count >= 2 && Cross(lowerCorners, x, y + 1)) lowerCorners.RemoveAt(lowerCorners.Count - 1);
                                lowerCorners.Add(new Point2D(x, y + 1));
                            }
                        }
                    }
                }
            }

            // remove the last point from the second list if it is the same as the first, to prevent doubled entries in the hull
            if (upperCorners.FirstOrDefault() == lowerCorners.LastOrDefault())
                lowerCorners.RemoveAt(lowerCorners.Count - 1);

            if (upperCorners.LastOrDefault() == lowerCorners.FirstOrDefault())
                upperCorners.RemoveAt(upperCorners.Count - 1);

            if (outline)
                return new ConvexHull2D(
                    upperCorners.Concat(lowerCorners).Select((p) => new math.Point2D((p.X - 0.5) * pixelSize[0], (p.Y - 0.5) * pixelSize[1])).ToArray());
            else
                return new ConvexHull2D(
                    upperCorners.Concat(lowerCorners).Select((p) => new math.Point2D(p.X * pixelSize[0], p.Y * pixelSize[1])).ToArray());
        }

        /// <summary>
        /// Defines which corner(s) to consider when closing an upwards outline.
        /// </summary>
        [Flags]
        private enum CornersToConsider
        {
            None = 0,
            Upper = 1,
            Lower = 2
        }

        /// <summary>
        /// Returns the corner consideration which shall apply to the left outline end for the hull building. In case of outline building the corners are considered in outside direction as well.
        /// </summary>
        private static CornersToConsider LeftCorners(RegionMask mask, int x, int y)
        {
            var corners = CornersToConsider.None;
            // Outside the mask, rows are expected to read as empty, so the first and last rows
            // always count as exposed.
            if (mask.GetScanLineAt(y - 1).IsEmpty() || x < mask.GetScanLineAt(y - 1).X1)
                corners |= CornersToConsider.Upper;

            if (mask.GetScanLineAt(y + 1).IsEmpty() || x < mask.GetScanLineAt(y + 1).X1)
                corners |= CornersToConsider.Lower;
            return corners;
        }

        /// <summary>
        /// Returns the corner consideration which shall apply to the right outline end for the hull building. In case of outline building the corners are considered in outside direction as well.
        /// </summary>
        private static CornersToConsider RightCorners(RegionMask mask, int x, int y)
        {
            var corners = CornersToConsider.None;
            if (mask.GetScanLineAt(y - 1).IsEmpty() || mask.GetScanLineAt(y - 1).X2 < x)
                corners |= CornersToConsider.Upper;

            if (mask.GetScanLineAt(y + 1).IsEmpty() || mask.GetScanLineAt(y + 1).X2 < x)
                corners |= CornersToConsider.Lower;
            return corners;
        }

        private static bool Cross(List<Point2D> hull, int bx, int by)
        {
            var o = hull[hull.Count - 2];
            var a = hull[hull.Count - 1];
            // Monotone-chain test: a non-negative 2D cross product means the last point does not
            // make a strict turn, so it is dropped; collinear points are dropped too. The long
            // casts keep large coordinates from overflowing.
            return (a.X - o.X) * (long)(by - o.Y) - (a.Y - o.Y) * (long)(bx - o.X) >= 0;
        }
    }
}
