/*
 * Writes storage objects into an object store through one commands instance, adding what each
 * insert needs: the store-assigned id, a color when none is set, geometries, tags, children with
 * refreshed parent bounds, and track, trace or surface layouts or meshes. Tags are turned into ids
 * by name, first from a per-updater cache, then from the store, and inserted when absent. The
 * constructors record whether the updater created the store and the commands, and Dispose releases
 * only those it created.
 */
using calnera.objectstore.geometry;

namespace calnera.objectstore;

public class ObjectStoreUpdater : IDisposable
{
    private IObjectStore? m_store;
    private IObjectStoreCommands? m_commands;

    /// <summary>
    /// Ownership flags set by the constructor: only a store built from the factory, or commands
    /// created here, are disposed by Dispose.
    /// </summary>
    private readonly bool m_ownsStore;
    private readonly bool m_ownsCommands;

    /// <summary>
    /// Should this updater create new geometry ids for the geometries it has to insert?
    /// </summary>
    public bool UpdateGeometryIds { get; set; }

    /// <summary>
    /// Tag ids cached by name for the updater's lifetime, so each name costs at most one store
    /// lookup or insert.
    /// </summary>
    private Dictionary<string, long> m_tags = new Dictionary<string, long>();

    public ObjectStoreUpdater(IObjectStoreFactory factory)
    {
        m_store = factory.CreateStore();
        m_commands = m_store.CreateCommands();
        m_ownsStore = true;
        m_ownsCommands = true;
    }

    public ObjectStoreUpdater(IObjectStore store)
    {
        m_store = store;
        m_commands = m_store.CreateCommands();
        m_ownsStore = false;
        m_ownsCommands = true;
    }

    public ObjectStoreUpdater(IObjectStore store, IObjectStoreCommands commands)
    {
        m_store = store;
        m_commands = commands;
        m_ownsStore = false;
        m_ownsCommands = false;
    }

    public ObjectStoreUpdater(IObjectStoreCommands commands)
    {
        m_store = commands.Store;
        m_commands = commands;
        m_ownsStore = false;
        m_ownsCommands = false;
    }

    public IObjectStore Store => m_store!;

    public IObjectStoreCommands Commands => m_commands!;

    public void InsertObject(StorageObject obj)
    {
        var id = m_commands!.InsertObject(obj);
        // The id is written back first because every later step in this method keys its store
        // calls on it.
        obj.Id = id;
        // A color of 0 means unset; one is derived from the new id and written separately, since
        // the row already exists.
        if (obj.Color == 0)
        {
            obj.Color = ObjectColor.GetColor(id);
            m_commands.SetColor(obj.Id, obj.Color);
        }

        if (obj.Geometries != null)
        {
            m_commands.BulkInsertGeometry(id, obj.Geometries, UpdateGeometryIds);
        }

        if (obj.Tags != null)
        {
            foreach (var tag in obj.Tags)
            {
                // Fills each tag's id before SetTags and throws if a tag's scope differs from the
                // object's scope.
                CheckTag(tag, obj.ScopeID);
            }

            m_commands.SetTags(id, obj.Tags);
        }

        if (obj is ParentObject parent && parent.Children?.Count > 0)
        {
            m_commands.InsertGroupChildren(parent.Id, parent.Children);
            // Parent bounds are recomputed only after the children are linked, so they cover them.
            m_commands.UpdateParentBounds(parent.Id);
        }

        if (obj is TrackObject track && track.Layout != null)
        {
            m_commands.InsertTrackLayout(track.Id, track.Layout);
        }

        if (obj is TraceObject trace && trace.Layout != null)
        {
            m_commands.InsertOrReplaceTraceLayout(trace.Id, trace.Layout);
        }

        if (obj is SurfaceObject surface && surface.Mesh != null)
        {
            m_commands.InsertOrReplaceSurfaceMesh(surface.Id, surface.Mesh);
        }
    }

