/*
 * Keeps the 4D viewer's scene in step with the document's objects. An ObjectLoadingJob calls back
 * into the IObjectsLoadedCallback members, which add segments, measurements and tracks to
 * ObjectStorage and upload their geometry to the render model. The handler then asks the display
 * strategy and mesh service for surfaces and starts cone generation for traces. Document,
 * preference, style, frame, plane and settings changes lead into ResetObjects, ReloadObjects,
 * LoadObjects or ResetSurfaceExtraction. The current job, storage and progress entries are shared
 * across threads and guarded by m_objectLoadingJobSyncRoot. HandleDocumentChanged must set up the
 * document, provider and mesh service before loading can schedule anything, and Dispose unhooks
 * events and cancels jobs.
 */
#region ASSEMBLIES
using System;
using calnera.eve;
using System.Collections.Generic;
using calnera.eve.Rendering.Geometry;
using calnera.eveviewer.core;
using calnera.eveviewer.geometry.Objects;
using calnera.eveviewer.geometry.Objects.Geometry;
using calnera.eveviewer.geometry.Objects.Jobs;
using calnera.eveviewer.geometry.Objects.Storage;
using calnera.eveviewer.geometry.Objects.Strategies;
using calnera.eveviewer.geometry.Objects.Styling;
using calnera.visionui;
using Microsoft.Extensions.Logging;
using SharpDX;
using calnera.browser;
using calnera.browser.image;
using calnera.browser.jobs;
using calnera.browser.preferences;
using calnera.browser.runtime;
using calnera.eveviewer.Model;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using calnera.eve.model;
using calnera.objectstore;
using calnera.objectstore.meshing;
using calnera.objectstore.meshing.Service;
using calnera.objectstore.meshing.preferences;
using calnera.objectstore.styles;
#endregion

namespace calnera.eveviewer.geometry.objects
{
	/// <summary>
	/// UI agnostic handling of objects for the 4D Viewer 
	/// </summary>
	internal class ObjectHandler : IObjectsLoadedCallback, ITraceMemoryConsumer
	{

		#region (Property) ObjectSettings
		/// <summary>
		/// Exposes the settings that UpdateObjectVisibility and the loading callbacks assign to
		/// each representation's VisibilitySettings.
		/// </summary>
		public EveObjectSettings ObjectSettings => m_eveObjectSettings;

		/// <summary>
		/// Snapshot of the storage preferences. HandlePreferencesChanged compares it with a fresh
		/// read and reloads all objects when they differ, and LoadObjects takes PreloadTimePoints
		/// from it.
		/// </summary>
		private ObjectStoragePreferences m_storagePreferences;
		private EveObjectSettings m_eveObjectSettings;
        /// <summary>
        /// Last scheduled cone job. It is set in RunConeGeneration and cleared by CancelJobs, and
        /// ObjectsLoaded starts cone generation only while it is null.
        /// </summary>
        private ConeGenerationJob m_traceConeGenerationJob;
        private ObjectStyleHandler styleHandler;
        /// <summary>
        /// Mesh service for the current document and storage type. Its MeshEvent is subscribed, and
        /// it is replaced in HandleDocumentChanged and UpdateObjectSettings.
        /// </summary>
        private IMeshService m_meshService;
        /// <summary>
        /// Chosen once in the constructor. It decides which surfaces to request and whether an
        /// arriving mesh is uploaded.
        /// </summary>
        private readonly IObjectDisplayStrategy m_strategy;
        /// <summary>
        /// Total face count of loaded surfaces. UpdateFaceBudgets recomputes it,
        /// ClearObjectsInternal zeroes it, and it is handed to the strategy as the face budget
        /// input.
        /// </summary>
        private long usedFacesSurfaces = 0;
        /// <summary>
        /// Copied onto every representation as it is loaded, so new objects match the scaling
        /// already applied to existing ones.
        /// </summary>
        private float m_currentZScaling = 1.0f;
        private readonly EveViewerModel m_viewerModel;
        /// <summary>
        /// Set by Dispose. Callbacks and event handlers test it and return early, so events that
        /// arrive late do not touch the model.
        /// </summary>
        private bool m_isDisposed;
        /// <summary>
        /// Counts consecutive failed loading jobs. A successful job resets it to zero, and
        /// ObjectLoadingJobFinished retries while it stays at three or less.
        /// </summary>
        private int m_failureCount;
        /// <summary>
        /// Plain object used as a job family key, so every cone generation job can be canceled with
        /// one cancelFamily call.
        /// </summary>
        private readonly object m_coneGenerationJobFamily;
        /// <summary>
        /// Handed to every ObjectLoadingJob this handler creates; Dispose sets it to null.
        /// </summary>
        private GeometrySet m_geometrySet;
        private Document m_document;
        /// <summary>
        /// Non-null while the "ObjectsLoading" progress entry is shown. ClearObjectLoadingProgress
        /// removes the entry and resets this field.
        /// </summary>
        private ProgressUi objectsLoadingProgress;
        /// <summary>
        /// This and the next field share the progress id "MeshingProgress", so removing that id
        /// clears whichever of the two is shown.
        /// </summary>
        private ProgressUi loadingMeshesProgressUi;
        private ProgressUi refiningMeshesProgressUi;


        #endregion

        #region (Property) IsObjectLoadingCurrentTimepointFinished

        /// <summary>
        /// Raised whenever loading or meshing state may have changed, so listeners can re-read
        /// IsObjectLoadingCurrentTimepointFinished and IsObjectJobRunning.
        /// </summary>
        public event EventHandler ObjectLoadingStateChanged; 

        public bool IsObjectLoadingCurrentTimepointFinished
        {
            get
            {
                // The property is read once into a local, so another thread setting
                // ObjectLoadingJob to null between the checks below cannot cause a null
                // dereference.
                var job = ObjectLoadingJob;
                // No job, or a canceled or failed one, counts as finished, because nothing further
                // will arrive for the current frame.
                if (job == null || job.State == JobState.Canceled || job.State == JobState.Failed)
                    return true;

                return job.CurrentFrameCompleted;
            }
        }

        /// <summary>
        /// True only for a job that is scheduled or executing. A null job fails the property
        /// pattern and yields false.
        /// </summary>
        public bool IsObjectJobRunning => ObjectLoadingJob is {State: JobState.Executing or JobState.Scheduled};
        #endregion

        public ObjectProvider ObjectProvider { get; }

        public IObjectStorage ObjectStorage { get; }
        public ObjectLoadingJob ObjectLoadingJob { get; private set; }
        /// <summary>
        /// Guards ObjectLoadingJob, storage updates from the loading callbacks, and the progress
        /// fields. C# lock is re-entrant, so methods that lock it may call each other while holding
        /// it.
        /// </summary>
        private readonly object m_objectLoadingJobSyncRoot = new object();


        #region (Property) Strategy

        internal IObjectDisplayStrategy Strategy => m_strategy;

        #endregion

        /// <summary>
        /// Read anew on each access through the application feature toggle service; the constructor
        /// reads it once to pick the strategy.
        /// </summary>
        private static bool IsSingleQualityStrategyFeatureToggleEnabled =>
            Browser.GetApplicationService<IFeatureToggleService>().IsEnabled<SingleQualityFeatureToggleDefinition>();
        
        public ObjectHandler(EveViewerModel viewModel, IObjectStorage objectStorage, ObjectProvider objectProvider, ObjectStyleHandler styleHandler)
        {
            ObjectStorage = objectStorage;
            m_viewerModel = viewModel;
            ObjectProvider = objectProvider;
            m_geometrySet = new GeometrySet();
            m_failureCount = 0;
            m_coneGenerationJobFamily = new object();
            m_storagePreferences = ObjectStoragePreferences.FromPreferences();
            // SingleQualityStrategy is the default; when the toggle is off it is replaced by
            // ProgressiveStrategy before the readonly field is final.
            m_strategy = new SingleQualityStrategy(viewModel, true);
            if (!IsSingleQualityStrategyFeatureToggleEnabled)
            {
                m_strategy = new ProgressiveStrategy(viewModel);
            }
            // Registers this handler as a trace memory consumer; Dispose deregisters it.
            ObjectsMemoryLimits.RegisterTraceMemoryConsumer(this);
            this.styleHandler = styleHandler;
            // These subscriptions and the MeshingPreferences one below are removed in Dispose, so
            // Dispose must run to let the handler go.
            this.styleHandler.ObjectStyleUpdateCompleted += OnObjectStyleUpdateCompleted;
            this.styleHandler.ObjectStylesApplied += OnObjectStylesApplied;
            
            MeshingPreferences.Changed += OnMeshingPreferencesChanged;
        }

        private void OnMeshingPreferencesChanged(object sender, PreferencesNodeChangedEventArgs e)
        {
            // Only three meshing preference keys matter here; any other key change is ignored.
            if (e.Key != "ErrorToleranceFactor" && e.Key != "LiveSurfaceSmoothing100" && e.Key != "LiveSurfaceQualityLow")
            {
                return;
            }

            // "ErrorToleranceFactor" and "LiveSurfaceSmoothing100" change mesh geometry, so cached
            // meshes are discarded. "LiveSurfaceQualityLow" restarts extraction but keeps the
            // cache.
            bool invalidateMeshCache = e.Key == "ErrorToleranceFactor" || e.Key == "LiveSurfaceSmoothing100";
            ResetSurfaceExtraction(cancelPreviousMeshRequests: true, invalidateMeshCache);
        }

