using static calnera.Browser;
using calnera.objectstore.features;
using calnera.objectstore.meshing.Cache;
using calnera.objectstore.meshing.preferences;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace calnera.objectstore.meshing.Service;

/// <summary>
/// Gives meshes for one document and one storage type, analysis or not. It holds a reader-only
/// document lock until shutdown, and cache entries are valid only for the stored revision.
/// </summary>
internal class MeshService : IMeshService
{
    internal static readonly Microsoft.Extensions.Logging.ILogger Log =
        Microsoft.Extensions.Logging.LogManager.GetLogger(typeof(MeshService));
    /// <summary>
    /// File extension for the meshing cache (.3dcache).
    /// </summary>
    private const string FileExtension = ".3dcache";

    private readonly calnera.browser.Document document;
    private readonly bool useAnalysis;
    private readonly IMeshCache cache;
    private readonly MeshingWorker worker;
    private readonly IObjectStoreFactory factory;
    private bool shutdown;
    private bool cacheEmpty;
    // Revision of the Document/ObjectStore that is compatible with data in the cache. Other data is invalid!
    private long revision;
    private readonly calnera.browser.DocumentLock documentLock;
    private CancellationTokenSource cancellationTokenSource;
    public event EventHandler<MeshEventArgs> MeshEvent;

    internal MeshService(calnera.browser.Document document, bool useAnalysis)
    {
        Log.Debug($"Creating MeshService for {LogName(document, useAnalysis)}.");

        this.document = document;
        this.useAnalysis = useAnalysis;
        this.documentLock = new calnera.browser.DocumentLock(document)
        {
            ReaderOnly = true,
            Label = "Mesh Service",
            LockType = calnera.browser.DocumentLockType.MeshService
        };
        this.documentLock.Acquire();
        this.cancellationTokenSource = new CancellationTokenSource();

        //Create an own factory here because the Document may return a new ObjectStoreFactory at any time and disposing in OnDocumentLockRemoved
        //would cause exceptions in other code that uses the meshing!
        this.factory = document.GetObjectStoreFactory(useAnalysis
            ? calnera.browser.image.DocumentStorageType.ObjectStoreAnalysis
            : calnera.browser.image.DocumentStorageType.ObjectStore);
        this.revision = factory.LatestRevision;

        cache = InitMeshCache(document);

        // The third argument lets the worker skip a mesh whose exact quality is already cached.
        // The fourth falls back to the default pixel size when no image exists for the scope.
        worker = new MeshingWorker(factory,
            entry => //Store in the cache and notify the listener.
            {
                cache.Put(entry);
                MeshEvent?.Invoke(this, new MeshEventArgs(entry));
            },
            (objectId, quality) => cache.EntriesForId(objectId).All(entry => entry.Quality != quality),
            (commands, scopeID) => commands.GetImage(document.ImageContainer, scopeID)?.PixelSize ?? calnera.ImageAbstraction.PixelSize.Default);

        //Notify document changes to reload meshes.
        document.ObjectChanged += OnObjectChanged;
        // This subscription is static, so it must be removed on shutdown, or the handler keeps
        // this service alive.
        calnera.Browser.DocumentHandler.DocumentLockRemoved += OnDocumentLockRemoved;

        // Runs after the cache and factory exist because it compares the cache revision with the
        // factory revision.
        Initialize();
    }

    private IMeshCache InitMeshCache(calnera.browser.Document document) 
    {
        // Analysis storage and the preference that disables the cache both get a cache that keeps
        // nothing. Callers then always see misses and mesh again.
        if (useAnalysis || MeshingPreferences.IsMeshCacheDisabled)
        {
            return new NullMeshCache();
        }

        string meshCacheFilePath = document.ImageFormat.GetAuxiliaryFileName(document.getFilePath(), FileExtension);
        LMDBMeshCache meshCache;
        try
        {
            meshCache = new LMDBMeshCache(meshCacheFilePath);
        }
        catch (LightningDB.LightningException)
        {
            // This can fail for a number of reasons, including failure to lock the file.
            // We can ignore this issue since the file only serves a caching function, we can continue without it.
            Log.Warn($"MeshCache could not be opened: '{meshCacheFilePath}'. Falling back to NullMeshCache (caching disabled).");
            return new NullMeshCache();
        }

        // A null read version or a different major version means the layout on disk may not match,
        // so the cache is cleared rather than read.
        if (meshCache.ReadVersion == null || meshCache.ReadVersion.Major != LMDBMeshCache.WriteVersion.Major)
        {
            Log.Debug($"MeshCache read version {meshCache.ReadVersion} is not compatible with the current write version {LMDBMeshCache.WriteVersion}. Deleting Cache.");
            meshCache.Clear();
        }

        return meshCache;
    }

