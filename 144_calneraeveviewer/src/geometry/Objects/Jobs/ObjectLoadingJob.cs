/*
 * Loads the stored analysis objects of one document scope and turns them into representations that
 * can be drawn, handing them to a callback. It loads the current time point first and, if
 * preloading is enabled, then the other time points in order of distance from it. For each time
 * point, processObjects streams store records through a bounded queue: the calling thread fetches
 * tags, meshes, layouts and geometries, while a long-running task builds a representation for each
 * object type through the Load methods. Representations collect in three batches (objects,
 * measurements, tracks), which go to the callback whenever one is full and at the end of each time
 * point. Each callback returns a storage state whose loaded-id set replaces the job's own, and
 * that set keeps an object from being loaded twice. SetProperties must be called before run, since
 * InternalRun reads the properties without a null check.
 */
using calnera.browser;
using calnera.browser.jobs;
using calnera.eveviewer.core;
using calnera.eveviewer.geometry.Objects.Geometry;
using calnera.eveviewer.geometry.Objects.Storage;
using calnera.eveviewer.geometry.objects;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.features;
using calnera.objectstore.geometry;
using calnera.objectstore.meshing;
using calnera.objectstore.styles;
using calnera.objectstore.styles.trace;
using calnera.visionui;
using Microsoft.Extensions.Logging;
using SharpDX;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

using GeometryColor = SharpDX.Color3;
using System.Windows;
using calnera.eve.support;
using calnera.eve;
using calnera.eveviewer.preferences;
using calnera.eveviewer.profiling;
using System.Text.Json;
using System.Collections;
using System.Linq.Expressions;

namespace calnera.eveviewer.geometry.Objects.Jobs
{
    internal class ObjectLoadingJob : Job
    {
        private IProfiler ProfilerInstance => ProfilerInstances.ForObjects;

        private readonly Document m_document;
        private readonly ObjectProvider m_objectProvider;
        private readonly GeometrySet m_representationGeometry;
        private readonly IObjectsLoadedCallback m_callback;
        private RuleContext m_ruleContext;
        private ObjectLoadingProperties m_properties;
        /// <summary>
        /// One batch per representation kind. InitBatchLists reconfigures each one for every time
        /// point, and they are drained by AddToBatch when full and by FlushBatches.
        /// </summary>
        private readonly ObjectLoadingBatch<ObjectRepresentation> m_currentObjectBatch;
        private readonly ObjectLoadingBatch<MeasurementRepresentation> m_currentMeasurementBatch;
        private readonly ObjectLoadingBatch<TrackRepresentation> m_currentTrackBatch;
        /// <summary>
        /// Time point currently being loaded. It is passed with every batch to the callback so
        /// results are filed under the right frame, and it is switched before each preloaded time
        /// point.
        /// </summary>
        private int m_batchT;
        /// <summary>
        /// Ids of objects already loaded. processObjects adds to it to skip repeats, and
        /// UpdateObjectLoadingState replaces it with the set from each callback result or with an
        /// empty set.
        /// </summary>
        private ISet<Int64> m_loadedObjects;
        /// <summary>
        /// Assigned in InternalRun. The Load methods take its cancellation token, and Progress
        /// reads from it.
        /// </summary>
        private IProgressMonitor m_monitor;

        private ILogger Logger => LogManager.GetLogger(GetType());

        public float Progress => (float)m_monitor.Progress;

        /// <summary>
        /// When false, PreloadTimePointsIterator yields nothing, so only the current time point is
        /// loaded.
        /// </summary>
        public Boolean PreloadTimePoints { get; set; }

        /// <summary>
        /// Set once the current time point's batches are flushed and the callback has been told,
        /// unless the monitor was canceled.
        /// </summary>
        public Boolean CurrentFrameCompleted { get; private set; }
        /// <summary>
        /// Requested ids not yet sent in a batch. It stays null when the properties carry no id
        /// filter, and AddToBatch then does no pending bookkeeping.
        /// </summary>
        public HashSet<Int64> PendingObjectIds { get; private set; }

        public ObjectLoadingJob(
            Document document,
            ObjectProvider objectProvider,
            GeometrySet geoSet,
            IObjectsLoadedCallback callback)
        {
            m_document = document;
            m_objectProvider = objectProvider;
            m_representationGeometry = geoSet;
            m_callback = callback;
            // This is null when the provider or its styles are null, and InternalRun then ends
            // with JobResult.Error.
            m_ruleContext = m_objectProvider?.Styles?.CreateContext();

            AcquireDocumentLock(m_document, true);
            Rule = new SingletonObjectsJobRule(document);

            m_currentObjectBatch = new ObjectLoadingBatch<ObjectRepresentation>();
            m_currentMeasurementBatch = new ObjectLoadingBatch<MeasurementRepresentation>();
            m_currentTrackBatch = new ObjectLoadingBatch<TrackRepresentation>();
        }

        public override void Free()
        {
            // The rule context created in the constructor belongs to the job and is released here,
            // before the base class frees the rest.
            m_ruleContext?.Dispose();

            base.Free();
        }

