/*
 * Turns trace mesh requests into surface meshes by first resolving each request's trace ID to a
 * trace representation and then meshing all found traces in one background cone generation job.
 * Traces are looked up first in the viewer's object storage; only the requests left over are
 * looked up in the object store, and those missing from both are logged and raised through
 * TraceMeshFailedEvent. Requests are grouped by trace, so a trace is meshed once and its surfaces
 * are raised through TraceMeshEvent for each request that asked for it. All jobs from one instance
 * share a single job family object, so scheduling a new job cancels one that is still running.
 */
using calnera.browser;
using calnera.eveviewer.geometry.Objects.Jobs;
using calnera.eveviewer.geometry.Objects.Storage;
using calnera.objectstore;
using calnera.objectstore.meshing.Service;
using Microsoft.Extensions.Logging;

namespace calnera.eveviewer.geometry.Meshing;

internal class TraceMesher : ITraceMesher
{
    internal static readonly ILogger Log = LogManager.GetLogger<TraceMesher>();
    /// <summary>
    /// Shared by every job this instance schedules, so cancelling this family reaches only its own
    /// cone generation jobs.
    /// </summary>
    private readonly object m_coneGenerationJobFamily;

    private readonly EveViewerModel evm;

    public TraceMesher(EveViewerModel eveViewerModel)
    {
        evm = eveViewerModel;

        m_coneGenerationJobFamily = new object();
    }

    public event EventHandler<TraceMeshResult>? TraceMeshEvent;

    public event EventHandler<IEnumerable<TraceMeshRequest>>? TraceMeshFailedEvent;

    public void RunTraceMeshGeneration(IEnumerable<TraceMeshRequest> requests)
    {
        if (evm is null)
        {
            ReportFailedTraceMeshRequests(requests, "EveViewerModel is null.");
            return;
        }

        Dictionary<TraceRepresentation, List<TraceMeshRequest>> traceMeshRequestByTrace = FindOriginalTraces(requests);

        // Nothing was found; any unresolved requests have already been reported as failed.
        if (traceMeshRequestByTrace.Count == 0)
        {
            return;
        }

        GenerateTraceMeshes(traceMeshRequestByTrace);
    }

    private Dictionary<TraceRepresentation, List<TraceMeshRequest>> FindOriginalTraces(
        IEnumerable<TraceMeshRequest> requests)
    {
        FindOriginalTracesInObjectStorage(requests,
            out Dictionary<TraceRepresentation, List<TraceMeshRequest>> traceRequestsFound,
            out IEnumerable<TraceMeshRequest> requestsNotFound);

        // Receives only the requests the storage lookup could not match, so both dictionaries
        // cover different trace IDs and the merge below has no overlapping keys.
        FindOriginalTracesInObjectStore(requestsNotFound, out Dictionary<TraceRepresentation, List<TraceMeshRequest>> result,
            out IEnumerable<TraceMeshRequest> reallyNotFound);

        if (reallyNotFound.Any())
        {
            ReportFailedTraceMeshRequests(reallyNotFound, "Trace object not found.");
        }

        return traceRequestsFound.Concat(result).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
    }

    private void FindOriginalTracesInObjectStorage(IEnumerable<TraceMeshRequest> requests,
        out Dictionary<TraceRepresentation, List<TraceMeshRequest>> requestsByTrace,
        out IEnumerable<TraceMeshRequest> requestsNotFound)
    {
        if (!requests.Any())
        {
            requestsByTrace = [];
            requestsNotFound = requests;
            return;
        }

        // Several requests for one trace share a key; for example two requests for trace 7 become
        // one entry holding both, so the trace is meshed once.
        var requestsByTraceId = GroupRequestsByTraceId(requests);

        List<TraceRepresentation> foundTraces = evm.ObjectHandler.ObjectStorage
            .FindTraces(trace => requestsByTraceId.ContainsKey(trace.ObjectId)).ToList();

        requestsByTrace = foundTraces.ToDictionary(trace => trace, trace => requestsByTraceId[trace.ObjectId]);

        // Materialized so the next lookup can test and enumerate the leftovers without recomputing
        // the Except each time.
        requestsNotFound = [.. requests.Except(requestsByTrace.Values.SelectMany(traceReqs => traceReqs))];
    }

