/*
 * Writes segmented objects into the object storage and announces the added ids once per frame.
 * BeginFrame creates the id set, and each Process call adds objects under one object tag and
 * records their non-zero ids. FinishFrame raises a single objects-added notification for the frame
 * and discards the set. The calls must therefore come in that order, or the set is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using calnera.analysis.core;
using calnera.analysis.preferences;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;

namespace calnera.analysis.segmentation.publishers
{
    public class ObjectStoragePublisher : ObjectPublisher
    {
        ISet<long> m_publishedIds;

        #region Override ObjectPublisher

        public override void BeginFrame(ObjectStorage storage, int frame, IProgressMonitor monitor)
        {
            base.BeginFrame(storage, frame, monitor);
            m_publishedIds = new HashSet<long>();
            m_storage = storage;
        }

        public override OperationResult Process(IList<StorageObject> objects, IList<StorageObject> filteredObjects,
            ObjectStorage objectStorage, IProgressMonitor monitor)
        {
            // An empty batch returns before any progress task is started.
            if (objects.Count == 0)
            {
                return OperationResult.Ok();
            }

            // The planned work doubles when meshing applies, meaning the preference is on and the
            // cropped extent has more than one plane in Z.
            bool meshing = AnalysisPreferences.Get().MeshObjects && objectStorage.Extent.CroppedBounds.SizeZ > 1;
            int workSegments = 1 + (meshing ? 1 : 0);
            monitor.BeginTask("Publish objects", workSegments*objects.Count);
            if (monitor.IsCanceled)
            {
                return OperationResult.Canceled();
            }
            // An explicit override tag takes priority; otherwise the first object tag of the
            // storage extent is used.
            ObjectTagIdentifier tagIdentifier = OverrideObjectTag ?? objectStorage.Extent.ObjectTags.First();

            var sub = new SubProgressMonitor(monitor, objects.Count);
            objectStorage.Add(objects, tagIdentifier, false, sub);
            monitor.Done();

            // The id set is shared by all Process calls of the frame, so it is locked while ids
            // are added. Objects whose id is 0 are not recorded.
            lock (m_publishedIds)
            {
                foreach (var obj in objects)
                {
                    if (obj.Id != 0)
                    {
                        m_publishedIds.Add(obj.Id);
                    }
                }
            }

            if (monitor.IsCanceled)
            {
                return OperationResult.Canceled();
            }

            return OperationResult.Ok();
        }

        public override void FinishFrame(ObjectStorage storage, int frame, IProgressMonitor monitor)
        {
            base.FinishFrame(storage, frame, monitor);
            // No notification is raised for a frame that published nothing.
            if (m_publishedIds.Count > 0)
            {
                AnalysisCore.Site.RaiseObjectsAdded(storage.Document, m_publishedIds.ToArray(), true, frame);
            }
            m_publishedIds = null;
        }

        public ObjectTagIdentifier OverrideObjectTag;
        private ObjectStorage m_storage;

        #endregion
    }
}
