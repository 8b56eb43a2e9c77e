using System.Collections;
using System.Collections.Concurrent;

namespace calnera.objectstore;

public static class ObjectStoreHelper
{
    /// <summary>
    /// Loads one object by id through a short-lived command set; returns null when the id is
    /// unknown. Children are loaded without geometry, whatever withGeometry says.
    /// </summary>
    public static StorageObject FindObject(this IObjectStore store, long id, bool withGeometry)
    {
        using var commands = store.CreateCommands();

        var storageObject = commands.GetObject(id);
        if (storageObject is null)
        {
            return null;
        }

        if (withGeometry)
        {
            storageObject.Geometries = commands.GetGeometry(id).ToList();
        }

        if (storageObject is ParentObject parent)
        {
            // Only direct children are fetched, each by its own lookup; a child id that no longer
            // resolves leaves a null entry in Children.
            var childIds = commands.GetChildrenIds(id).ToArray();
            parent.Children = childIds.Select(commands.GetObject).ToList();
        }

        if (storageObject is TrackObject track)
        {
            // Track layout is always loaded, independent of withGeometry.
            track.Layout = commands.GetTrackLayout(track.Id);
        }

        return storageObject;
    }

    public static IEnumerable<ObjectInfo> LoadObjects(this IObjectStore store, Selection selection)
        => store.AsQueryable().LoadObjects(selection, false);

    /// <summary>
    /// Restricts the copy to object type 40 so the caller's selection keeps its own type filter.
    /// </summary>
    public static IEnumerable<ObjectInfo> LoadTracks(this IObjectStore store, Selection selection, bool allFrames)
    {
        // Copy selection because it may be changed.
        var selectionCopy = selection.Clone();
        selectionCopy.ObjectTypes = [40];
        return store.AsQueryable().LoadObjects(selectionCopy, allFrames);
    }

    /// <summary>
    /// Returns the union box of all selected objects, or null when the selection matches nothing.
    /// </summary>
    public static ObjectBounds GetObjectBounds(this IObjectStore store, Selection selection)
    {
        // Copy selection because it may be changed.
        selection = selection.Clone();
        // Set parts to bounds.
        selection.SetParts(ObjectParts.Bounds);

        // Starts inverted so the first object sets every edge; e.g. bounds 3..7 and 5..9 on X give
        // 3..9.
        var objectBounds = new ObjectBounds
        {
            X1 = int.MaxValue, X2 = int.MinValue,
            Y1 = int.MaxValue, Y2 = int.MinValue,
            Z1 = int.MaxValue, Z2 = int.MinValue,
            T1 = int.MaxValue, T2 = int.MinValue
        };

        foreach (var objectInfo in store.LoadObjects(selection))
        {
            objectBounds.X1 = Math.Min(objectBounds.X1, objectInfo.Bounds.X1);
            objectBounds.X2 = Math.Max(objectBounds.X2, objectInfo.Bounds.X2);
            objectBounds.Y1 = Math.Min(objectBounds.Y1, objectInfo.Bounds.Y1);
            objectBounds.Y2 = Math.Max(objectBounds.Y2, objectInfo.Bounds.Y2);
            objectBounds.Z1 = Math.Min(objectBounds.Z1, objectInfo.Bounds.Z1);
            objectBounds.Z2 = Math.Max(objectBounds.Z2, objectInfo.Bounds.Z2);
            objectBounds.T1 = Math.Min(objectBounds.T1, objectInfo.Bounds.T1);
            objectBounds.T2 = Math.Max(objectBounds.T2, objectInfo.Bounds.T2);
        }

        // X1 stays int.MaxValue only when no object was read, so X1 > X2 means an empty result.
        return (objectBounds.X1 > objectBounds.X2) ? null : objectBounds;
    }

    /// <summary>
    /// Returns only direct children; the tag filter runs before the type filter, so the types are
    /// read for the already shortened id list.
    /// </summary>
    public static long[] GetChildren(this IObjectStore store, long parentId, string? tagName, int? objectType)
    {
        using var commands = store.CreateCommands();
        var childrenIds = commands.GetChildrenIds(parentId).ToArray();

        if (!string.IsNullOrEmpty(tagName))
        {
            childrenIds = childrenIds.Where(id => commands.GetTags(id).Any(tag => tag.Name == tagName)).ToArray();
        }

        if (objectType.HasValue)
        {
            // Types are matched by position, so GetObjectTypes must return one entry per id in the
            // same order.
            int[] childrenTypes = commands.GetObjectTypes(childrenIds);
            childrenIds = childrenIds
                .Where((_, index) => childrenTypes[index] == objectType.Value)
                .ToArray();
        }

        return childrenIds;
    }

    public static long[] ResolveChildren(this IObjectStore store, long parentId, string? tagName, int? objectType)
    {
        using var commands = store.CreateCommands();
        return ResolveChildren(commands, parentId, tagName, objectType);
    }

