/*
 * Copies objects from a source object store into a target that subclasses supply through
 * AddToTarget, and keeps a map from each source id to the id of its copy. Every public CopyFrom
 * overload builds a CopyObjectSelection and passes it to the private CopyFrom. That method takes
 * the ids given or finds them by query, then walks them under a progress monitor. CopyObjectCore
 * loads an object with its tags, geometry and type-specific data, copies its children first, then
 * hands the object to AddToTarget. The shared id map stops any object being copied twice and lets
 * track and trace layouts be rewritten to the new child ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using calnera.ImageAbstraction;

namespace calnera.objectstore.features;

public abstract class CopyObjectHelper
{
    /// <summary>
    /// Keyed by source id, valued by the copy's id in the target. Nothing here clears it, so it
    /// spans every CopyFrom call on one instance. Because it is sorted by key, GetCreatedIds
    /// returns copies in the order of their original ids.
    /// </summary>
    private readonly SortedDictionary<long, long> m_idMap = [];
    private bool m_resetTagIds = true;
    private bool m_copyCompartments = true;
    /// <summary>
    /// Geometry is loaded only for objects whose NumericTypeId appears in this array.
    /// </summary>
    private static readonly int[] ObjectTypesWithGeometry = [30, 90, 50, 40, 10];
    public bool ResetTagIds
    {
        get => m_resetTagIds;
        set => m_resetTagIds = value;
    }

    public bool CopyCompartments
    {
        get => m_copyCompartments;
        set => m_copyCompartments = value;
    }

    /// <summary>
    /// Returns all copies created by the <see cref="CopyFrom(IObjectStore, long[], IProgressMonitor)" /> operation, ordered by the id of their original.
    /// </summary>
    public long[] GetCreatedIds()
    {
        return m_idMap.Values.ToArray();
    }

    public IDictionary<long, long> OriginalToCopyMap => m_idMap;

    public void CopyFrom(IObjectStore sourceStore, long[]? ids, IProgressMonitor monitor)
    {
        var selection = new CopyObjectSelection();
        // A null array leaves Ids unset, so the private CopyFrom queries the source with no tag,
        // bounds or scope filter.
        if (ids != null)
            selection.Ids = ids;
        CopyFrom(sourceStore, selection, monitor);
    }

    public void CopyFrom(IObjectStore sourceStore,
                         IImage5D sourceImage,
                         string[]? tags,
                         SelectionBounds? bounds,
                         IProgressMonitor monitor)
    {
        var selection = new CopyObjectSelection
        {
            ScopeId = sourceStore.GetScopeID(sourceImage),
            Tags = tags,
            Bounds = bounds
        };
        CopyFrom(sourceStore, selection, monitor);
    }

    public void CopyFrom(IObjectStore sourceStore,
                         ScopeID? sourceScopeId,
                         string[]? tags,
                         SelectionBounds? bounds,
                         IProgressMonitor monitor)
    {
        var selection = new CopyObjectSelection
        {
            ScopeId = sourceScopeId,
            Tags = tags,
            Bounds = bounds
        };
        CopyFrom(sourceStore, selection, monitor);
    }

    private void CopyFrom(IObjectStore sourceStore, CopyObjectSelection selection, IProgressMonitor monitor)
    {
        long[]? ids = selection.Ids;
        if (ids == null)
        {
            Selection sourceQuery = new();
            // An empty tag array adds no tag filter, the same as null.
            if (selection.Tags is { Length: > 0 })
                sourceQuery.SetTags(selection.Tags);
            if (selection.Bounds != null)
                sourceQuery.SetBounds(selection.Bounds);
            if (selection.ScopeId.HasValue)
                sourceQuery.SetScope(selection.ScopeId.Value);
            // only Ids required
            sourceQuery.SetParts(ObjectParts.None);
            ids = sourceStore.LoadObjects(sourceQuery).Select(info => info.Id).ToArray();
        }
        using IObjectStoreCommands sourceCommands = sourceStore.CreateCommands();
        monitor.BeginTask(ids.Length);
        foreach (long id in ids)
        {
            // On cancel the loop returns before Done is called, and objects copied so far stay in
            // the id map.
            if (monitor.IsCanceled)
                return;
            CopyObjectCore(sourceCommands, id, monitor.Token);
            monitor.Worked();
        }
        monitor.Done();
    }

    /// <returns>id of object inside target store/scope</returns>
    private long CopyObjectCore(IObjectStoreCommands sourceCommands, long id, CancellationToken token)
    {
        // An id repeated in the input, or a child shared by several parents, resolves here to its
        // single existing copy.
        if (m_idMap.TryGetValue(id, out var copiedId))
            return copiedId;

        StorageObject srcObject = sourceCommands.GetObject(id);

        srcObject.Tags = sourceCommands.GetTags(id).ToList();

        // With ResetTagIds set, every loaded tag gets Id 0 before the object reaches AddToTarget,
        // so no tag id from the source store is carried over.
        if (m_resetTagIds && srcObject.Tags != null)
        {
            foreach (var tag in srcObject.Tags)
                tag.Id = 0;
        }

        if (Array.IndexOf(ObjectTypesWithGeometry, srcObject.NumericTypeId) > -1)
        {
            srcObject.Geometries = sourceCommands.GetGeometry(id).ToList();
        }
        switch (srcObject)
        {
            case SurfaceObject surfaceObject:
                surfaceObject.Mesh = sourceCommands.GetSurfaceMesh(id);
                break;
            case TrackObject trackObject:
                trackObject.Layout = sourceCommands.GetTrackLayout(trackObject.Id);
                break;
            case TraceObject traceObject:
                traceObject.Layout = sourceCommands.GetTraceLayout(traceObject.Id);
                break;
        }

        // Children are copied before the parent is added, so by the time AddToTarget runs, the
        // parent's Children list already holds target ids.
        if (srcObject is ParentObject parentObject)
            CopyChildrenCore(sourceCommands, parentObject, token);

        long newObjectId = AddToTarget(srcObject);
        m_idMap[id] = newObjectId;
        return newObjectId;
    }

    private void CopyChildrenCore(IObjectStoreCommands commands, ParentObject parentObject, CancellationToken token)
    {
        // For type id 30 with CopyCompartments off, no children are copied and Children is left as
        // GetObject returned it.
        if (parentObject.NumericTypeId == 30 && !m_copyCompartments)
        {
            return;
        }

        long[] childrenIds = commands.GetChildrenIds(parentObject.Id).ToArray();
        var children = new List<StorageObject>(childrenIds.Length);
        foreach (long childrenId in childrenIds)
        {
            var newChildId = CopyObjectCore(commands, childrenId, token);
            // Each child is listed as a SegmentObject stub that carries only the new id, whatever
            // the child's real type.
            children.Add(new SegmentObject { Id = newChildId });
        }

        parentObject.Children = children;

        if (parentObject is TrackObject trackObject && trackObject.Layout != null)
        {
            // This runs after every child is in m_idMap, so the layout's source ids can be swapped
            // for target ids.
            TrackLayoutFactory.Translate(trackObject.Layout, m_idMap);
        }

        if (parentObject is TraceObject traceObject && traceObject.Layout != null)
        {
            TraceLayoutFactory.Translate(traceObject.Layout, m_idMap);
        }
    }

    /// <summary>
    /// Receives the fully loaded source object, whose children are already copied, and returns its
    /// id in the target; parents and the id map record that value.
    /// </summary>
    protected abstract long AddToTarget(StorageObject storageObjects);
}
