using calnera.analysis.core;
using calnera.analysis.impl;
using calnera.objectstore;
using calnera.objectstore.math;
using calnera.objectstore.regionmask;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;

namespace calnera.analysis.objectmodification.publishers
{
	/// <summary>
	/// Recognises original objects by their first corner and voxel count; two objects sharing both
	/// keep only the last id registered.
	/// </summary>
	internal class OriginalObjectIdentificationStorage
	{
		private ConcurrentDictionary<Point3D, ConcurrentDictionary<long, long>> m_objectInfo = new ConcurrentDictionary<Point3D, ConcurrentDictionary<long, long>>();

		public void Register(int x, int y, int z, long voxelCount, long id)
		{
			Point3D point3D = new Point3D(x, y, z);
			// Safe for concurrent callers; an existing entry with the same key is overwritten.
			m_objectInfo.GetOrAdd(point3D, (Point3D key) => new ConcurrentDictionary<long, long>())[voxelCount] = id;
		}

		public bool TryGetValue(int x, int y, int z, long voxelCount, out long originalId)
		{
			originalId = 0L;
			Point3D key = new Point3D(x, y, z);
			if (!m_objectInfo.TryGetValue(key, out ConcurrentDictionary<long, long> value))
			{
				return false;
			}
			return value.TryGetValue(voxelCount, out originalId);
		}
	}
	/// <summary>
	/// Objects that match a registered original are not added again; only their ids are collected
	/// for an update.
	/// </summary>
	public class ObjectStoragePublisher : ObjectPublisher
	{
		private ObjectStorage m_inputStorage;

		private ObjectStorage m_outputStorage;

		private ObjectStoragePagedHelper m_addPageHelper;

		private ObjectStoragePagedHelper m_updatePageHelper;

		private OriginalObjectIdentificationStorage m_originalObjectStorage = new OriginalObjectIdentificationStorage();

		private ConcurrentDictionary<long, long> m_originalObjectsToUpdate = new ConcurrentDictionary<long, long>();

		public bool CleanupGeometriesWhenPublished
		{
			set
			{
				// Ignored if no add helper has been set.
				if (m_addPageHelper != null)
				{
					m_addPageHelper.CleanupGeometriesWhenProcessed = value;
				}
			}
		}
		public ObjectStoragePublisher(ObjectStorage inputStorage, ObjectStorage outputStorage)
		{
			m_inputStorage = inputStorage;
			m_outputStorage = outputStorage;
		}

		public void Initialize()
		{
			// Added and updated objects go to the output's tag, within one object update that Finish
			// ends.
			var tag = m_outputStorage.Extent.ObjectTags.First();
			m_addPageHelper = new ObjectStoragePagedHelper(m_outputStorage.Add, tag);
			m_updatePageHelper = new ObjectStoragePagedHelper(m_outputStorage.Update, tag);
			AnalysisCore.Site.BeginObjectUpdate(m_outputStorage.Document, true);
		}

		public void RegisterOriginalObject(StorageObject segment, RegionMask3D mask)
		{
			m_originalObjectStorage.Register(mask.X1, mask.Y1, mask.Z1, mask.GetVoxelCount(), segment.Id);
		}

		public void Publish(StorageObject segment, RegionMask3D mask, bool OnlyModifiedObjects, CancellationToken cancellation)
		{
			long originalId;
			if (mask != null && m_originalObjectStorage.TryGetValue(mask.X1, mask.Y1, mask.Z1, mask.GetVoxelCount(), out originalId))
			{
				if (!OnlyModifiedObjects)
				{
					// GetOrAdd makes the id set free of duplicates.
					m_originalObjectsToUpdate.GetOrAdd(originalId, originalId);
				}
			}
			else
			{
				// New or changed objects go into the paged add; a null mask always counts as new.
				m_addPageHelper.Add(segment);
			}
		}

		public void Finish()
		{
			// Added objects are flushed before originals are re-read and updated.
			m_addPageHelper.Finish();
			if (m_originalObjectsToUpdate.Count > 0)
			{
				Selection selection = new Selection();
				selection.SetIdRange(m_originalObjectsToUpdate.Keys.ToArray());
				// Updates load only the chain code and features.
				selection.SetParts(ObjectParts.ChainCode | ObjectParts.Features);
				m_inputStorage.PerformActionOnObjects(new ImageAbstraction.NullProgressMonitor(), selection, new System.Action<StorageObject>(m_updatePageHelper.Add), string.Empty);
				m_updatePageHelper.Finish();
			}
			// Ends the object update on the output document even when nothing was added.
			AnalysisCore.Site.EndObjectUpdate(m_outputStorage.Document, true);
		}
	}
}
