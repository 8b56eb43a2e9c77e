using System;
using System.Linq;
using calnera.objectstore.geometry;

namespace calnera.objectstore.regionmask
{
    /// <summary>
    /// Provides extensonion methods for the construction of <see cref="RegionMask"/>s from <see cref="geometry.Geometry"/> objects.
    /// </summary>
    public static class RegionMaskExtensions
    {
        /// <summary>
        /// Returns a <see cref="RegionMask"/> that represents the geometry.
        /// </summary>
        public static RegionMask GetRegionMask(this geometry.Geometry geometry)
        {
            // The numeric type ids select the geometry type to cast to; 3 and 9 both become
            // polygons, and any other id falls back to its bounding rectangle.
            switch (geometry.NumericTypeId)
            {
                case 5:
                    return ((RectangleGeometry)geometry).GetRegionMask();
                case 4:
                    return ((EllipseGeometry)geometry).GetRegionMask();
                case 3:
                case 9:
                    return ((PolygonGeometry)geometry).GetRegionMask();
                case 7:
                    return ((RegionMaskGeometry)geometry).RegionMask;
                default:
                    return new RectangleRegionMask(geometry.Bounds.Bounds2D);
            }
        }

        /// <summary>
        /// Return the RegionMask of the geometry.
        /// </summary>
        public static RegionMask GetRegionMask(this geometry.PolygonGeometry geometry)
        {
            PolygonRegionMaskBuilder builder = new PolygonRegionMaskBuilder();
            return builder.GetRegionMask(geometry);
        }

        /// <summary>
        /// Return the RegionMask of the geometry.
        /// </summary>
        public static RegionMask GetRegionMask(this geometry.EllipseGeometry geometry)
        {
            return EllipseRegionMaskBuilder.GetRegionMask(geometry.EllipseBounds, geometry.Rotation);
        }

        /// <summary>
        /// Return the RegionMask of the geometry.
        /// </summary>
        public static RegionMask GetRegionMask(this geometry.RectangleGeometry geometry)
        {
            return RectangleRegionMaskBuilder.GetRegionMask(geometry.RectangleBounds, geometry.Rotation);
        }

        /// <summary>
        /// Return a new RegionMask which is trimmed to non empty scanlines in Y direction.
        /// </summary>
        public static RegionMask TrimY(this RegionMask mask)
        {
            // return empty mask if original mask is empty or contains empty scanlines only
            if (mask.IsEmpty || mask.GetAllScanLines().All(scanline => scanline.IsEmpty()))
                return RegionMask.Empty;

            // Only Y is trimmed here; X keeps the original bounds even if the remaining rows are
            // narrower.
            int x1 = mask.Bounds.X1, x2 = mask.Bounds.X2;
            int y1 = mask.Bounds.Y1, y2 = mask.Bounds.Y2;

            // trim empty scanlines at the Y start and end
            while (y1 <= y2 && mask.GetScanLineAt(y1).IsEmpty()) y1++;
            while (y1 <= y2 && mask.GetScanLineAt(y2).IsEmpty()) y2--;

            // The check above already ruled out an all-empty mask, so this is only a guard.
            if (y1 > y2) return RegionMask.Empty;
            
            var scanLines = mask.GetAllScanLines();
            // When nothing was trimmed, the original row array is passed on without copying.
            if(!(y1 == mask.Bounds.Y1 && y2 == mask.Bounds.Y2))
                scanLines = scanLines.Skip(y1 - mask.Bounds.Y1).Take(y2-y1+1).ToArray();

            return new RegionMask(new geometry.Bounds2D(x1, y1, x2, y2), scanLines);
        }

        /// <summary>
        /// Return a new RegionMask which is trimmed to non empty scanlines in the first run and to non empty items in the second run.
        /// </summary>
        public static RegionMask Trim(this RegionMask mask)
        {
            // return empty mask if original mask is empty or contains empty scanlines only
            if (mask.IsEmpty || mask.GetAllScanLines().All(scanline => scanline.IsEmpty()))
                return RegionMask.Empty;

            // Unlike TrimY, this also tightens X to the outer run ends of the non-empty rows.
            int x1 = int.MaxValue, x2 = int.MinValue;
            int y1 = int.MaxValue, y2 = int.MinValue;
            Scanline[] scanLines;

            // trim empty scanlines
            for (int y = mask.Bounds.Y1; y <= mask.Bounds.Y2; y++)
            {
                var scanline = mask.GetScanLineAt(y);
                if (!scanline.IsEmpty())
                {
                    y1 = Math.Min(y1, y);
                    y2 = Math.Max(y2, y);
                    // The row's X1 and X2 are taken as its leftmost and rightmost covered pixels.
                    x1 = Math.Min(x1, scanline.X1);
                    x2 = Math.Max(x2, scanline.X2);
                }
            }

            if (y1 > y2)
                return RegionMask.Empty;

            scanLines = mask.GetAllScanLines();
            if (!(y1 == mask.Bounds.Y1 && y2 == mask.Bounds.Y2))
                scanLines = scanLines.Skip(y1 - mask.Bounds.Y1).Take(y2 - y1 + 1).ToArray();

            return new RegionMask(new geometry.Bounds2D(x1, y1, x2, y2), scanLines);
        }
    }
}