    private void FindOriginalTracesInObjectStore(IEnumerable<TraceMeshRequest> requests,
        out Dictionary<TraceRepresentation, List<TraceMeshRequest>> requestsByTrace,
        out IEnumerable<TraceMeshRequest> requestsNotFound)
    {
        if (!requests.Any())
        {
            requestsByTrace = [];
            requestsNotFound = requests;
            return;
        }

        var requestsByTraceId = GroupRequestsByTraceId(requests);

        List<TraceRepresentation> foundTraces = [];
        // The object query is finished with ToList inside the using block, so it runs before the
        // commands object is disposed.
        using (IObjectStoreCommands objectStoreCommands = evm.ObjectHandler.ObjectProvider.GetObjectStoreFactory().CreateCommands())
        {
            // Objects that are not traces are dropped here, which leaves their requests in
            // requestsNotFound.
            foundTraces = objectStoreCommands.GetObjects(requestsByTraceId.Select(req => req.Key))
                .Where(o => o is TraceObject)
                .Select(trace => new TraceRepresentation(trace.Id, trace.Name, 50, null, trace.Bounds.Z1, 
                trace.Bounds.Z2, trace.Bounds.T1, trace.Bounds.T2, true, [])).ToList();
        }

        requestsByTrace = foundTraces.ToDictionary(trace => trace, trace => requestsByTraceId[trace.ObjectId]);

        requestsNotFound = [.. requests.Except(requestsByTrace.Values.SelectMany(traceReqs => traceReqs))];
    }

    private static Dictionary<long, List<TraceMeshRequest>> GroupRequestsByTraceId(
        IEnumerable<TraceMeshRequest> requests)
    {
        var requestsByTraceId = new Dictionary<long, List<TraceMeshRequest>>();
        foreach (TraceMeshRequest request in requests)
        {
            if (requestsByTraceId.TryGetValue(request.TraceId, out List<TraceMeshRequest>? requestsForTrace))
            {
                requestsForTrace.Add(request);
            }
            else
            {
                requestsByTraceId[request.TraceId] = [request];
            }
        }

        return requestsByTraceId;
    }

    private void GenerateTraceMeshes(Dictionary<TraceRepresentation, List<TraceMeshRequest>> requestsByTrace)
    {
        // Since there may be an ongoing cone generation job anyways, cancel to rather use a consistent data object
        Browser.JobManager.cancelFamily(m_coneGenerationJobFamily);

        var loadingProperties = ObjectLoadingProperties.FromViewModel(evm);
        //No clipping area should be used for meshing via ConeGenerationJob for background job for new/reprocessed objects
        var clipping = new core.ClippingRegion
        {
            X = 0,
            Y = 0,
            Z = 0,
            SizeX = loadingProperties.ROI.SizeX,
            SizeY = loadingProperties.ROI.SizeY,
            SizeZ = loadingProperties.ROI.SizeZ,
        };
        // Only the clipping changes; scope, current time point and memory consumer come from the
        // view model's properties.
        loadingProperties = new ObjectLoadingProperties(evm.InternalModel, loadingProperties.Scope,
            clipping, loadingProperties.CurrentT, loadingProperties.TraceMemoryConsumer);

        var job = new ConeGenerationJob(((calnera.browser.ViewModel)evm).getDocument(), evm.ObjectHandler.ObjectProvider, m_coneGenerationJobFamily,
            conesToGenerate: [.. requestsByTrace.Keys], loadingProperties);

        job.TraceFinished += (sender, e) =>
        {
            // Results from a cancelled job are dropped, so a cancelled job raises no further
            // TraceMeshEvent.
            if (sender is not ConeGenerationJob job || e is not TraceFinishedArgs args || (job.State == calnera.browser.jobs.JobState.Cancelled))
                return;

            TraceRepresentation representation = args.rep;
            // A trace missing from the request map yields an empty list and raises no event.
            List<TraceMeshRequest> requests = requestsByTrace.ContainsKey(representation) ? requestsByTrace[representation] : [];
            // The surfaces are collected once and the same list is handed to every request for
            // this trace.
            List<eve.GeometryInstance> traceMeshResult = args.GetSurfaces().ToList();

            foreach (var request in requests)
            {
                TraceMeshEvent?.Invoke(this, new TraceMeshResult(request, traceMeshResult));
            }
        };

        Browser.JobManager.schedule(job);
    }

    private void ReportFailedTraceMeshRequests(IEnumerable<TraceMeshRequest> failedRequests, string error)
    {
        var failedSegments = failedRequests.Select(req => $"{req.Quality} - {req.SegmentId} - {req.TraceId}");
        // With debug logging off, long lists are cut down; for example five failures log the first
        // three plus "... [5 segments in total]".
        if (failedSegments.Count() > 3 && !Log.IsEnabled(LogLevel.Debug))
        {
            failedSegments = [.. failedSegments.Take(3), $"... [{failedSegments.Count()} segments in total]"];
        }

        Log.LogWarning("{error} Enqueue for regular meshing (Quality - SegmentID - TraceID): {list}.", error, failedSegments);
        // Subscribers get the full set of failed requests, even when the log message was
        // shortened.
        TraceMeshFailedEvent?.Invoke(this, failedRequests);
    }
}