    // Observes calnera.Browser.DocumentHandler.DocumentLockRemoved to dispose the documentLock and the locks in meshing library.
    // That should cause the Document to be unlocked entirely.
    private void OnDocumentLockRemoved(object sender, calnera.browser.DocumentLockEventArgs e) => OnDocumentLockRemoved(e.DocumentLock);

    private void OnDocumentLockRemoved(calnera.browser.DocumentLock docLock)
    {
        if (docLock.Document != document)
        {
            return;
        }

        //We want to shut down the MeshService as soon as there are no other locks on the file
        //This means only Readers remain on the document
        var documentLocks = DocumentHandler.getDocumentLocks(document);
        // Any writer lock still on the document keeps the service alive. It shuts down only when
        // readers alone remain or no locks are left.
        if (documentLocks != null && documentLocks.Any())
        {
            if (documentLocks.Any(lck => !lck.ReaderOnly))
            {
                return;
            }
        }

        // The handler is removed before Shutdown, so a lock removed during shutdown cannot enter
        // here again.
        calnera.Browser.DocumentHandler.DocumentLockRemoved -= OnDocumentLockRemoved;

        try
        {
            Shutdown();
        }
        catch (Exception exception)
        {
            Log.Error($"Error during shutdown of MeshService for {LogName()} after DocumentLock removal.", exception);
        }
        finally
        {
            //Do not await the DocumentLock being removed from the Document because it must not wait for the lock being removed
            documentLock.Release();
        }
    }

    public void Shutdown()
    {
        // Repeat calls do nothing. If an earlier attempt threw, the flag is still false, so the
        // next call runs the whole sequence again.
        if (shutdown)
            return;

        try
        {
            Log.Debug($"Shutting down MeshService for {LogName()}.");

            // Cancel cache loading before stopping the worker, so no new events reach listeners
            // while the cache is shutting down.
            cancellationTokenSource.Cancel();

            worker.Shutdown();

            // Read before cache.Shutdown, because afterwards the cache may no longer answer. Close
            // uses this value to delete an empty cache file.
            cacheEmpty = cache.Empty;
            cache.Shutdown(revision, MeshingPreferences.ErrorToleranceFactor, MeshingPreferences.LiveSurfaceSmoothing);

            //Document is not usable anymore but forgetting to unhook handlers is not an option because we would leak memory.
            document.ObjectChanged -= OnObjectChanged;
            calnera.Browser.DocumentHandler.DocumentLockRemoved -= OnDocumentLockRemoved;

            Log.Debug($"Shutdown of MeshService for {LogName()} complete.");
            shutdown = true;
        }
        catch (Exception exception)
        {
            Log.Error($"Error during shutdown of MeshService for {LogName()}.", exception);
            throw;
        }
    }

    public void Close(bool deleteOnClose)
    {
        if (!shutdown)
        {
            Shutdown();
        }

        // An empty cache is deleted even when the caller asked to keep it.
        cache.Close(deleteOnClose || cacheEmpty);
    }

    public void Save()
    {
        Log.Debug($"Save in MeshService for {LogName()}.");

        //Update the revision upon save of the document because we assume that mesh generation did not cause a modification event.
        //The modification event would cause invalidation of the cache.
        revision = factory.LatestRevision;
        // The current preferences are stored with the revision, so Initialize can tell on the next
        // open whether the entries still match.
        cache.Revision = revision;
        cache.ErrorToleranceFactor = MeshingPreferences.ErrorToleranceFactor;
        cache.LiveSurfaceSmoothingIterations = MeshingPreferences.LiveSurfaceSmoothing;
            
        cache.Save();
    }

    public void CancelAll()
    {
        Log.Debug($"Cancelling all meshing & loading for {LogName()}.");    
        // The source is swapped atomically, so loads started later take the new token while all
        // earlier loads are cancelled.
        var previousToken = Interlocked.Exchange(ref cancellationTokenSource, new CancellationTokenSource());
        previousToken.Cancel();
        previousToken.Dispose();

        // Cancel only: unlike Invalidate, no cache entries are removed.
        worker.InvalidateAll();
    }

