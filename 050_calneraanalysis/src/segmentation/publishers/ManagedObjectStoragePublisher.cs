/*
 * Writes segmented objects into object storage and, at the end of each frame, announces the ids it
 * wrote. BeginFrame creates a fresh id set. Process updates the storage with every object whose id
 * is nonzero, tagging them with OverrideObjectTag or else the storage extent's first tag, and
 * records their ids. FinishFrame raises one objects-added notification for the frame and clears
 * the set, so Process needs BeginFrame first.
 */
using System.Collections.Generic;
using System.Linq;
using calnera.analysis.core;
using calnera.objectstore;
using calnera.analysis;
using calnera.ImageAbstraction;

namespace calnera.analysis.segmentation.publishers
{
	public class ManagedObjectStoragePublisher : ObjectPublisher
	{
		private ISet<long> m_publishedIds;
		public ObjectTagIdentifier OverrideObjectTag;

		public override void BeginFrame(ObjectStorage storage, int frame, IProgressMonitor monitor)
		{
			base.BeginFrame(storage, frame, monitor);
			this.m_publishedIds = new HashSet<long>();
		}

		public override OperationResult Process(IList<StorageObject> objects, IList<StorageObject> filteredObjects, ObjectStorage objectStorage, IProgressMonitor monitor)
		{
			if (objects.Count == 0)
				return OperationResult.Ok();

			ObjectTagIdentifier objectTagId = this.OverrideObjectTag ?? objectStorage.Extent.ObjectTags.First();

			objectStorage.Update(objects.Where(obj => obj.Id != 0).ToArray(), objectTagId, false, monitor);
			monitor.Done();

			// The lock serializes additions to the shared set when Process runs concurrently
			// within a frame. Only nonzero ids are recorded, the same objects that were passed to
			// Update.
			lock (this.m_publishedIds)
			{
				foreach (StorageObject segmentationMask in objects)
				{
					if (segmentationMask.Id != 0)
					{
						this.m_publishedIds.Add(segmentationMask.Id);
					}
				}
			}

			if (monitor.IsCanceled)
				return OperationResult.Canceled();

			return OperationResult.Ok();
		}

		public override void FinishFrame(ObjectStorage storage, int frame, IProgressMonitor monitor)
		{
			base.FinishFrame(storage, frame, monitor);

			if (this.m_publishedIds.Count > 0)
			{
				AnalysisCore.Site.RaiseObjectsAdded(storage.Document, this.m_publishedIds.ToArray(), true, frame);
			}
			// The notification is raised only when the frame recorded at least one id; after that
			// the set is dropped until the next BeginFrame.
			this.m_publishedIds = null;
		}
	}
}
