using System.Collections.Generic;

using calnera.analysis.core;
using calnera.analysis.impl;
using calnera.objectstore;

namespace calnera.analysisoperations.tracking.objectIO
{
	/// <summary>
	/// Helper class to delete given tags from objects page by page.
	/// Use case is for removing tracking information from objects.
	/// </summary>
	internal class TagRemovalHelper
	{
		public ObjectStorage? Storage;
		public List<ObjectTag>? TagsToRemove;

		public int PageSize;

		List<StorageObject> m_objectsToUpdate;

		public TagRemovalHelper()
		{
			m_objectsToUpdate = [];
			PageSize = ObjectStoragePagedHelper.DefaultPageSize();
		}

		/// <summary>
		/// Buffers objects and writes one page at a time; call Finish to write the rest.
		/// </summary>
		public void RemoveTags(StorageObject obj)
		{
			m_objectsToUpdate.Add(obj);
			if(m_objectsToUpdate.Count >= PageSize)
			{
				// The buffer is cleared after each write, so an object is sent only once.
				Storage!.RemoveTags(m_objectsToUpdate, TagsToRemove!);
				m_objectsToUpdate.Clear();
			}
		}

		public void Finish()
		{
			// Flush remainder
			if(m_objectsToUpdate.Count > 0)
				Storage!.RemoveTags(m_objectsToUpdate, TagsToRemove!);
		}
	}
}