    public void Invalidate()
    {
        Log.Debug($"Invalidate in MeshService for {LogName()}.");
        cache.LiveClear();
        worker.InvalidateAll();
    }

    private void Invalidate(long[] objectIds)
    {
        Log.Debug($"Invalidate for Ids {string.Join(",", objectIds)} in MeshService for {LogName()}.");    
        cache.RemoveAll(objectIds);
        worker.Invalidate(objectIds);
    }

    public void RequestAsync(IEnumerable<MeshRequest> requests, ITraceMesher traceMesher = null)
    {
        if (!requests.Any())
            return;

        // Default quality is turned into a concrete one first, so the cache lookup compares real
        // quality levels.
        var requestsWithUpdatedSurfaceQuality = OptimizeSurfaceQuality(requests);
        var (requestsInCache, requestsNotInCache) = SplitCacheAndNoCacheRequests(requestsWithUpdatedSurfaceQuality);
        
        List<MeshRequest> meshRequests; // Requests
        List<TraceMeshRequest> traceMeshRequests;
        // Only requests that miss the cache can be traced. Without a trace mesher, every miss goes
        // to the worker.
        if (traceMesher != null && requestsNotInCache.Count > 0)
        {
            // Split requests into meshable and traceable
            (traceMeshRequests, meshRequests) = SplitTraceAndMeshRequests(requestsNotInCache);
        }
        else
        {
            meshRequests = requestsNotInCache;
            traceMeshRequests = new List<TraceMeshRequest>();
        }

        if (traceMesher != null && traceMeshRequests.Count > 0)
        {
            // The handlers are added on every call with trace requests and never removed. A mesher
            // reused across calls raises each event once per subscription.
            traceMesher.TraceMeshEvent += TraceMesher_TraceMeshEvent;
            traceMesher.TraceMeshFailedEvent += TraceMesher_TraceMeshFailedEvent;
            traceMesher.RunTraceMeshGeneration(traceMeshRequests);
        }

        if (meshRequests.Count > 0)
        {
            worker.Enqueue(meshRequests);
        }

        //For requests that are in the cache (possibly with an outdated surface quality), send the entry to the listener.
        if (requestsInCache.Count > 0)
        {
            LoadMeshesFromCache(requestsInCache);
        }
    }

