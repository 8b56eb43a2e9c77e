/*
 * Meshes segments either in the background or on demand. Enqueue adds requests to the shared
 * priority queue, and CheckTask ensures that at most one background task drains the queue. That
 * task meshes the batch in parallel, and each worker thread uses its own object-store command set.
 * Each result, or a failure entry with face count -1 and no mesh, goes to meshingFinishedCallback.
 * A shared CancellationTokenSource ties the parts together. InvalidateAll swaps it for a fresh
 * one, which cancels the running batch. Shutdown cancels it, nulls it, waits for the task and sets
 * the shutdown flag, so later tasks exit at once.
 */
using System.Collections.Concurrent;
using calnera.ImageAbstraction;
using calnera.objectstore.features;
using calnera.objectstore.meshing.preferences;
using static calnera.Browser;
using calnera.browser.util;
using calnera.eve.meshing;
using Microsoft.Extensions.Logging;


namespace calnera.objectstore.meshing.Service;

class MeshingWorker
{
    static readonly ILogger Log = LogManager.GetLogger(typeof(MeshingWorker));
    /// <summary>
    /// Set only after Shutdown has waited for the running task, and checked at the start of each
    /// new background task.
    /// </summary>
    bool shutdown = false;

    readonly MeshingPriorityQueue queue = [];

    readonly object meshingTaskLock = new();
    Task? meshingTask;

    /// <summary>
    /// The field is nullable because Shutdown sets it to null. A null or cancelled source makes new
    /// background tasks return without meshing.
    /// </summary>
    CancellationTokenSource? meshingCancellationTokenSource = new();
    readonly object meshingCancellationTokenSourceLock = new();
    /// <summary>
    /// A cached copy of the current source's token. It becomes CancellationToken.None after
    /// Shutdown, and each background task reads it when the task starts.
    /// </summary>
    CancellationToken meshingCancellationToken;


    readonly IObjectStoreFactory objectStoreFactory;
    readonly Action<MeshEntry> meshingFinishedCallback;
    readonly Func<long, SurfaceQuality, bool> shouldMeshCallback;
    readonly Func<IObjectStoreCommands, ScopeID, PixelSize> pixelSizeCallback;

    internal MeshingWorker(IObjectStoreFactory objectStoreFactory,
        Action<MeshEntry> meshingFinishedCallback,
        Func<long, SurfaceQuality, bool>? shouldMeshCallback = null,
        Func<IObjectStoreCommands, ScopeID, PixelSize>? pixelSizeCallback = null)
    {
        this.objectStoreFactory = objectStoreFactory;
        this.meshingFinishedCallback = meshingFinishedCallback;
        // With no filter given, every request is meshed. With no pixel size callback,
        // PixelSize.Default is used.
        this.shouldMeshCallback = shouldMeshCallback ?? ((_, _) => true);
        this.pixelSizeCallback = pixelSizeCallback ?? ((_, _) => PixelSize.Default);
        meshingCancellationToken = meshingCancellationTokenSource?.Token ?? CancellationToken.None;
    }

    internal void Enqueue(IEnumerable<MeshRequest> requested)
    {
        queue.Enqueue(requested);
        // Starts a background run, or chains one after the current run, so the new requests are
        // picked up.
        CheckTask();
    }

    /// <summary>
    /// The same path serves both the background task, which passes the priority queue itself, and
    /// direct callers. Copying the requests into the ConcurrentQueue enumerates them once. For the
    /// priority queue, that drains it in priority order.
    /// </summary>
    internal void MeshRequested(IEnumerable<MeshRequest> requested, IProgressMonitor monitor)
    {
        var requestQueue = new ConcurrentQueue<MeshRequest>(requested);
        var parallelMonitor = new ParallelProgressMonitor(monitor);
        parallelMonitor.BeginTask("Mesh Segments", requestQueue.Count);
        var options = new ParallelOptions()
        {
            MaxDegreeOfParallelism = GetMaxThreadCount(),
            CancellationToken = monitor.Token
        };
        try
        {
            // Runs one iteration per request. The local-init delegate creates a command set for
            // each worker thread, which is reused across that thread's iterations and disposed by
            // the final delegate.
            Parallel.For(0,
                requestQueue.Count,
                options,
                () => objectStoreFactory.CreateCommands(),
                (_, _, commands) =>
                {
                    // Each iteration takes the next request in drain order rather than using the
                    // loop index. High priority entries therefore start first.
                    requestQueue.TryDequeue(out var tuple);
                    if (tuple is not null)
                    {
                        MeshRequestBody(monitor, tuple, commands, parallelMonitor);
                    }
                    return commands;
                },
                commands => commands.Dispose()
                );
        }
        catch (OperationCanceledException)
        {
            Log.Debug("Meshing was canceled.");
        }
    }

