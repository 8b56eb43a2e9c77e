using System;
using System.Collections.Generic;

using calnera.ImageAbstraction;
using calnera.objectstore;

namespace calnera.analysis.core
{
    /// <summary>
    /// Callback run once per object by ObjectStorage traversals.
    /// </summary>
    public delegate void ObjectStorageAction(StorageObject storageObject);
    /// <summary>
    /// Predicate whose result decides whether the true or false action runs for an object.
    /// </summary>
    public delegate bool ObjectStorageFilter(StorageObject storageObject);

    /// <summary>
    /// Object storage layered on a voxel storage; objects are addressed by long ids.
    /// </summary>
    public interface ObjectStorage : Storage
    {
        VoxelStorage VoxelStorage { get; }
        IObjectStoreFactory Factory { get; }

        /// <summary>
        /// Reloads storage settings from the object source operation, including its name pattern.
        /// </summary>
        void UpdateSettings(ObjectSourceOperation operation);
        ICollection<long> Items { get; }
        int Count { get; }
        ScopeID ScopeID { get; }
        bool Contains(long id);

        /// <summary>
        /// Perform an action on the selected objects.
        ///
        /// IMPORTANT: Write operations are safe. We only read objects, that have already
        /// been written in previous operations. The objects of an operation are written all
        /// at once at the end of the operation.
        /// The write operation is then running in a single thread, protected with a lock to
        /// the selected objects of the current operation storage. If there are parallel write
        /// operations accessing the same current operation storage, we have to make sure, that
        /// they are accessing only non-overlapping selections. If they are accessing the same
        /// object, we have to use some kind of locking mechanism, or use a single thread for the
        /// writes.
        /// </summary>
        void PerformActionOnObjects(IProgressMonitor monitor, Selection selection, Action<StorageObject> action, string task, int maxDegreeOfParallelism);
        /// <summary>
        /// Each selected object goes to exactly one of trueAction or falseAction, depending on the
        /// filter result; the same parallel write rules as PerformActionOnObjects apply.
        /// </summary>
        void Filter(IProgressMonitor monitor, Selection selection, ObjectStorageFilter filter, ObjectStorageAction trueAction, ObjectStorageAction falseAction, string task, int maxDegreeOfParallelism);

        void LoadTagIds(ICollection<ObjectTag> tags);
        void RemoveTags(ICollection<StorageObject> objects, ICollection<ObjectTag> tags);

        /// <summary>
        /// Notify controls whether change notifications are raised, so bulk loads can stay silent.
        /// </summary>
        void Add(ICollection<StorageObject> objects, ObjectTagIdentifier tag, bool notify, IProgressMonitor monitor);
        /// <summary>
        /// Ids whose objects this storage takes ownership of, unlike AddManaged.
        /// </summary>
        void AddOwned(long[] objectIds, bool notify);
        void AddManaged(IEnumerable<long> objectIds);

        void Update(ICollection<StorageObject> objects, ObjectTagIdentifier objectTag, bool notify, IProgressMonitor monitor);
        /// <summary>
        /// Copies the selected objects from another storage, tagging them with objectTag.
        /// </summary>
        void UpdateFromStorage(ObjectStorage storage, Selection selection, ObjectTagIdentifier objectTag, IProgressMonitor monitor);

        /// <summary>
        /// Removes stored objects; takes a monitor because it can be long running.
        /// </summary>
        void Purge(IProgressMonitor monitor);
    }
}