    private void LoadMeshesFromCache(IEnumerable<MeshRequest> requests)
    {
        // The token is read once, so a later CancelAll cancels this load but not loads started
        // after it.
        var token = cancellationTokenSource.Token;
        var task = Task.Run(() =>
        {
            // At least two workers, otherwise a quarter of the cores, e.g. 16 cores give 4.
            var degreeOfParallelism = Math.Max(2, Environment.ProcessorCount / 4);
            var po = new ParallelOptions
            {
                CancellationToken = token,
                MaxDegreeOfParallelism = degreeOfParallelism
            };
            try
            {
                var requestQueue = new ConcurrentQueue<MeshRequest>(requests);
                //This will use multiple workers to handle a portion of the requests in this queue in parallel.
                Parallel.For(0, requestQueue.Count, po, _ =>
                {
                    //Take the next available request
                    requestQueue.TryDequeue(out var request);
                    if (request != null)
                    {
                        var (objectId, quality, _) = request;
                        // Checked before and after the disk read, so a load cancelled midway sends
                        // no event.
                        if (token.IsCancellationRequested) return;
                        var entry = cache.Get(objectId, quality);
                        if (token.IsCancellationRequested) return;
                        MeshEvent?.Invoke(this, new MeshEventArgs(entry));
                    }
                    else
                    {
                        Log.Warn("Could not retrieve mesh request from queue.");
                    }
                });
            }
            catch (OperationCanceledException)
            {
                Log.Debug("Parallel mesh loading from cache canceled.");
            }
            catch (Exception e)
            {
                Log.Error("Unhandled exception during parallel mesh loading from cache.", e);
            }
        }, token).ContinueWith(task =>
        {
            if (task.IsFaulted)
            {
                //The work started inside the ContinueWith closure will be not associated with the task (may run into deadlock when asking for new locks)
                if (task.Exception != null)
                {
                    Log.Error("Unhandled exception during parallel mesh loading from cache.", task.Exception);
                }
                else
                {
                    Log.Error("Failure without exception during parallel mesh loading from cache.");
                }
            }
        });
    }
    private void TraceMesher_TraceMeshEvent(object sender, TraceMeshResult traceGeo)
    {
        var mesh = MeshUtilities.ConvertToTriangleMesh(traceGeo.Surfaces);
        // Trace geometry that cannot be converted is not cached. It is still reported, as a
        // failure: face count -1 and no mesh.
        if (mesh == null)
        {
            MeshEvent?.Invoke(this, new MeshEventArgs(new MeshEntry(traceGeo.SegmentId, traceGeo.Quality, -1, null)));
            return;
        }
        var meshEntry = new MeshEntry(traceGeo.SegmentId, traceGeo.Quality, mesh.FaceCount, mesh);
        cache.Put(meshEntry);
        MeshEvent?.Invoke(this, new MeshEventArgs(meshEntry));
    }
    private void TraceMesher_TraceMeshFailedEvent(object sender, IEnumerable<TraceMeshRequest> failedRequestsForTraces)
    {
        // Traces that fail fall back to normal meshing by the worker.
        worker.Enqueue(failedRequestsForTraces);
    }
    private (List<MeshRequest> meshedObjects, List<MeshRequest> nonMeshedObjects) SplitCacheAndNoCacheRequests(List<MeshRequest> reqs)
    {
        var meshedObjects = new List<MeshRequest>();
        var nonMeshedObjects = new List<MeshRequest>();
        foreach (var req in reqs)
        {
            // A hit needs the exact quality. The same object at another quality counts as a miss.
            if (cache.EntriesForId(req.SegmentId).Any(cachedMeshInfo => cachedMeshInfo.Quality == req.Quality))
            {
                meshedObjects.Add(req);
            }
            else
            {
                nonMeshedObjects.Add(req);
            }
        }

        return (meshedObjects, nonMeshedObjects);
    }
    private (List<TraceMeshRequest> tracedObjects, List<MeshRequest> meshedObjects) SplitTraceAndMeshRequests(IEnumerable<MeshRequest> requests)
    {
        // returns ObjectIDs for requests that HAVE been traced
        var segmentIDs = requests.Select(req => req.SegmentId).ToArray();
        var rawFeatures = new IFeature[] { };
        var featureDescriptor = FeatureRegistry.Instance
            .GetFeatureDescriptor("calnera.tracing.features.OriginalTraceFeature");
        if (featureDescriptor != null && document != null)
        {
            rawFeatures = FeatureLoader.Load(
                FeatureContextFactory.ForDocument(document, useAnalysis, new[] { featureDescriptor }),
                segmentIDs,
                featureDescriptor,
                CancellationToken.None);
        }

        var segmentIdToTraceId = new Dictionary<long, long>();
        // Feature results are matched to segmentIDs by index, so the loader must return them in
        // request order. Only trace ids above zero count.
        for (var i = 0; i < rawFeatures.Length; i++)
        {
            var traceId = rawFeatures[i]?.GetInt64Value(0);
            if (traceId.HasValue && traceId.Value > 0)
            {
                // Two requests for the same segment map to the same trace id.
                segmentIdToTraceId[segmentIDs[i]] = traceId.Value;
            }
        }

        var tracedObjects = new List<TraceMeshRequest>();
        var nonTracedObjects = new List<MeshRequest>();
        foreach (var req in requests)
        {
            if (segmentIdToTraceId.ContainsKey(req.SegmentId))
            {
                tracedObjects.Add(new TraceMeshRequest(segmentIdToTraceId[req.SegmentId], req));
            }
            else
            {
                nonTracedObjects.Add(req);
            }
        }

        return (tracedObjects, nonTracedObjects);
    }

    /// <summary>
    /// For Requests with SurfaceQuality Default, chooses the mesh quality based on the Bounds of the object/segment.
    /// </summary>
    private List<MeshRequest> OptimizeSurfaceQuality(IEnumerable<MeshRequest> requests)
    {
        return requests.Select(req =>
        {
            var (meshRequestId, quality, priority) = req;
            // The lower of the preferred live quality and the quality that suits the object's
            // bounds.
            return quality == SurfaceQuality.Default
                ? new MeshRequest(meshRequestId, BestQualityForObject(meshRequestId, MeshingPreferences.LiveSurfaceQuality), priority)
                : req;
        }).ToList();
    }

