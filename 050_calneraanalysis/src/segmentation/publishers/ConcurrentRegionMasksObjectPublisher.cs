/*
 * Collects the region masks of published objects into thread-safe queues, one for accepted objects
 * and one for filtered ones, so several workers can call Process at once within a frame.
 * BeginFrame must run first to create the queues. Clear drops them, and the properties then return
 * null until the next BeginFrame.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using calnera.analysis.core;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.regionmask;

namespace calnera.analysis.segmentation.publishers
{
    public class ConcurrentRegionMasksObjectPublisher : RegionMasksObjectPublisher
    {
        private ConcurrentQueue<RegionMask3D> m_regionMasks;
        private ConcurrentQueue<RegionMask3D> m_filteredRegionMasks;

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
            m_regionMasks = new ConcurrentQueue<RegionMask3D>();
            m_filteredRegionMasks = new ConcurrentQueue<RegionMask3D>();
        }

        public override OperationResult Process(IList<StorageObject> objects,
            IList<StorageObject> filteredObjects,
            ObjectStorage objectStorage, IProgressMonitor monitor)
        {
            // On cancellation the method returns at once. Masks already enqueued stay in the
            // queue, and the filtered list is not processed at all.
            foreach (var obj in objects)
            {
                if (monitor.IsCanceled)
                {
                    return OperationResult.Canceled();
                }
                var regionMask = obj.GetRegionMask();
                m_regionMasks.Enqueue(regionMask);
            }

            foreach (var obj in filteredObjects)
            {
                if (monitor.IsCanceled)
                {
                    return OperationResult.Canceled();
                }
                var regionMask = obj.GetRegionMask();
                m_filteredRegionMasks.Enqueue(regionMask);
            }

            // Done is reached only when both loops finish without cancellation.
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
