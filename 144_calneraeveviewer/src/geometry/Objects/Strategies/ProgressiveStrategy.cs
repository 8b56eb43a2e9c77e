#nullable disable
using calnera.eveviewer.geometry.Meshing;
using calnera.eveviewer.geometry.Objects.Storage;
using calnera.objectstore.meshing;
using calnera.objectstore.meshing.preferences;
using calnera.objectstore.meshing.Service;
using calnera.objectstore.styles;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.Metrics;
using System.Linq;
using System.Threading;
using System.Windows.Media.Media3D;

namespace calnera.eveviewer.geometry.Objects.Strategies;

/// <summary>
/// Implements the object display strategy by initially loading all objects with
/// low mesh quality and progressively increasing the quality until the desired
/// level is reached.
/// </summary>
internal class ProgressiveStrategy : IObjectDisplayStrategy
{
    private readonly object lockObject = new();

    /// <summary>
    /// The current state: all objects with all their known qualities.
    /// </summary>
    private readonly SortedSet<ObjectDisplayConfiguration> state = new(Comparer<ObjectDisplayConfiguration>.Create(StrategyUtils.VoxelCountComparer));

    /// <summary>
    /// The mesh service used to get the objects to display.
    /// </summary>
    private IMeshService meshService;

    // background state
    private Meshing.MeshRequestHandler meshRequestHandler;
    private long facesUsedExternally = 0;       // face count for objects outside of current maxVoxel range
    private long faceLimit;
    private long facesUsed;
    private bool isCalculatingDesiredState;
    private long requestedCount;        // used for computing loading status only
    private long approximationCount;    // the number of objects that only have approximation meshes
    private SurfaceQuality? currentQuality; // the quality that is aimed at
    private bool isDeterministicLoad;   // whether the remaining progress can be determined deterministically
    private ObjectDisplayConfiguration? smallestVisible;  // the smallest object that takes part in mesh updates
    private bool stop;
    private browser.ViewModel viewModel;  // the view model that is used to invoke the progress updates

    /// <summary>
    /// Constructs a new strategy object for the progressive algorithm.
    /// </summary>
    /// <param name="viewModel">The view model that is used to invoke the progress updates.</param>
    public ProgressiveStrategy(browser.ViewModel viewModel)
    {
        this.viewModel = viewModel;
    }

