/*
 * Tracks which object ids in a document's object store belong to one analysis scope, and lets
 * callers add, retag, iterate, filter and roll back those objects. Ids live in two sets: owned
 * objects, which this storage inserted or was handed and deletes on purge, and managed objects,
 * which already existed and only get tags added and later removed. The constructor resolves the
 * scope id once. Every database access goes through short-lived command contexts from the factory.
 * Mutating methods serialize on one lock, and Close nulls the sets and factory, so members that
 * use them need an open storage. Iteration loads matching objects page by page through a helper
 * that converts each record and runs the caller's action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using calnera.analysis.core;
using calnera.analysis.impl;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.features;
using calnera.objectstore.geometry;

namespace calnera.analysis.intern;

internal class ObjectStorageImpl : ObjectStorage, Storage
{
    private                VoxelStorage        m_voxelStorage;
    private                IObjectStoreFactory m_objectStoreFactory;
    /// <summary>
    /// Stays null unless the constructor was asked to take the document lock; Close disposes it.
    /// </summary>
    private                IDisposable         m_documentLock;
    private readonly       object              m_mutex = new object();
    /// <summary>
    /// Ids of pre-existing objects whose tags this storage changed; purge removes the extent's tags
    /// from them instead of deleting them.
    /// </summary>
    private                SortedSet<long>     m_managedObjects;
    /// <summary>
    /// Ids of objects this storage created or was given ownership of; purge deletes these from the
    /// store.
    /// </summary>
    private                SortedSet<long>     m_ownedObjects;
    /// <summary>
    /// Starts with no operation settings until UpdateSettings replaces it, and is applied to every
    /// object passed to Add.
    /// </summary>
    private                DefaultObjectTransform m_transform;

    public ObjectStorageImpl(
        VoxelStorage  voxelStorage,
        Extent        extent,
        bool          acquireDocumentLock)
    {
        m_voxelStorage  =  voxelStorage  ?? throw new ArgumentNullException(nameof(voxelStorage));
        Extent          =  extent        ?? throw new ArgumentNullException(nameof(extent));

        if (acquireDocumentLock)
            m_documentLock = AnalysisCore.Site.AcquireDocumentLock(voxelStorage.Document, "Analysis Object Storage");

        m_objectStoreFactory = AnalysisCore.Site.GetObjectStoreFactory(voxelStorage.Document, useAnalysis: true);

        // The scope id is looked up once here and cached, so later queries and inserts never
        // resolve it again.
        using (var ctx = m_objectStoreFactory.CreateCommands())
            ScopeID = ctx.GetScopeID(voxelStorage.Scope);

        m_managedObjects        = new SortedSet<long>();
        m_ownedObjects          = new SortedSet<long>();
        m_transform             = new DefaultObjectTransform(null);
    }

    public Extent                   Extent                  { get; set; }
    public IDocument                Document                => m_voxelStorage.Document;
    public IImage5D                 Scope                   => m_voxelStorage.Scope;
    public bool                     IsClosed                => m_voxelStorage == null;
    public VoxelStorage             VoxelStorage            => m_voxelStorage;
    public IObjectStoreFactory      Factory                 => m_objectStoreFactory;

    public ICollection<long> Items
    {
        get
        {
            // Managed ids come first, then owned ids, each in ascending order because both sets
            // are sorted.
            var list        = new List<long>(Count);
            list.AddRange(m_managedObjects);
            list.AddRange(m_ownedObjects);
            return list;
        }
    }

    public int Count => m_managedObjects.Count + m_ownedObjects.Count;

    public ScopeID ScopeID { get; }

    public bool Contains(long id)
    {
        return m_managedObjects.Contains(id) || m_ownedObjects.Contains(id);
    }

    public void UpdateSettings(ObjectSourceOperation operation)
    {
        m_transform = new DefaultObjectTransform(operation);
    }

    public void Close(
        IErrorHandler       errorHandler,
        bool                revertChanges,
        bool                saveChanges,
        IProgressMonitor    monitor)
    {
        // Purge takes the same lock again on this thread, which is allowed because C# locks are
        // reentrant.
        lock (m_mutex)
        {
            // Reverting purges before the fields are cleared, because purge needs the factory and
            // both id sets.
            if (revertChanges)
                Purge(monitor);

            // After these assignments IsClosed reports true, and the storage cannot be reopened.
            m_documentLock?.Dispose();
            m_documentLock = null;
            m_voxelStorage = null;
            m_managedObjects = null;
            m_ownedObjects = null;
            m_objectStoreFactory = null;
        }
    }

    public void PerformActionOnObjects(
        IProgressMonitor    monitor,
        Selection           selection,
        Action<StorageObject> action,
        string              task,
        int                 maxDegreeOfParallelism)
    {
        if (selection == null) throw new ArgumentNullException(nameof(selection));
        // Restricts the caller's selection to this storage's scope, so only objects of that scope
        // are visited.
        selection.SetScope(ScopeID);
        PerformActionHelper.Run(monitor, m_objectStoreFactory, Count, selection, action, task, maxDegreeOfParallelism);
    }

    public void Filter(
        IProgressMonitor        monitor,
        Selection               selection,
        ObjectStorageFilter     filter,
        ObjectStorageAction     trueAction,
        ObjectStorageAction     falseAction,
        string                  task,
        int                     maxDegreeOfParallelism)
    {
        // The filter decides per object which of the two actions runs; a null action means that
        // branch does nothing.
        var helper = new FilterHelper() {Filter = filter, TrueAction = trueAction, FalseAction = falseAction };
        Action<StorageObject> action = helper.Run;

        PerformActionOnObjects(monitor, selection, action, task, maxDegreeOfParallelism);
    }

    internal class FilterHelper
    {
        public ObjectStorageFilter  Filter;
        public ObjectStorageAction  TrueAction;
        public ObjectStorageAction  FalseAction;

        public void Run(StorageObject storageObject)
        {
            // Filter must be set; only the two actions are checked for null.
            if (Filter(storageObject))
            {
                if (TrueAction != null)
                    TrueAction(storageObject);
            }
            else
            {
                if (FalseAction != null)
                    FalseAction(storageObject);
            }
        }
    }

    /// <summary>
    /// Resolves each tag's database id by name and scope, using 0 for tags that are not in the
    /// store; RemoveTags relies on that 0 to skip them.
    /// </summary>
    public void LoadTagIds(ICollection<ObjectTag> tags)
    {
        using (var cmd = m_objectStoreFactory.CreateCommands())
        {
            foreach (ObjectTag tag in tags)
            {
                long? id = cmd.FindTag(tag.Name, tag.ScopeID);
                if (id != null)
                    tag.Id = id.Value;
                else
                    tag.Id = 0;
            }
        }
    }

    public void RemoveTags(ICollection<StorageObject> objects, ICollection<ObjectTag>  tags)
    {
        using (var cmd = m_objectStoreFactory.CreateCommands())
        {
            // Object ids are gathered once so every tag is removed from the whole batch in a
            // single call.
            long[] objectIds = new long[objects.Count];

            int idx = 0;
            foreach (StorageObject obj  in objects)
            {
                objectIds[idx++] = obj.Id;
            }

            foreach (ObjectTag tag  in tags)
            {
                if (tag.Id != 0)
                    cmd.RemoveTag(objectIds, tag.Id);
            }
        }
    }

    public void Add(ICollection<StorageObject> objects, ObjectTagIdentifier tag, bool notify, IProgressMonitor monitor)
    {
        if (objects == null)
            throw new ArgumentNullException("objects");

        // Each object is stamped with this scope, given the current transform's tag, inserted, and
        // recorded as owned once the insert has given it a nonzero id.
        using (var updater = new ObjectStoreUpdater(m_objectStoreFactory))
        {
            lock (m_mutex)
            {
                var addedObjects = new List<long>();
                foreach (var storageObject in objects)
                {
                    storageObject.ScopeID = ScopeID;

                    m_transform.Apply(storageObject, tag);

                    updater.InsertObject(storageObject);

                    if (storageObject.Id != 0)
                    {
                        m_ownedObjects.Add(storageObject.Id);

                        addedObjects.Add(storageObject.Id);
                    }

                    // On cancel the method returns while still inside the lock, so objects
                    // inserted so far stay owned but no added notification is raised.
                    if (monitor.IsCanceled)
                        return;
                }

                // Only objects that received an id are reported, and they are reported together
                // once the whole loop has run.
                if (notify &&
                    addedObjects.Count > 0)
                {
                    AnalysisCore.Site.RaiseObjectsAdded(Document, addedObjects.ToArray(), true);
                }
            }
        }
    }

    public void AddOwned(long[] objectIds, bool notify)
    {
        if (objectIds == null || objectIds.Length == 0)
            return;

        lock (m_mutex)
        {
            // UnionWith ignores ids that are already owned, so repeated calls do not create
            // duplicates.
            m_ownedObjects.UnionWith(objectIds);
        }
        // The notification is raised outside the lock, and it reports the ids exactly as passed
        // in.
        if (notify)
            AnalysisCore.Site.RaiseObjectsAdded(Document, objectIds, true);
    }

    public void AddManaged(IEnumerable<long> objectIds)
    {
        if (objectIds == null)
            return;

        lock (m_mutex)
        {
            // Unlike AddOwned this raises no notification, and a null sequence is ignored.
            m_managedObjects.UnionWith(objectIds);
        }
    }

    public void Update(ICollection<StorageObject> objects, ObjectTagIdentifier objectTag, bool notify, IProgressMonitor monitor)
    {
        if (objects == null)
            throw new ArgumentNullException("objects");

        // Every id is checked before any change is made, so one unsaved object makes the whole
        // call fail with nothing written.
        foreach (var storageObject in objects)
        {
            if (storageObject.Id == 0)
                throw new InvalidOperationException("Object is not part of the database!");
        }

        lock (m_mutex)
        {
            List<long>          updatedObjects = new List<long>();
            Dictionary<string, long>    tagList     = m_transform.GetBufferedTags();
            long[]              finalList;

            using (var ctx = m_objectStoreFactory.CreateCommands())
            {
                monitor.BeginTask("Updating objects", objects.Count);

                // With a tag identifier, the transform first sets the tag on every object before
                // any of them is written.
                if (objectTag != null)
                {
                    foreach (var updatedObject in objects)
                    {
                        m_transform.UpdateTag(updatedObject, objectTag);
                    }
                }

                foreach (var updatedObject in objects)
                {
                    if (monitor.IsCanceled)
                        return;

                    // Only objects that this storage does not track yet get their tags written;
                    // they then become managed, so purge later removes the extent's tags from
                    // them.
                    if (!m_managedObjects.Contains(updatedObject.Id) &&
                        !m_ownedObjects.Contains(updatedObject.Id))
                    {
                        if (updatedObject.Tags != null)
                        {
                            var newTags = new List<long>();
                            foreach (var tag in updatedObject.Tags)
                            {
                                // A new tag name is resolved once, found first and inserted only
                                // if missing, and the result is kept in the buffered map for later
                                // objects in this call.
                                if (tag.Id == 0 && !tagList.ContainsKey(tag.Name))
                                {
                                    var tagId = ctx.FindTag(tag.Name, tag.ScopeID);
                                    if (tagId == null)
                                        tagId = ctx.InsertTag(tag.Name, updatedObject.ScopeID, null);

                                    tagList[tag.Name] = tagId.Value;
                                }
                                // A tag that already has a nonzero id and is not in the buffer
                                // keeps its own id. SetTags replaces the object's tag list with only
                                // the collected ids.
                                if (tag.Id == 0 ||
                                    tagList.ContainsKey(tag.Name))
                                {
                                    newTags.Add(tagList[tag.Name]);
                                }
                                else
                                {
                                    newTags.Add(tag.Id);
                                }
                            }
                            ctx.SetTags(updatedObject.Id, newTags.ToArray());
                        }
                        m_managedObjects.Add(updatedObject.Id);

                        updatedObjects.Add(updatedObject.Id);
                    }
                }
                finalList = updatedObjects.ToArray();
                // A canceled run returns earlier and raises no changed notification for objects
                // that were already written.
                if (notify)
                    AnalysisCore.Site.RaiseObjectsChanged(Document, finalList, true);
            }
        }
    }

    public void UpdateFromStorage(ObjectStorage storage, Selection selection, ObjectTagIdentifier objectTag, IProgressMonitor monitor)
    {
        // The begin/end pair brackets the whole copy; the finally block makes sure the end call
        // runs even when reading or updating throws.
        AnalysisCore.Site.BeginObjectUpdate(Document, true);
        try
        {
            // Total work is twice the source count: one half is reported while the source objects
            // are read, the other half while the paged helper writes them through Update.
            monitor.BeginTask("Updating objects", 2 * storage.Count);

            var updater = new ObjectStoragePagedHelper(Update, objectTag)
            {
                Monitor = new SubProgressMonitor(monitor, storage.Count)
            };

            Action<StorageObject> itemAction = updater.Add;

            // The source is iterated with parallelism 1, so the paged helper receives objects one
            // at a time.
            storage.PerformActionOnObjects(new SubProgressMonitor(monitor, storage.Count), selection, itemAction, "Updating objects", 1);

            // Finish hands over the last objects that were collected but not yet passed to Update
            // as a page.
            updater.Finish();
        }
        finally
        {
            AnalysisCore.Site.EndObjectUpdate(Document, true);
        }
    }

    public void Purge(IProgressMonitor monitor)
    {
        lock (m_mutex)
        {
            using (var commands = m_objectStoreFactory.CreateCommands())
            {
                // Tag names from the extent are looked up in this scope, and names that do not
                // exist (null, turned into 0) are dropped.
                var ids =
                    Extent.ObjectTags.Select(tagIdentifier => commands.FindTag(tagIdentifier.Name, ScopeID) ?? 0)
                        .Where(tagID => tagID != 0)
                        .ToArray();

                InternalPurge(commands, ids, monitor);
            }
        }
    }

    private void InternalPurge(IObjectStoreCommands commands, long[] objectTags, IProgressMonitor monitor)
    {
        int pageSize = ObjectStoragePagedHelper.DefaultPageSize();
        AnalysisCore.Site.BeginObjectUpdate(Document, true);
        try
        {
            monitor.BeginTask("Remove objects", Count);
            // Managed objects only lose the extent's tags, and only when at least one tag id was
            // found; they are not deleted.
            if (m_managedObjects.Count > 0 &&
                objectTags != null &&
                objectTags.Length != 0)
            {
                var objectIds = new List<long>(pageSize);
                var changedObjectIds = new List<long>(m_managedObjects.Count);
                foreach (long objectId in m_managedObjects)
                {
                    objectIds.Add(objectId);
                    changedObjectIds.Add(objectId);
                    // Ids are processed in pages. With a page size of 1000 and 2500 managed ids,
                    // RemoveTag runs for pages of 1000, 1000 and then the remaining 500, once for
                    // each tag id.
                    if (objectIds.Count >= pageSize)
                    {
                        foreach (long objectTagId in objectTags)
                        {
                            commands.RemoveTag(objectIds.ToArray(), objectTagId);
                        }
                        monitor.Worked(objectIds.Count);
                        objectIds.Clear();
                    }
                }
                if (objectIds.Count > 0)
                {
                    foreach (long objectTagId in objectTags)
                    {
                        commands.RemoveTag(objectIds.ToArray(), objectTagId);
                    }
                    monitor.Worked(objectIds.Count);
                }
                AnalysisCore.Site.RaiseObjectsChanged(Document, changedObjectIds.ToArray(), true);
            }

            // Owned objects are deleted outright in pages of the same size, and one deleted
            // notification lists them all.
            if (m_ownedObjects.Count > 0)
            {
                var objectIds = new List<long>(pageSize);
                var deletedObjectIds = new List<long>(m_ownedObjects.Count);

                foreach (long objectId in m_ownedObjects)
                {
                    objectIds.Add(objectId);
                    deletedObjectIds.Add(objectId);
                    if (objectIds.Count >= pageSize)
                    {
                        commands.DeleteObjects(objectIds.ToArray());
                        monitor.Worked(objectIds.Count);
                        objectIds.Clear();
                    }
                }
                if (objectIds.Count > 0)
                {
                    commands.DeleteObjects(objectIds.ToArray());
                    monitor.Worked(objectIds.Count);
                }
                AnalysisCore.Site.RaiseObjectsDeleted(Document, deletedObjectIds.ToArray(), true);
            }
            // Both sets are cleared even when managed objects kept their tags because no tag ids
            // were found.
            m_managedObjects.Clear();
            m_ownedObjects.Clear();
        }
        finally
        {
            AnalysisCore.Site.EndObjectUpdate(Document, true);
        }
    }

    internal class PerformActionHelper
    {
        public static void Run(
            IProgressMonitor    monitor,
            IObjectStoreFactory objectStore,
            int                 count,
            Selection           selection,
            Action<StorageObject> action,
            string              task,
            int                 maxDegreeOfParallelism)
        {

            // Annotated tags and points are always added to the requested parts, whatever the
            // caller asked for.
            selection.SetParts(selection.Parts | ObjectParts.AnnotatedTag | ObjectParts.Points);

            bool hasGeometry = selection.Parts.HasFlag(ObjectParts.Geometry);

            using (var commands = objectStore.CreateCommands())
            {
                // A negative count means the caller does not know it, so the store is asked how
                // many objects match.
                if (count < 0)
                {
                    count = commands.Store.GetObjectCount(selection);
                }

                // The list only ever holds the single caller selection; loading walks it the same
                // way as a longer list.
                var selectionsToProcess = new List<Selection>();
                selectionsToProcess.Add(selection);

                if (monitor != null)
                    monitor.BeginTask(task, count);

                var helper = new SingleStorageActionHelper();
                helper.Action = action;
                helper.Commands = commands;
                helper.LoadGeometry = hasGeometry;
                helper.Monitor = monitor;

                foreach (var selectionToHandle in selectionsToProcess)
                {
                    foreach (ObjectInfo objectInfo in commands.Store.LoadObjects(selectionToHandle))
                    {
                        if (monitor != null &&
                            monitor.IsCanceled)
                            return;

                        // A null loop state is passed because this loop is sequential, so a cancel
                        // just returns on the next check.
                        helper.Run(objectInfo, null);
                    }
                }
            }
            // Done is skipped when the loop returns early because of a cancel.
            if (monitor != null)
                monitor.Done();
        }
    }

    abstract class AbstractActionHelper
    {
        public Action<StorageObject> Action;
        public IObjectStoreCommands Commands;
        public bool LoadGeometry;

        public abstract bool IsCanceled();
        public abstract void Worked();

        /// <summary>
        /// When canceled before an object is converted, a parallel caller's loop is told to stop;
        /// sequential callers pass null and simply return.
        /// </summary>
        public void Run(ObjectInfo objectInfo, ParallelLoopState loopState)
        {
            if (IsCanceled())
            {
                if (loopState != null)
                    loopState.Stop();
                return;
            }

            StorageObject storageObject = objectInfo.ToStorageObject();
            // Geometry is fetched separately only when it was requested, the object's numeric type
            // id is 30 or 10, and the loaded record carries none.
            if (LoadGeometry && (storageObject.NumericTypeId == 30 || storageObject.NumericTypeId == 10))
            {
                if (storageObject.Geometries == null)
                {
                    var geometries = Commands.GetGeometry(storageObject.Id);
                    if (geometries != null)
                        storageObject.Geometries = geometries.ToList();
                }
            }

            // Progress counts an object only after its action has finished.
            Action(storageObject);
            Worked();
        }
    }

    /// <summary>
    /// Works without a monitor: it then never reports a cancel and records no progress.
    /// </summary>
    class SingleStorageActionHelper : AbstractActionHelper
    {
        public IProgressMonitor Monitor;

        override public bool IsCanceled()
        {
            if (Monitor == null)
                return false;
            return Monitor.IsCanceled;
        }

        override public void Worked()
        {
            if (Monitor == null)
                return;
            Monitor.Worked();
        }
    }
}