        private void OnObjectStylesApplied(object sender, EventArgs e)
        {
            // After styles are applied, scene properties and both track props and track data are
            // marked dirty, so the renderer rebuilds them on the SCENE_CHANGED notification.
            m_viewerModel.InternalModel.SceneGeometry.SetAllPropsDirty();
            m_viewerModel.InternalModel.RenderSettings.TrackCollection.SetTrackPropsDirty();
            m_viewerModel.InternalModel.RenderSettings.TrackCollection.SetTrackDataDirty();
            m_viewerModel.InternalModel.RaiseModelChanges(EveModelChanges.SCENE_CHANGED);
        }

        private void OnObjectStyleUpdateCompleted(object sender, EventArgs e)
        {
            // A style job can finish after Dispose; this guard keeps it from starting meshing or
            // cone jobs on a disposed handler.
            if (m_isDisposed)
                return;

            // Styles can change a trace's 3D visualization and surface needs, so surfaces and
            // cones are re-evaluated, but only while objects are shown.
            if (m_viewerModel.ObjectSettings.ShowObjects)
            {
                UpdateSurfaces();
                UpdateCones();
            }
        }

        /// <summary>
        /// Sorts geometries into the same buckets UploadToGpuSplit uses: opaque or transparent,
        /// each split into triangle meshes and everything else. Instances of any other usage hint
        /// go to the general list. The two methods must stay in step so each instance is removed
        /// from the bucket it was added to.
        /// </summary>
        internal static void RemoveFromGpuSplit(EveModel target, IEnumerable<GeometryInstance> geometries)
        {
            List<GeometryInstance> opaqueTriangles = new List<GeometryInstance>();
            List<GeometryInstance> opaqueLines = new List<GeometryInstance>();
            List<GeometryInstance> transparentTriangles = new List<GeometryInstance>();
            List<GeometryInstance> transparentLines = new List<GeometryInstance>();
            List<GeometryInstance> generalGeometries = new List<GeometryInstance>();
            foreach (GeometryInstance geometry in geometries)
            {
                switch (geometry.UsageHint)
                {
                    case UsageHint.Opaque:
                        // Any geometry type other than TriangleMesh is handled as lines.
                        if (geometry.GeometryReference.GeometryType == calnera.eve.Rendering.Geometry.GeometryType.TriangleMesh)
                        {
                            opaqueTriangles.Add(geometry);
                        }
                        else
                        {
                            opaqueLines.Add(geometry);
                        }
                        break;
                    case UsageHint.Transparent:
                        if (geometry.GeometryReference.GeometryType == calnera.eve.Rendering.Geometry.GeometryType.TriangleMesh)
                        {
                            transparentTriangles.Add(geometry);
                        }
                        else
                        {
                            transparentLines.Add(geometry);
                        }
                        break;
                    default:
                        generalGeometries.Add(geometry);
                        break;
                }
            }

            // All five removals run even when a list is empty, so the scene gets one batched call
            // per bucket.
            target.SceneGeometry.RemoveTriangles(opaqueTriangles, UsageHint.Opaque);
            target.SceneGeometry.RemoveLines(opaqueLines, UsageHint.Opaque);
            target.SceneGeometry.RemoveTriangles(transparentTriangles, UsageHint.Transparent);
            target.SceneGeometry.RemoveLines(transparentLines, UsageHint.Transparent);
            target.SceneGeometry.Remove(generalGeometries);
        }

        /// <summary>
        /// Counterpart of RemoveFromGpuSplit. It buckets by usage hint and geometry type and adds
        /// each bucket with its hint, while geometries with any other hint go through the plain
        /// Add.
        /// </summary>
        internal static void UploadToGpuSplit(EveModel target, IEnumerable<GeometryInstance> geometries)
        {
            List<GeometryInstance> opaqueTriangles = new List<GeometryInstance>();
            List<GeometryInstance> opaqueLines = new List<GeometryInstance>();
            List<GeometryInstance> transparentTriangles = new List<GeometryInstance>();
            List<GeometryInstance> transparentLines = new List<GeometryInstance>();
            List<GeometryInstance> generalGeometries = new List<GeometryInstance>();
            foreach (GeometryInstance geometry in geometries)
            {
                switch (geometry.UsageHint)
                {
                    case UsageHint.Opaque:
                        if (geometry.GeometryReference.GeometryType == calnera.eve.Rendering.Geometry.GeometryType.TriangleMesh)
                        {
                            opaqueTriangles.Add(geometry);
                        }
                        else
                        {
                            opaqueLines.Add(geometry);
                        }

                        break;
                    case UsageHint.Transparent:
                        if (geometry.GeometryReference.GeometryType == calnera.eve.Rendering.Geometry.GeometryType.TriangleMesh)
                        {
                            transparentTriangles.Add(geometry);
                        }
                        else
                        {
                            transparentLines.Add(geometry);
                        }

                        break;
                    default:
                        generalGeometries.Add(geometry);
                        break;
                }
            }

            // Each bucket is added in one call rather than per instance.
            target.SceneGeometry.Add(opaqueTriangles,UsageHint.Opaque);
            target.SceneGeometry.Add(opaqueLines,UsageHint.Opaque);
            target.SceneGeometry.Add(transparentTriangles,UsageHint.Transparent);
            target.SceneGeometry.Add(transparentLines, UsageHint.Transparent);
            target.SceneGeometry.Add(generalGeometries);
        }

        internal void HandleRoiChanged()
        {
	        // A changed region of interest invalidates every loaded representation, so the whole
	        // set is cleared and reloaded in the background.
	        ResetObjects();
        }

        internal void HandleDocumentChanged()
        {
	        // Listeners on the old document and mesh service are detached first, so events from
	        // the previous document cannot reach this handler after the switch.
	        if (m_document != null)
	        {
		        m_document.ObjectChanged -= OnDocumentObjectChanged;
	        }

	        if (m_meshService != null)
	        {
		        m_meshService.MeshEvent -= MeshService_MeshEvent;
		        // The strategy drops its reference to the old mesh service before a new one, if
		        // any, is handed over.
		        m_strategy.SetMeshService(null);
	        }

	        m_document = m_viewerModel.getDocument();
	        if(m_document != null)
	        {
		        // Does nothing when object features are disabled, but the mesh service below is
		        // still created.
		        InitializeObjectProvider(m_viewerModel.ObjectSettings);
		        m_viewerModel.getDocument().ObjectChanged += OnDocumentObjectChanged; // Register listener to get notifications when objects change

		        // Mesh services are per document and storage type, so the analysis flag from the
		        // current settings selects which one is used.
		        m_meshService = MeshServices.For(m_document, m_viewerModel.ObjectSettings.UseAnalysis);
		        m_meshService.MeshEvent += MeshService_MeshEvent;
		        m_strategy.SetMeshService(m_meshService);

		        // Syncs the visible frame with the model tick and starts a reload for the new
		        // document.
		        HandleFrameChanged();
	        }
	        else
	        {
		        // With no document, the provider is reset and the mesh service reference dropped,
		        // so LoadObjects returns early because ObjectProvider.Document is then null.
		        ObjectProvider.Initialize(null, false);
		        m_meshService = null;
	        }
        }
        
        /// <summary>
        /// Invoked when preferences get changed
        /// </summary>
        internal void HandlePreferencesChanged(bool dataQualityChanged = false)
        {
            // Swaps in a fresh token source and cancels the old one, so a queued task from an
            // earlier call that has not started yet is dropped. A task already running is not
            // interrupted, because the token is not checked inside it.
            CancellationTokenSource previousCts = Interlocked.Exchange(
                ref preferencesChangedTaskCancellationTokenSource,
                new CancellationTokenSource());
            previousCts.Cancel();
            _ = Task.Run(() =>
            {
                lock (m_objectLoadingJobSyncRoot)
                {
                    // Face budgets are recomputed first, so the strategy sees current limits
                    // before any reload or surface update.
                    UpdateFaceBudgets();
                    var preferences = ObjectStoragePreferences.FromPreferences();
                    // Changed storage preferences force a full reload. The early return skips
                    // UpdateSurfaces, because loading triggers surface updates itself once the
                    // current frame completes.
                    if (m_storagePreferences != preferences)
                    {
                        m_storagePreferences = preferences;
                        ReloadObjects();
                        return;
                    }
                    // Only data quality changes need new surfaces when storage preferences are
                    // unchanged.
                    if (dataQualityChanged)
                    {
                        UpdateSurfaces();
                    }
                }
            }, preferencesChangedTaskCancellationTokenSource.Token);
        }

        private void InitializeObjectProvider(ObjectViewSettings settings)
        {
            // With object features off, the provider is not initialized at all.
            if (!m_viewerModel.EnableObjectsFeatures)
                return;

            var useAnalysis = settings.UseAnalysis;
            ObjectProvider.Initialize(m_document, useAnalysis);
            ObjectProvider.SetTagFilter(settings.FilterMode, settings.Primary, settings.Secondary);
            ObjectProvider.SetViewSelection(m_viewerModel.getViewSelection());
            ObjectProvider.SetStyles(m_viewerModel.ObjectStyles);
        }