    /// <summary>
    /// Calculates the desired state of the object list based on the given current
    /// state.
    /// </summary>
    /// <param name="currentState">The current loading state.</param>
    /// <param name="currentTimepoint">The currently selected timepoint.</param>
    /// <param name="changedIds">The ids of objects that have changed in the currentState.</param>
    /// <param name="cancellationToken">Cancellation token to signal that creating the desired state should be cancelled.</param>
    public void CalculateDesiredState(IObjectStorage currentState, int currentTimepoint, IEnumerable<long> changedIds, CancellationToken cancellationToken = default)
    {
        lock (lockObject)
        {
            isCalculatingDesiredState = true;
            state.Clear();
            facesUsed = 0;
            requestedCount = 0;
            approximationCount = 0;
            currentQuality = null;
            smallestVisible = null;
            stop = false;

            if (meshRequestHandler == null)  // no mesh service set
            {
                isCalculatingDesiredState = false;
                return;
            }

            // get all objects from the storage (sorted descending by voxel count), assuming
            // that large objects will probably be more interesting than small objects;
            // exclude auto-exclusions as they will never be displayed.
            var allObjects = currentState
                .FindSegments(x => x.ObjectType == (byte)calnera.objectstore.ObjectType.Segment /* Will remain 3D Faces*/ && x.Visualization3D == ObjectVisualization.Faces && x.T1 <= currentTimepoint && x.T2 >= currentTimepoint)
                .OrderByDescending(x => x.VoxelCount)
                .ToList();

            // The flag is reset before throwing so that GetLoadingStatus does not report a
            // calculation that has stopped.
            if (cancellationToken.IsCancellationRequested)
            {
                isCalculatingDesiredState = false;
                cancellationToken.ThrowIfCancellationRequested();
            }

            // initially add all objects with a low quality and without quality upgrades;
            // this is the first state that will be as close to the given requirements as
            // possible, given the available face limit for mesh display
            foreach (var obj in allObjects)
            {
                var configuration = new ObjectDisplayConfiguration()
                {
                    Id = obj.ObjectId,
                    VoxelCount = obj.VoxelCount,
                    MeshEntryInfo = null,
                    Loaded = false
                };
                state.Add(configuration);

                if (cancellationToken.IsCancellationRequested)
                {
                    isCalculatingDesiredState = false;
                    cancellationToken.ThrowIfCancellationRequested();
                }
            }

            // iteratively upgrade all objects to better quality until the
            // face limit is reached or the preferred quality is reached
            bool moreUpgrades = true;
            // Stops once currentQuality reaches LiveSurfaceQuality; a null currentQuality means no
            // pass has run yet.
            while (moreUpgrades && (currentQuality == null || MeshingPreferences.LiveSurfaceQuality.Compare(currentQuality.Value) > 0))
            {
                (moreUpgrades, var upgrades) = UpgradeQualities();
                // currentQuality moves one step per pass, independent of how many objects were
                // upgraded in that pass.
                currentQuality = NextSurfaceQuality(currentQuality);

                if (cancellationToken.IsCancellationRequested)
                {
                    isCalculatingDesiredState = false;
                    cancellationToken.ThrowIfCancellationRequested();
                }

                // The loop continues only while every object in the state received an upgrade; as
                // soon as one object did not, the remaining qualities are left to
                // CheckAndRequestQualityUpgrade after loading.
                if (upgrades.Count == 0 || upgrades.Count != state.Count)
                    break;  // if no more upgrades are possible, stay with the current state (extreme case: empty cache)
            }

            // ask to update meshes
            var requests = state.Where(entry => entry.MeshEntryInfo != null)
                .Select(entry => entry.MeshEntryInfo)
                .Select(info => new MeshRequest(info.Id, info.Quality, MeshingPriority.Normal))
                .ToList();

            if (cancellationToken.IsCancellationRequested)
            {
                isCalculatingDesiredState = false;
                cancellationToken.ThrowIfCancellationRequested();
            }

            // remember the requested mesh entries for reporting loading progress
            requestedCount = requests.Count;
            // Objects that got no mesh request are counted as approximations, so GetLoadingStatus
            // measures progress only over requested meshes.
            approximationCount = state.Count - requestedCount;

            meshRequestHandler.RequestAsync(requests);
            // The load counts as deterministic only while the requested set is the one computed
            // here; later downgrades or upgrades clear this flag.
            isDeterministicLoad = true;
            isCalculatingDesiredState = false;
        }
    }