        public void SetProperties(ObjectLoadingProperties props)
        {
            m_properties = props;
            // Duplicate ids collapse into one entry in the pending set.
            if (m_properties.ObjectIds != null)
            {
                PendingObjectIds = m_properties.ObjectIds.ToHashSet();
            }
        }

        public static float GetTraceCentroidRadius(ObjectLoadingProperties props)
        {
            // Example: a preference of 2 with an X pixel size of 0.5 gives 2 / 0.5 = 4 pixels
            // across, halved to a radius of 2 pixels.
            float um = ObjectPreferences.Current.TraceCentroidSizeUm;
            return um / (float)props.Scope.PixelSize.X * 0.5f;      // px
        }

        public override JobResult run(IProgressMonitor monitor)
        {
            try
            {
                // Any exception is logged and becomes JobResult.Error instead of propagating. This
                // includes a consumer failure, which loaderTask.Wait rethrows wrapped in an
                // AggregateException.
                return InternalRun(monitor);
            }
            catch (Exception ex)
            {
                Log4NetCompatibility.Error(Logger, "error while loading objects", ex);
                return JobResult.Error;
            }
        }

        private JobResult InternalRun(IProgressMonitor monitor)
        {
            // A job whose provider now belongs to another document, or one with no scope set, has
            // nothing to do and reports success.
            if (m_document != m_objectProvider.Document || m_properties.Scope == null)
            {
                return JobResult.Ok;
            }
            if (m_ruleContext == null)
            {
                return JobResult.Error;
            }

            // m_monitor must be set before any Load method runs, because they read its token.
            m_monitor = monitor;
            m_callback.JobStarted(this);
            ClippingRegion roi = m_properties.ROI;
            // The region of interest as an int array is the spatial filter passed to every
            // GetObjects call, for the current and preloaded time points alike.
            int[] scope = roi.ToArray();

            // Seeding m_loadedObjects here is required: processObjects calls Add on it, which
            // would throw on a null set.
            ObjectStorageState state = m_callback.GetStorageState(m_properties.CurrentT);
            UpdateObjectLoadingState(state);

            using (var profilingStep = ProfilerInstance?.Step("Objects.Loading"))
            {
                // The commands and their store serve the whole run, including all preloaded time
                // points, and are disposed before the final flush.
                using (IObjectStoreCommands commands = m_document.GetObjectStoreFactory(m_ruleContext.UseAnalysis)?.CreateCommands())
                {
                    if (commands == null)
                    {
                        return JobResult.Error;
                    }

                    ScopeID scopeID = commands.GetScopeID(m_properties.Scope);
                    // objects are the live records and deleted the removed ones. Both are
                    // processed below, the second with primary set to false.
                    var (objects, deleted, objectCount) = m_objectProvider.GetObjects(
                        commands.Store, scopeID, m_properties.ObjectIds, scope, m_properties.CurrentT);

                    if (monitor.IsCanceled)
                    {
                        return JobResult.Cancel;
                    }

                    // Example: 50000 objects give batches of 2500. true is passed as firstT only
                    // for the current time point.
                    InitBatchLists((int)objectCount, true);
                    // Each record costs one unit of work. The consumer counts built objects and
                    // the producer counts skipped records.
                    monitor.BeginTask(objectCount);
                    monitor.Task = "Loading all object types";
                    m_batchT = m_properties.CurrentT;

                    // The finally flushes whatever was built even if processing throws, so the
                    // callback still receives partial results and the frame-finished notice,
                    // unless the monitor was canceled.
                    try
                    {
                        processObjects(objects, true, scopeID, monitor, commands, m_ruleContext);
                        processObjects(deleted, false, scopeID, monitor, commands, m_ruleContext);
                    }
                    finally
                    {
                        if (!monitor.IsCanceled)
                        {
                            FlushBatches(false);
                            CurrentFrameCompleted = true;
                            m_callback.CurrentTimePointFinished(m_properties.CurrentT, 0);
                        }
                    }

                    if (monitor.IsCanceled)
                    {
                        return JobResult.Cancel;
                    }

                    // Progress restarts from zero for the preloading phase, which is measured per
                    // time point rather than per object.
                    monitor.SetWorkDone(0);
                    monitor.Task = "Preloading time points";
                    // Per-object Worked calls during preloading go to this child monitor instead
                    // of the parent. The parent is advanced once per time point below.
                    var childMonitor = new NullProgressMonitor(monitor);

                    // Example: current time point 3 with SizeT 6 (range 0 to 5) gives the order 4,
                    // 2, 5, 1, 0.
                    foreach (int t in PreloadTimePointsIterator(m_properties.CurrentT, 0, m_properties.Scope.Bounds.SizeT - 1))
                    {
                        if (monitor.IsCanceled)
                        {
                            return JobResult.Cancel;
                        }

                        // The batch time point is switched first, so every batch committed during
                        // this iteration is tagged with t.
                        m_batchT = t;
                        var (objects_t, deleted_t, objectCount_t) = m_objectProvider.GetObjects(
                            commands.Store, scopeID, m_properties.ObjectIds, scope, t);

                        // false as firstT separates preloaded time points from the current one.
                        InitBatchLists((int)objectCount_t, false);
                        processObjects(objects_t, true, scopeID, childMonitor, commands, m_ruleContext);
                        processObjects(deleted_t, false, scopeID, childMonitor, commands, m_ruleContext);

                        // Flushing at the end of each preloaded time point means no batch spans
                        // two time points.
                        FlushBatches(false);
                        // Example: with SizeT 11, each preloaded frame adds a tenth of TotalWork.
                        // With SizeT 1 and current time point 0, maxI is 0, so the loop body and
                        // this division never run.
                        monitor.Worked(1f / (m_properties.Scope.Bounds.SizeT - 1) * monitor.TotalWork);
                    }
                }
            }

            using (var profilingStep = ProfilerInstance?.Step("Objects.FlushBatches"))
            {
                // The final flush passes shutdown as true to every batch's Commit and runs after
                // the store commands are disposed.
                FlushBatches(true);
            }

            monitor.Done();

            return !monitor.IsCanceled ? JobResult.Ok : JobResult.Cancel;
        }


