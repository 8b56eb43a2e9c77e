/*
 * Loads segments, measurements, tracks and trace cones into an offline render model. It takes the
 * document, image, clipping region, object provider and object settings from an online view model.
 * Callers set two keyframe tag filters with UpdateFilterSettings, call LoadObjects for a
 * timepoint, then call UpdateVisibility to crossfade opacity between the two filters. Loading runs
 * one ObjectLoadingJob per keyframe filter, and its IObjectsLoadedCallback methods add the results
 * to ObjectStorage and the model's scene. Trace cones and meshes for segments that lack a surface
 * are then produced, and their results arrive through event handlers that swap geometry in the
 * scene and in the storage mappings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using calnera.eve;
using calnera.eve.model;
using calnera.eve.Rendering.Geometry;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.styles;
using calnera.eveviewer.geometry.Meshing;
using calnera.eveviewer.geometry.Objects.Geometry;
using calnera.eveviewer.geometry.Objects.Jobs;
using calnera.eveviewer.geometry.Objects.Storage;
using calnera.eveviewer.geometry.objects;
using calnera.objectstore.meshing;
using calnera.objectstore.meshing.preferences;
using calnera.objectstore.meshing.Service;
using calnera.visionui;
using calnera.browser;
using calnera.browser.jobs;

namespace calnera.eveviewer.geometry.Objects
{
    class OfflineObjectHandler : IObjectsLoadedCallback, ITraceMemoryConsumer
    {
        private readonly EveViewerModel m_onlineViewModel;
        private readonly ObjectStorage m_objectStorage = new ObjectStorage();
        private readonly GeometrySet m_geometrySet = new GeometrySet();
        private readonly EveModel m_internalModel;
        private readonly GeometryClipState m_clipState = new GeometryClipState();
        private readonly ObjectProvider m_objectProvider;
        private readonly Document m_document;
        private readonly IImage5D m_image;
        private readonly calnera.eveviewer.core.ClippingRegion m_roi;
        /// <summary>
        /// Starting at -1 lets the first LoadObjects call go ahead, since the skip check compares
        /// the requested timepoint with this value; the value is only updated when a load proceeds.
        /// </summary>
        private int m_currentTimePoint = -1;
        private EveObjectSettings m_objectSettings;

        /// <summary>
        /// Tag filters for the keyframe being left and the one being approached; LoadObjects loads
        /// objects for both and UpdateVisibility fades objects between them.
        /// </summary>
        private readonly ObjectVisibilitySettings tagSetCurrentKeyframe = new ObjectVisibilitySettings();
        private readonly ObjectVisibilitySettings tagSetNextKeyframe = new ObjectVisibilitySettings();
        /// <summary>
        /// Set by UpdateFilterSettings when tags change and cleared only by UpdateVisibility, so
        /// LoadObjects reloads an unchanged timepoint until visibility has been applied.
        /// </summary>
        private bool objectFilterChanged;

        /// <summary>
        /// The provider, document, image, clipping region and object settings all come from the
        /// online view model, so the tag filter set in LoadObjectsInternal is set on that model's
        /// provider.
        /// </summary>
        public OfflineObjectHandler(EveViewerModel onlineViewModel, EveModel offlineRenderModel)
        {
            m_onlineViewModel = onlineViewModel;
            m_internalModel = offlineRenderModel;
            m_objectProvider = onlineViewModel.ObjectHandler.ObjectProvider;
            m_document = onlineViewModel.getDocument();
            m_image = onlineViewModel.getScope();
            m_roi = onlineViewModel.ClippingRegion;
            m_objectSettings = onlineViewModel.ObjectHandler.ObjectSettings;
        }

        /// <summary>
        /// Expected before LoadObjects; a reported change makes the next LoadObjects reload even
        /// when the timepoint is unchanged.
        /// </summary>
        public void UpdateFilterSettings(ObjectVisibilitySettings currentKeyframeSetting, ObjectVisibilitySettings nextKeyframeSetting)
        {
            bool needsUpdate = false;
            needsUpdate |= UpdateFilterSetting(tagSetCurrentKeyframe, currentKeyframeSetting);
            needsUpdate |= UpdateFilterSetting(tagSetNextKeyframe, nextKeyframeSetting);

            // Or-ed rather than assigned, so a pending change is kept if the same filters are
            // set again before LoadObjects runs.
            objectFilterChanged |= needsUpdate;
        }

        /// <summary>
        /// Overwrites the stored tags and ShowObjects with those from keyframeSetting.Copy() and
        /// reports only whether the tags differed, so a change to ShowObjects alone returns false
        /// and does not force a reload.
        /// </summary>
        private static bool UpdateFilterSetting(ObjectVisibilitySettings setting, ObjectVisibilitySettings keyframeSetting)
        {
            bool needsUpdate = !AreEqual(setting.PrimaryTags, keyframeSetting.PrimaryTags)
                               || !AreEqual(setting.SecondaryTags, keyframeSetting.SecondaryTags);

            var copiedSetting = keyframeSetting.Copy();

            setting.PrimaryTags = copiedSetting.PrimaryTags;
            setting.SecondaryTags = copiedSetting.SecondaryTags;
            setting.ShowObjects = copiedSetting.ShowObjects;

            return needsUpdate;
        }

        /// <summary>
        /// Compares tag arrays ignoring order and treats null as an empty array: {"a","b"} against
        /// {"b","a"} has equal length 2 and an intersection of 2, so the arrays match.
        /// </summary>
        private static bool AreEqual(string[] tags1, string[] tags2)
        {
            if (tags1 == tags2)
                return true;

            if (tags1 == null)
                tags1 = Array.Empty<string>();

            if (tags2 == null)
                tags2 = Array.Empty<string>();

            if (tags1.Length != tags2.Length)
                return false;

            // Intersect yields distinct tags, so the count only reaches tags1.Length when tags1
            // has no repeated tag.
            int countSameTags = tags1.Intersect(tags2).Count();

            return countSameTags == tags1.Length;
        }

        public void LoadObjects(int timepoint, CancellationToken cancellationToken)
        {
            // && binds tighter than ||, so the load is skipped when the timepoint is unchanged and
            // no filter changed, or when neither keyframe shows objects; in the second case
            // m_currentTimePoint keeps its old value.
            if (m_currentTimePoint == timepoint && !objectFilterChanged || !tagSetCurrentKeyframe.ShowObjects && !tagSetNextKeyframe.ShowObjects)
            {
                // no objects to load
                return;
            }
            m_currentTimePoint = timepoint;

            // Both passes write into the same storage and scene, so objects matching either
            // keyframe's tags are present for the crossfade.
            LoadObjectsInternal(timepoint, tagSetCurrentKeyframe, cancellationToken);
            LoadObjectsInternal(timepoint, tagSetNextKeyframe, cancellationToken);
        }

        private void LoadObjectsInternal(int timepoint, ObjectVisibilitySettings objectVisibilitySettings, CancellationToken cancellationToken)
        {
            // The base filter settings are copied or defaulted and only their tags are replaced; a
            // secondary filter is built only when secondary tags are given, otherwise null is
            // passed.
            var primaryFilter = ObjectFilterSettings.CopyOrDefault(m_objectSettings.Base.Primary);
            primaryFilter.Tags = objectVisibilitySettings.PrimaryTags;
            ObjectFilterSettings secondaryFilter = null;
            if (objectVisibilitySettings.SecondaryTags != null)
            {
                secondaryFilter = ObjectFilterSettings.CopyOrDefault(m_objectSettings.Base.Secondary);
                secondaryFilter.Tags = objectVisibilitySettings.SecondaryTags;
            }
            // The filter stays set on the shared provider after this call and decides what the
            // loading job below returns.
            m_objectProvider.SetTagFilter(m_objectSettings.Base.FilterMode, primaryFilter, secondaryFilter);

            var props = new ObjectLoadingProperties(m_internalModel, m_image, m_roi, timepoint, this);
            IObjectsLoadedCallback callback = this;
            var loadingJob = new ObjectLoadingJob(m_document, m_objectProvider, m_geometrySet, callback) {Name = "Loading Objects"};
            loadingJob.SetProperties(props);
            var pm = new NullProgressMonitor(cancellationToken);
            // The job reports its results through this class's IObjectsLoadedCallback methods,
            // which fill m_objectStorage; the cone and mesh steps below search that storage.
            JobRunner.RunSafe(loadingJob, pm);

            UpdateCones(props, cancellationToken);

            // Picks segments drawn as a mesh that have no surface yet and schedules each one by id
            // at its T1 timepoint.
            var objsToMesh = m_objectStorage.FindSegments(x =>
                    x.Surface == null &&
                    x.ObjectType == (byte)ObjectType.Segment &&
                    x.Style.Visualization3D == ObjectVisualization.Mesh)
                .Select(x => new ScheduledObject { Id = x.ObjectId, T = x.T1 })
                .ToList();

            if (!objsToMesh.Any())
                return;

            // run meshing
            var meshService = MeshServices.For(m_document, m_objectProvider.UseAnalysis); // service must live until polylines/objects are loaded!
            var meshRequestHandler = new MeshRequestHandler(meshService, m_onlineViewModel);
            // Subscribed before Request so that meshes produced during the request reach
            // MeshServiceOnMeshEvent; the handler is detached again once Request returns.
            meshService.MeshEvent += MeshServiceOnMeshEvent;
            meshRequestHandler.Request(objsToMesh.Select(obj =>
                    new MeshRequest(obj.Id, MeshingPreferences.LiveSurfaceQuality, MeshingPriority.High)),
                cancellationToken);

            // if metrics/mesh are stored in storage, we can detach the event handler
            meshService.MeshEvent -= MeshServiceOnMeshEvent;
        }

        public bool HasTraces() => false;

        private void UpdateCones(ObjectLoadingProperties props, CancellationToken cancellationToken)
        {
            // Traces drawn as a mesh that have no surfaces yet.
            var conesToGenerate = m_objectStorage.FindTraces(trace => !trace.HasSurfaces && trace.Style.Visualization3D == ObjectVisualization.Mesh);

            if (conesToGenerate.Any())
            {
                RunConeGeneration(conesToGenerate, props, cancellationToken);
            }
        }

        /// <summary>
        /// Each finished trace reaches ConeJob_TraceFinished through the TraceFinished event.
        /// </summary>
        private void RunConeGeneration(List<TraceRepresentation> conesToGenerate, ObjectLoadingProperties props, CancellationToken cancellationToken)
        {
            object traceRenderer = null; //This has to be passed to be resolve of tracks (see method GetTraceFromId)
            var coneGenerationJob = new ConeGenerationJob(m_document, m_objectProvider, traceRenderer, conesToGenerate, props);
            coneGenerationJob.TraceFinished += ConeJob_TraceFinished;
            var pm = new NullProgressMonitor(cancellationToken);
            JobRunner.RunSafe(coneGenerationJob, pm);
        }

        /// <summary>
        /// Results are ignored once the job state is Finished, and events whose args are not
        /// TraceFinishedArgs are dropped. The surfaces are stored on the trace, added to the scene
        /// as dynamic geometry and given the shared clip state. They are mapped by InstanceId back
        /// to the trace, and no geometry is reported as removed.
        /// </summary>
        private void ConeJob_TraceFinished(object sender, EventArgs e)
        {
            if (!(sender is ConeGenerationJob job)) return;
            if (!(e is TraceFinishedArgs args) || job.State == JobState.Finished) return;

            args.rep.SetSurfaces(args.surfaces);

            var instList = args.rep.GetSurfaces().ToList();
            m_internalModel.SceneGeometry.Add(instList, UsageHint.Dynamic);
            m_internalModel.RaiseModelChanges(EveModelChanges.eGeometryChanged);

            Dictionary<int, ObjectRepresentation> mappedGeometries = new Dictionary<int, ObjectRepresentation>();
            SetClippingForObjectGeometry(instList);
            foreach (var geometry in instList)
                mappedGeometries[geometry.InstanceId] = args.rep;
            m_objectStorage.UpdateGeometryMappings(mappedGeometries, null);

            m_internalModel.SceneGeometry.SetAllPropsDirty();
        }

        /// <summary>
        /// Handles one mesh result. The segment with the entry's id gets a sealed surface built
        /// from the triangle mesh and placed at its centroid, and any previous surface is queued
        /// for removal. Storage mappings are updated first, then the scene drops the old instances
        /// and adds the new ones. Entries without a mesh are ignored.
        /// </summary>
        private void MeshServiceOnMeshEvent(object sender, MeshEventArgs e)
        {
            if (e.Entry.Mesh == null)
                return;

            List<GeometryInstance> removedGeometries = new List<GeometryInstance>();
            List<GeometryInstance> addedGeometries = new List<GeometryInstance>();
            var mappedGeometries = new Dictionary<int, ObjectRepresentation>();

            m_objectStorage.UpdateSegments(new[] { e.Entry.Id },
                (_, representation) =>
                {
                    if (representation.Surface != null)
                        removedGeometries.Add(representation.Surface);

                    representation.Surface = MeshUtilities.SealedInstanceFromTriangleMesh(e.Entry.Mesh);
                    representation.Surface.Position = representation.Centroid.Position;

                    representation.RefreshVisualization();
                    SetClippingForSegment(representation);
                    addedGeometries.Add(representation.Surface);
                    mappedGeometries.Add(representation.Surface.InstanceId, representation);
                });

            m_objectStorage.UpdateGeometryMappings(mappedGeometries, removedGeometries);

            m_internalModel.SceneGeometry.Remove(removedGeometries);
            m_internalModel.SceneGeometry.Add(addedGeometries);
            m_internalModel.RaiseModelChanges(EveModelChanges.eGeometryChanged);
        }

        /// <summary>
        /// Copies the three plane flags only when one of them differs and then marks all scene
        /// props dirty, so unchanged input causes no redraw work.
        /// </summary>
        public void UpdateClipState(GeometryClipState clipState)
        {
            if (m_clipState.ClipOnPlane1 != clipState.ClipOnPlane1
             || m_clipState.ClipOnPlane2 != clipState.ClipOnPlane2
             || m_clipState.ClipOnPlane3 != clipState.ClipOnPlane3)
            {
                m_clipState.ClipOnPlane1 = clipState.ClipOnPlane1;
                m_clipState.ClipOnPlane2 = clipState.ClipOnPlane2;
                m_clipState.ClipOnPlane3 = clipState.ClipOnPlane3;
                m_internalModel.SceneGeometry.SetAllPropsDirty();
            }
        }

        /// <summary>
        /// Crossfades an object between two keyframe filters. The base alpha is Opacity3d, or 1
        /// under constant transparency. An object in both filters keeps alpha, one only in the
        /// current filter fades out as alpha*(1-ratio), one only in the next filter fades in as
        /// alpha*ratio, and one in neither gets 0. For example, alpha 0.8 with ratio 0.25 in the
        /// current filter only gives 0.6.
        /// </summary>
        public static void UpdateVisibilitySettings(ObjectRepresentationBase obj, EveObjectSettings objectSetting, ObjectVisibilitySettings currentKeyframe, ObjectVisibilitySettings nextKeyframe, float transitionRatio)
        {
            obj.VisibilitySettings = objectSetting;

            bool objIsInCurrentFilters = obj.TagsVisible(currentKeyframe) && currentKeyframe.ShowObjects;
            bool objIsInNextFilters = obj.TagsVisible(nextKeyframe) && nextKeyframe.ShowObjects;

            var alpha = obj.TransparencyMode != TransparencyMode.Constant ? obj.Opacity3d : 1;
            float opacity = objIsInCurrentFilters
                ? objIsInNextFilters ? alpha : alpha * (1f - transitionRatio)
                : objIsInNextFilters ? alpha * transitionRatio : 0;

            // Representations that are neither ObjectRepresentation nor TrackRepresentation only
            // receive the settings assigned above.
            if (obj is ObjectRepresentation objectRepresentation)
            {
                foreach (var geometry in obj.GetGeometies())
                {
                    geometry.RenderStyle = geometry.RenderStyle with { Opacity = opacity };

                    // Translucent geometry is switched to Phong3 unless it already uses Phong or
                    // Phong2.
                    if (geometry.RenderStyle.Opacity < 1)
                    {
                        if (geometry.RenderStyle.RenderMode != GeometryRenderMode.Phong2
                         && geometry.RenderStyle.RenderMode != GeometryRenderMode.Phong)
                            geometry.RenderStyle = geometry.RenderStyle with { RenderMode = GeometryRenderMode.Phong3 };
                    }
                }
                // The object counts as visible in all three modes only while its opacity is above
                // 0.
                bool visible = opacity > 0;
                objectRepresentation.SetCustomVisibilityForMode(visible, visible, visible);
            }
            else if (obj is TrackRepresentation track)
            {
                track.TrackGeometry.Opacity = opacity;
                track.TrackGeometry.Visible = opacity > 0;
            }
        }

        /// <summary>
        /// Applies both filters for a frame. ShowObjects is on if either keyframe shows objects,
        /// the reload flag is cleared, and every segment, measurement and track is recomputed with
        /// the given transition ratio.
        /// </summary>
        public void UpdateVisibility(int timepoint, float transitionRatio)
        {
            m_objectSettings.Base = m_objectSettings.Base with
            {
                ShowObjects = tagSetCurrentKeyframe.ShowObjects || tagSetNextKeyframe.ShowObjects
            };

            objectFilterChanged = false;

            m_objectSettings.VisibleFrame = timepoint;
            m_objectStorage.UpdateAll(
                obj => UpdateVisibilitySettings(obj, m_objectSettings, tagSetCurrentKeyframe, tagSetNextKeyframe, transitionRatio),
                measure => UpdateVisibilitySettings(measure, m_objectSettings, tagSetCurrentKeyframe, tagSetNextKeyframe, transitionRatio),
                track => UpdateVisibilitySettings(track, m_objectSettings, tagSetCurrentKeyframe, tagSetNextKeyframe, transitionRatio));
        }

        /// <summary>
        /// Lets the loading job query the storage state for a timepoint; each load callback below
        /// returns the same state after adding its results.
        /// </summary>
        ObjectStorageState IObjectsLoadedCallback.GetStorageState(int timePoint)
        {
            return m_objectStorage.GetObjectStorageState(timePoint);
        }

        /// <summary>
        /// Storage fills measurmentInstList with the new instances, which are then added to the
        /// scene; null entries are skipped when settings and clipping are applied.
        /// </summary>
        ObjectStorageState IObjectsLoadedCallback.MeasurementsLoaded(ObjectLoadingJob job, int timePoint, List<MeasurementRepresentation> measurements)
        {
            List<GeometryInstance> measurmentInstList = new();
            m_objectStorage.AddMeasurements(measurements, measurmentInstList);

            foreach (var rep in measurements.Where(rep=>rep != null))
            {
                rep.VisibilitySettings = m_objectSettings;
                SetClippingForPolyline(rep);
            }

            m_internalModel.SceneGeometry.Add(measurmentInstList);
            return m_objectStorage.GetObjectStorageState(timePoint);
        }

        /// <summary>
        /// Works like MeasurementsLoaded but for segments, and it also marks the scene props dirty
        /// afterwards.
        /// </summary>
        ObjectStorageState IObjectsLoadedCallback.ObjectsLoaded(ObjectLoadingJob job, int timePoint, List<ObjectRepresentation> objects)
        {
            List<GeometryInstance> objectInstList = new ();
            m_objectStorage.AddSegments(objects, objectInstList);

            foreach (var rep in objects.Where(rep=>rep != null))
            {
                rep.VisibilitySettings = m_objectSettings;
                SetClippingForSegment(rep);
            }

            m_internalModel.SceneGeometry.Add(objectInstList);
            m_internalModel.SceneGeometry.SetAllPropsDirty();

            return m_objectStorage.GetObjectStorageState(timePoint);
        }

        /// <summary>
        /// Tracks go into the render settings' track collection rather than the scene geometry, and
        /// each one gets its own copy of the current clip flags.
        /// </summary>
        ObjectStorageState IObjectsLoadedCallback.TracksLoaded(ObjectLoadingJob job, int timePoint, List<TrackRepresentation> tracks)
        {
            m_objectStorage.AddTracks(tracks);

            foreach (var rep in tracks.Where(rep=>rep != null))
            {
                SetClippingForTrack(rep);
                m_internalModel.RenderSettings.TrackCollection.AddTrack(rep.TrackGeometry);
            }

            return m_objectStorage.GetObjectStorageState(timePoint);
        }

        /// <summary>
        /// Builds a new GeometryClipState from the current flags, so a track keeps the flags it had
        /// at load time even if UpdateClipState later changes m_clipState.
        /// </summary>
        private void SetClippingForTrack(TrackRepresentation rep)
        {
            rep.TrackGeometry.ClipState = new GeometryClipState
            {
                ClipOnPlane1 = m_clipState.ClipOnPlane1,
                ClipOnPlane2 = m_clipState.ClipOnPlane2,
                ClipOnPlane3 = m_clipState.ClipOnPlane3
            };
        }

        private void SetClippingForPolyline(MeasurementRepresentation rep)
        {
            SetClippingForObjectGeometry(rep.GetGeometies());
        }

        private void SetClippingForSegment(ObjectRepresentation rep)
        {
            SetClippingForObjectGeometry(rep.GetGeometies());
        }

        /// <summary>
        /// Assigns m_clipState itself rather than building a new instance as SetClippingForTrack
        /// does.
        /// </summary>
        private void SetClippingForObjectGeometry(IEnumerable<GeometryInstance> geometries)
        {
            foreach (var instance in geometries)
                instance.ClipState = m_clipState;
        }

        /// <summary>
        /// Required by the callback interface; nothing needs to happen here.
        /// </summary>
        void IObjectsLoadedCallback.CurrentTimePointFinished(int timePoint, int objectsNotLoaded)
        {
            // do nothing
        }

        void IObjectsLoadedCallback.JobStarted(ObjectLoadingJob job)
        {
            // do nothing
        }
    }
}
