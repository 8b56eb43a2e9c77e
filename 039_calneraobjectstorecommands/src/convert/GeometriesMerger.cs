/*
 * Merges per-plane 2D geometries into 3D region masks, where a mask joins with any existing 3D
 * mask that overlaps it on the plane directly below. The constructor takes geometries keyed by
 * plane and records the lowest and highest plane. ProcessPlaneGeometries first turns each plane in
 * that range into region masks in parallel. It then feeds them to a MergedGeometryList one plane
 * at a time, in ascending order, and calls PostProcessMergedGeometry last. The result is read from
 * MergedGeometries, and subclasses can override the label, the extraction and the post-processing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using calnera.ImageAbstraction;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;

namespace calnera.objectstore.commands.convert
{
    public class GeometriesMerger
    {
        public GeometriesMerger(IDictionary<int, ICollection<Geometry>> geometries)
        {
            m_geometries = geometries ?? new Dictionary<int, ICollection<Geometry>>();
            m_mergedGeometryList = new MergedGeometryList();

            // Starting from the extreme values means an empty dictionary leaves m_z2 below m_z1,
            // which ProcessPlaneGeometries treats as "nothing to merge".
            m_z1 = int.MaxValue;
            m_z2 = int.MinValue;

            foreach (var k in m_geometries.Keys)
            {
                m_z1 = Math.Min(m_z1, k);
                m_z2 = Math.Max(m_z2, k);
            }
        }

        public ISet<RegionMask3D> MergedGeometries => m_mergedGeometryList.Geometries;

        protected IDictionary<int, ICollection<Geometry>> m_geometries;
        private MergedGeometryList m_mergedGeometryList;

        protected int m_z1;
        protected int m_z2;

        protected virtual string TaskLabel => "Merging planes";

        public bool ProcessPlaneGeometries(IProgressMonitor monitor)
        {
            if (m_z2 < m_z1)
            {
                return false;
            }

            // The range is inclusive, so keys 3..7 give 5 planes and a total of 25 progress units:
            // 4 per plane for extraction and 1 per plane for merging.
            var numberOfPlanes = m_z2 - m_z1 + 1;
            monitor.BeginTask(TaskLabel, numberOfPlanes * 5);

            var planeMasks = new RegionMask[numberOfPlanes][];

            // Each iteration writes only its own slot, so the array needs no locking; iterations
            // skipped by cancellation leave null slots, which is why cancellation is checked again
            // before the slots are read.
            Parallel.For(0, numberOfPlanes, (i) =>
            {
                if (monitor.IsCanceled)
                {
                    return;
                }

                var z = m_z1 + i;
                planeMasks[i] = ExtractPlaneGeometry(z, monitor.Token);

                monitor.Worked(4);
            });

            if (monitor.IsCanceled)
            {
                return false;
            }

            // A new list is created so that a second call does not add to the masks of an earlier
            // one.
            m_mergedGeometryList = new MergedGeometryList();

            var plane = m_z1;
            var idx = 0;

            // Planes must be added in ascending order, because MergedGeometryList.Add joins a mask
            // only with geometry found on the plane below it.
            while (plane <= m_z2)
            {
                if (monitor.IsCanceled)
                {
                    return false;
                }

                m_mergedGeometryList.Add(plane, planeMasks[idx]);
                monitor.Worked();

                plane++;
                idx++;
            }

            PostProcessMergedGeometry(m_mergedGeometryList);

            return true;
        }

        internal virtual RegionMask[] ExtractPlaneGeometry(int z, CancellationToken token)
        {
            if (m_geometries.TryGetValue(z, out var geometries))
            {
                return geometries
                    .Select(geom => geom.GetRegionMask())
                    .ToArray();
            }

            // A plane with no entry yields an empty array, so it still goes through the merge loop
            // but adds no masks.
            return new RegionMask[0];
        }

        internal virtual void PostProcessMergedGeometry(MergedGeometryList mergedGeometryList)
        {
        }
    }
}