    /// <summary>
    /// Walks every level below parentId breadth first and returns matching descendants without
    /// duplicates, in no set order.
    /// </summary>
    public static long[] ResolveChildren(IObjectStoreCommands commands, long parentId, string? tagName, int? objectType)
    {
        var result = new HashSet<long>();
        var done = new HashSet<long>();

        long[] newIds;
        for (var currentIds = new[] { parentId }; currentIds.Length > 0; currentIds = newIds)
        {
            // Marking ids as done before descending stops cycles and shared children from being
            // visited twice.
            done.UnionWith(currentIds);
            var childrenIds = commands.GetChildrenIds(currentIds).ToArray();
            var childrenTypes = commands.GetObjectTypes(childrenIds);

            var childrenWithType = childrenIds.Select((id, index) => new ObjectWithType
            {
                Id = id,
                Type = childrenTypes[index]
            }).ToArray();

            // Only parent types are expanded further; the filters below do not limit which ids are
            // walked.
            newIds = childrenWithType.Where(obj => obj.IsParent).Select(obj => obj.Id).Except(done).ToArray();

            IEnumerable<ObjectWithType> newResult = childrenWithType;
            if (objectType.HasValue)
            {
                newResult = newResult.Where(obj => obj.Type == objectType.Value);
            }

            if (!string.IsNullOrEmpty(tagName))
            {
                newResult = newResult.Where(obj => commands.GetTags(obj.Id).Any(tag => tag.Name == tagName));
            }

            result.UnionWith(newResult.Select(obj => obj.Id));
        }

        return result.ToArray();
    }

    /// <summary>
    /// Pairs an id with its type so the parent check and the filters can share one lookup.
    /// </summary>
    private class ObjectWithType
    {
        public long Id;
        public int Type;

        public bool IsParent => Array.IndexOf(ObjectTypes.AllParentObjects, Type) != -1;
    }

    /// <summary>
    /// Lazily yields all descendants whose bounds overlap the selection; each object is loaded one
    /// at a time while enumerating, so commands must stay open.
    /// </summary>
    public static IEnumerable<StorageObject> ResolveChildren(IObjectStoreCommands commands, long parentId, SelectionBounds selection)
    {
        var childrenIds = ResolveChildren(commands, parentId, null, null);
        foreach (var childrenId in childrenIds)
        {
            var storageObject = commands.GetObject(childrenId);
            var bounds = storageObject.Bounds;
            if (InRange(selection.X1, selection.X2, bounds.X1, bounds.X2) &&
                InRange(selection.Y1, selection.Y2, bounds.Y1, bounds.Y2) &&
                InRange(selection.Z1, selection.Z2, bounds.Z1, bounds.Z2) &&
                InRange(selection.T1, selection.T2, bounds.T1, bounds.T2))
            {
                yield return storageObject;
            }
        }
    }

    /// <summary>
    /// Select ParentObject which contain the given <paramref name="objectIds"/>.
    /// </summary>
    /// <param name="objectIds">Ids of the child objects</param>
    /// <param name="parentType">Expected type of the parent object</param>
    /// <param name="parentNameFilter">Contains-Filter applied to the nam of the parent object</param>
    /// <param name="parentTags">Tags the parent object has to have</param>
    /// <returns>Contains an entry for each object in <paramref name="objectIds"/>.
    /// The value is the highest parent of the given type or <c>null</c> if there is no parent at all.</returns>
    public static IEnumerable<ParentObject?> FindParents(IObjectStoreCommands commands, long[] objectIds, int parentType, string? parentNameFilter, string[]? parentTags)
        => commands.Store.AsQueryable().FindParents(objectIds, parentType, parentNameFilter, parentTags);

    /// <summary>
    /// Get all parents of a child object
    /// </summary>
    public static ISet<long> GetAncestorIds(IObjectStoreCommands commands, long childId)
    {
        // Walks upward level by level; done prevents endless looping when parent links form a
        // cycle.
        var currentIds = new[] { childId };
        var done = new SortedSet<long>(); // are not parents
        var ancestorIds = new SortedSet<long>(); //result

        while (currentIds.Length > 0) //depth iteration
        {
            var parents = commands.GetParentIds(currentIds);
            done.UnionWith(currentIds);
            ancestorIds.UnionWith(parents);
            // Parents already visited are not asked again, but all of them are still added to the
            // result.
            currentIds = parents.Except(done).ToArray();
        }
        return ancestorIds;
    }

    /// <summary>
    /// Finds object ids that match the selection.
    /// </summary>
    /// <returns>Enumeration of object ids that match the given selection</returns>
    public static IEnumerable<long> FindObjectIds(this IObjectStore store, FindObjectIdSelection selection)
        => store.AsQueryable().FindObjectIds(selection);

    /// <summary>
    /// Finds unused ids that match the given selection.
    /// </summary>
    public static IEnumerable<FreeSpot> FindFreeSpots(this IObjectStore store, FindFreeSpotSelection selection)
        => store.AsQueryable().FindFreeSpots(selection);

    /// <summary>
    /// Checks whether both ranges overlap.
    /// </summary>
    /// <param name="sel1">First range min</param>
    /// <param name="sel2">First range max</param>
    /// <param name="bounds1">Second range min</param>
    /// <param name="bounds2">Second range max</param>
    /// <returns>Both ranges overlap.</returns>
    private static bool InRange(int? sel1, int? sel2, int bounds1, int bounds2)
    {
        // If we do not have AT LEAST one bound, do not filter.
        return (sel1 is null || sel2 is null) ||
               // Are the max bounds out of the range?
               (bounds2 >= sel1.Value && bounds1 <= sel2.Value);
    }
}
