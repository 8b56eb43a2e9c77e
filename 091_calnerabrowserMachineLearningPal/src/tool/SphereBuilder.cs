/*
 * Fits a sphere into a rectangle centred on plane z. Its radius is the smaller half-side of the
 * rectangle in physical units, converted to a whole number of z planes above and below. Two
 * ellipse masks, one in the XZ plane and one in YZ, hold the sphere's side outlines.
 * GetPlaneBounds reads the x and y extent at one plane from them.
 */
using System;
using System.Drawing;
using calnera.ImageAbstraction;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;

namespace calnera.browser.MachineLearningPalette.tool
{
    internal class SphereBuilder
    {
        private RegionMask m_regionMaskXZ;
        private RegionMask m_regionMaskYZ;
        private int m_roundedZ;

        public SphereBuilder(Rectangle rect, int z, PixelSize pixelSize)
        {
            var radiusXUm = (double)rect.Width * pixelSize.X * 0.5;
            var radiusYUm = (double)rect.Height * pixelSize.Y * 0.5;
            var radiusUm = Math.Min(radiusXUm, radiusYUm);
            // For example, a 20×30 rectangle with pixel size 0.5 in x and y and 2 in z gives radii
            // 5 and 7.5, so the radius is 5. Ceiling(2.5) = 3 planes then lie on each side.
            m_roundedZ = (int)Math.Ceiling(radiusUm / pixelSize.Z);

            var bounds = new GeometryBounds();
            bounds.X1 = rect.X;
            bounds.X2 = rect.Right;
            bounds.Y1 = rect.Y;
            bounds.Y2 = rect.Bottom;
            bounds.Z1 = z - m_roundedZ;
            bounds.Z2 = z + m_roundedZ;

            var bX = new Bounds2D(bounds.X1, bounds.Z1, bounds.X2, bounds.Z2);
            var bY = new Bounds2D(bounds.Y1, bounds.Z1, bounds.Y2, bounds.Z2);

            m_regionMaskXZ = EllipseRegionMaskBuilder.GetRegionMask(bX, 0);
            m_regionMaskYZ = EllipseRegionMaskBuilder.GetRegionMask(bY, 0);
        }

        public int RadiusZ => m_roundedZ;
        public Bounds2D GetPlaneBounds(int z)
        {
            // Only the first run of each scanline is read: XZ gives the x extent and YZ gives the
            // y extent.
            var itemX = m_regionMaskXZ.GetScanLineAt(z).Items[0];
            var itemY = m_regionMaskYZ.GetScanLineAt(z).Items[0];

            return new Bounds2D { X1 = itemX.X1, X2 = itemX.X2, Y1 = itemY.X1, Y2 = itemY.X2 };
        }
    }
}
