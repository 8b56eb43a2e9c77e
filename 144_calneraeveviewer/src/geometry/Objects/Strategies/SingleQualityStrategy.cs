/*
 * Decides which surface meshes to show at the live surface quality within a face budget derived
 * from mesh memory. CalculateDesiredState rebuilds internalState for the current timepoint.
 * CompileMeshRequests then walks objects from largest to smallest voxel count, reserving faces for
 * cached meshes and requesting meshing while budget remains. As meshes arrive, ShouldUpload
 * decides per entry whether to upload it, possibly evicting meshes of smaller objects, and
 * GetLoadingStatus reports counts. State changes happen under lockObject, and the counters also
 * use Interlocked so the status can read them without the lock.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using calnera.browser;
using calnera.eveviewer.geometry.Meshing;
using calnera.eveviewer.geometry.Objects.Storage;
using calnera.eveviewer.geometry.objects;
using calnera.eveviewer.geometry.visualization;
using calnera.eveviewer.preferences;
using calnera.objectstore.meshing;
using calnera.objectstore.meshing.preferences;
using calnera.objectstore.meshing.Service;
using calnera.objectstore.styles;
using Microsoft.Extensions.Logging;

namespace calnera.eveviewer.geometry.Objects.Strategies;

internal class SingleQualityStrategy : IObjectDisplayStrategy
{
    private IMeshService meshService;
    private MeshRequestHandler meshRequestHandler;

    private static readonly ILogger Log = LogManager.GetLogger<SingleQualityStrategy>();
    private readonly Lock lockObject = new();

    /// <summary>
    /// Ordered by voxel count descending, with ties broken by ascending Id. TryGetValue and Remove
    /// go through this comparer, so a lookup key must carry the same Id and VoxelCount as the
    /// stored entry.
    /// </summary>
    private readonly SortedSet<ObjectDisplayConfiguration> internalState =
        new(Comparer<ObjectDisplayConfiguration>.Create(StrategyUtils.VoxelCountComparer));
    private readonly bool isRejectionCounterEnabled;
    private readonly int maxRejectedMeshesCount = 50;
#pragma warning disable IDE0052
    private readonly ViewModel viewModel;
#pragma warning restore IDE0052

    // Face accounting. Used in many TryToRenderObject calls --> atomic
    private long facesUsedExternally, faceLimit;
    /// <summary>
    /// Faces reserved in the current desired state; reset to 0 at the start of each calculation and
    /// checked against faceLimit.
    /// </summary>
    private long facesUsed;
    private bool isCalculatingDesiredState;
    private long requestedCount;
    private long approximationCount;
    private bool isDeterministicLoad = false;
    private int rejectedMeshesCount;

    public SingleQualityStrategy(ViewModel viewModel, bool isRejectionCounterEnabled)
    {
        this.viewModel = viewModel;
        maxRejectedMeshesCount = MeshingPreferences.MaxRejectedMeshesCount;
        // The rejection limit applies only when the caller enables it and the preference gives a
        // positive count; the preference replaces the field's initializer value.
        this.isRejectionCounterEnabled = isRejectionCounterEnabled && maxRejectedMeshesCount > 0;
    }

    public void CalculateDesiredState(
        IObjectStorage objectStorage,
        int currentTimepoint,
        IEnumerable<long> changedIds,
        CancellationToken cancellationToken = default)
    {
        var quality = MeshingPreferences.LiveSurfaceQuality;

        using (lockObject.EnterScope())
        {
            isCalculatingDesiredState = true;

            // Each calculation starts a fresh rejection count, so CancelFurtherMeshing fires only
            // after maxRejectedMeshesCount rejections within one pass.
            rejectedMeshesCount = 0;

            internalState.Clear();
            // FaceLimit is already updated, equivalent to the facesAddedTo demanded to cache
            Interlocked.Exchange(ref facesUsed, 0);
            Interlocked.Exchange(ref requestedCount, 0);
            Interlocked.Exchange(ref approximationCount, 0);

            // Without a mesh service there is no handler, so the state stays empty and the
            // counters stay zero.
            if (meshRequestHandler == null)
            {
                isCalculatingDesiredState = false;
                return;
            }

            // ToList to prevent locking the storage due to yield returns
            var forDisplay = objectStorage.FindSegments(x =>
                    x.ObjectType == 30
                    && x.Visualization3D == ObjectVisualization.Surface
                    && x.T1 <= currentTimepoint && x.T2 >= currentTimepoint)
                .OrderByDescending(x => x.VoxelCount)
                .ToList();

            // The flag is cleared before throwing so GetLoadingStatus does not keep reporting a
            // running calculation. The same reset comes before every throw below.
            if (forDisplay.Count == 0 || cancellationToken.IsCancellationRequested)
            {
                isCalculatingDesiredState = false;
                cancellationToken.ThrowIfCancellationRequested();
                return;
            }

            foreach (var rep in forDisplay)
            {
                // Each object starts unloaded with no mesh info, unless its current mesh already
                // has the live quality and a known face count.
                var odc = new ObjectDisplayConfiguration
                {
                    Id = rep.ObjectId,
                    VoxelCount = rep.VoxelCount,
                    MeshEntryInfo = null,
                    Loaded = false
                };

                var info = rep.MeshInfo;
                if (info != null && info.Quality == MeshingPreferences.LiveSurfaceQuality && info.Faces != -1)
                {
                    odc = odc with { MeshEntryInfo = rep.MeshInfo, Loaded = true };
                }

                internalState.Add(odc);

                if (cancellationToken.IsCancellationRequested)
                {
                    isCalculatingDesiredState = false;
                    cancellationToken.ThrowIfCancellationRequested();
                }
            }

            List<MeshEntryInfo> newMeshEntries;
            
            try
            {
                // Assigns face budget, marks the objects to mesh and replaces internalState with
                // the updated entries.
                newMeshEntries = CompileMeshRequests(quality, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                isCalculatingDesiredState = false;
                throw;
            }
            
            var requests = newMeshEntries.Select(info => new MeshRequest(info.Id, info.Quality, MeshingPriority.High))
                .ToList();

            if (cancellationToken.IsCancellationRequested)
            {
                isCalculatingDesiredState = false;
                cancellationToken.ThrowIfCancellationRequested();
            }

            // Unloaded objects that were not requested remain approximations: with 10 unloaded and
            // 4 requested, approximationCount becomes 6.
            var approxRequests = internalState.Count(state => !state.Loaded);
            Interlocked.Exchange(ref requestedCount, requests.Count);
            Interlocked.Exchange(ref approximationCount, approxRequests - requestedCount);

            // The returned result is not awaited; meshes come back later through ShouldUpload.
            meshRequestHandler.RequestAsync(requests);
            isDeterministicLoad = true;
            isCalculatingDesiredState = false;
        }
    }

    /// <summary>
    /// Returns whether to upload the entry plus the ids whose meshes were evicted to make room.
    /// Only an entry for an object still in storage and still pending in internalState at the same
    /// quality can be accepted.
    /// </summary>
    public (bool, long[]) ShouldUpload(MeshEntry entry, IObjectStorage objectStorage)
    {
        var evictedIds = Array.Empty<long>();

        using (lockObject.EnterScope())
        {
            ObjectDisplayConfiguration odc = new ObjectDisplayConfiguration {Id = entry.Id};
            var rep = objectStorage.GetObject(entry.Id);

            if (rep == null)
            {
                // Note: it is still possible that the strategy lock is not sequenced with unloads.
                if (internalState.TryGetValue(odc, out var existingConfig)
                    && existingConfig.MeshEntryInfo?.Quality == entry.Quality)
                {
                    Log.LogError("Object with ID {Id} not found in object storage, but is still in the current strategy request: Quality of entry {quality}", entry.Id, entry.Quality);
                    Interlocked.Decrement(ref requestedCount);
                }
                return (false, evictedIds);
            }

            // VoxelCount must match the stored entry so the comparer-based lookup can find it.
            odc = odc with {VoxelCount = rep.VoxelCount};

            if (!internalState.TryGetValue(odc, out var actualObjectDisplayConfiguration)
                || actualObjectDisplayConfiguration.Loaded
                || actualObjectDisplayConfiguration.MeshEntryInfo?.Quality != entry.Quality)
            {
                return (false, evictedIds); // Not requested in the current strategy (or meanwhile)
            }
            
            // If the object already holds a mesh at this quality, it is only marked loaded and no
            // upload happens.
            if (rep.MeshInfo?.Quality == entry.Quality)
            {
                if (actualObjectDisplayConfiguration.Loaded == false)
                {
                    actualObjectDisplayConfiguration = actualObjectDisplayConfiguration with {Loaded = true};
                    internalState.Remove(odc);
                    internalState.Add(actualObjectDisplayConfiguration);
                    Interlocked.Decrement(ref requestedCount);
                }

                return (false, evictedIds); //Up-to-date or cheaply reachable one
            }

            // Try to free up some faces to account for new Object's mesh entry
            if (actualObjectDisplayConfiguration.MeshEntryInfo.Faces == -1)
            {
                // A face count of -1 means the request was made without a known size, so the
                // budget is checked now. Example: limit 1000, used 900, and a 300-face entry for
                // an object with no mesh needs 300 with 100 left, so 200 must be freed. If
                // candidates free 250, then 300 − 250 = 50 fits and facesUsed becomes 950; if they
                // free only 150, the entry is rejected.
                var additionalFaceBudgetNeeded = entry.Faces - (rep.MeshInfo?.Faces ?? 0);
                var currentFacesLeft = faceLimit - facesUsed;
                var (collectEvictionCandidates, collectedFaces) = 
                    CollectEvictionCandidates(actualObjectDisplayConfiguration, additionalFaceBudgetNeeded - currentFacesLeft);

                if (additionalFaceBudgetNeeded - collectedFaces <= currentFacesLeft) // may have freed up enough space
                {
                    Interlocked.Add(ref facesUsed, -collectedFaces);
                    Interlocked.Add(ref facesUsed, additionalFaceBudgetNeeded); // account for the new entry

                    actualObjectDisplayConfiguration = actualObjectDisplayConfiguration with {MeshEntryInfo = entry.ToMeshEntryInfo()};
                    // Evicted objects become approximations, and their ids go back to the caller
                    // with the upload decision.
                    evictedIds = Evict(collectEvictionCandidates);
                }
                else
                {
                    // We would need to un-mesh more faces if we accept this entry, so we won't accept it.
                    actualObjectDisplayConfiguration = actualObjectDisplayConfiguration with {Loaded = true, MeshEntryInfo = null};
                    // The rejected object is stored as loaded with no mesh info, so later entries
                    // for it are refused and it counts as an approximation.
                    Interlocked.Increment(ref approximationCount);
                    isDeterministicLoad = true;
                    internalState.Remove(odc);
                    internalState.Add(actualObjectDisplayConfiguration);
                    Interlocked.Decrement(ref requestedCount);
                    rejectedMeshesCount += 1;
                    
                    if (isRejectionCounterEnabled && rejectedMeshesCount >= maxRejectedMeshesCount)
                    {
                        CancelFurtherMeshing();
                    }
                    
                    return (false, evictedIds);
                }
            }

            // Reached for entries of known size, already counted in CompileMeshRequests, and for
            // accepted unknown-size entries, whose updated info is stored here.
            actualObjectDisplayConfiguration = actualObjectDisplayConfiguration with {Loaded = true};
            internalState.Remove(odc);
            internalState.Add(actualObjectDisplayConfiguration);
            Interlocked.Decrement(ref requestedCount);
            return (true, evictedIds);
        }
    }
    public void SetMeshService(IMeshService service)
    {
        using (lockObject.EnterScope())
        {
            meshService = service;
            UpdateFaceBudget();

            if (meshService == null)
            {
                meshRequestHandler = null;
            }
            else
            {
                // viewModel is passed as EveViewerModel, which gives null for any other view model
                // type.
                meshRequestHandler = new MeshRequestHandler(meshService, viewModel as EveViewerModel);
            }
        }
    }
    public LoadingStatus GetLoadingStatus()
    {
        var contentAmount = Interlocked.Read(ref approximationCount);
        var requested = Interlocked.Read(ref requestedCount);
        var fromStrategy = internalState.Count;
        // With 10 objects in the state, 3 approximations and 2 pending requests, this passes 7, 5
        // and 3 together with the two flags.
        return new LoadingStatus(fromStrategy - contentAmount, fromStrategy - contentAmount - requested
            , contentAmount, isDeterministicLoad, isCalculatingDesiredState);
    }

    public void SetFaceReduction(long usedFaces, IObjectStorage objectStorage)
    {
        using (lockObject.EnterScope())
        {
            facesUsedExternally = usedFaces;
            // External usage is subtracted from faceLimit at once, so later budget checks in
            // ShouldUpload and the next calculation see the smaller limit.
            UpdateFaceBudget();
        }
    }

    /// <summary>
    /// The caller subtracts the freed faces from facesUsed; this method does not.
    /// </summary>
    private long[] Evict(List<ObjectDisplayConfiguration> evictionCandidates)
    {
        if (evictionCandidates.Count == 0) return [];

        foreach (var odc in evictionCandidates)
        {
            internalState.Remove(odc);
            var newOdc = odc with {Loaded = true, MeshEntryInfo = null};
            internalState.Add(newOdc);
            Interlocked.Increment(ref approximationCount);
        }

        return evictionCandidates.Select(odc => odc.Id).ToArray();
    }
    
    private (List<ObjectDisplayConfiguration>, long) CollectEvictionCandidates(
        ObjectDisplayConfiguration objectStateInStrategy, long additionalFaceBudgetNeeded)
    {
        var evictionCandidates = new List<ObjectDisplayConfiguration>();
        long freedUpFaces = 0;
        if (additionalFaceBudgetNeeded > 0)
        {
            // Walks from the smallest object upward, taking only meshed objects with a known face
            // count that are strictly smaller than the incoming one, until the shortfall is
            // covered. The total can overshoot or fall short.
            foreach (var state in internalState.Reverse())
            {
                if (freedUpFaces >= additionalFaceBudgetNeeded) break;
                if (state.MeshEntryInfo != null
                    && state.MeshEntryInfo.Faces != -1
                    && objectStateInStrategy.VoxelCount > state.VoxelCount)
                {
                    evictionCandidates.Add(state);
                    freedUpFaces += state.MeshEntryInfo.Faces;
                }
            }
        }

        return (evictionCandidates, freedUpFaces);
    }

    private void CancelFurtherMeshing()
    {
        meshService?.CancelAll();
        Interlocked.Exchange(ref requestedCount, 0);
    }

    private void UpdateFaceBudget()
    {
        // faceLimit becomes mesh memory divided by 84 bytes per face, scaled by
        // MeshMemoryLimitFactor, minus external usage, and floored at 0. For example, 84,000,000
        // bytes gives 1,000,000 faces; a factor of 0.5 gives 500,000; minus 100,000 external faces
        // leaves 400,000.
        StrategyUtils.UpdateFaceBudget(ref faceLimit, ref facesUsedExternally);
    }

    private List<MeshEntryInfo> CompileMeshRequests(SurfaceQuality targetQuality, CancellationToken cancellationToken)
    {
        var newMeshEntries = new List<MeshEntryInfo>();
        // Changes go to a copy because a SortedSet cannot be modified while it is enumerated; the
        // copy replaces internalState at the end.
        var tempInternalState = new SortedSet<ObjectDisplayConfiguration>(internalState, Comparer<ObjectDisplayConfiguration>.Create(StrategyUtils.VoxelCountComparer));
        foreach (var objectDisplayConfig in internalState)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var meshEntry = GetMeshEntry(objectDisplayConfig.Id, targetQuality);
            var isInStrategyInRightQuality =
                objectDisplayConfig.Loaded && objectDisplayConfig.MeshEntryInfo != null;

            var isCached = meshEntry.Faces != -1;
            // Fraction of the budget still free: a limit of 1000 with 850 used gives 0.15, so
            // uncached objects are still requested. A zero limit gives NaN or negative infinity,
            // so nothing uncached is requested.
            var freePercentage = (float) (faceLimit - facesUsed) / faceLimit;

            // If it is not cached and there is still enough space left we ask for caching.
            if (!isCached && freePercentage > 0.1f)
            {
                // Uncached requests reserve no faces here; their size is checked in ShouldUpload
                // when the mesh arrives.
                var updatedStateInfo = objectDisplayConfig with
                {
                    MeshEntryInfo = meshEntry,
                    Loaded = false
                };

                tempInternalState.Remove(objectDisplayConfig);
                tempInternalState.Add(updatedStateInfo);
                newMeshEntries.Add(meshEntry);
            }
            else if (isCached && facesUsed + meshEntry.Faces <= faceLimit)
            {
                // Objects already loaded with mesh info keep it, count only their stored faces and
                // get no request.
                if (isInStrategyInRightQuality)
                {
                    facesUsed += objectDisplayConfig.MeshEntryInfo.Faces;
                    //Loaded -> don't need to re-render it because it is already there
                }
                else
                {
                    facesUsed += meshEntry.Faces;

                    var updatedStateInfo = objectDisplayConfig with
                    {
                        MeshEntryInfo = meshEntry,
                        Loaded = false
                    };

                    tempInternalState.Remove(objectDisplayConfig);
                    tempInternalState.Add(updatedStateInfo);

                    // We only add the request if the object has no mesh yet because we can
                    // skip the request if the object already has an approximation in RAM.
                    newMeshEntries.Add(meshEntry);
                }
            }
        }

        // Objects that fit neither branch stay unloaded without mesh info and count as
        // approximations.
        internalState.Clear();
        internalState.UnionWith(tempInternalState);

        return newMeshEntries;
    }

    private MeshEntryInfo GetMeshEntry(long objectId, SurfaceQuality targetQuality)
    {
        if (meshService == null)
        {
            throw new InvalidOperationException("MeshService not set");
        }

        // Falls back to a new MeshEntryInfo for this id and quality when no cached entry matches.
        return meshService.CachedEntriesForId(objectId)
            .FirstOrDefault(x => x.Quality == targetQuality, new MeshEntryInfo(objectId, targetQuality, 0));
    }
}