    /// <summary>
    /// Meshes a single request and reports the outcome through meshingFinishedCallback. If the
    /// first attempt yields no triangle mesh, it retries once with simplification and binary
    /// smoothing disabled. Paths that return early skip parallelMonitor.Worked. These are
    /// cancellation, requests refused by the filter and a missing segment object.
    /// </summary>
    IObjectStoreCommands MeshRequestBody(IProgressMonitor monitor, MeshRequest tuple, IObjectStoreCommands commands, ParallelProgressMonitor parallelMonitor)
    {
        (long id, SurfaceQuality quality, MeshingPriority _) = tuple;

        if (monitor.Token.IsCancellationRequested || !shouldMeshCallback(id, quality)) return commands;

        // An id that is not a SegmentObject is reported as a failure entry, with face count -1 and
        // no mesh, and is not meshed.
        if (commands.GetObject(id) is not SegmentObject segmentObject)
        {
            meshingFinishedCallback.Invoke(new MeshEntry(id, quality, -1, null));
            return commands;
        }

        Log.Debug($"Meshing Object Id:{id} Quality:{quality} Prio: {tuple.Priority}");

        // Geometry is loaded onto the object here because the mesher works from segmentObject.
        segmentObject.Geometries = [.. commands.GetGeometry(id)];

        MesherResult? meshingResult = null;
        var meshingSettings = ObjectMeshingSettings.LiveSettings;
        meshingSettings.SurfaceQuality = quality;

        var scopeId = segmentObject.ScopeID;
        meshingSettings.PixelSize = pixelSizeCallback(commands, scopeId);

        // CallMesherSafely may lower settings.SurfaceQuality on LimitExceededException. The
        // reported MeshEntry still carries the requested quality.
        meshingResult = CallMesherSafely(id, meshingSettings, segmentObject, monitor.Token);
        var triangleMesh = MeshUtilities.ConvertToTriangleMesh(meshingResult);

        // After cancellation the result is discarded and no callback is made.
        if (monitor.Token.IsCancellationRequested) return commands;

        if (triangleMesh is not null)
        {
            meshingFinishedCallback.Invoke(new MeshEntry(id, quality, triangleMesh.FaceCount, triangleMesh));
        }
        else
        {
            // The fallback uses fresh settings. It keeps the requested quality but not the pixel
            // size from pixelSizeCallback.
            var fallbackMeshingSettings = new ObjectMeshingSettings()
            {
                SurfaceQuality = quality,
                UseMeshSimplification = false,
                UseBinarySmoothing = false
            };
            meshingResult = CallMesherSafely(id, fallbackMeshingSettings, segmentObject, monitor.Token);
            triangleMesh = MeshUtilities.ConvertToTriangleMesh(meshingResult);

            if (monitor.Token.IsCancellationRequested) return commands;

            if (triangleMesh is not null)
            {
                meshingFinishedCallback.Invoke(new MeshEntry(id, quality, triangleMesh.FaceCount, triangleMesh));
            }
            else
            {
                meshingFinishedCallback.Invoke(new MeshEntry(id, quality, -1, null));
                // A non-null result that still converted to no triangle mesh is logged as having
                // vertices but no faces.
                if (meshingResult is not null)
                {
                    Log.Error($"Meshing for ID {id} and quality {quality} returned an empty mesh (vertices, but no faces).");
                }
                else
                {
                    Log.Error($"Meshing for ID {id} and quality {quality} returned NULL.");
                }
            }
        }

        parallelMonitor.Worked();
        return commands;
    }

    /// <summary>
    /// Limits threads by both CPU and memory. The CPU limit is an eighth of the cores with VR, at
    /// least 1, or a quarter without, at least 2. The memory limit is half of physical memory after
    /// 8 GiB is reserved, divided by the per-thread GiB preference, at least 1. For example, 32
    /// cores and 64 GiB without VR, with a 4 GiB preference, give min(8, (64-8)/2/4 = 7) = 7.
    /// </summary>
    static int GetMaxThreadCount()
    {
        int cpuLimit = Product.IsVR
            ? Math.Max(1, Environment.ProcessorCount / 8)
            : Math.Max(2, Environment.ProcessorCount / 4);

        long totalPhysicalMemory = MemoryInfo.Get().TotalPhysicalMemory;
        long reservedMemory = 8L * 1024 * 1024 * 1024;
        long availableMemory = (totalPhysicalMemory - reservedMemory) / 2;

        long memoryPerThread = MeshingPreferences.MemoryConsumptionByMeshThread * 1024L * 1024L * 1024L;
        int memoryLimit = (int)Math.Max(1, availableMemory / memoryPerThread);
        return Math.Min(cpuLimit, memoryLimit);
    }