    /// <summary>
    /// Retrieves whether the given mesh entry should be uploaded for the current state of object storage.
    /// Also a list of object ids is returned that should have their meshes removed.
    /// </summary>
    /// <param name="entry">The meshing service result to decide about.</param>
    /// <param name="objectStorage">The object storage to decide about.</param>
    /// <returns>(load, remove)</returns>
    public (bool, long[]) ShouldUpload(MeshEntry entry, IObjectStorage objectStorage)
    {
        lock (lockObject)
        {
            if (meshRequestHandler == null)
                return (false, []);

            var obj = objectStorage.GetObject(entry.Id);
            if (obj == null)
                return (false, []);

            var config = new ObjectDisplayConfiguration() { Id = obj.ObjectId, VoxelCount = obj.VoxelCount };

            // updates for non-existing objects are not wanted - this could have happened for a request
            // that was asynchronously handled while the object was removed in the object service
            // (especially common for small objects)
            if (!state.TryGetValue(config, out var existingConfig) ||
                existingConfig.Loaded ||    // the object has already been loaded before -> the request was one that was outdated
                existingConfig.MeshEntryInfo?.Quality != entry.Quality)
            {
                return (false, []);
            }

            // refresh requests are done when a mesh is generated and exists already
            // (in this case the currently loaded mesh is refreshed and we need mesh faces)
            if (obj.MeshInfo?.Quality == entry.Quality)
            {
                if (!existingConfig.Loaded)
                {
                    existingConfig.Loaded = true;
                    state.Remove(config);   // remove to ensure correct fast lookup
                    state.Add(existingConfig);

                    requestedCount = requestedCount - 1;
                    // The last pending mesh of a step can arrive through this branch, so the next
                    // upgrade step has to be triggered here as well.
                    CheckAndRequestQualityUpgrade();    // in case this was the last mesh of an upgrade to have loaded - no update could be sent so far
                }

                return (false, []);
            }

            // the face count of a requested mesh is only known now if it was not cached before (-1 indicates no mesh)
            if (existingConfig.MeshEntryInfo!.Faces == -1)
            {
                // try to actually update the mesh
                if (facesUsed - (obj.MeshInfo?.Faces ?? 0) + entry.Faces <= faceLimit)  // keep within budget
                {
                    facesUsed -= obj.MeshInfo?.Faces ?? 0;
                    facesUsed += entry.Faces;
                    existingConfig.MeshEntryInfo = entry.ToMeshEntryInfo();
                    if (smallestVisible == null || existingConfig.VoxelCount < smallestVisible.Value.VoxelCount)
                        smallestVisible = existingConfig;
                }
                else // cannot add this object without exceeding face limit: try to downgrade existing objects to make room for this one
                {
                    // check if this object would be too small to upgrade: do not downgrade meshes for it then, but just show it with low resolution
                    if (smallestVisible == null || existingConfig.VoxelCount < smallestVisible.Value.VoxelCount)
                    {
                        existingConfig.Loaded = true;
                        existingConfig.MeshEntryInfo = obj.MeshInfo;
                        if (existingConfig.MeshEntryInfo == null)
                            approximationCount++;

                        state.Remove(config);   // remove to ensure correct fast lookup
                        state.Add(existingConfig);
                        requestedCount = requestedCount - 1;
                        // Setting stop blocks any further upgrade step in
                        // CheckAndRequestQualityUpgrade until the next CalculateDesiredState.
                        stop = true;    // adding this object means we already arrived at the maximum face count, so no further quality upgrade is required
                        return (false, []);
                    }
                    else
                    {
                        // workLeft is a trial total; facesUsed and the state only change after the
                        // loop shows that enough faces can be freed.
                        var workLeft = facesUsed;
                        ObjectDisplayConfiguration? lastTested = smallestVisible;
                        List<ObjectDisplayConfiguration> changedObjects = [];

                        // downgrade objects starting with the smallest visible one, as long as they are
                        // smaller than this object and the face limit would still be exceeded
                        using var downgradeCandidates = state.GetViewBetween(state.First(), smallestVisible.Value).Reverse().GetEnumerator();
                        while (lastTested != null && existingConfig.VoxelCount > (lastTested?.VoxelCount ?? 0)
                            && workLeft - (obj.MeshInfo?.Faces ?? 0) + entry.Faces > faceLimit
                            && downgradeCandidates.MoveNext())
                        {
                            var downgradeConfig = downgradeCandidates.Current;
                            var downgradedMesh = NextLowerQuality(downgradeConfig);
                            workLeft -= downgradeConfig.MeshEntryInfo?.Faces ?? 0;
                            workLeft += downgradedMesh?.Faces ?? 0;
                            // The candidate is changed inside the loop even if the attempt fails
                            // afterwards; those changes stay in place when the method returns
                            // early below.
                            downgradeConfig.MeshEntryInfo = downgradedMesh;
                            downgradeConfig.Loaded = false;
                            changedObjects.Add(downgradeConfig);
                            lastTested = downgradeConfig;
                        }

                        // Even after all allowed downgrades the mesh does not fit, so it is
                        // counted as handled and not shown.
                        if (workLeft - (obj.MeshInfo?.Faces ?? 0) + entry.Faces > faceLimit)
                        {
                            if (obj.MeshInfo == null)
                                approximationCount++;
                            requestedCount = requestedCount - 1;
                            return (false, []);    // there is not enough space for this object...
                        }

                        // commit changes
                        facesUsed = workLeft;
                        smallestVisible = lastTested;
                        // Candidates downgraded below Low get a null mesh and need no request;
                        // their meshes are only removed through the returned id list.
                        var requestUpdates = changedObjects.Where(config => config.MeshEntryInfo != null).ToList();
                        requestedCount = requestedCount + requestUpdates.Count;
                        // Extra downgrade requests change the total during loading, so the
                        // progress can no longer be shown as a fixed percentage.
                        isDeterministicLoad = false;

                        // ask the changed objects to be downgraded, also visualize the target entry of the downgrade
                        meshRequestHandler.RequestAsync(requestUpdates.Select(config => new MeshRequest(config.Id, config.MeshEntryInfo.Quality, MeshingPriority.Normal)));
                        foreach (var changedConfig in changedObjects)
                        {
                            // The sorted set is reinserted after a change in the same way as the
                            // other entries here; removing first keeps the set from holding the
                            // same object twice.
                            state.Remove(changedConfig);   // must be removed first to be sure the sort order is updated correctly
                            state.Add(changedConfig);
                        }
                        existingConfig.Loaded = true;
                        state.Remove(config);   // must be removed first to be sure the sort order is updated correctly
                        state.Add(existingConfig);
                        requestedCount = requestedCount - 1;

                        // ask to remove all meshes for objects that are too small to visualize now
                        return (true, changedObjects.Select(config => config.Id).ToArray());
                    }
                }
            }

            // above decision was to actually update the object, so proceed updating the alive bookkeeping
            // and see if we are done with quality upgrades
            existingConfig.Loaded = true;
            state.Remove(config);   // must be removed first to be sure the sort order is updated correctly
            state.Add(existingConfig);
            requestedCount = requestedCount - 1;
            CheckAndRequestQualityUpgrade();

            return (true, []);
        }
    }

