/*
 * Collects objects and removes the same tags from them in batches: once PageSize objects are
 * queued, RemoveTags is called on Storage. Storage and TagsToRemove must be set before the first
 * batch is sent, and Finish must be called at the end to send any remaining objects.
 */
using System.Collections.Generic;

using calnera.analysis.core;
using calnera.analysis.impl;
using calnera.analysisoperations.distance.details;
using calnera.objectstore;

namespace calnera.analysisoperations.coloc
{
    class TagRemovalHelper
    {
        public ObjectStorage Storage;
        public List<ObjectTag> TagsToRemove;
        public List<StorageObject> ObjectsToUpdate;

        public int PageSize;

        public TagRemovalHelper()
        {
            ObjectsToUpdate = new List<StorageObject>();
            // The batch size defaults to the store's standard page size; it can be changed before
            // objects are added.
            PageSize = ObjectStoragePagedHelper.DefaultPageSize();
        }

        public void RemoveTags(StorageObject storageObject)
        {
            ObjectsToUpdate.Add(storageObject);

            if (ObjectsToUpdate.Count >= PageSize)
            {
                Storage.RemoveTags(ObjectsToUpdate, TagsToRemove);
                ObjectsToUpdate.Clear();
            }
        }

        public void Finish()
        {
            if (ObjectsToUpdate.Count > 0)
                Storage.RemoveTags(ObjectsToUpdate, TagsToRemove);
        }
    }
}
