/*
 * Fills the planes between an object's stored geometries, as a GeometriesMerger variant. A plane
 * that has geometry returns its own masks; any other plane gets a mask interpolated from the
 * nearest stored planes below and above. Interpolated masks are optionally hole-filled and split
 * into connected pieces. Union masks of source planes are cached under a lock, so each neighbour
 * is built once. After merging, 3D results that touch no plane with stored geometry are dropped.
 */
using calnera.ImageAbstraction;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace calnera.objectstore.commands.convert
{
    public class GeometriesInterpolator : GeometriesMerger
    {
        private bool m_fillInclusions;

        public GeometriesInterpolator(IDictionary<int, ICollection<Geometry>> geometries, bool fillInclusions)
            : base(geometries)
        {
            m_fillInclusions = fillInclusions;
            m_bufferedRegionMasks = new Dictionary<int, RegionMask>();
        }

        protected override string TaskLabel => "Interpolating planes";

        public bool RunInterpolation(IProgressMonitor monitor)
        {
            return ProcessPlaneGeometries(monitor);
        }

        internal override RegionMask[] ExtractPlaneGeometry(int z, System.Threading.CancellationToken token)
        {
            ICollection<Geometry> geometries;

            return m_geometries.TryGetValue(z, out geometries)
                ? geometries.Select(geom => geom.GetRegionMask()).ToArray()
                : InterpolatePlane(z, token);
        }

        internal override void PostProcessMergedGeometry(MergedGeometryList mergedGeometryList)
        {
            mergedGeometryList.Filter(RegionMaskIsValid );
        }

        private object m_bufferLock = new object();
        private Dictionary<int, RegionMask> m_bufferedRegionMasks;

        /// <summary>
        /// Returns nothing for z outside m_z1..m_z2. The search walks outward to the nearest stored
        /// planes: with stored planes 3 and 7 and z = 4, min is 3, max is 7 and the factor is 0.25.
        /// </summary>
        public RegionMask[] InterpolatePlane(int z, CancellationToken token)
        {
            if (z < m_z1 || z > m_z2)
            {
                return new RegionMask[0];
            }

            ICollection<Geometry> previous = null;
            ICollection<Geometry> next = null;
            var min = z;
            var max = z;
            while (previous == null)
            {
                m_geometries.TryGetValue(--min, out previous);
            }
            while (next == null)
            {
                m_geometries.TryGetValue(++max, out next);
            }

            if (token.IsCancellationRequested) return new RegionMask[0];

            RegionMask roiFrom, roiTo;

            // The cache is shared across calls and guarded by m_bufferLock, so a neighbour's union
            // is built at most once.
            lock (m_bufferLock)
            {
                if (!m_bufferedRegionMasks.TryGetValue(min, out roiFrom))
                {
                    roiFrom = ToRegionMask(previous);
                    m_bufferedRegionMasks[min] = roiFrom;
                }
                if (token.IsCancellationRequested) return new RegionMask[0];

                if (!m_bufferedRegionMasks.TryGetValue(max, out roiTo))
                {
                    roiTo = ToRegionMask(next);
                    m_bufferedRegionMasks[max] = roiTo;
                }
                if (token.IsCancellationRequested) return new RegionMask[0];
            }

            double factor = (double) (z - min) / (max - min);

            var interpolatedRegionMask = RegionMaskInterpolator.Interpolate(roiFrom, roiTo, factor);

            if (interpolatedRegionMask == null || token.IsCancellationRequested) return new RegionMask[0];

            if (m_fillInclusions)
            {
                interpolatedRegionMask = RegionMaskOperations.FillInclusions(interpolatedRegionMask, default(long?), default(long?));
                if (token.IsCancellationRequested) return new RegionMask[0];
            }

            // Splits the interpolated mask into connected components, so separate pieces become
            // separate masks.
            return RegionMaskOperations.ExtractConnectedComponents(interpolatedRegionMask, true);
        }

        /// <summary>
        /// Unions the masks of all geometries into one, starting from an empty mask.
        /// </summary>
        private RegionMask ToRegionMask(ICollection<Geometry> geometries)
        {
            RegionMask roi = RegionMask.Empty;
            foreach (var grndGeometry in geometries)
            {
                roi = RegionMaskOperations.Union(roi, grndGeometry.GetRegionMask());
            }

            return roi;
        }

        /// <summary>
        /// True when any plane from Z1 to Z2 has stored geometry, so results made only of
        /// interpolated planes are filtered out.
        /// </summary>
        private bool RegionMaskIsValid(RegionMask3D mask)
        {
            for (int z = mask.Z1; z <= mask.Z2; z++)
            {
                if (m_geometries.ContainsKey(z))
                    return true;
            }
            return false;
        }
    }
}
