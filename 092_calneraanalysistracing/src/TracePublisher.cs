/*
 * Publishes trace objects into an object storage one frame at a time. BeginFrame starts a fresh
 * set of ids, Process adds each batch under an object tag and records the non-zero ids, and
 * FinishFrame raises one objects-added notification for the frame and then drops the set. Process
 * therefore depends on BeginFrame having run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using calnera.analysis.core;
using calnera.ImageAbstraction;
using calnera.objectstore.geometry;
using calnera.browser.preferences;
using calnera.analysis.segmentation.publishers;
using calnera.objectstore;

namespace calnera.analysis.tracing;

public class TracePublisher : ObjectPublisher, ITracePublisher
{
    private ISet<long> m_publishedIds;
    /// <summary>
    /// When null, Process stores objects under the first object tag of the storage extent.
    /// </summary>
    public ObjectTagIdentifier OverrideObjectTag = null;

    public override void BeginFrame(ObjectStorage storage, int frame, IProgressMonitor monitor)
    {
        base.BeginFrame(storage, frame, monitor);
        m_publishedIds = new HashSet<long>();
    }

    public override OperationResult Process(IList<StorageObject> objects, IList<StorageObject> filteredObjects, ObjectStorage objectStorage, IProgressMonitor monitor)
    {
        if (objects.Count == 0) return OperationResult.Ok();

        monitor.BeginTask("Publish objects", objects.Count);

        if (monitor.IsCanceled)
        {
            return OperationResult.Canceled();
        }

        var objectTag = OverrideObjectTag ?? objectStorage.Extent.ObjectTags.First();

        objectStorage.Add(objects, objectTag, false, new SubProgressMonitor(monitor, objects.Count));
        monitor.Done();
        // The lock serializes updates to the shared id set when Process is called from more than
        // one thread.
        lock (m_publishedIds)
        {
            foreach (var obj in objects)
            {
                // Objects whose id is 0 are still stored but are left out of the frame's
                // notification.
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
        // No event is raised for a frame in which nothing with a non-zero id was published.
        if (m_publishedIds.Count > 0)
        {
            AnalysisCore.Site.RaiseObjectsAdded(storage.Document, m_publishedIds.ToArray(), true, frame);
        }
        m_publishedIds = null;
    }
}