    /// <summary>
    /// Keeps at most one background task. If one is running, a continuation reruns this check after
    /// it finishes, so requests queued during the run are still processed.
    /// </summary>
    void CheckTask()
    {
        lock (meshingTaskLock)
        {
            if (meshingTask is not null && !meshingTask.IsCompleted)
            {
                // Returns without starting anything. The continuation retries once the current
                // task completes.
                meshingTask?.ContinueWith(_ => CheckTask());
                return;
            }
        }

        // Create task first to avoid race condition
        var newTask = new Task(() =>
        {
            if (shutdown) return;
            if (meshingCancellationTokenSource is null || meshingCancellationTokenSource.IsCancellationRequested)
                return;

            // The ProgressMonitor is given the token current at run time, so InvalidateAll or
            // Shutdown cancels this batch.
            MeshRequested(queue, new ProgressMonitor(meshingCancellationToken));
        });

        lock (meshingTaskLock)
        {
            //Might have changed while we were away
            if (meshingTask is not null && !meshingTask.IsCompleted)
            {
                // Another thread started a task in the meantime, so newTask is dropped without
                // being started.
                return;
            }

            meshingTask = newTask;
            meshingTask.Start();
        }
    }

    

    /// <summary>
    /// Returns null on any failure. On LimitExceededException, it mutates settings to the next
    /// lower quality and recurses until the mesher succeeds or no lower quality exists.
    /// </summary>
    static MesherResult? CallMesherSafely(long id, ObjectMeshingSettings settings, SegmentObject segmentObject,
        CancellationToken cancellationToken) 
    {
        try
        {
            return ObjectMesher.GetMesh(segmentObject, settings, new MeshingProgressMonitor(cancellationToken));
        }
        catch (LimitExceededException)
        {
            Log.Warn(
                $"Couldn't mesh Object with Id {id} and Quality {settings.SurfaceQuality}, Mesher returned LimitExceeded. Reducing Quality.");
            var nextLowerQuality = MeshingUtilities.NextLowerQuality(settings.SurfaceQuality);
            if (nextLowerQuality is not null)
            {
                settings.SurfaceQuality = nextLowerQuality.Value;
                return CallMesherSafely(id, settings, segmentObject, cancellationToken);
            }
        }
        catch (ArgumentException e)
        {
            Log.Error(
                $"Couldn't mesh Object with Id {id} and Quality {settings.SurfaceQuality}, Mesher returned: {e.Message}");
        }
        catch (Exception e)
        {
            Log.Error(
                $"Couldn't mesh Object with Id {id}, Mesher returned with unexpected error: {e.Message}");
        }

        return null;
    }

    /// <summary>
    /// Cancels the running batch and replaces the token source. Later tasks then run with a fresh
    /// token. The queue is cleared as well, and no new task is started.
    /// </summary>
    internal void InvalidateAll()
    {
        lock (meshingCancellationTokenSourceLock)
        {
            meshingCancellationTokenSource?.Cancel();
            meshingCancellationTokenSource?.Dispose();
            meshingCancellationTokenSource = new CancellationTokenSource();
            meshingCancellationToken = meshingCancellationTokenSource.Token;
        }

        queue.InvalidateAll();


    }
    /// <summary>
    /// CheckTask runs afterwards, so any remaining queued work keeps being processed.
    /// </summary>
    internal void Invalidate(IEnumerable<long> objectIds)
    {
        queue.Invalidate(objectIds);
        CheckTask();
    }


    internal void Shutdown()
    {
        if (shutdown) return;
        Log.Debug("Shutdown received.");

        //Cancellation Token for tasks in progress
        lock (meshingCancellationTokenSourceLock)
        {
            meshingCancellationTokenSource?.Cancel();
            meshingCancellationTokenSource?.Dispose();
            meshingCancellationTokenSource = null;
            meshingCancellationToken = CancellationToken.None;
        }

        //Wait for meshing task to finish, it'll get cancelled immediately
        lock (meshingTaskLock)
        {
            try
            {
                // The wait happens under meshingTaskLock, so CheckTask cannot install a new task
                // until shutdown is set.
                meshingTask?.Wait();
            }
            catch (Exception e)
            {
                Log.Error("Meshing Task faulted during Shutdown.", e);
            }
            shutdown = true;
        }

        Log.Debug("Shutdown complete.");
    }
    
    /// <summary>
    /// Meshes a segment synchronously on the caller's thread. It has none of the fallback or
    /// exception handling of the queued path.
    /// </summary>
    internal static TriangleMesh Mesh(SegmentObject storageObject, ObjectMeshingSettings settings, CancellationToken token)
    {
        return MeshUtilities.ConvertToTriangleMesh(ObjectMesher.GetMesh(storageObject, settings, new MeshingProgressMonitor(token)));
    }
}