        private void UpdateObjectProvider(ObjectViewSettings settings)
        {
            // Unlike InitializeObjectProvider, this is gated on the document rather than on
            // EnableObjectsFeatures. It ends with ResetObjects, so the new filter and storage type
            // take effect through a full reload.
            if(m_document == null)
	            return;

            ObjectProvider.Initialize(m_document,settings.UseAnalysis);
            ObjectProvider.SetTagFilter(settings.FilterMode, settings.Primary, settings.Secondary);
            ObjectProvider.SetViewSelection(m_viewerModel.getViewSelection());
            ObjectProvider.SetStyles(m_viewerModel.ObjectStyles);
            ResetObjects();
        }

        private void OnDocumentObjectChanged(object sender, ObjectEventArgs e)
        {
            // Events for the other storage type are ignored. For example, with the provider on
            // Analysis, an event with UseAnalysis false returns here.
            if ((ObjectProvider.StorageType == DocumentStorageType.Analysis) != e.UseAnalysis)
                return;
            switch (e.Change)
            {
                case ObjectChangeType.Modified:
                    HandleObjectsModified(e.ObjectIds, e.Modification);
                    break;
                case ObjectChangeType.Deleted:
                    HandleObjectsDeleted(e.ObjectIds);
                    break;
                case ObjectChangeType.Created:
                    HandleObjectsCreated(e.ObjectIds);
                    break;
                // Any change kind not handled above falls back to a full asynchronous reset.
                default:
                    ResetObjects();
                    break;
            }
        }

        private void ObjectColorSettingsChanged()
        {
            // Pending style jobs are canceled first, so only the job scheduled below applies
            // styles.
            Browser.JobManager.cancelFamily(UpdateObjectStylesJob.Family);

            ObjectProvider.SetViewSelection(m_viewerModel.getViewSelection());
            ObjectProvider.SetStyles(m_viewerModel.ObjectStyles);

            // Batches of track ids that have segments and batches of non-track ids are merged into
            // one list, so a single style job covers every loaded object.
            var idsPerTracks = ObjectStorage.GetBatchedTracksIdsWithSegments();
            var ids = ObjectStorage.GetBatchedNonTrackIds();
            idsPerTracks.AddRange(ids);

            styleHandler.ScheduleStyleJobForIds(idsPerTracks);
        }

        private void ReloadObjects()
        {
            // Progress entries are cleared and running jobs canceled before a new job is
            // scheduled, so stale progress and stale results cannot mix with the new load.
            lock (m_objectLoadingJobSyncRoot)
            {
                ClearObjectLoadingProgress();
                ClearMeshingProgress();
                CancelJobs();
                LoadObjects();
            }
        }

        internal void ResetObjects()
        {
            // Same token swap pattern as HandlePreferencesChanged: a reset that has not started
            // yet is dropped when a newer one arrives.
            CancellationTokenSource previousCts = Interlocked.Exchange(
                ref resetObjectsTaskCancellationTokenSource,
                new CancellationTokenSource());
            previousCts.Cancel();
            _ = Task.Run(() =>
            {
                lock (m_objectLoadingJobSyncRoot)
                {
                    // Clears with a budget update, then reloads only when the model has a scope.
                    // Without a scope the scene stays empty.
                    ClearObjectsInternal(true);
                    if (m_viewerModel.getScope() != null)
                    {
                        LoadObjects();
                    }
                }
            }, resetObjectsTaskCancellationTokenSource.Token);
        }

        internal void HandleFrameChanged()
        {
            // The previous visible frame is kept, so objects of both the old and the new frame get
            // their visibility refreshed.
            var aux = m_eveObjectSettings.VisibleFrame;
            m_eveObjectSettings.VisibleFrame = (int)m_viewerModel.getTick();


            UpdateObjectVisibility(ObjectStorage.GetObjectIdsForTimepoint(aux, true, true, true, true));
            UpdateObjectVisibility(ObjectStorage.GetObjectIdsForTimepoint(m_eveObjectSettings.VisibleFrame, true, true, true, true));
            

            // segments with surfaces assigned that start or end at or beyond the current timepoint are purged - they can be reloaded at any given time
            PurgeLoadedMeshes(
            ObjectStorage.FindSegments(
            rep => (rep.T1 >= m_eveObjectSettings.VisibleFrame || rep.T2 <= m_eveObjectSettings.VisibleFrame) && rep.Surface != null)
            .Select(rep => rep.ObjectId));
            // Reloading cancels the running job and starts one for the new frame.
            ReloadObjects();
            
        }

        internal void HandlePlaneChanged()
        {
	        m_eveObjectSettings.CurrentPlane = (int)m_viewerModel.getPlane();
	        // The plane only matters when the primary or secondary filter restricts to the current
	        // Z. A null filter compares as not true and is skipped.
	        if (m_eveObjectSettings.Base.Primary?.CurrentZ == true || m_eveObjectSettings.Base.Secondary?.CurrentZ == true)
	        {
		        UpdateObjectVisibility();
		        ReloadObjects();
	        }
        }

        internal void HandleScopeChanged()
        {
            ResetObjects();
        }

        internal void UpdateZscaling(float zScaling)
        {
            // Exact float comparison. Any change, however small, rewrites the factor on every
            // segment, measurement and track.
            if (m_currentZScaling == zScaling)
                return;

            m_currentZScaling = zScaling;
            ObjectStorage.UpdateAll(
                objectRep =>
                {
                    objectRep.ZScalingFactor = m_currentZScaling;
                },
                measureRep =>
                {
                    measureRep.ZScalingFactor = m_currentZScaling;
                },
                trackRep =>
                {
                    trackRep.ZScalingFactor = m_currentZScaling;
                }
            );

            // Marks all scene props dirty, so the renderer applies the new scaling to geometry
            // already uploaded.
            m_viewerModel.InternalModel.SceneGeometry.SetAllPropsDirty();
            m_viewerModel.InternalModel.RaiseModelChanges(EveModelChanges.SCENE_CHANGED);
        }

        /// <summary>
        /// Callers pass a set built with ToSet, so each Contains lookup stays cheap across all
        /// representations.
        /// </summary>
        private void UpdateSelectionStates(ICollection<long> selectedObjects)
        {
	        ObjectStorage.UpdateAll(
		        objectRep =>
		        {
			        objectRep.Selected = selectedObjects.Contains(objectRep.ObjectId);
		        },
		        measureRep =>
		        {
			        measureRep.Selected = selectedObjects.Contains(measureRep.ObjectId);
		        },
		        trackRep =>
		        {
			        trackRep.Selected = selectedObjects.Contains(trackRep.ObjectId);
		        }
	        );
        }

		internal void UpdateObjectClipping()
        {
            // Applies the current clipping plane flags to every segment, measurement and track.
            // Each helper also marks scene props dirty.
            ObjectStorage.UpdateAll(SetClippingForSegment, SetClippingForPolyline,SetClippingForTrack);
        }

        internal string GetNameForId(long objectId)
        {
	        return ObjectProvider.GetNameForId(objectId);
        }

        /// <summary>
        /// Looks up by geometry instance id, which is why ConeJob_TraceFinished and
        /// MeshService_MeshEvent register new instances through UpdateGeometryMappings.
        /// </summary>
        internal ObjectRepresentation GetObjectById(int geoId)
        {
	        return ObjectStorage.GetObjectForGeometry(geoId);
        }    
        private TrackRepresentation GetTrackById(int geoId)
        {
	        return ObjectStorage.GetTrackForGeometry(geoId);
        }

        internal void GetObjectIdAndLoadingOrigin(int geoId, out long objId, out bool primary)
        {
	        // Segments are checked before tracks. When neither owns the geometry id, the outputs
	        // fall back to 0 and primary true.
	        var obj = GetObjectById(geoId);
	        if (obj != null)
	        {
		        objId = obj.ObjectId;
		        primary = obj.LoadFromPrimary;
                return;
            }
            else
	        {
                var track = GetTrackById(geoId);
                if(track != null)
	            {
                    objId = track.ObjectId;
                    primary = track.LoadFromPrimary; 
                    return;
                }
            }

            objId = 0;
            primary = true;
        }

        private void HandleObjectsModified(long[] objectIds, ObjectModification modification)
        {
            switch (modification)
            {
                // A rename only needs restyling. FindAll receives the same set three times, so
                // matches of every kind are merged into one batch.
                case ObjectModification.Name:
                {
                    var ids = new HashSet<long>();
                    ObjectStorage.FindAll(objectIds, ids, ids, ids);
                    styleHandler.ScheduleStyleJobForIds(new List<HashSet<long>>() {ids});
                    break;
                }
                case ObjectModification.Type:
                    // A type change may move an object to another kind of representation, so it is
                    // removed and loaded again.
                    HandleObjectsDeleted(objectIds); //trigger delete and create
                    HandleObjectsCreated(objectIds);
                    break;
                case ObjectModification.Points :
                // These modifications need no reload in the viewer; the code takes no action for
                // them.
                case ObjectModification.Tags : //either handled by name or by type
                case ObjectModification.Region :
                    break;
                case ObjectModification.Shape :
                case ObjectModification.All: //option for all
                    // Cached surfaces are purged before the reload, so the old shape's mesh is not
                    // shown again for the recreated object.
                    PurgeLoadedMeshes(objectIds);
                    HandleObjectsDeleted(objectIds); //trigger delete and create
                    HandleObjectsCreated(objectIds); 
                    break;
                default:
                    break;
            }
        }