        /// <summary>
        /// Streams one set of records through a producer/consumer pipeline. This thread turns each
        /// record into a StorageObject and fetches its extra data from the store, while the task
        /// below builds representations and adds them to the batches. primary is handed unchanged
        /// to every Load method, and the method returns only after the consumer has finished.
        /// </summary>
        private void processObjects(IEnumerable<ObjectInfo> objects, Boolean primary, ScopeID scope,
            IProgressMonitor monitor, IObjectStoreCommands commands, RuleContext context)
        {
            // At most 100 fetched objects wait in the queue. A full queue makes the producer wait,
            // so store reads cannot run far ahead of geometry building.
            const Int32 loadBufferSize = 100;
            using var loadToEveQueue = new BlockingCollection<StorageObject>(loadBufferSize);
            // LongRunning gives the consumer a dedicated thread rather than a pool thread, since
            // it waits on the queue for the whole pass.
            Task loaderTask = Task.Factory.StartNew(() =>
            {
                // consumer
                while (!monitor.IsCanceled && !loadToEveQueue.IsCompleted)
                {
                    // The loop ends on cancellation, or once CompleteAdding was called and the
                    // queue is empty, which is what IsCompleted reports.
                    try
                    {
                        // The one-second timeout lets the loop recheck cancellation and completion
                        // instead of waiting forever on an empty queue.
                        if (!loadToEveQueue.TryTake(out var objLoadGeneric, 1000))
                        {
                            continue;
                        }
                        try
                        {
                            // Types without a case here build nothing but are still counted as
                            // worked.
                            switch ((objLoadGeneric as StorageObject)?.NumericTypeId)
                            {
                                case ObjectTypes.Segment:
                                    LoadSegment(context, (SegmentObject)objLoadGeneric, primary);
                                    break;
                                case ObjectTypes.Region:
                                    LoadRegion(context, (RegionObject)objLoadGeneric, primary);
                                    break;
                                case ObjectTypes.Surface:
                                    LoadSurface(context, (SurfaceObject)objLoadGeneric, primary);
                                    break;
                                case ObjectTypes.Marker:
                                    LoadMarker(context, (MarkerObject)objLoadGeneric, primary);
                                    break;
                                case ObjectTypes.MultiMarker:
                                    LoadMultiMarker(context, (MultiMarkerObject)objLoadGeneric, primary);
                                    break;
                                case ObjectTypes.Track:
                                    LoadTrack(context, (TrackObject)objLoadGeneric, primary);
                                    break;
                                case ObjectTypes.Line3D:
                                    LoadLine3DObject(context, (Line3DObject)objLoadGeneric, primary);
                                    break;
                                case ObjectTypes.Trace:
                                    LoadTrace(context, (TraceObject)objLoadGeneric, primary);
                                    break;
                            }
                            // Consume this update.
                        }
                        catch
                        {
                            // Ignore errors for a single object
                        }

                        // A unit is counted even when a single object failed, so progress still
                        // reaches the total.
                        monitor.Worked();
                    }
                    catch (Exception ex)
                    {
                        // Disposing the queue makes the producer's next TryAdd or CompleteAdding
                        // throw, which stops it. The rethrow then surfaces through
                        // loaderTask.Wait.
                        Log4NetCompatibility.Error(Logger, "ObjectLoading crashed", ex);
                        loadToEveQueue.Dispose();
                        throw;
                    }
                }
            }, TaskCreationOptions.LongRunning);

            foreach (ObjectInfo objInfo in objects)
            {
                if (monitor.IsCanceled)
                {
                    break;
                }

                // Records that do not convert to a storage object come back null and are skipped
                // below.
                StorageObject storageObj = objInfo.ToStorageObject();

                // The id is added before the scope check, so an object from another scope is also
                // marked as loaded.
                if (storageObj is not null && !m_loadedObjects.Add(storageObj.Id))
                {
                    // Paranoia check: do not load and add objects more than once.
                    continue;
                }

                if (storageObj is null || storageObj.ScopeID != scope)
                {
                    // Ignore, do not load
                    monitor.Worked();
                    continue;
                }

                // Tags are fetched for every type, since each Load method reads tag names from
                // them.
                storageObj.Tags = commands.GetTags(storageObj.Id).ToList();

                // Extra data is fetched here on the producer thread, so the consumer only builds
                // geometry. Surfaces need their mesh, tracks their layout, and multi-markers and
                // 3D lines their geometries. Other types go on as they are.
                switch (storageObj.NumericTypeId)
                {
                    case ObjectTypes.Surface:
                        ((SurfaceObject)storageObj).Mesh = commands.GetSurfaceMesh(storageObj.Id);
                        break;
                    case ObjectTypes.Track:
                        loadTrackDetails(commands.Store, (TrackObject)storageObj);
                        break;
                    case ObjectTypes.MultiMarker:
                    case ObjectTypes.Line3D:
                        storageObj.Geometries = [.. commands.GetGeometry(storageObj.Id)];
                        break;
                }

                if (monitor.IsCanceled)
                {
                    break;
                }

                try
                {
                    // The add is retried every second until the queue has room. A cancellation
                    // during the wait leaves the object unqueued, and the check below then ends
                    // the loop.
                    while (!loadToEveQueue.TryAdd(storageObj, 1000))
                    {
                        if (monitor.IsCanceled)
                        {
                            break;
                        }

                    }
                }
                catch (Exception ex)
                {
                    // TryAdd throws once the consumer has disposed the queue after a crash, and
                    // breaking here ends producing.
                    Log4NetCompatibility.Error(Logger, "Object Loading cancelled, loader thread died", ex);
                    // loading thread died, cancel
                    break;
                }
                if (monitor.IsCanceled)
                {
                    break;
                }
            }
            try
            {
                // This marks the end of input, so the consumer's IsCompleted becomes true once it
                // has drained the queue.
                loadToEveQueue.CompleteAdding();
            }
            catch (ObjectDisposedException)
            {
                // CompleteAdding failed meaning that loaderTask has died and disposed the queue already.
            }
            // Only dispose the queue once the outer loop is done loading,
            // and the loaderTask sees an empty queue.
            loaderTask.Wait();
            monitor.Worked(); // Finished all loading, only drawing left!
        }

