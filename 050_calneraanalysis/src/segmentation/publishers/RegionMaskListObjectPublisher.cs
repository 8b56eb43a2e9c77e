/*
 * Collects the region masks of accepted and filtered objects into plain lists for one frame.
 * Unlike the queue-based variant, List offers no synchronization, so Process calls must not
 * overlap. BeginFrame creates the lists, and Clear sets them to null.
 */
using System.Collections.Generic;
using calnera.analysis.core;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.regionmask;

namespace calnera.analysis.segmentation.publishers
{
    public class RegionMaskListObjectPublisher : RegionMasksObjectPublisher
    {
        private List<RegionMask3D> m_regionMasks;
        private List<RegionMask3D> m_filteredRegionMasks;

        public override IEnumerable<RegionMask3D> RegionMasks
        {
            get { return m_regionMasks; }
        }

        public override IEnumerable<RegionMask3D> FilteredRegionMasks
        {
            get { return m_filteredRegionMasks; }
        }

        public override void BeginFrame(ObjectStorage storage, int frame, IProgressMonitor monitor)
        {
            base.BeginFrame(storage, frame, monitor);
            m_regionMasks = new List<RegionMask3D>();
            m_filteredRegionMasks = new List<RegionMask3D>();
        }

        public override OperationResult Process(IList<StorageObject> objects,
            IList<StorageObject> filteredObjects,
            ObjectStorage objectStorage, IProgressMonitor monitor)
        {
            // On cancellation the method returns at once, keeping the masks added so far.
            foreach (var obj in objects)
            {
                if (monitor.IsCanceled)
                {
                    return OperationResult.Canceled();
                }
                var regionMask = obj.GetRegionMask();
                m_regionMasks.Add(regionMask);
            }

            foreach (var obj in filteredObjects)
            {
                if (monitor.IsCanceled)
                {
                    return OperationResult.Canceled();
                }
                var regionMask = obj.GetRegionMask();
                m_filteredRegionMasks.Add(regionMask);
            }

            monitor.Done();

            return OperationResult.Ok();
        }

        public override void Clear()
        {
            m_regionMasks = null;
            m_filteredRegionMasks = null;
        }
    }
}
