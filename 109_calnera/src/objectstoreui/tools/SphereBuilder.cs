/*
 * Fits a sphere to a 2D rectangle using two ellipse masks, one across X and Z and one across Y and
 * Z. For any slice z, it answers with the sphere's X and Y extent in that slice.
 */
using System;
using System.Drawing;
using calnera.ImageAbstraction;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;

namespace calnera.objectstoreui.tools
{
    public class SphereBuilder
    {
        RegionMask m_regionMaskXZ;
        RegionMask m_regionMaskYZ;
        private int m_roundedZ;

        public SphereBuilder(Rectangle rect, int z, PixelSize pixelSize)
        {
            double radiusX = rect.Width * pixelSize.X * 0.5;
            double radiusY = rect.Height * pixelSize.Y * 0.5;

            double radius = Math.Min(radiusX, radiusY);

            // The radius is half the shorter side in physical units, converted to slices. For
            // example, a 20×30 rectangle with pixel size 0.5×0.5×2 gives radius 5 and RadiusZ =
            // ceil(2.5) = 3, spanning z-3 to z+3.
            m_roundedZ = (int) Math.Ceiling(radius / pixelSize.Z);

            GeometryBounds gBoundsXZ = new GeometryBounds();
            gBoundsXZ.X1 = rect.X;
            gBoundsXZ.X2 = rect.Right;
            gBoundsXZ.Z1 = z - m_roundedZ;
            gBoundsXZ.Z2 = z + m_roundedZ;

            gBoundsXZ.Y1 = rect.Y;
            gBoundsXZ.Y2 = rect.Bottom;

            GeometryBounds gBoundsYZ = new GeometryBounds();
            gBoundsYZ.Y1 = rect.Y;
            gBoundsYZ.Y2 = rect.Bottom;
            gBoundsYZ.Z1 = z - m_roundedZ;
            gBoundsYZ.Z2 = z + m_roundedZ;

            Bounds2D boundsXZ = new Bounds2D(gBoundsXZ.X1, gBoundsXZ.Z1, gBoundsXZ.X2, gBoundsXZ.Z2);
            Bounds2D boundsYZ = new Bounds2D(gBoundsYZ.Y1, gBoundsYZ.Z1, gBoundsYZ.Y2, gBoundsYZ.Z2);
            

            m_regionMaskXZ = EllipseRegionMaskBuilder.GetRegionMask(boundsXZ, 0.0);
            m_regionMaskYZ = EllipseRegionMaskBuilder.GetRegionMask(boundsYZ, 0.0);
        }

        public int RadiusZ
        {
            get { return m_roundedZ; }
        }

        public Bounds2D GetPlaneBounds(int z)
        {
            // The masks' rows run along Z, so row z gives the X span from the XZ mask and the Y
            // span from the YZ mask; only each row's first span is read.
            ScanlineItem scanlineXZ = m_regionMaskXZ.GetScanLineAt(z).Items[0];
            ScanlineItem scanlineYZ = m_regionMaskYZ.GetScanLineAt(z).Items[0];

            return new Bounds2D()
            {
                X1 = scanlineXZ.X1,
                X2 = scanlineXZ.X2,
                Y1 = scanlineYZ.X1,
                Y2 = scanlineYZ.X2
            };
        }
    }
}