        /// <summary>
        /// Reads only the track layout part of the object. If the store returns nothing, the layout
        /// stays unset and LoadTrack skips the track.
        /// </summary>
        private void loadTrackDetails(IObjectStore store, TrackObject trackObj)
        { 
            Selection objSelection = new Selection();
            objSelection.SetId(trackObj.Id);
            objSelection.SetParts(ObjectParts.TrackLayout);
            ObjectInfo result = ObjectStoreHelper.LoadObjects(store, objSelection).FirstOrDefault();
            if (result != null)
            {
                trackObj.Layout = result.TrackLayout;
            }
        }

        private IEnumerable<Int32> PreloadTimePointsIterator(Int32 currentT, Int32 minT, Int32 maxT)
        {
            if (!PreloadTimePoints)
            {
                yield break;
            }

            // maxI is the larger distance to either end, so the loop reaches both ends. Steps that
            // leave the range on one side are skipped while the other side continues.
            int maxI = Math.Max(currentT - minT, maxT - currentT);

            for (int i = 1; i <= maxI; i++)
            {
                int nextT = currentT + i;
                if (nextT <= maxT)
                {
                    yield return nextT;
                }

                int prevT = currentT - i;
                if (prevT >= minT)
                {
                    yield return prevT;
                }
            }
        }

        private void InitBatchLists(Int32 objectCount, Boolean firstT)
        {
            // The batch size is a twentieth of the object count, clamped to 100..10000: 1000
            // objects give 100, 50000 give 2500, and 500000 give 10000.
            Int32 batchSize = Math.Max(100, Math.Min(10000, objectCount / 20));
            m_currentMeasurementBatch.Configure(batchSize, firstT);
            m_currentObjectBatch.Configure(batchSize, firstT);
            m_currentTrackBatch.Configure(batchSize, firstT);
        }

