/*
 * Exposes an ObjectStorage to Python as calnera_operation.ObjectStorage. Each read opens a store
 * or command object from the storage's factory and disposes it before returning; the many-object
 * read shares one command object across all IDs. Writes give each object the first object tag of
 * the storage's extent. They create each object in the analysis store and then register all new
 * IDs as owned by the storage.
 */
using System;
using System.Linq;

using calnera.analysis.core;
using calnera.objectstore.scripting;

using TeltaTec.Scripting;
using calnera.objectstore;
using calnera.objectstore.scripting.calnera_objects;



namespace calnera.analysis.operations.python
{
    [ScriptingTypeAttribute("calnera_operation.ObjectStorage")]
    [ScriptingDoc("This class represents an input or output object storage. It encapsulates an object storage providing methods such as get_objects, add_objects or get_ and set_feature descriptors.")]
    [ScriptingTypeScope(ScriptingTypeScope.OperationAPI)]
    public class PyObjectStorage : ObjectStoreBase, IPyStorage
    {
        private readonly ObjectStorage m_storage;

        public PyObjectStorage(ObjectStorage storage)
            :base((calnera.browser.Document)storage.Document, storage.Scope, true)
        {
            m_storage = storage;
        }

        #region Scripting Interface
        

        [ScriptingName("get_object_ids")]
        [ScriptingDoc(@"Returns a list of object IDs for the given tags. This list can be filtered by object tags, separated via ','.

:param tags: A string of tag names. An empty string will return all object IDs.
:return: List of object IDs")]
        public long[] get_object_ids(string tags)
        {
            using (var objectStore = m_storage.Factory.CreateStore())
            {
                var selection = new Selection();
                // Every query is restricted to this storage's scope ID, so objects of other scopes
                // are never returned.
                selection.SetScope(m_storage.ScopeID);
                // An empty or null tag string leaves the tags unfiltered and returns every object
                // ID of this storage's scope.
                if (!string.IsNullOrEmpty(tags))
                {
                    // Splitting is literal, so "a,b" gives ["a", "b"], but "a, b" gives ["a", "
                    // b"] with the space kept in the tag name.
                    selection.SetTags(tags.Split(','));
                }

                return ObjectStoreHelper.LoadObjects(objectStore, selection).Select(info => info.Id).ToArray();
            }
        }

        [ScriptingName("get_object_tags")]
        [ScriptingDoc(@"Returns a list of all tags in the current imageset.

:return: List of tags")]
        public string[] GetTags()
        {
            using (var objStoreCommands = m_storage.Factory.CreateCommands())
            {
                // Only the tag names are returned, taken from what the commands report for this
                // storage's scope ID.
                return objStoreCommands.GetTagsWithObjects(m_storage.ScopeID).Select(tag => tag.Name).ToArray();
            }
        }

        [ScriptingName("get_object")]
        [ScriptingDoc(@"Returns the object with the given ID from this object store.

:param id: The ID of the object
:param withGeometry : A boolean determining whether the object's geometry should be returned as well.
:return: A storage object with the given ID")]
        public PyStorageObject GetObject(long id, bool withGeometry)
        {
            using (var commands = m_storage.Factory.CreateCommands())
            {
                return InternalGetObject(commands, id, withGeometry);
            }
        }

        [ScriptingName("get_objects")]
        [ScriptingDoc(@"Returns a list of objects with the given IDs from this object store.

:param ids: The IDs of the objects
:param withGeometry : A boolean determining whether the objects' geometries should be returned as well.
:return: List of storage objects")]
        public PyStorageObject[] GetObjects(long[] ids, bool withGeometry)
        {
            var factory = m_storage.Factory;
            // The result has the same length and order as ids. A duplicate ID yields a duplicate
            // entry, and an empty array returns an empty result after opening and disposing one
            // command object.
            var result = new PyStorageObject[ids.Length];

            using (var commands = factory.CreateCommands())
            {
                for (var i = 0; i < ids.Length; i++)
                {
                    result[i] = InternalGetObject(commands, ids[i], withGeometry);
                }
            }

            return result;
        }

        [ScriptingName("add_object")]
        [ScriptingDoc(@"Adds a new object to the object store.

:param storage_object: Object to be added")]
        public void AddObject(PyStorageObject storage_object)
        {
            // Goes through the batch path, so tagging, track cleanup and owner registration are
            // the same for a single object.
            AddObjects(new[] { storage_object });
        }

        [ScriptingName("add_objects")]
        [ScriptingDoc(@"Adds new objects to the object store.

:param storage_objects: List of objects to be added")]
        public void AddObjects(PyStorageObject[] storage_objects)
        {
            var factory = m_storage.Factory;
            var sid = m_storage.Scope.NumericId;

            // The store created here stays open while the objects are created and registered, and
            // is disposed afterwards.
            using (factory.CreateStore())
            {
                foreach (var obj in storage_objects)
                {
                    // First() throws InvalidOperationException when the extent has no object tags,
                    // before any object of the batch is created.
                    obj.AddTag(m_storage.Extent.ObjectTags.First().Name);
                    
                    // Track objects are cleaned up before being written, so the store receives the
                    // cleaned state.
                    if (obj is ScriptTrack)
                    {
                        (obj as ScriptTrack).Cleanup();
                    }

                    obj.CreateObjectInAnalysisStore((calnera.browser.Document)m_storage.Document, m_storage.Scope, m_storage.ScopeID, false);
                }

                // IDs are read from the objects after all of them have been created, then
                // registered in one AddOwned call with notify set to false.
                m_storage.AddOwned(storage_objects.Select(obj => obj.GetId()).ToArray(), notify: false);
            }
        }
        #endregion

        #region Python Interface
        //no scripting
        public ObjectStorage Storage
        {
            // Hidden from scripting so only .NET code can reach the wrapped storage.
            [ScriptingIgnore]
            get { return m_storage; }
        }
        #endregion
    }
}