        private void HandleObjectsDeleted(long[] ids)
        {
            lock (m_objectLoadingJobSyncRoot)
            {
                // Running jobs are canceled first, so they cannot add representations for ids that
                // are being removed.
                CancelJobs();
                var geometriesToRemove = new List<GeometryInstance>();
                var tracksToRemove = new List<Track3D>();

                // Trace layouts are read through object store commands for the storage type in
                // use. The using block disposes the commands after all ids have been processed.
                using (var objectStoreCommands = m_document
                    .GetObjectStoreFactory(m_eveObjectSettings.Base.UseAnalysis)
                    .CreateCommands())
                {
                    foreach (var id in ids)
                    {
                        // Only ids that currently have a loaded trace are unloaded through
                        // TraceLoadingHelper.
                        if (ObjectStorage.GetTrace(id) != null)
                        {
                            var layout = objectStoreCommands.GetTraceLayout(id);
                            TraceLoadingHelper.UnLoadTrace(this, layout.Trace);
                        }
                    }
                }

                // Storage fills both lists with what it removed, so the render model can drop
                // exactly those tracks and geometries.
                ObjectStorage.RemoveAll(ids, geometriesToRemove, tracksToRemove);
                m_viewerModel.InternalModel.RenderSettings.TrackCollection.RemoveRange(tracksToRemove);
                RemoveFromGpuSplit(m_viewerModel.InternalModel, geometriesToRemove);
                m_viewerModel.InternalModel.RaiseModelChanges(EveModelChanges.RENDERINGSTATE);

                // CancelJobs stopped any loading in progress, so loading is restarted here.
                LoadObjects();
            }
        }

        private void HandleObjectsCreated(long[] ids)
        {
            // Runs off the caller's thread. LoadObjects merges these ids with ids still pending in
            // a running job.
            _ = Task.Run(() =>
            {
                lock (m_objectLoadingJobSyncRoot)
                {
                    LoadObjects(ids);
                }
            });
        }

        internal void ClearObjects()
        {
            // Same token swap pattern as ResetObjects. This clear neither updates face budgets nor
            // reloads.
            CancellationTokenSource previousCts = Interlocked.Exchange(
                ref clearObjectsTaskCancellationTokenSource,
                new CancellationTokenSource());
            previousCts.Cancel();
            _ = Task.Run(() =>
            {
                lock (m_objectLoadingJobSyncRoot)
                {
                    ClearObjectsInternal(false);
                }
            }, clearObjectsTaskCancellationTokenSource.Token);
        }

        private void ClearObjectsInternal(bool withBudgetUpdate = true)
        {
            // With object features off, nothing was loaded, so there is nothing to clear.
            if (!m_viewerModel.EnableObjectsFeatures)
            {
                return;
            }

            CancelJobs();

            List<GeometryInstance> geometriesToRemove = new List<GeometryInstance>();
            List<Track3D> tracksToRemove = new List<Track3D>();

            ObjectStorage.RemoveAll(geometriesToRemove, tracksToRemove);

            // Tells TraceLoadingHelper that every trace is gone, since storage has just been
            // emptied.
            TraceLoadingHelper.AllTracesUnloaded(this);

            // remove all loaded objects from the scene
            RemoveFromGpuSplit(m_viewerModel.InternalModel, geometriesToRemove);
            m_viewerModel.InternalModel.RenderSettings.TrackCollection.RemoveRange(tracksToRemove);
            // The face total is zeroed directly. The optional budget update then lets the strategy
            // recompute its reduction.
            usedFacesSurfaces = 0;
            if (withBudgetUpdate)
            {
                UpdateFaceBudgets();
            }
        }

        internal void LoadObjects(long[] objIds = null)
        {
	        // The memory limit is reset on every call, even when loading is skipped below.
	        m_viewerModel.ResetMemoryLimit();
            if (!m_viewerModel.EnableObjectsFeatures)
                return;

            // With objects hidden, listeners are still notified, so they can refresh their view of
            // the loading state.
            if (!m_viewerModel.ObjectSettings.ShowObjects)
            {
	            ObjectLoadingStateChanged?.Invoke(this, EventArgs.Empty);
                return;
            }

            lock (m_objectLoadingJobSyncRoot)
            {
                long[] previousIds = [];
                var objectLoadingProperties = ObjectLoadingProperties.FromViewModel(m_viewerModel, objIds);

                // A running job is canceled and its unfinished ids are carried over. Example:
                // pending {4, 7} and requested {7, 9} give {7, 9, 4}. A job with no pending id
                // list makes this a full load, and the requested ids are discarded.
                if (ObjectLoadingJob != null)
                {

                    // create union of pending ids from previous job and new ids
                    var job = ObjectLoadingJob;
                    Browser.JobManager.cancelJob(ObjectLoadingJob);
                    if (job.PendingObjectIds == null)
                    {
                        objectLoadingProperties = ObjectLoadingProperties.FromViewModel(m_viewerModel);
                    }

                    else
                    {
                        previousIds = job.PendingObjectIds.ToArray();
                        // When no ids were requested, the previous pending ids are not used; the
                        // properties are built from the model with the null or empty request.
                        if (objIds != null && objIds.Length != 0)
                            objIds = objIds.Union(previousIds).ToArray();
                        objectLoadingProperties = ObjectLoadingProperties.FromViewModel(m_viewerModel, objIds);
                    }
                }

                // Returning from inside the lock also skips the SCENE_CHANGED notification at the
                // end of the method.
                if(m_viewerModel.getDocument() == null || ObjectProvider.Document == null)
                    return;
                // The handler itself receives the job's per-timepoint callbacks through
                // IObjectsLoadedCallback.
                var loadingJobCallback = this;
                var loadingJob = new ObjectLoadingJob(m_viewerModel.getDocument(), ObjectProvider, m_geometrySet, loadingJobCallback)
                {
                    PreloadTimePoints = m_storagePreferences.ObjectsPreload,
                    Name = "Loading Objects",
                };
                loadingJob.SetProperties(objectLoadingProperties);
                // Handlers are attached before the job is stored and scheduled, so no finish or
                // cancel event can be missed.
                loadingJob.JobFinished += ObjectLoadingJobFinished;
                loadingJob.JobChanged += ObjectLoadingJobChanged;
                ObjectLoadingJob = loadingJob;
                Browser.JobManager.schedule(loadingJob);
            }
            m_viewerModel.InternalModel.RaiseModelChanges(EveModelChanges.SCENE_CHANGED);
        }

        #region IObjectsLoadedCallback implementation

        void IObjectsLoadedCallback.JobStarted(ObjectLoadingJob job)
        {
            // Checked before locking, so a job starting after Dispose changes nothing.
            if (m_isDisposed) return;
            lock (m_objectLoadingJobSyncRoot)
            {
                // No loading progress entry appears during movie playback or before the job is
                // executing. An entry already shown is left as it is.
                if (!m_viewerModel.MoviePlayerRunning)
                {
                    if (m_eveObjectSettings.Base.ShowObjects && job.State == JobState.Executing)
                    {
                        if (objectsLoadingProgress == null)
                        {
                            objectsLoadingProgress = new ProgressUi(
                                "ObjectsLoading",
                                "Loading objects",
                                1,
                                false,
                                false);

                            m_viewerModel.ProgressUiManager.AddOrUpdateProgress(objectsLoadingProgress);
                        }
                    }
                }

                // Live accumulation pauses while objects stream in. FinalizeObjectLoadingJob and
                // CancelJobs turn it back on.
                m_viewerModel.InternalModel.RenderSettings.PauseLiveAccumulation = true;
            }
            m_viewerModel.InternalModel.RaiseModelChanges(EveModelChanges.RENDERINGSTATE);
            ObjectLoadingStateChanged?.Invoke(this, EventArgs.Empty);
        }

        private void ObjectLoadingJobChanged(JobChangedEventArgs args)
        {
            lock (m_objectLoadingJobSyncRoot)
            {
                // Only ObjectLoadingJob events are handled here; any other job is ignored.
                if (args.Job is not ObjectLoadingJob job)
                    return;


                // On cancel, JobFinished is unhooked, so a later finish event cannot finalize the
                // job again or count as a failure and trigger a retry.
                if (args.State == JobState.Canceled)
                {
                    job.JobFinished -= ObjectLoadingJobFinished;
                    FinalizeObjectLoadingJob(job);
                }
            }
        }

        private void ObjectLoadingJobFinished(Job job)
        {
            lock (m_objectLoadingJobSyncRoot)
            {
                // A job finishing after Dispose is ignored, so no retry or model update happens.
                if (m_isDisposed)
                    return;
                FinalizeObjectLoadingJob(job as ObjectLoadingJob);

                // A run that did not fail resets the failure count and brings visibility,
                // selection, cones and face budgets up to date with what was loaded.
                if (job.Result != JobResult.Failed)
                {
                    m_failureCount = 0;
					UpdateObjectVisibility();
					UpdateObjectSelection(fireUpdates: false);
					m_viewerModel.InternalModel.RaiseModelChanges(EveModelChanges.RENDERINGSTATE);
					UpdateCones();
					UpdateFaceBudgets();
					ObjectLoadingStateChanged?.Invoke(this, EventArgs.Empty);
				}
                else
                {
	                m_failureCount++;
                }
                m_viewerModel.InternalModel.RaiseModelChanges(EveModelChanges.PROGRESS_CHANGED);

                // Failures are retried: counts 1, 2 and 3 schedule a new load, and the fourth
                // consecutive failure is logged with no further retry. The count is never above
                // zero after a success, so the retry runs only after a failure.
                if (m_failureCount > 0)
                {
	                if (m_failureCount > 3)
	                {
		                LogManager.GetLogger(typeof(EveViewerPlugin)).Error("Could not load objects for the 4D viewer (four failed attempts)");
	                }
	                else
	                {
		                LoadObjects();
	                }
                }
            }
        }