        #region Object Generators
        /// <summary>
        /// Builds a trace's bounding box, node spheres and edge lines in ROI-local coordinates.
        /// Traces without a layout in the store are skipped.
        /// </summary>
        private void LoadTrace(RuleContext context, TraceObject trace, Boolean primary)
        {
            // Bounds are shifted into ROI coordinates and written back to the trace.
            trace.Bounds = Utilities.ApplyROI(trace.Bounds, m_properties.ROI);
            trace.Layout = context.Commands.GetTraceLayout(trace.Id);
            if (trace.Layout is null)
            {
                return;
            }

            var voxel = m_properties.VoxelScaling;
            // The offset subtracts the ROI origin and adds half a voxel: with ROI.X 100, the
            // offset X is -99.5.
            var offset = new Vector3(m_properties.ROI.X, m_properties.ROI.Y, m_properties.ROI.Z) * -1 + new Vector3(0.5f);

            var tags = trace.Tags.Select(t => t.Name).ToArray();
            ObjectStyle style = context.GetStyle(trace, m_monitor.Token);
            // One colour selector is shared by the nodes and lines of this trace and style.
            TracePartColorSelector edgeSelector = TracePartColorSelector.GetColorSelector(trace.Layout.Trace, trace.Id, style);

            GeometryInstance edgeSphereGeometry = ObjectGeometryBuilder.BuildObjectBoundingBox(trace.Bounds, m_representationGeometry.BoundingBox);
            float centroidRadius = GetTraceCentroidRadius(m_properties);        // standard needs some compensation
            var traceNodeGeometries = TraceGeometryBuilder.BuildEdgeSphereGeometry(offset, voxel, m_representationGeometry.Sphere,
                trace.Layout.Trace, edgeSelector, centroidRadius);
            // The second node set is built without the centroid radius and passed as the selection
            // nodes.
            var traceNodeGeometriesSelections = TraceGeometryBuilder.BuildEdgeSphereGeometry(offset, voxel, m_representationGeometry.Sphere,
                trace.Layout.Trace, edgeSelector);
            var edgeGeometries = TraceGeometryBuilder.BuildLineGeometry(offset, trace.Layout.Trace, edgeSelector);

            var traceRepresentation = new TraceRepresentation(trace.Id, trace.Name, ObjectTypes.Trace,
                                style, trace.Bounds.Z1, trace.Bounds.Z2, trace.Bounds.T1, trace.Bounds.T2, primary, tags);
            traceRepresentation.BoundingBox = edgeSphereGeometry;
            traceRepresentation.SetNodes(traceNodeGeometries, traceNodeGeometriesSelections, []);
            traceRepresentation.SetLines(edgeGeometries);
            traceRepresentation.SetStyle(style, trace.Layout.Trace);

            AddToBatch(traceRepresentation);
        }


        /// <summary>
        /// Builds a 3D line measurement: a marker at each vertex and one linestrip through all
        /// vertices. Geometries other than Line3DGeometry, and lines with fewer than two points,
        /// add nothing.
        /// </summary>
        private void LoadLine3DObject(RuleContext context, Line3DObject measurement, Boolean primary)
        {
            ICollection<calnera.objectstore.geometry.Geometry> objGeometries = measurement.Geometries;
            var positions = new List<Vector3>();
            ClippingRegion roi = m_properties.ROI;

            var geometries = new List<GeometryInstance>();
            foreach (calnera.objectstore.geometry.Geometry geo in objGeometries)
            {
                if (geo is Line3DGeometry line3DGeometry)
                {
                    if (line3DGeometry.Line.Count >= 2)
                    {
                        for (Int32 i = 0; i < line3DGeometry.Line.Count; i++)
                        {
                            GeometryInstance pointGeo = null;
                            Point3D pointFG = line3DGeometry.Line[i];
                            // Example: ROI.X 10 and a point at X 12 give 2 + 0.5 = 2.5 in ROI
                            // space.
                            var point = new Vector3((float)(pointFG.X - roi.X), (float)(pointFG.Y - roi.Y), (float)(pointFG.Z - roi.Z));
                            point += new Vector3(0.5f);

                            // The first vertex is a unit sphere, the last a hexahedron scaled 1.8,
                            // and each middle vertex a cube scaled 1.3.
                            if (i == 0)
                            {
                                pointGeo = ObjectGeometryBuilder.BuildObjectPoint(point, m_representationGeometry.Sphere, UsageHint.StaticDraw);
                                pointGeo.Scaling = Vector3.One;
                            }
                            else if (i == line3DGeometry.Line.Count - 1)
                            {
                                pointGeo = ObjectGeometryBuilder.BuildObjectPoint(point, m_representationGeometry.Hexahedron, UsageHint.DynamicDraw);
                                pointGeo.Scaling = new Vector3(1.8f);
                            }
                            else
                            {
                                pointGeo = ObjectGeometryBuilder.BuildObjectPoint(point, m_representationGeometry.Cube, UsageHint.DynamicDraw);
                                pointGeo.Scaling = new Vector3(1.3f);
                            }

                            geometries.Add(pointGeo);
                            positions.Add(point);
                        }
                    }
                }
            }

            // Vertex markers are then multiplied by the voxel scaling, normalised against the ROI
            // extent and reduced to 1%, on top of their per-role scale.
            var voxel = calnera.eve.support.Utilities.NormalizeDimension(m_properties.VoxelScaling, m_properties.ROI.ToVector()) * 0.01f;
            foreach (GeometryInstance geo in geometries)
            {
                geo.Scaling *= voxel;
            }

            // The linestrip joins the positions of all qualifying lines in order, so several
            // geometries form one strip.
            var line = new GeometryInstance(GeometryProvider.ProvideLinestrip(positions), UsageHint.DynamicDraw);
            line.Visible = true;
            line.RenderBackdrop = true;
            line.BackdropColor = new GeometryColor(0);
            line.LineWidth = 3;

            ObjectStyle style = context.GetStyle(measurement, m_monitor.Token);
            var tags = measurement.Tags.Select(t => t.Name).ToArray();

            var currentMeasurement = new MeasurementRepresentation(
                measurement.Id, measurement.Name, measurement.NumericTypeId,
                style, measurement.Bounds.Z1, measurement.Bounds.Z2, measurement.Bounds.T1, primary, line, geometries, tags);
            currentMeasurement.Visible = true;

            AddToBatch(currentMeasurement);
        }