    /// <summary>
    /// Sets the mesh service that provides the meshes to display.
    /// </summary>
    public void SetMeshService(IMeshService service)
    {
        lock (lockObject)
        {
            meshService = service;
            // The budget is recalculated before the handler is replaced, so a null service still
            // leaves a valid faceLimit.
            UpdateFaceBudget();     // update face budget related members

            // create a mesh service handler that is connected to the viewmodel (if the meshService is not null)
            if (meshService == null)
                meshRequestHandler = null;
            else
                meshRequestHandler = new MeshRequestHandler(meshService, viewModel as EveViewerModel);
        }
    }

    private void CheckAndRequestQualityUpgrade()
    {
        // This runs only when every request of the current step is done, nothing has stopped the
        // upgrades, and the target quality is not yet reached.
        if (requestedCount == 0 && stop == false && !(currentQuality != null && MeshingPreferences.LiveSurfaceQuality.Compare(currentQuality.Value) <= 0))
        {
            // all requests for this quality are done, so maybe request new upgrades
            var (moreUpgrades, upgrades) = UpgradeQualities();
            currentQuality = NextSurfaceQuality(currentQuality);

            // remember the requested mesh entries for reporting loading progress
            requestedCount = upgrades.Count;
            isDeterministicLoad = false;

            meshRequestHandler?.RequestAsync(upgrades.Select(info => new MeshRequest(info.Id, info.Quality, MeshingPriority.Normal)));
        }
    }

    /// <summary>
    /// Returns a new loading status, optionally including a determined percentage of loading progress.
    /// </summary>
    public LoadingStatus GetLoadingStatus()
    {
        lock (lockObject)
        {
            // Arguments in order: meshes to load, meshes already loaded, approximations, the
            // determinism flag, and whether a calculation is running.
            return new LoadingStatus(state.Count - approximationCount, state.Count - approximationCount - requestedCount, approximationCount, isDeterministicLoad, isCalculatingDesiredState);
        }
    }

    /// <summary>
    /// Sets the number of mesh faces that are used in visualization outside of this strategy.
    /// </summary>
    public void SetFaceReduction(long usedFaces, IObjectStorage objectStorage)
    {
        lock (lockObject)
        {
            facesUsedExternally = usedFaces;
            UpdateFaceBudget();
        }
    }

    /// <summary>
    /// Updates face budget related members according to 'facesUsedExternally'.
    /// </summary>
    private void UpdateFaceBudget()
    {
        StrategyUtils.UpdateFaceBudget(ref faceLimit, ref facesUsedExternally);
    }