        private void FinalizeObjectLoadingJob(ObjectLoadingJob job)
        {
	        if (job == null)
	        {
		        return;
	        }
	        // The loading progress entry is always removed, even for a job that is no longer
	        // current.
	        ClearObjectLoadingProgress();
	        // Only the current job is forgotten, so a late finish from a replaced job cannot wipe
	        // the reference to its successor or resume live accumulation too early.
	        if (job == ObjectLoadingJob)
	        {
                ObjectLoadingJob = null;
		        m_viewerModel.InternalModel.RenderSettings.PauseLiveAccumulation = false;
	        }
        }

        private void ClearMeshingProgress()
        {
	        // Both meshing progress objects use the id "MeshingProgress", so one removal clears
	        // whichever is shown.
	        m_viewerModel.ProgressUiManager.RemoveProgress("MeshingProgress");
	        loadingMeshesProgressUi = null;
	        refiningMeshesProgressUi = null;
        }

        private void ClearObjectLoadingProgress()
        {
            m_viewerModel.ProgressUiManager.RemoveProgress("ObjectsLoading");
            objectsLoadingProgress = null;
        }

        private void UpdateLoadingObjectsProgress(ObjectLoadingJob job)
        {
            // The field is copied to a local, because another thread may set it to null between
            // the check and the write.
            ProgressUi objectsLoadingProgressLocal = objectsLoadingProgress;
            if (objectsLoadingProgressLocal == null)
            {
                return;
            }

            // The job's progress is scaled by 100 and truncated; for example, 0.456 becomes 45.
            objectsLoadingProgressLocal.Progress = (int)(job.Progress * 100.0f);
        }