        /// <summary>
        /// Tracks whose layout was not found by loadTrackDetails are skipped.
        /// </summary>
        private void LoadTrack(RuleContext context, TrackObject track, Boolean primary)
        {
            if (track.Layout is null)
            {
                return;
            }

            Track3D trackGeo = ObjectGeometryBuilder.BuildTrackGeometry(m_properties, context, track, m_monitor.Token);
            ObjectStyle style = context.GetStyle(track, m_monitor.Token);
            // Spot ids from all sections are flattened into one sequence for the representation.
            IEnumerable<Int64> spotIds = track.Layout.Sections.SelectMany(s => s.Spots).Select(sp => sp.Id);

            var currentTrack = new TrackRepresentation(
                    track.Id, style, track.Bounds.Z1, track.Bounds.Z2, track.Bounds.T1, track.Bounds.T2, primary,
                    spotIds, track.Tags.Select(t => t.Name).ToArray());
            currentTrack.TrackGeometry = trackGeo;
            currentTrack.TrackGeometry.RenderBackdrop = true;
            currentTrack.TrackGeometry.BackdropColor = (Vector3)new GeometryColor(0);
            currentTrack.Visible = true;
            currentTrack.ColorMode = ObjectColorSettings.GetTrackColorMode(currentTrack.Style.Color);
            currentTrack.Style = style;

            AddToBatch(currentTrack);
        }

        /// <summary>
        /// All marker points are made relative to a centroid at the ROI-shifted lower bounds corner
        /// plus half a voxel, then passed together as one point-list geometry.
        /// </summary>
        private void LoadMultiMarker(RuleContext context, MultiMarkerObject multiMarker, Boolean primary)
        {
            multiMarker.Bounds = Utilities.ApplyROI(multiMarker.Bounds, m_properties.ROI);
            var centroid = new Vector3(multiMarker.Bounds.X1, multiMarker.Bounds.Y1, multiMarker.Bounds.Z1) + new Vector3(0.5f);

            var points = new List<Vector3>();
            foreach (var geometry in multiMarker.Geometries)
            {
                if (geometry is MultiMarkerGeometry spots)
                {
                    points.AddRange(spots.Markers.Select(p => new Vector3((float)p.X, (float)p.Y, (float)p.Z) - centroid));
                }
            }

            GeometryInstance markerGeometry = ObjectGeometryBuilder.BuildObjectPointList(m_properties, points, centroid);

            ObjectStyle style = context.GetStyle(multiMarker, m_monitor.Token);
            var tags = multiMarker.Tags.Select(t => t.Name).ToArray();

            // Multi-markers are registered with the Marker type id.
            var markerRepresentation = new ObjectRepresentation(multiMarker.Id, multiMarker.Name, ObjectTypes.Marker,
                                                style, multiMarker.Bounds.Z1, multiMarker.Bounds.Z2, multiMarker.Bounds.T1, multiMarker.Bounds.T2, primary, tags);
            markerRepresentation.Centroid = markerGeometry;

            AddToBatch(markerRepresentation);
        }

        /// <summary>
        /// The marker's geometry is loaded through the rule context. The first PointFGeometry, if
        /// any, offsets the position from the lower bounds corner. Example: bounds X1 of 4 after
        /// the ROI shift and a point location X of 0.25 give 4 + 0.5 + 0.25 = 4.75.
        /// </summary>
        private void LoadMarker(RuleContext context, MarkerObject marker, Boolean primary)
        {
            context.LoadGeometry(marker);
            marker.Bounds = Utilities.ApplyROI(marker.Bounds, m_properties.ROI);
            var centroid = new Vector3(marker.Bounds.X1, marker.Bounds.Y1, marker.Bounds.Z1) + new Vector3(0.5f);
            var pointGeometry = marker.Geometries?.OfType<PointFGeometry>().FirstOrDefault();
            if (pointGeometry is not null)
            {
                centroid.X += pointGeometry.Location.X;
                centroid.Y += pointGeometry.Location.Y;
                centroid.Z += pointGeometry.Location.Z;
            }

            GeometryInstance markerGeometry = ObjectGeometryBuilder.BuildObjectPoint(centroid, m_representationGeometry.Point, UsageHint.StaticDraw);

            ObjectStyle style = context.GetStyle(marker, m_monitor.Token);
            var tags = marker.Tags.Select(t => t.Name).ToArray();
            
            var markerRepresentation = new ObjectRepresentation(marker.Id, marker.Name, ObjectTypes.Marker,
                                                style, marker.Bounds.Z1, marker.Bounds.Z2, marker.Bounds.T1, marker.Bounds.T2, primary, tags);
            markerRepresentation.Centroid = markerGeometry;

            AddToBatch(markerRepresentation);
        }