    public void Request(IEnumerable<MeshRequest> requests, CancellationToken token, ITraceMesher traceMesher = null, bool pushTemp = false)
    {
        var reqs = requests.ToList();
        if (pushTemp)
        {
            cache.PushTemp(reqs.Select(tuple => tuple.SegmentId).ToArray());
        }
        // Released once, when the number of MeshEvents equals the number of requests. Events
        // raised for other callers also count, so the wait can end early.
        var done = new SemaphoreSlim(0);
        //These two may be different if there are overlapping requests that are being loaded
        var requestCount = reqs.Count;
        var handledReqCount = 0;

        void MeshEventCompletedTask(object _, MeshEventArgs args)
        {
            if (Interlocked.Increment(ref handledReqCount) == requestCount)
            {
                done.Release();
            }
        }

        // Subscribed before RequestAsync, because cache hits may raise events at once on pool
        // threads.
        MeshEvent += MeshEventCompletedTask;
        RequestAsync(reqs, traceMesher);

        // only wait for completions of the requests that are going to be handled here.
        // other requests may come through the MeshService from elsewhere.
        try
        {
            // Every event may already have come in during RequestAsync. The semaphore would then
            // already be released, but the check skips the wait.
            if (handledReqCount != requestCount)
            {
                // Blocks until every request has been counted, or until the token is cancelled.
                // Cancelling also cancels other callers' loads.
                done.Wait(token);
            }
        }
        catch (OperationCanceledException)
        {
            CancelAll();
        }
        finally
        {
            MeshEvent -= MeshEventCompletedTask;
        }
    }

    public MeshEntryInfo[] CachedEntriesForId(long objectId)
    {
        return cache.EntriesForId(objectId);
    }

    public Mesh GetCachedMesh(long objectId, SurfaceQuality quality = SurfaceQuality.Default)
    {
        var entry = cache.Get(objectId, quality);
        if (entry?.Mesh == null)
            return null;

        return TriangleMeshIO.SerializeToModel(entry.Mesh);
    }

    /// <summary>
    /// Initializes the Cache, which may consist of deleting existing Meshes and Clearing the Cache.
    /// </summary>
    private void Initialize()
    {
        long cacheRevision = cache.Revision;
        // Revision zero or an empty cache means nothing to check.
        if (cacheRevision == 0L || cache.Empty)
            return;
        
        float cachedErrorToleranceFactor = cache.ErrorToleranceFactor;
        int cachedLiveSurfaceSmoothingIterations = cache.LiveSurfaceSmoothingIterations;

        long osRevision = factory.LatestRevision;
        float errorToleranceFactor = MeshingPreferences.ErrorToleranceFactor;
        int liveSurfaceSmoothingIterations = MeshingPreferences.LiveSurfaceSmoothing;

        // Any store change since the last save makes every entry unreliable, so the whole cache is
        // cleared.
        if (cacheRevision != osRevision)
        {
            Log.Debug($"Revision mismatch in Cache. Cache Revision: {cacheRevision}, ObjectStore Revision: {osRevision}");
            cache.Clear();
            return;
        }
        
        if (cachedErrorToleranceFactor != errorToleranceFactor)
        {
            Log.Debug($"errorToleranceFactor mismatch in Cache. Cache errorToleranceFactor: {cachedErrorToleranceFactor}, Preferences errorToleranceFactor: {errorToleranceFactor}");
            cache.Clear();
            return;
        }
        
        if (cachedLiveSurfaceSmoothingIterations != liveSurfaceSmoothingIterations)
        {
            Log.Debug($"liveSurfaceSmoothingIterations mismatch in Cache. Cache liveSurfaceSmoothingIterations: {cachedLiveSurfaceSmoothingIterations}, Preferences liveSurfaceSmoothingIterations: {liveSurfaceSmoothingIterations}");
            cache.Clear();
            return;
        }
        
        //Check for SegmentMeshes - those cannot be managed by the MeshService!
        if (HasSegmentMeshes())
        {
            Log.Debug("Found segment meshes in ObjectStore. Resetting Cache and deleting existing Meshes.");
            cache.Clear();
            return;
        }
    }

    private bool HasSegmentMeshes()
    {
        using (var commands = factory.CreateCommands())
        {
            return commands.HasSegmentMesh();
        }
    }

