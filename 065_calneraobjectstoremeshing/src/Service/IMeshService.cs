/*
 * Declares the mesh service contract and its static helpers. MeshServices.For passes construction
 * to MeshServiceFactory. MeshSingleSegment meshes one segment synchronously through MeshingWorker
 * and wraps the result in a MeshEntry keyed by object id and surface quality. MeshEntryInfo is the
 * same entry without the mesh itself.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using calnera.browser;
using calnera.ImageAbstraction;

namespace calnera.objectstore.meshing.Service;

public interface IMeshService
{
    event EventHandler<MeshEventArgs> MeshEvent;

    Mesh? GetCachedMesh(Int64 objectId, SurfaceQuality quality = SurfaceQuality.Default);

    MeshEntryInfo[] CachedEntriesForId(Int64 objectId);

    void CancelAll();
    void Invalidate();
    void RequestWithoutCacheLookUp(IEnumerable<MeshRequest> requests, IProgressMonitor monitor);

    void Request(
            IEnumerable<MeshRequest> requests,
            CancellationToken token,
            ITraceMesher? traceMesher = null,
            Boolean pushTemp = false
    );

    void RequestAsync(IEnumerable<MeshRequest> requests, ITraceMesher? traceMesher = null);
}

/// <summary>
/// The mesh service's static entry points (static interface members do not build on net48).
/// </summary>
public static class MeshServices
{
    public static IMeshService For(Document document, Boolean useAnalysis)
    {
        return MeshServiceFactory.Create(document, useAnalysis);
    }

    /// <summary>
    /// Returns null when the worker produces no mesh; otherwise the entry's Faces is taken from the
    /// mesh's own FaceCount.
    /// </summary>
    public static MeshEntry? MeshSingleSegment(
            SegmentObject obj,
            ObjectMeshingSettings settings,
            CancellationToken token
    )
    {
        var mesh = MeshingWorker.Mesh(obj, settings, token);
        if( mesh is not null ) {
            return new MeshEntry(obj.Id, settings.SurfaceQuality, mesh.FaceCount, mesh);
        }
        return null;
    }
}

public record MeshEntryInfo(Int64 Id, SurfaceQuality Quality, Int64 Faces)
{
    /// <summary>
    /// Reserved Faces value of -1, below any real face count.
    /// </summary>
    public const Int64 FACE_COUNT_UNKNOWN = -1;
}

public record MeshEntry(Int64 Id, SurfaceQuality Quality, Int64 Faces, TriangleMesh Mesh)
{
    /// <summary>
    /// Keeps id, quality and face count and drops the TriangleMesh, so the summary does not hold on
    /// to the mesh.
    /// </summary>
    public MeshEntryInfo ToMeshEntryInfo()
    {
        return new MeshEntryInfo(Id, Quality, Faces);
    }
}
