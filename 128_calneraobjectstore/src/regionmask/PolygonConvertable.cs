/*
 * Converts geometries to polygon arrays through extension methods that choose an
 * IPolygonConvertable by the geometry's NumericTypeId. Ids 3 and 9 go to PolygonConverter, 7 goes
 * to RegionMaskConverter and any other id goes to DefaultGeometryConverter. The outline flag and
 * the cancellation token are passed to the chosen converter. With outline set, a polygon is first
 * rasterized to a region mask and then traced back to polygons.
 */
using System.Collections.Generic;

namespace calnera.objectstore.regionmask
{
    public static class PolygonConvertable
    {
        /// <summary>
        /// Chosen when the static type is RegionMaskGeometry, which skips the type-id switch; here
        /// the token has no default.
        /// </summary>
        public static geometry.Polygon[] AsPolygons(this geometry.RegionMaskGeometry geometry, bool outline, System.Threading.CancellationToken monitor)
        { 
            return new RegionMaskConverter(geometry).ToPolygons(outline, monitor);
        }

        /// <summary>
        /// The default token is CancellationToken.None, which never cancels.
        /// </summary>
        public static geometry.Polygon[] AsPolygons(this geometry.Geometry geometry, bool outline, System.Threading.CancellationToken monitor = default)
        {
            switch (geometry.NumericTypeId)
            {
                case 3:
                case 9:
                    return new PolygonConverter((calnera.objectstore.geometry.PolygonGeometry)geometry).ToPolygons(outline, monitor);
                case 7:
                    return new RegionMaskConverter((calnera.objectstore.geometry.RegionMaskGeometry)geometry).ToPolygons(outline, monitor);
                default:
                    return new DefaultGeometryConverter(geometry).ToPolygons(outline, monitor);
            }
        }
    }

    class DefaultGeometryConverter : IPolygonConvertable
    {
        geometry.Geometry m_geometry;

        public DefaultGeometryConverter(geometry.Geometry geometry)
        {
            m_geometry = geometry;
        }

        public geometry.Polygon[] ToPolygons(bool outline, System.Threading.CancellationToken monitor)
        {
            geometry.GeometryBounds bounds = m_geometry.Bounds;

            geometry.Polygon poly = new geometry.Polygon();
            // With outline set, the far edges move out by one, so bounds X 0 to 4 give a contour
            // from X 0 to 5 that encloses the last pixel column and row.
            poly.Contour = new List<geometry.Point2D>
                {new geometry.Point2D(bounds.X1, bounds.Y1),
                            new geometry.Point2D(bounds.X2 + (outline ? 1 : 0), bounds.Y1),
                            new geometry.Point2D(bounds.X2 + (outline ? 1 : 0), bounds.Y2 + (outline ? 1 : 0)),
                            new geometry.Point2D(bounds.X1, bounds.Y2 + (outline ? 1 : 0))
                        };
            return new geometry.Polygon[] { poly };
        }
    }

    class PolygonConverter : IPolygonConvertable
    {
        geometry.PolygonGeometry m_polygon;

        internal PolygonConverter(geometry.PolygonGeometry polygonGeometry)
        {
            m_polygon = polygonGeometry;
        }

        public geometry.Polygon[] ToPolygons(bool outline, System.Threading.CancellationToken monitor)
        {
            if (outline)
            {
                // The polygon is rasterized into a region mask kept at the polygon's Z, then
                // converted back through the region-mask path with outline set.
                return new geometry.RegionMaskGeometry(RegionMaskExtensions.GetRegionMask(m_polygon), m_polygon.Z).AsPolygons(true, monitor);
            }
            else
            {
                // Without outline, the stored polygon is returned as it is.
                return new geometry.Polygon[] { m_polygon.Polygon };
            }
        }
    }

    class RegionMaskConverter : IPolygonConvertable
    {
        RegionMask m_regionMask;

        internal RegionMaskConverter(geometry.RegionMaskGeometry polygonGeometry)
        {
            m_regionMask = polygonGeometry.RegionMask;
        }

        public geometry.Polygon[] ToPolygons(bool outline, System.Threading.CancellationToken monitor)
        {
			return RegionMaskToPolygonBuilder.GetPolygons(m_regionMask, outline, monitor);
        }

    }

}