    /// <summary>
    /// Upgrades the quality of object meshes to a better quality until the face limit is reached or no further quality is available.
    /// </summary>
    /// <returns>Whether further qualities could be reached, and the mesh infos that were used to fulfill this</returns>
    private (bool, List<MeshEntryInfo>) UpgradeQualities()
    {
        long sizeZeroReqs = 0;
        ObjectDisplayConfiguration? lastTested = null;
        var upgrades = new List<MeshEntryInfo>();
        // UpgradeQualities works on a copy and writes it back through Clear and UnionWith, so
        // entries in the sorted state are never re-keyed while the loop walks over it.
        var queue = new SortedSet<ObjectDisplayConfiguration>(state, Comparer<ObjectDisplayConfiguration>.Create(StrategyUtils.VoxelCountComparer));  // collect changes outside of the sorted set as changing a value in an existing entry  leads to problems with sorting...

        // The state is walked from largest to smallest voxel count, so any break leaves the larger
        // objects upgraded and all smaller ones at their previous quality.
        foreach (var entry in state)
        {
            var upgrade = NextBetterQuality(entry);
            if (upgrade == null)
                break;      // no further upgrade possible for this object
            if (upgrade.Quality == entry.MeshEntryInfo?.Quality)
                break;      // this means NextBetterQuality reached the end of the range, so there is no further mesh update possible

            // A face count of -1 marks a mesh that is not cached yet; it is let through without
            // charging the budget, and its real cost is charged in ShouldUpload once the mesh
            // arrives.
            if (upgrade.Faces == -1)    // no faces needed - this mesh will always fit into the limit
            {
                sizeZeroReqs++;  // remember that effectively we are going into the next quality step now

                var newEntry = entry;   // at this point we can safely change the entry as the sort order does not depend on the quality
                newEntry.MeshEntryInfo = upgrade;
                newEntry.Loaded = false;    // - this is an upgraded mesh for statistical purposes are waited up to be loaded
                queue.Remove(entry);
                queue.Add(newEntry);
                upgrades.Add(upgrade);
            }
            else if (facesUsed - (entry.MeshEntryInfo?.Faces ?? 0) + upgrade.Faces <= faceLimit)
            {
                // if valid: adjust available budget
                facesUsed -= entry.MeshEntryInfo?.Faces ?? 0;
                facesUsed += upgrade.Faces;

                // apply the mesh entry as "currently selected"
                var newEntry = entry;   // at this point we can safely change the entry as the sort order does not depend on the quality
                newEntry.MeshEntryInfo = upgrade;
                newEntry.Loaded = false;    // - this is an upgraded mesh for statistical purposes are waited up to be loaded
                queue.Remove(entry);
                queue.Add(newEntry);
                if (lastTested == null || newEntry.VoxelCount < lastTested.Value.VoxelCount)
                    lastTested = newEntry;  // as we process in sorted order, the smallest voxel count wins here

                upgrades.Add(upgrade);
            }
            else
                break;      // now the item no longer fits into the budget: it is time to stop upgrading
        }

        state.Clear();
        state.UnionWith(queue);    // now update the state with the changes

        // If nothing was upgraded, smallestVisible keeps its previous value instead of being reset
        // to null.
        if (upgrades.Count > 0) // inside 'lastTested' is now the smallest mesh that will be visualized
            smallestVisible = lastTested;

        // The first value is true only if every upgrade in this pass was a cached mesh with a
        // known face count; once any uncached mesh is requested, the caller stops looping and
        // waits for the meshes to load.
        return (sizeZeroReqs == 0, upgrades);
    }

    /// <summary>
    /// Returns a mesh info for the next better quality mesh for the given configuration. Throws, when <see cref="MeshService"/> is not set!
    /// </summary>
    private MeshEntryInfo NextBetterQuality(ObjectDisplayConfiguration configuration)
    {
        if (meshService == null)
            throw new InvalidOperationException("MeshService not set");

        var previousQuality = configuration.MeshEntryInfo?.Quality;
        // Each object has a cap from its voxel count, so small objects never ask for qualities
        // beyond what their size warrants.
        if (previousQuality == BestQualityForVoxelCount(configuration.VoxelCount))
            return configuration.MeshEntryInfo;       // no further upgrade possible anyway

        var nextQuality = NextSurfaceQuality(previousQuality);
        var cachedMesh = meshService.CachedEntriesForId(configuration.Id).FirstOrDefault(x => x.Quality == nextQuality);
        if (cachedMesh != null)
            return cachedMesh;

        // No cached mesh exists for this quality, so -1 marks the face count as unknown until the
        // mesh is generated.
        return new MeshEntryInfo(configuration.Id, nextQuality, -1);
    }