        void IObjectsLoadedCallback.CurrentTimePointFinished(int timePoint, int objectsNotLoaded)
        {
            lock (m_objectLoadingJobSyncRoot)
            {
	            // Once a timepoint finishes, the secondary progress is hidden and the count of
	            // objects that were not loaded is published to the model.
	            m_viewerModel.UI.ShowSecondaryProgress = false;
	            m_viewerModel.ObjectsNotLoaded = objectsNotLoaded;
	            m_viewerModel.InternalModel.RaiseModelChanges(EveModelChanges.PROGRESS_CHANGED);
                // Surfaces are only requested when the finished timepoint is the frame being
                // shown; preloaded timepoints only refresh cones.
                if (timePoint == m_viewerModel.getTick())
                {
                    UpdateSurfaces();
                    ClearObjectLoadingProgress();
                }

                UpdateCones();
                ObjectLoadingStateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        ObjectStorageState IObjectsLoadedCallback.TracksLoaded(ObjectLoadingJob job,int timePoint, List<TrackRepresentation> trackReps)
        {
            lock (m_objectLoadingJobSyncRoot)
            {
                // A canceled or disposed job gets null instead of a storage state.
                if(m_isDisposed || job.State == JobState.Canceled)
                    return null;
                // Loading progress advances only until the current frame is complete; later
                // callbacks come from preloading.
                if (!job.CurrentFrameCompleted)
                    UpdateLoadingObjectsProgress(job);

                // Settings are applied only to the representations that storage returns from
                // AddTracks, and each of their geometries joins the render track collection.
                foreach (var trackRep in ObjectStorage.AddTracks(trackReps))
                {
                    trackRep.VisibilitySettings = m_eveObjectSettings;
                    trackRep.ZScalingFactor = m_currentZScaling;
                    m_viewerModel.InternalModel.RenderSettings.TrackCollection.AddTrack(trackRep.TrackGeometry);
                }

                UpdateObjectSelection(fireUpdates: false);

                // update scene
                m_viewerModel.InternalModel.RaiseModelChanges(EveModelChanges.RENDERINGSTATE);
            }

            // Returned after leaving the lock. The job uses the state to decide whether this
            // timepoint's requests are resolved or more loading is needed.
            return ObjectStorage.GetObjectStorageState(timePoint); // check here whether the requests for this time point can be resolved or whether a new job needs to be scheduled
        }

        ObjectStorageState IObjectsLoadedCallback.MeasurementsLoaded(ObjectLoadingJob job, int timePoint, List<MeasurementRepresentation> measurements)
        {
            // Unlike the segment and track callbacks, this one checks only disposal, before taking
            // the lock, and not job cancellation.
            if (m_isDisposed)
                return null;
            lock (m_objectLoadingJobSyncRoot)
            {
                if (!job.CurrentFrameCompleted)
                    UpdateLoadingObjectsProgress(job);

                List<GeometryInstance> addedGeometries = new List<GeometryInstance>();

                // Storage collects the geometry of the added measurements into the list, so only
                // those are uploaded below.
                ObjectStorage.AddMeasurements(measurements, addedGeometries);

                // Null entries are skipped when applying visibility and Z scaling.
                foreach (var measureRep in measurements.Where(rep => rep != null))
                {
                    measureRep.VisibilitySettings = m_eveObjectSettings;
                    measureRep.ZScalingFactor = m_currentZScaling;
                }

                UpdateObjectSelection(fireUpdates: false);

                UploadToGpuSplit(m_viewerModel.InternalModel, addedGeometries);

                // update scene
                m_viewerModel.InternalModel.RaiseModelChanges(EveModelChanges.RENDERINGSTATE);

                return ObjectStorage.GetObjectStorageState(timePoint); // check here whether the requests for this time point can be resolved or whether a new job needs to be scheduled
            }
        }

        ObjectStorageState IObjectsLoadedCallback.ObjectsLoaded(ObjectLoadingJob job, int timePoint, List<ObjectRepresentation> objReps)
        {
            lock (m_objectLoadingJobSyncRoot)
            {
                if(m_isDisposed || job.State == JobState.Canceled)
                    return null;

                if (!job.CurrentFrameCompleted)
                    UpdateLoadingObjectsProgress(job);

                List<GeometryInstance> addedGeometries = new List<GeometryInstance>();
                bool needsUpdate = false;
                int currentFrame = (int)this.m_viewerModel.getTick();
                
                // Storage adds the segments and collects their geometry for upload.
                ObjectStorage.AddSegments(objReps, addedGeometries);

                // Segments in the current view selection are marked selected as they arrive, so
                // they render selected without waiting for a selection pass.
                var viewIds = m_viewerModel.getViewSelection().ToSet();
                
                // sync settings
                foreach (var objRep in objReps.Where(rep => rep != null))
                {
                    if(viewIds.Contains(objRep.ObjectId))
                        objRep.Selected = true;
                    objRep.VisibilitySettings = m_eveObjectSettings;
                    objRep.ZScalingFactor = m_currentZScaling;
                    SetClippingForSegment(objRep);
                    // A scene refresh is raised only when some new segment starts exactly at the
                    // current frame.
                    if (objRep.T1 == currentFrame)
                        needsUpdate = true;
                }

                UploadToGpuSplit(m_viewerModel.InternalModel, addedGeometries);
				if(needsUpdate)
					m_viewerModel.InternalModel.RaiseModelChanges(EveModelChanges.RENDERINGSTATE);

				// When the current frame finishes loading, face budgets are recomputed under the
				// lock. Surface requests and visibility for that frame's ids then run on the
				// thread pool, so this callback returns without waiting for them.
				if (job.CurrentFrameCompleted && currentFrame == timePoint)
				{
					var ids = ObjectStorage.GetObjectIdsForTimepoint(currentFrame, true, false, false, true);
					UpdateFaceBudgets();
					_ = Task.Run(() =>
					{
						UpdateSurfaces(ids);
						UpdateObjectVisibility(ids);
					});
				}

				// Cones are generated once the current frame is complete, unless a cone job is
				// already held.
				if (job.CurrentFrameCompleted && m_traceConeGenerationJob == null)
				{
					UpdateCones();
				}
			}

            return ObjectStorage.GetObjectStorageState(timePoint); // check here whether the requests for this time point can be resolved or whether a new job needs to be scheduled
        }

        ObjectStorageState IObjectsLoadedCallback.GetStorageState(int timePoint)
        {
            return ObjectStorage.GetObjectStorageState(timePoint);
        }

		private void SetClippingForTrack(TrackRepresentation rep)
        {
            // The three clipping flags map the XY plane to plane 1, XZ to plane 2 and YZ to plane
            // 3. Helpers that set clipping must keep this mapping.
            var settings= m_viewerModel.GetAdapter<ClippingSettingsModel>();
            rep.TrackGeometry.ClipState = new GeometryClipState
            {
                ClipOnPlane1 = settings.PlaneXY.IsClippingObjects,
                ClipOnPlane2 = settings.PlaneXZ.IsClippingObjects,
                ClipOnPlane3 = settings.PlaneYZ.IsClippingObjects
            };
            m_viewerModel.InternalModel.SceneGeometry.SetAllPropsDirty();
        }

        private void SetClippingForPolyline(MeasurementRepresentation rep)
        {
            SetClippingForObjectGeometry(rep.GetGeometies());
            m_viewerModel.InternalModel.SceneGeometry.SetAllPropsDirty();
        }

        private void SetClippingForSegment(ObjectRepresentation rep)
        {
            SetClippingForObjectGeometry(rep.GetGeometies());
            m_viewerModel.InternalModel.SceneGeometry.SetAllPropsDirty();
        }

        private void SetClippingForObjectGeometry(IEnumerable<GeometryInstance> geometries)
        {
            var settings = m_viewerModel.GetAdapter<ClippingSettingsModel>();
            var clipState = new GeometryClipState
            {
                ClipOnPlane1 = settings.PlaneXY.IsClippingObjects,
                ClipOnPlane2 = settings.PlaneXZ.IsClippingObjects,
                ClipOnPlane3 = settings.PlaneYZ.IsClippingObjects
            };
            // One clip state object is built and assigned to every geometry in the list.
            foreach (var geometry in geometries)
            {
                geometry.ClipState = clipState;
            }
        }

        #endregion
        
       private void UpdateOpacitySettings()
        {
            // Segments and tracks rebuild their visualization with the current opacity settings;
            // null is passed for measurements.
            ObjectStorage.UpdateAll(
                (rep =>
                {
                    rep.RefreshVisualization();
                }),
                null,
                (rep =>
                {
                    rep.RefreshVisualization();
                }));

            // Copies the object shinethrough setting into the scene's default shinethrough before
            // marking props dirty.
            m_viewerModel.InternalModel.SceneGeometry.Settings.DefaultGeometryShinethrough = m_eveObjectSettings.Base.ObjectShinethrough4d;
            m_viewerModel.InternalModel.SceneGeometry.SetAllPropsDirty();
            m_viewerModel.InternalModel.RaiseModelChanges(EveModelChanges.SCENE_CHANGED);
        }

        /// <summary>
        /// Each background entry point has its own token source. Replacing one cancels only a
        /// not-yet-started task of that same kind.
        /// </summary>
        private CancellationTokenSource clearObjectsTaskCancellationTokenSource = new CancellationTokenSource();
        private CancellationTokenSource resetObjectsTaskCancellationTokenSource = new CancellationTokenSource();
        private CancellationTokenSource resetSurfaceExtractionTaskCancellationTokenSource = new CancellationTokenSource();
        private CancellationTokenSource preferencesChangedTaskCancellationTokenSource = new CancellationTokenSource();
        private CancellationTokenSource styleChangedTaskCancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Tail of the chain of surface extraction resets; the lock guards swapping the tail and
        /// its token source.
        /// </summary>
        private Task resetSurfaceExtractionTask = Task.CompletedTask;
        private Lock resetSurfaceExtractionLock = new Lock();

        internal void HandleStyleChanged()
        {
            // Same token swap pattern as the other background entry points.
            CancellationTokenSource previousCts = Interlocked.Exchange(
                ref styleChangedTaskCancellationTokenSource,
                new CancellationTokenSource());
            previousCts.Cancel();
            _ = Task.Run(() =>
            {
                lock (m_objectLoadingJobSyncRoot)
                {
                    // Restyling runs with loading halted, and loading is restarted only if a
                    // loading or cone job was actually canceled.
                    bool jobCanceled = CancelJobs();
                    ObjectColorSettingsChanged();
                    if (jobCanceled)
                    {
                        LoadObjects();
                    }
                }
            }, styleChangedTaskCancellationTokenSource.Token);
        }

        internal bool UpdateObjectSettings(ObjectViewSettings objectSettings, bool skipUpdates = false)
        {
	        lock (m_objectLoadingJobSyncRoot)
	        {
		        var oldSettings = m_eveObjectSettings.Base;
		        // Toggling ShowObjects needs a reload. Changing the storage type or either filter
		        // needs the provider and mesh service rebuilt.
		        bool mustReload = objectSettings.ShowObjects != oldSettings.ShowObjects;
		        bool mustResetProvider = objectSettings.UseAnalysis != oldSettings.UseAnalysis
		                                 || objectSettings.Primary != oldSettings.Primary
		                                 || objectSettings.Secondary != oldSettings.Secondary;

		        // The new settings are stored before any reload, so jobs and representations
		        // created below read the new values.
		        m_eveObjectSettings.Base = objectSettings;

		        if (mustResetProvider)
		        {
			        // UpdateObjectProvider ends with ResetObjects, so no separate ReloadObjects is
			        // needed in this branch.
			        UpdateObjectProvider(objectSettings);
			        
			        if (m_meshService != null)
			        {
				        m_meshService.MeshEvent -= MeshService_MeshEvent;
			        }
			        // The mesh service depends on the analysis flag, so a new one is taken for the
			        // current document and handed to the strategy.
			        if(m_document != null)
			        {
				        m_meshService = MeshServices.For(m_document, objectSettings.UseAnalysis);
				        m_meshService.MeshEvent += MeshService_MeshEvent;
				        m_strategy.SetMeshService(m_meshService);
			        }
		        }
		        else if(mustReload)
		        {
			        ReloadObjects();
		        }

		        // Callers passing skipUpdates handle opacity and visibility refresh themselves.
		        if (!skipUpdates)
		        {
			        UpdateOpacitySettings();
			        UpdateObjectVisibility();
		        }

		        // True when a reload or a provider reset was started.
		        return mustReload || mustResetProvider;
	        }
        }

        private void UpdateCones()
        {
            if (m_isDisposed)
                return;
            lock (m_objectLoadingJobSyncRoot)
            {
	            // Cones are needed only for traces that have no surfaces yet and whose 3D
	            // visualization is SimpleHead. With none left, any running cone jobs are canceled.
	            var conesToGenerate = ObjectStorage.FindTraces(ctxt => !ctxt.HasSurfaces && ctxt.Style.Visualization3D == ObjectVisualization.SimpleHead);
	            if(conesToGenerate.Any())
		            RunConeGeneration(conesToGenerate);
	            else
		            Browser.JobManager.cancelFamily(m_coneGenerationJobFamily);
            }
        }
        
        /* Mesh stuff */
        private void UpdateSurfaces(IEnumerable<long> ids = null, CancellationToken cancellationToken = default)
        {
            // Returns without work after Dispose or while objects are hidden.
            if (m_isDisposed)
            {
                return;
            }

            if (!m_eveObjectSettings.Base.ShowObjects)
                return;

            // With an id list, only segments alive at the current tick (T1 <= tick <= T2) are
            // requested. For example, at tick 5 a segment spanning 3–5 is kept and one spanning
            // 6–9 is skipped, and no request is made when none remain.
            if (ids != null)
            {
	            var representations = ObjectStorage.GetObjectRepresentationsForIds(ids)
		            .Where(rep => rep.T1 <= m_viewerModel.getTick() && rep.T2 >= m_viewerModel.getTick());
	            if(representations.Any())
		            m_strategy.CalculateDesiredState(ObjectStorage, (int)m_viewerModel.getTick(), representations.Select(rep => rep.ObjectId), cancellationToken);
            }
            else
            {
                // Without ids, the strategy recomputes the desired surface state for the current
                // tick across storage, and listeners are notified.
                m_strategy.CalculateDesiredState(ObjectStorage, (int)m_viewerModel.getTick(), ids, cancellationToken);
                ObjectLoadingStateChanged?.Invoke(this, EventArgs.Empty);
            }
            // The memory limit is reset after each request, and progress is refreshed from the
            // strategy's loading status.
            m_viewerModel.ResetMemoryLimit();
			UpdateProgress();
		}
        private void UpdateProgress()
        {
            // No document means no meshing, so there is no status to report.
            if (m_document == null)
                return;

            var loadingStatus = m_strategy.GetLoadingStatus();

		    // Any object that could only be shown as a centroid makes the model report that the
		    // memory limit was reached.
		    if (loadingStatus.CentroidOnly != 0)
			    m_viewerModel.NotifyMemoryLimitReached();
		  
		    UpdateMeshingProgress(loadingStatus);
	    }

		private void UpdateMeshingProgress(LoadingStatus loadingStatus)
	    {
		    if (m_viewerModel?.ProgressUiManager == null)
		    {
			    return;
		    }

		    // Deterministic loading shows "Loading surfaces" and non-deterministic loading shows
		    // "Refining surfaces" with the last flag set. Anything else, or hidden objects, clears
		    // the entry.
		    if (loadingStatus.IsLoading && loadingStatus.IsDeterministicLoad)
		    {
			    if (m_viewerModel.ObjectSettings.ShowObjects)
			    {
				    if (loadingMeshesProgressUi == null)
				    {
					    loadingMeshesProgressUi = new ProgressUi(
						    "MeshingProgress",
						    "Loading surfaces",
						    2,
						    false,
						    false);

					    m_viewerModel.ProgressUiManager.AddOrUpdateProgress(loadingMeshesProgressUi);
				    }

				    // Float division avoids the integer result of zero. For example, 30 of 120
				    // finished objects gives 25.
				    loadingMeshesProgressUi.Progress = (int)((loadingStatus.FinishedObjects / (float)loadingStatus.TotalObjects) * 100);
				    return;
			    }
		    }

		    if (loadingStatus.IsLoading && !loadingStatus.IsDeterministicLoad)
		    {
			    if (m_viewerModel.ObjectSettings.ShowObjects)
			    {
				    if (refiningMeshesProgressUi == null)
				    {
					    refiningMeshesProgressUi = new ProgressUi(
						    "MeshingProgress",
						    "Refining surfaces",
						    2,
						    false,
						    true);

					    m_viewerModel.ProgressUiManager.AddOrUpdateProgress(refiningMeshesProgressUi);
				    }

				    refiningMeshesProgressUi.Progress = (int)((loadingStatus.FinishedObjects / (float)loadingStatus.TotalObjects) * 100);
				    return;
			    }
		    }

		    ClearMeshingProgress();
		}

	    /// <summary>
	    /// Pushes the shared settings to the representations of the given ids, or to whatever set
	    /// UpdateAll uses when ids is null.
	    /// </summary>
	    private void UpdateObjectVisibility(IEnumerable<long> ids = null)
	    {
		    ObjectStorage.UpdateAll(
			    obj =>
			    {
				    obj.VisibilitySettings = m_eveObjectSettings;
			    },
			    measure =>
			    {
				    measure.VisibilitySettings = m_eveObjectSettings;
			    },
			    track =>
			    {
				    // Tracks without geometry are skipped.
				    if(track.TrackGeometry != null)
					    track.VisibilitySettings = m_eveObjectSettings;
			    }, ids);


		    m_viewerModel.InternalModel.SceneGeometry.SetAllPropsDirty();
		    m_viewerModel.InternalModel?.RenderSettings.TrackCollection.SetTrackPropsDirty();
		    m_viewerModel.InternalModel?.RaiseModelChanges(EveModelChanges.SCENE_CHANGED);
	    }

        /* Background jobs and stuff*/
       private void RunConeGeneration(List<TraceRepresentation> conesToGenerate)
       {
           // Cone generation needs a document with an image container; otherwise nothing is
           // canceled or scheduled.
           if (m_viewerModel.getDocument() == null || m_viewerModel.getDocument().ImageContainer == null)
               return;

           // Earlier cone jobs are canceled before the count check, so an empty request still
           // stops any that are running.
           Browser.JobManager.cancelFamily(m_coneGenerationJobFamily);

           if (conesToGenerate.Count == 0)
               return;

           // The job gets a snapshot of the current loading properties along with the traces to
           // process.
           ConeGenerationJob job = new ConeGenerationJob(m_document, ObjectProvider, m_coneGenerationJobFamily,
               conesToGenerate, ObjectLoadingProperties.FromViewModel(m_viewerModel));
           job.TraceFinished += ConeJob_TraceFinished;
           job.JobFinished += ConeJobOnJobFinished;

           m_traceConeGenerationJob = job;
           Browser.JobManager.schedule(job);
       }

        private void ConeJobOnJobFinished(Job job)
        {
            // A cone job that could not load every trace makes the model report that the memory
            // limit was reached. Face budgets are recomputed after every cone job.
            if (job is ConeGenerationJob { AllTracesLoaded: false })
            {
                m_viewerModel.NotifyMemoryLimitReached();
            }
            UpdateFaceBudgets();
        }

        private void ConeJob_TraceFinished(object sender, EventArgs e)
        {
            // Results from a canceled job, or events of an unexpected shape, are dropped.
            if (sender is not ConeGenerationJob job || e is not TraceFinishedArgs args || job.State == JobState.Canceled)
                return;
            // The generated surfaces are set on the trace representation and added to the scene as
            // opaque geometry.
            args.rep.SetSurfaces(args.surfaces);
            List<GeometryInstance> newGeometries = args.rep.GetSurfaces().ToList();

            m_viewerModel.InternalModel.SceneGeometry.Add(newGeometries, UsageHint.Opaque);
            m_viewerModel.InternalModel.RaiseModelChanges(EveModelChanges.RENDERINGSTATE);

            // Each new instance id is mapped to the trace representation, so geometry-id lookups
            // such as GetObjectById can resolve the cone.
            Dictionary<int, ObjectRepresentation> mappedGeometries = new ();
            SetClippingForObjectGeometry(newGeometries);
            foreach (var geometry in newGeometries)
            {
                mappedGeometries[geometry.InstanceId] = args.rep;
            }

            ObjectStorage.UpdateGeometryMappings(mappedGeometries, null);
            m_viewerModel.InternalModel.SceneGeometry.SetAllPropsDirty();
        }

        private void MeshService_MeshEvent(object sender, MeshEventArgs args)
	    {
		    // An event without a mesh carries no geometry; it only reports progress.
		    if (args.Entry?.Mesh == null)
		    {
			    UpdateProgress();
			    return;
		    }
		    
		    lock (m_objectLoadingJobSyncRoot)
		    {
			    if (m_isDisposed)
				    return;

                (bool mustUpload, var idsToRemove) = m_strategy.ShouldUpload(args.Entry, ObjectStorage);

                GeometryInstance instance = null;
                // The sealed instance is built before the lock-held updates, and only when the
                // mesh will be uploaded.
                if(mustUpload)
				    instance = MeshUtilities.SealedInstanceFromTriangleMesh(args.Entry.Mesh);

                bool needsUpdate = false;
                uint currentFrame = (uint)m_eveObjectSettings.VisibleFrame;
                // remove everything
                List<GeometryInstance> removedGeometries = new List<GeometryInstance>();
                List<GeometryInstance> addedGeometries = new List<GeometryInstance>();

                Dictionary<int, ObjectRepresentation> mappedGeometries = new ();
                // Surfaces of the dropped ids are collected for removal, and those segments fall
                // back to showing their centroid.
                if (idsToRemove.Length != 0)
                {
                    removedGeometries.AddRange(ObjectStorage.GetObjectRepresentationsForIds(idsToRemove)
						.Where(representation => representation.Surface != null)
                        .Select(rep => rep.Surface));
                    ObjectStorage.UpdateSegments(idsToRemove,
                        (_, objRep) =>
                        {
                            objRep.Surface = null;
                            objRep.MeshInfo = null;
                            objRep.Centroid.Visible = true;
                            objRep.RefreshVisualization();
                        });
                    needsUpdate = true;
                }

                if (mustUpload && instance != null)
                {
                    ObjectStorage.UpdateSegments(new[]{args.Entry.Id}, (_, objRep) =>
                    {
                        // An existing surface with the same quality and face count is kept, and
                        // the new instance is discarded.
                        if(objRep. Surface != null && objRep.MeshInfo.Quality == args.Entry.Quality && objRep.MeshInfo.Faces == args.Entry.Faces)
                            return;
                        if(objRep.Surface != null)
                            removedGeometries.Add(objRep.Surface);
                        
                        objRep.Surface = instance;
                        objRep.MeshInfo = args.Entry.ToMeshEntryInfo();
                        var region = m_viewerModel.ClippingRegion;
                        // The surface is shifted by minus the clipping region origin. For example,
                        // a region at (100, 50, 0) moves a surface at (120, 60, 5) to (20, 10, 5).
                        objRep.Surface.Position -= new Vector3((float)region.X, (float)region.Y, (float)region.Z);
                        // The centroid is hidden once a surface represents the segment.
                        objRep.Centroid.Visible = false;
                        objRep.RefreshVisualization();
                        SetClippingForSegment(objRep);
                        addedGeometries.Add(objRep.Surface);
                        mappedGeometries.Add(objRep.Surface.InstanceId, objRep);

                        if (objRep.T1 == currentFrame)
                        {
                            needsUpdate = true;
                        }
                    });
                }
                
                
                // Geometry mappings are updated before the scene changes, so lookups by instance
                // id match what is rendered.
                ObjectStorage.UpdateGeometryMappings(mappedGeometries, removedGeometries);

                // Surfaces are always removed as opaque triangles, matching how they are added.
                m_viewerModel.InternalModel.SceneGeometry.RemoveTriangles(removedGeometries, UsageHint.Opaque);
                if (mustUpload)
                {
                    m_viewerModel.InternalModel.SceneGeometry.Add(addedGeometries, UsageHint.Opaque);
                }
                
                ObjectLoadingStateChanged?.Invoke(this, EventArgs.Empty);

                if (needsUpdate)
                {
                    m_viewerModel.InternalModel.RaiseModelChanges(EveModelChanges.RENDERINGSTATE);
                }
            }

            // Progress is refreshed after the lock is released.
            UpdateProgress();
	    }

        private void PurgeLoadedMeshes(IEnumerable<long> objectIds)
        {
            // A HashSet makes each membership check in the filter cheap. Only segments with
            // ObjectType 30 are considered.
            ISet<long> ids = new HashSet<long>(objectIds);
            var segments = ObjectStorage.FindSegments(x =>
                x.ObjectType == 30 && ids.Contains(x.ObjectId));
            List<GeometryInstance> geometriesToRemove = new List<GeometryInstance>();
            // An exception while walking the segments is logged. Surfaces collected before it are
            // still removed below.
            try
            {
                foreach (var objRep in segments.Where(objRep => objRep != null && objRep.Surface != null))
                {
                    geometriesToRemove.Add(objRep.Surface);
                    objRep.Surface = null;
                    objRep.MeshInfo = null;
                }
            }
            catch (Exception e)
            {
                LogManager.GetLogger(typeof(EveViewerPlugin)).Error("Error purging loaded meshes: " + e);
            }
            
            // Mappings for the purged instances are removed before the scene drops them.
            ObjectStorage.UpdateGeometryMappings(null, geometriesToRemove);

            m_viewerModel.InternalModel.SceneGeometry.RemoveTriangles(geometriesToRemove, UsageHint.Opaque);
            m_viewerModel.InternalModel.RaiseModelChanges(EveModelChanges.RENDERINGSTATE);
        }

        private void UpdateFaceBudgets()
        {
            // Sums FaceCount over representations with ObjectType 70 that have a surface. The
            // strategy then sets its face reduction from the total.
            usedFacesSurfaces = ObjectStorage.Where(representation => representation.ObjectType == 70 && representation.Surface != null).Sum(rep => (int)rep.Surface.GeometryReference.FaceCount);
	        m_strategy.SetFaceReduction(usedFacesSurfaces, ObjectStorage);
        }

        private bool CancelJobs()
        {
	        // Returns true only if a loading job or a cone job was held and canceled.
	        // HandleStyleChanged uses this to decide whether to reload.
	        bool canceled = false;
            if (ObjectLoadingJob != null)
            {
                Browser.JobManager.cancelJob(ObjectLoadingJob);
                ObjectLoadingJob = null;
                canceled = true;
            }
            // Style jobs and outstanding mesh requests are canceled too, even when no loading job
            // was held.
            styleHandler.CancelJobs();

            if (m_traceConeGenerationJob != null)
            {
                m_traceConeGenerationJob = null;
                Browser.JobManager.cancelFamily(m_coneGenerationJobFamily);
                canceled = true;
            }
            m_meshService?.CancelAll();
            // Hides secondary progress and resumes live accumulation. It also drops the meshing
            // progress references without removing the progress entry itself.
            m_viewerModel.UI.ShowSecondaryProgress = false;
            m_viewerModel.InternalModel.RenderSettings.PauseLiveAccumulation = false;
            m_viewerModel.InternalModel.RaiseModelChanges(EveModelChanges.PROGRESS_CHANGED);
            loadingMeshesProgressUi = null;
            refiningMeshesProgressUi = null;

            return canceled;
        }

        internal void Dispose()
        {
            styleHandler.ObjectStyleUpdateCompleted -= OnObjectStyleUpdateCompleted;
            styleHandler.ObjectStylesApplied -= OnObjectStylesApplied;
            MeshingPreferences.Changed -= OnMeshingPreferencesChanged;
            ObjectsMemoryLimits.DeregisterTraceMemoryConsumer(this);
            // The flag is set before CancelJobs, so callbacks caused by the cancellations find the
            // handler disposed.
            m_isDisposed = true;
            CancelJobs();
            if (m_document != null)
            {
                m_document.ObjectChanged -= OnDocumentObjectChanged;
            }

            if (m_meshService != null)
	        {
		        m_meshService.MeshEvent -= MeshService_MeshEvent;
		    }

            // Releases the geometry set that was handed to loading jobs.
            m_geometrySet = null;
        }

        private void ClearAllObjectSurfaces()
        {
            // Only segments with ObjectType 30 that have a surface are cleared. They are removed
            // from the scene first, then their surface and mesh info are reset and their
            // visualization rebuilt.
            var segmentsWithLoadedSurfaces = ObjectStorage.FindSegments(a => a.Surface!=null && a.ObjectType==30);
            var allGeometries = segmentsWithLoadedSurfaces.Select(obj => obj.Surface).ToList();
            m_viewerModel.InternalModel.SceneGeometry.RemoveTriangles(allGeometries, UsageHint.Opaque);
            foreach (var objectRepresentation in segmentsWithLoadedSurfaces)
            {
                objectRepresentation.Surface = null;
                objectRepresentation.MeshInfo = null;
                objectRepresentation.RefreshVisualization();
            }
            m_viewerModel.InternalModel.RaiseModelChanges(EveModelChanges.RENDERINGSTATE);
        }

        internal void UpdateObjectSelection(bool fireUpdates)
        {
            // Selection always follows the view selection. fireUpdates lets callers that raise
            // their own scene change skip the extra notifications.
            UpdateSelectionStates(m_viewerModel.getViewSelection().ToSet());
            if (fireUpdates)
            {
	            m_viewerModel.InternalModel.SceneGeometry.SetAllPropsDirty();
                m_viewerModel.InternalModel.RenderSettings.TrackCollection.SetTrackPropsDirty();
                m_viewerModel.InternalModel.RaiseModelChanges(EveModelChanges.SCENE_CHANGED);
            }
        }

		internal void HideObjectSelection(bool fireUpdates)
		{
			// Hides selection highlighting on all representations without changing which objects
			// are selected.
			ObjectStorage.UpdateAll(
				objectRep =>
				{
					objectRep.ShowSelection = false;
				},
				measureRep =>
				{
					measureRep.ShowSelection = false;
				},
				trackRep =>
				{
					trackRep.ShowSelection = false;
				}
			);
			if (fireUpdates)
			{
				m_viewerModel.InternalModel.SceneGeometry.SetAllPropsDirty();
				m_viewerModel.InternalModel.RenderSettings.TrackCollection.SetTrackPropsDirty();
				m_viewerModel.InternalModel.RaiseModelChanges(EveModelChanges.SCENE_CHANGED);
			}
		}

		internal void DisplayObjectSelection(bool fireUpdates)
        {
            // Shows selection highlighting on all representations; the Selected flags are left as
            // they are.
            ObjectStorage.UpdateAll(
                objectRep =>
                {
                    objectRep.ShowSelection = true;
                },
                measureRep =>
                {
                    measureRep.ShowSelection = true;
                },
                trackRep =>
                {
                    trackRep.ShowSelection = true;
                }
            );
            if (fireUpdates)
            {
                m_viewerModel.InternalModel.SceneGeometry.SetAllPropsDirty();
                m_viewerModel.InternalModel.RenderSettings.TrackCollection.SetTrackPropsDirty();
                m_viewerModel.InternalModel.RaiseModelChanges(EveModelChanges.SCENE_CHANGED);
            }
        }

        internal void ResetSurfaceExtraction(bool cancelPreviousMeshRequests = true, bool invalidateMeshCache = false)
        {
            // The new token source is created outside the lock and swapped in under it. The
            // previous one is canceled and disposed after the lock is released.
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
            CancellationToken cancellationToken = cancellationTokenSource.Token;
            CancellationTokenSource previousCts;
            using (resetSurfaceExtractionLock.EnterScope())
            {
                previousCts = resetSurfaceExtractionTaskCancellationTokenSource;
                resetSurfaceExtractionTaskCancellationTokenSource = cancellationTokenSource;
                // Each reset is chained after the previous one, so resets never run at the same
                // time. A continuation whose token is already canceled when it comes due completes
                // as canceled without running. Lazy cancellation keeps it from completing before
                // its antecedent has finished. The next continuation still runs, because no
                // OnlyOn/NotOn option is used, so it runs whatever state the antecedent ended in.
                resetSurfaceExtractionTask = resetSurfaceExtractionTask.ContinueWith(_ =>
                {
                    try
                    {
                        ResetSurfaceExtractionCore(
                            cancelPreviousMeshRequests,
                            invalidateMeshCache,
                            cancellationToken);
                    }
                    catch (Exception ex) when (ex is not OperationCanceledException)
                    {
                        LogManager.GetLogger<ObjectHandler>().Error("Could not clear all object surfaces and trigger a new mesh extraction.", ex);
                    }
                }, cancellationToken, TaskContinuationOptions.LazyCancellation, TaskScheduler.Current);
            }

            previousCts.Cancel();
            previousCts.Dispose();
        }

        private void ResetSurfaceExtractionCore(
            bool cancelPreviousMeshRequests,
            bool invalidateMeshCache,
            CancellationToken cancellationToken)
        {
            // Outstanding mesh requests are canceled before the cache is invalidated and surfaces
            // are cleared, so results from the old settings cannot arrive after the clear.
            if (cancelPreviousMeshRequests)
            {
                m_meshService?.CancelAll();
            }

            if (invalidateMeshCache)
            {
                m_meshService?.Invalidate();
            }

            ClearAllObjectSurfaces();
            // Checked after clearing surfaces, so a superseded reset leaves the scene cleared but
            // does not request surfaces that a newer reset will request.
            cancellationToken.ThrowIfCancellationRequested();
            UpdateSurfaces(cancellationToken: cancellationToken);
        }

        internal void UpdatePixelSize(Vector3 oldPixelSize, Vector3 newPixelSize)
        {
            // Trace node points are rescaled from the old to the new pixel size, followed by
            // segment and measurement geometry; tracks get an empty action.
            ObjectStorage.UpdateAllTraces((trace) =>
            {
                trace.UpdateNodePointScaling(oldPixelSize, newPixelSize);
            });
            ObjectStorage.UpdateAll(
               obj => {
                   obj.UpdateScaling(oldPixelSize, newPixelSize);
               },
               meas => {
                   meas.UpdateScaling(oldPixelSize, newPixelSize);
               },
               track =>
               {
               }
           );
        }

        public bool HasTraces()
        {
            // A null storage counts as having no traces.
            return ObjectStorage?.HasTraces() ?? false;
        }
    }
}