        private void LoadSurface(
            RuleContext context, 
            SurfaceObject surface, 
            Boolean primary)
        {
            // Surfaces for which GetSurfaceMesh returned no mesh are skipped.
            if (surface.Mesh is null)
            {
                return;
            }

            Vector3 centroidSize = GetCentroidSize();
            surface.Bounds = Utilities.ApplyROI(surface.Bounds, m_properties.ROI);
            // The centroid sphere and bounding box come from the ROI-shifted bounds.
            GeometryInstance centroidGeometry = ObjectGeometryBuilder.BuildObjectSphere(
                surface.Bounds, m_representationGeometry.Sphere);
            GeometryInstance bboxGeometry = ObjectGeometryBuilder.BuildObjectBoundingBox(
                surface.Bounds, m_representationGeometry.BoundingBox);
            ObjectStyle style = context.GetStyle(surface, m_monitor.Token);
            var tags = surface.Tags.Select(t => t.Name).ToArray();
            var surfaceRepresentation = new ObjectRepresentation(surface.Id, surface.Name, ObjectTypes.Surface,
                                                 style, surface.Bounds.Z1, surface.Bounds.Z2, surface.Bounds.T1, surface.Bounds.T2, primary, tags);
            surfaceRepresentation.Centroid = centroidGeometry;
            surfaceRepresentation.CentroidSize = centroidSize;
            surfaceRepresentation.BoundingBox = bboxGeometry;
            surfaceRepresentation.Visible = true;

            // The mesh is deserialised in scope coordinates, then moved by the ROI origin so it
            // lines up with the other ROI-local geometry.
            surfaceRepresentation.Surface = MeshSerialization.DeserializeMesh(
                surface.Mesh, m_properties.Scope, MeshSerialization.GetLegacySurfacePosition(m_properties.Scope)).Geometry;

            surfaceRepresentation.Surface.SupportDrop = true;

            var pos = surfaceRepresentation.Surface.Position;
            pos -= new Vector3(m_properties.ROI.X, m_properties.ROI.Y, m_properties.ROI.Z);
            surfaceRepresentation.Surface.Position = pos;

            AddToBatch(surfaceRepresentation);
        }

        private void LoadRegion(
            RuleContext context, 
            RegionObject region, 
            Boolean primary)
        {
            region.Bounds = Utilities.ApplyROI(region.Bounds, m_properties.ROI);
            GeometryInstance geometry = ObjectGeometryBuilder.BuildObjectBoundingBox(
                region.Bounds, m_representationGeometry.BoundingBox);
            ObjectStyle style = context.GetStyle(region, m_monitor.Token);
            var tags = region.Tags.Select(t => t.Name).ToArray();
            var regionRepresentation = new ObjectRepresentation(region.Id, region.Name, ObjectTypes.Region,
                                                 style, region.Bounds.Z1, region.Bounds.Z2, region.Bounds.T1, region.Bounds.T2, primary, tags);
            regionRepresentation.BoundingBox = geometry;
            regionRepresentation.Visible = true;
            AddToBatch(regionRepresentation);
        }

        private void LoadSegment(
            RuleContext context, 
            SegmentObject segment, 
            Boolean primary)
        {
            // Unlike regions and surfaces, the ROI-shifted bounds are kept in a local, and the
            // segment's own Bounds are left unchanged.
            ObjectBounds bounds = Utilities.ApplyROI(segment.Bounds, m_properties.ROI);
            Vector3 centroidSize = GetCentroidSize();
            GeometryInstance centroidGeometry = ObjectGeometryBuilder.BuildObjectSphere(
                bounds, m_representationGeometry.Sphere);
            GeometryInstance bboxGeometry = ObjectGeometryBuilder.BuildObjectBoundingBox(
                bounds, m_representationGeometry.BoundingBox);

            ObjectStyle style = context.GetStyle(segment, m_monitor.Token);
            var tags = segment.Tags.Select(t => t.Name).ToArray();

            var segmentRepresentation = new ObjectRepresentation(segment.Id, segment.Name, ObjectTypes.Segment,
                                                 style, bounds.Z1, bounds.Z2, bounds.T1, bounds.T2, primary, tags);
            segmentRepresentation.Centroid = centroidGeometry;
            segmentRepresentation.CentroidSize = centroidSize;
            segmentRepresentation.BoundingBox = bboxGeometry;
            segmentRepresentation.BoundingBox.LineWidth = 2;
            segmentRepresentation.Visible = true;
            segmentRepresentation.RefreshVisualization();
            AddToBatch(segmentRepresentation);
        }
        #endregion