    /// <summary>
    /// Returns a mesh info for the next lower quality mesh for the given configuration.
    /// Throws, when <see cref="MeshService"/> is not set!
    /// </summary>
    private MeshEntryInfo NextLowerQuality(ObjectDisplayConfiguration configuration)
    {
        if (meshService == null)
            throw new InvalidOperationException("MeshService not set");

        var previousQuality = configuration.MeshEntryInfo?.Quality;
        // Low is the lowest quality; null tells the caller that the object loses its mesh
        // entirely.
        if (previousQuality == SurfaceQuality.Low)
            return null;    // no further downgrade possible anyway

        var cachedMeshes = meshService.CachedEntriesForId(configuration.Id);
        if (NextLowerSurfaceQuality(previousQuality) is not SurfaceQuality nextQuality)
            return null;
        var cachedMesh = cachedMeshes.FirstOrDefault(x => x.Quality == nextQuality);
        if (cachedMesh != null)
            return cachedMesh;

        return new MeshEntryInfo(configuration.Id, nextQuality, -1);
    }

    /// <summary>
    /// Retrieves the best quality to display for the given voxel count based on the given parameter set.
    /// </summary>
    private static SurfaceQuality BestQualityForVoxelCount(float voxelCount)
    {
        int i = 0;
        // SurfaceQualityVoxelCap gives ascending thresholds; the index stops at the first cap not
        // below the voxel count, limited to the last index of the array.
        while (voxelCount > ObjectMeshingSettings.SurfaceQualityVoxelCap[i] && i < ObjectMeshingSettings.SurfaceQualityVoxelCap.Length - 1)
            i++;

        return i switch
        {
            0 => SurfaceQuality.ExtraLow,
            1 => SurfaceQuality.VeryLow,
            2 => SurfaceQuality.Low,
            3 => SurfaceQuality.Medium,
            4 => SurfaceQuality.High,
            5 => SurfaceQuality.VeryHigh,
            6 => SurfaceQuality.Native,
            _ => SurfaceQuality.VeryLow,
        };
    }

    /// <summary>
    /// Retrieves the next-better surface quality for the given surface quality.
    /// </summary>
    private static SurfaceQuality NextSurfaceQuality(SurfaceQuality? previousQuality)
    {
        return previousQuality switch
        {
            null => SurfaceQuality.ExtraLow,
            SurfaceQuality.ExtraLow => SurfaceQuality.VeryLow,
            SurfaceQuality.VeryLow => SurfaceQuality.Low,
            SurfaceQuality.Low => SurfaceQuality.Medium,
            SurfaceQuality.Medium => SurfaceQuality.High,
            SurfaceQuality.High => SurfaceQuality.VeryHigh,
            SurfaceQuality.VeryHigh => SurfaceQuality.Native,
            SurfaceQuality.Native => SurfaceQuality.Native,
            _ => throw new ArgumentOutOfRangeException($"Unknown quality {previousQuality}")
        };
    }

    /// <summary>
    /// Retrieves the next-lower surface quality for the given surface quality.
    /// </summary>
    private static SurfaceQuality? NextLowerSurfaceQuality(SurfaceQuality? previousQuality)
    {
        return previousQuality switch
        {
            null => null,
            SurfaceQuality.ExtraLow => null,
            SurfaceQuality.VeryLow => SurfaceQuality.ExtraLow,
            SurfaceQuality.Low => SurfaceQuality.VeryLow,
            SurfaceQuality.Medium => SurfaceQuality.Low,
            SurfaceQuality.High => SurfaceQuality.Medium,
            SurfaceQuality.VeryHigh => SurfaceQuality.High,
            SurfaceQuality.Native => SurfaceQuality.VeryHigh,
            _ => throw new ArgumentOutOfRangeException($"Unknown quality {previousQuality}")
        };
    }
}
