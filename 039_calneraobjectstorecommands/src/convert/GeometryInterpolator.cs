/*
 * Interpolates between two geometries: given t, Evaluate returns a region-mask geometry that
 * blends the source and target shapes and places it on a plane between the two. Create always
 * builds the region-mask variant, whatever the geometry types are. IsGeometrySupported lists the
 * geometry type ids this is accepted for.
 */
using System;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;

namespace calnera.objectstore.commands.convert
{
    internal abstract class GeometryInterpolator
    {
        protected Geometry m_source;
        protected Geometry m_target;

        public Geometry Source => m_source;

        public Geometry Target => m_target;

        public static GeometryInterpolator Create(Geometry source, Geometry target)
        {
            // The fields are set through an object initializer, which works because the derived
            // class is nested in the same hierarchy and the fields are protected.
            return new RegionMaskGeometryInterpolator { m_source = source, m_target = target };
        }

        public static bool IsGeometrySupported(Geometry geometry)
        {
            switch (geometry.NumericTypeId)
            {
                case GeometryTypeId.Undefined:
                case GeometryTypeId.RegionMask:
                case GeometryTypeId.RegionMask3D:
                case GeometryTypeId.TrackLinkGeometry:
                case GeometryTypeId.TraceLinkGeometry:
                    return true;
            }

            return false;
        }

        public abstract calnera.objectstore.geometry.Geometry Evaluate(double t);

        /// <summary>
        /// Cubic ease curve with 0 mapping to 0 and 1 to 1; at t = 0.5 it gives 0.25 * 2 = 0.5.
        /// </summary>
        protected static double Smooth(double t)
        {
            return t * t * (3 - 2 * t);
        }
        
        /// <summary>
        /// Quintic ease curve with the same end points; at t = 0.5 it gives 0.125 * (0.5 * -12 +
        /// 10) = 0.5.
        /// </summary>
        protected static double Smoother(double t) {
            return t * t * t * (t * (t * 6 - 15) + 10);
        }
    }

    internal class RegionMaskGeometryInterpolator : GeometryInterpolator
    {
        public override calnera.objectstore.geometry.Geometry Evaluate(double t)
        {
            var source = m_source.GetRegionMask();
            var target = m_target.GetRegionMask();
            // The plane is a linear blend of the two first planes, rounded to an integer; with
            // source Z1 = 4, target Z1 = 8 and t = 0.25 it is round(3 + 2) = 5.
            return new RegionMaskGeometry(RegionMaskInterpolator.Interpolate(source, target, t),
                (int)Math.Round(m_source.Bounds.Z1 * (1 - t) + m_target.Bounds.Z1 * t));
        }
    }
}