    private void OnObjectChanged(object sender, calnera.browser.ObjectEventArgs e)
    {
        // Events for the other storage type belong to the other MeshService.
        if (e.UseAnalysis != useAnalysis)
            return;

        switch (e.Change)
        {
            case calnera.browser.ObjectChangeType.Cleared:
                Invalidate();
                break;
            case calnera.browser.ObjectChangeType.Modified:
            {
                var modification = e.Modification;
                // Only position or geometry changes alter the surface, so only those remove the
                // meshes. Every change is still pushed to the temporary list.
                if (modification is calnera.browser.ObjectModification.Position or calnera.browser.ObjectModification.Geometry)
                {
                    cache.PushTemp(e.ObjectIds);
                    Invalidate(e.ObjectIds);
                }
                else
                {
                    //Note: Object modification is also called when only features were changed. Features not inside ObjectDescriptor family currently do
                    //not change the hash of the object stream.
                    cache.PushTemp(e.ObjectIds);
                }
                break;
            }
            case calnera.browser.ObjectChangeType.Removed:
                cache.PushTemp(e.ObjectIds);
                Invalidate(e.ObjectIds);
                break;
            default:
                cache.PushTemp(e.ObjectIds);
                break;
        }
    }

    private SurfaceQuality BestQualityForObject(long objectId, SurfaceQuality targetQuality)
    {
        using (var commands = factory.CreateCommands())
        {
            var obj = commands.GetObject(objectId);
            var objectQuality = MeshUtilities.BestQualityForBounds(obj.Bounds);
            // Works on the enum's numeric order. A lower value is taken to be the coarser quality.
            return (SurfaceQuality)Math.Min((int)targetQuality, (int)objectQuality);
        }
    }

    private string LogName() => LogName(document, useAnalysis);

    internal static string LogName(calnera.browser.Document document, bool useAnalysis) =>
        $"{document.getFileName() ?? ""}{(useAnalysis ? " (Analysis)" : "")}";

    public void RequestWithoutCacheLookUp(IEnumerable<MeshRequest> requests, calnera.ImageAbstraction.IProgressMonitor monitor)
    {
        // A separate worker without a cache check or pixel-size lookup. Every request is meshed
        // again, and results go only to the cache, with no events.
        var localMeshingWorker = new MeshingWorker(factory, entry => cache.Put(entry), null, null);
        try
        {
            var optimizedRequests = OptimizeSurfaceQuality(requests);
            localMeshingWorker.MeshRequested(optimizedRequests, monitor);
        }
        catch (OperationCanceledException)
        {
            //Ignored
        }
        finally
        {
            localMeshingWorker.Shutdown();
        }
    }
}
// This class must be public or internal in the calnera.objectstore.meshing assembly because otherwise
// it may not be loaded by the RestorePointHandler.
// Document dictates an assembly version for Document parts that are saved in restore points.
/// <summary>
/// Document part for the Meshing library, also needed for restore point support: <see cref="calnera.browser.IDocumentPart"/>
/// </summary>
internal class MeshServiceDocumentPart : calnera.browser.IDocumentPart
{
    /// <summary>
    /// The service is created, and the document lock taken, as soon as the part is constructed.
    /// </summary>
    internal MeshServiceDocumentPart(calnera.browser.Document document, bool useAnalysis)
    {
        Service = new MeshService(document, useAnalysis);
        UseAnalysis = useAnalysis;
    }

    public void OnSave(calnera.browser.Document document)
    {
        Service.Save();
    }

    public void OnClose(calnera.browser.Document document, bool deleteOnClose, IProgress<string> progress)
    {
        progress?.Report("Closing 3D Cache");
        Service.Close(deleteOnClose);
    }

    public void OnRestorePointRestore(calnera.browser.Document document, long restorePointId)
    {
        // A restore can roll the object store back to any state, so all entries are dropped.
        Service.Invalidate();
    }

    public void OnRestorePointCreate(calnera.browser.Document document, long restorePointId)
    {
        //no-op
    }

    public void OnRestorePointDelete(calnera.browser.Document document, long restorePointId)
    {
        //no-op
    }

    /// <summary>
    /// Always false. Mesh cache state never marks the document as changed.
    /// </summary>
    public bool IsDirty => false;
#pragma warning disable CS0067
    public event EventHandler IsDirtyChanged;
#pragma warning restore CS0067
    internal bool UseAnalysis { get; }
    internal MeshService Service { get; }
}