    public void InsertRange(IEnumerable<StorageObject>? objects)
    {
        if (objects == null)
        {
            return;
        }

        foreach (var storageObject in objects)
        {
            InsertObject(storageObject);
        }
    }

    public void AddTags(long objectId, IEnumerable<string> newTags)
    {
        // An object with no scope gets no tags; the method returns without writing anything.
        var scopeID = m_commands!.GetScope(objectId);
        if (scopeID == null)
        {
            return;
        }

        var currentTags = m_commands.GetTags(objectId).Select(x => x.Name);
        // Evaluated lazily inside the foreach, so each missing name is resolved or inserted just
        // before its AddTag call.
        var missingTags = newTags.Except(currentTags).Select(name => CreateObjectTag(name, scopeID.Value)).Select(objectTag => objectTag.Id);

        foreach (var id in missingTags)
        {
            m_commands.AddTag([objectId], id);
        }
    }

    public long AddTag(long objectId, string tag)
    {
        var scope = m_commands!.GetScope(objectId);
        if (scope == null)
        {
            return 0;
        }

        var currentTags = m_commands.GetTags(objectId).Select(x => x.Name);

        // Returns 0 either when the object has no scope or when it already has the tag; otherwise
        // returns the id of the tag it added.
        if (currentTags.Contains(tag))
        {
            return 0;
        }

        var objectTag = CreateObjectTag(tag, scope.Value);
        m_commands.AddTag([objectId], objectTag.Id);
        return objectTag.Id;
    }

    /// <summary>
    /// It can be necessary to change the scope of an object if the object should only be accessed by one solution.
    /// </summary>
    /// <param name="storageObject">Pass the storage object together with it's new scopeID.</param>
    public void UpdateScope(StorageObject storageObject)
    {
        m_commands!.SetScope(storageObject.Id, storageObject.ScopeID);
    }

    public ISet<long> ReplaceGeometries(long objectId, IEnumerable<Geometry> geometries)
    {
        // Existing geometries are removed first, so only the new ones remain; then the bounds of
        // the object and its ancestors are recomputed.
        m_commands!.RemoveGeometries(objectId);
        m_commands!.BulkInsertGeometry(objectId, geometries, UpdateGeometryIds);
        return ObjectStoreCommandsExtensions.UpdateAncestorAndSelfBounds(m_commands, objectId);
    }

    private ObjectTag CreateObjectTag(string name, ScopeID scope, string? data = null)
    {
        var tag = new ObjectTag
        {
            Name = name,
            ScopeID = scope,
            Data = data,
        };

        CheckTag(tag, scope);

        return tag;
    }

    /// <summary>
    /// Ensure that the tag id is filled.
    /// </summary>
    /// <param name="tag">The tag to check</param>
    /// <param name="scope">The scope id in which the tags should exist</param>
    private void CheckTag(ObjectTag tag, ScopeID scope)
    {
        if (tag == null)
        {
            throw new NullReferenceException("tag must not be null");
        }

        // Tags may only be attached to objects within the same scope.
        if (tag.ScopeID != scope)
        {
            throw new Exception("Scope must match for tag and object");
        }

        // A tag that already carries a non-zero id is left unchanged and is not cached.
        if (tag.Id == 0)
        {
            if (!m_tags.TryGetValue(tag.Name, out long tagId))
            {

                // Both a missing result and an id of 0 lead to inserting a new tag.
                tagId = m_commands!.FindTag(tag.Name, tag.ScopeID) ?? 0;
                if (tagId == 0)
                {
                    tagId = m_commands.InsertTag(tag.Name, tag.ScopeID, tag.Data);
                }

                m_tags[tag.Name] = tagId;
            }

            tag.Id = tagId;
        }
    }

    public void Dispose()
    {
        // The owned members are set to null once disposed, so a second Dispose call does nothing.
        if (m_ownsCommands && m_commands != null)
        {
            m_commands.Dispose();
            m_commands = null;
        }

        if (m_ownsStore && m_store != null)
        {
            m_store.Dispose();
            m_store = null;
        }
    }
}