        /// <summary>
        /// Each branch works out to e divided by the voxel size on each axis, so the result is e
        /// physical units expressed in voxels per axis. e is 0.5% of the largest scope extent,
        /// rounded up. Example: 1000×500×50 voxels of 0.2×0.2×1 give extents 200×100×50, e =
        /// ceil(1) = 1, and a size of (5, 5, 1).
        /// </summary>
        private Vector3 GetCentroidSize()
        {
            PixelBounds scopeBounds = m_properties.ScopeBounds;
            Vector3 voxel = m_properties.VoxelScaling;
            Vector3 scopeSize = new Vector3(scopeBounds.SizeX, scopeBounds.SizeY, scopeBounds.SizeZ) * voxel;
            float e = (float)Math.Ceiling(VectorEx.Max(scopeSize) * 0.005f);
            if (scopeSize.X > scopeSize.Y && scopeSize.X > scopeSize.Z)
            {
                var x = e / voxel.X;
                return new Vector3(x, x * (voxel.X / voxel.Y), x * (voxel.X / voxel.Z));
            }
            else if (scopeSize.Y > scopeSize.X && scopeSize.Y > scopeSize.Z)
            {
                var y = e / voxel.Y;
                return new Vector3(y * (voxel.Y / voxel.X), y, y * (voxel.Y / voxel.Z));
            }
            else
            {
                var z = e / voxel.Z;
                return new Vector3(z * (voxel.Z / voxel.X), z * (voxel.Z / voxel.Y), z);
            }
        }

        #region Loader task work methods
        /// <summary>
        /// Commits the remaining items of all three batches and reports them. When several batches
        /// commit, the state returned by the last callback decides the loaded set. This checks the
        /// job's own State, not the monitor.
        /// </summary>
        private void FlushBatches(Boolean shutdown)
        {
            // Always try to push all remaining objects.
            // The best effort is in the batch vars.
            if (State == JobState.Canceled)
            {
                // Unless we're canceled.
                return;
            }

            ObjectStorageState result = null;
            if (m_currentTrackBatch.Commit(shutdown, out List<TrackRepresentation> tracks))
            {
                result = m_callback.TracksLoaded(this, m_batchT, tracks);
            }

            if (m_currentObjectBatch.Commit(shutdown, out List<ObjectRepresentation> objects))
            {
                result = m_callback.ObjectsLoaded(this, m_batchT, objects);
            }

            if (m_currentMeasurementBatch.Commit(shutdown, out List<MeasurementRepresentation> measurements))
            {
                result = m_callback.MeasurementsLoaded(this, m_batchT, measurements);
            }

            if (result is not null)
            {
                UpdateObjectLoadingState(result);
            }
        }

        private void AddToBatch(TrackRepresentation rep)
        {
            AddToBatch(m_currentTrackBatch, rep, m_callback.TracksLoaded);
        }

        private void AddToBatch(ObjectRepresentation rep)
        {
            AddToBatch(m_currentObjectBatch, rep, m_callback.ObjectsLoaded);
        }

        private void AddToBatch(MeasurementRepresentation rep)
        {
            AddToBatch(m_currentMeasurementBatch, rep, m_callback.MeasurementsLoaded);
        }

        /// <summary>
        /// Adds one item. Once the batch reports it should commit, the method removes the batch's
        /// ids from PendingObjectIds, commits the batch and sends it to the callback, whose
        /// returned state replaces the loaded set. It runs on the consumer task.
        /// </summary>
        private void AddToBatch<T>(ObjectLoadingBatch<T> list, T item, Func<ObjectLoadingJob, int, List<T>, ObjectStorageState> update)
        {
            list.Add(item);
            if (list.ShouldCommit())
            {
                var loadedIds = list.List.Select(x => (x as ObjectRepresentationBase).ObjectId);
                if (PendingObjectIds != null)
                {
                    // Except with ToHashSet builds a new set rather than changing the existing
                    // one, so code holding the old set keeps it unchanged.
                    PendingObjectIds = PendingObjectIds.Except(loadedIds).ToHashSet();
                }
                if (list.Commit(false, out List<T> batch))
                {
                    var sw = Stopwatch.StartNew();
                    ObjectStorageState result = update(this, m_batchT, batch);
                    sw.Stop();

                    UpdateObjectLoadingState(result);
                }
            }
        }

        /// <summary>
        /// The callback's set is kept by reference, so ids added in processObjects go into the set
        /// the callback returned. A null state or set starts over with an empty set, and earlier
        /// ids are then no longer seen as loaded.
        /// </summary>
        private void UpdateObjectLoadingState(ObjectStorageState state)
        {
            if (state is not null && state.Loaded is not null)
            {
                m_loadedObjects = state.Loaded;
            }
            else
            {
                m_loadedObjects = new HashSet<long>();
            }
        }
        #endregion
    }
}
