using calnera.objectstore;

namespace calnera.analysis.intern
{
    /// <summary>
    /// This class holds all StorageObjects in memory in order to keep them available after the docStoreManager is closed.
    /// </summary>
    class ObjectStorageBulkLoader
    {
        /// <summary>
        /// Duplicates and nulls are added as given; the list only grows.
        /// </summary>
        public readonly System.Collections.Generic.IList<StorageObject> LoadedObjects = new System.Collections.Generic.List<StorageObject>();

        public void LoadObject(StorageObject storageObject)
        {
            LoadedObjects.Add(storageObject);
        }
    }
}
