/*
 * Shows objects that are being edited as temporary 3D geometry in the viewer, hides their stored
 * counterparts during the edit, and passes preview-box state between the viewer model and callers.
 * CreateTemporaryObjects builds a representation for each storage object by its concrete type and
 * uploads its geometry or track to the GPU. m_syncedGeometry and m_syncedTracks record what is
 * currently uploaded for each object id, so later removal calls know what to take off the GPU.
 * Edit bookkeeping and uploads run under m_tempObjectLock. After each visible change, the scene
 * props are marked dirty and a model-change event is raised so the view redraws.
 */
using System.Linq;
using System.Collections.Concurrent;
using System.Drawing;
using calnera.objectstore.styles;
using calnera.objectstore.styles.trace;
using calnera.eve;
using calnera.eve.model;
using calnera.eve.support;
using calnera.eveviewer.core;
using calnera.eveviewer.geometry.Objects.Geometry;
using calnera.eveviewer.geometry.Objects.Jobs;
using calnera.eveviewer.geometry.objects;
using calnera.eveviewer.geometry.Objects.Storage;
using calnera.eveviewer.preview;
using calnera.objectstore;
using calnera.objectstore.geometry;
using calnera.objectstore.meshing;
using calnera.visionui;
using Newtonsoft.Json;
using SharpDX;
using EveSupport = calnera.eve.support;

namespace calnera.eveviewer.Model
{
    internal class EditingObjectsHandler : calnera.browser.IViewerObjectEditSupport, calnera.browser.preview.ITemporaryObjectLayer3d,
        calnera.browser.preview.ITemporaryObjectLayer, calnera.eveviewer.geometry.Objects.ITraceMemoryConsumer
    {
        /// <summary>
        /// Raised when the adapter reports new bounds, and also directly by the PreviewBoxBounds
        /// setter when it stores a different value.
        /// </summary>
        public event EventHandler PreviewBoxBoundsChanged;
        public event EventHandler PreviewBoxBoundsChanging;
        /// <summary>
        /// At most one overlay image per source object; RefreshOverlay replaces the entry for a
        /// source each time it is called.
        /// </summary>
        ConcurrentDictionary<object, UIImage> Overlays { get; } = new ConcurrentDictionary<object, UIImage>();
        EveViewerModel m_viewerModel;
        PreviewBoxAdapter m_previewBoxAdapter;

        private static readonly float RadiusScale = 250f;
        /// <summary>
        /// Shared base meshes (sphere, hexahedron, cube, point, bounding box) that the builders
        /// place and scale for each temporary object.
        /// </summary>
        private GeometrySet m_representationGeometry = new GeometrySet();
        /// <summary>
        /// Ids whose stored representations are hidden while being edited. Guarded by
        /// m_tempObjectLock. BeginEdit adds an id again even if it is already listed, and EndEdit
        /// removes a single occurrence, so an id begun twice stays hidden after one EndEdit.
        /// </summary>
        private List<long> m_temporaryObjectIds = new List<long>();
        /// <summary>
        /// Latest temporary representation per object id, written when a representation is created.
        /// RemoveTemporaryObject and UpdateStyle look objects up here.
        /// </summary>
        private Dictionary<long, ObjectRepresentationBase> m_objects = new Dictionary<long, ObjectRepresentationBase>();
        /// <summary>
        /// Created lazily by the first trace built and then reused by later trace builds.
        /// </summary>
        private GeometricObject m_sphereGeoObject_1um;
        /// <summary>
        /// Geometry instances currently uploaded to the GPU per object id. After removal the entry
        /// is set to an empty list rather than deleted, so a repeated removal finds nothing to
        /// remove.
        /// </summary>
        private Dictionary<long, List<GeometryInstance>> m_syncedGeometry = new Dictionary<long, List<GeometryInstance>>();
        /// <summary>
        /// The track each object id added to the render settings' TrackCollection, so it can be
        /// removed again.
        /// </summary>
        private Dictionary<long, Track3D> m_syncedTracks = new Dictionary<long, Track3D>();
        /// <summary>
        /// Filled only for traces: maps each trace object id to its component and sub-component
        /// ids, and those to the geometry instances drawing them. HighlightComponent reads from it.
        /// </summary>
        private Dictionary<long, Dictionary<CompoundId, List<GeometryInstance>>> m_idMapping = new Dictionary<long, Dictionary<CompoundId, List<GeometryInstance>>>();
        /// <summary>
        /// Instances whose StylizeMode is set to highlight; RemoveAllHighlights swaps the list out
        /// and resets them.
        /// </summary>
        private List<GeometryInstance> m_highlightedObjects = new List<GeometryInstance>();
        private object m_tempObjectLock = new object();
        public static float LineWidth = 3f;

        /// <summary>
        /// Subscribes to object loading so edited objects stay hidden after a reload, and to the
        /// preview-box adapter so its bounds events are forwarded to this class's own events.
        /// </summary>
        public EditingObjectsHandler(EveViewerModel viewModel)
        {
            m_viewerModel = viewModel;
            m_viewerModel.ObjectHandler.ObjectLoadingStateChanged += ObjectHandler_ObjectLoadingStateChanged;
            m_previewBoxAdapter = m_viewerModel.GetAdapter<PreviewBoxAdapter>();
            m_previewBoxAdapter.BoundsChanged += PreviewBoxAdapter_BoundsChanged;
            m_previewBoxAdapter.BoundsChanging += PreviewBoxAdapter_BoundsChanging;
        }
        #region PreviewBox stuff

        /// <summary>
        /// Gets or Sets the PreviewBox on the <see cref="EveViewerModel"/> 
        /// </summary>
        public bool IsPreviewBoxEnabled
        {
            get => m_previewBoxAdapter.IsPreviewBoxEnabled;
            set => m_previewBoxAdapter.IsPreviewBoxEnabled = value;
        }

        /// <summary>
        /// Gets or Sets the PreviewBox max. Bounds on the <see cref="EveViewerModel"/>
        /// </summary>
        public GeometryBounds PreviewBoxMaxBounds
        {
            get => m_previewBoxAdapter.PreviewBoxMaxBounds;
            set
            {
                // Writes through to the adapter only when the value differs; no event is raised
                // here.
                if (m_previewBoxAdapter.PreviewBoxMaxBounds != value)
                {
                    m_previewBoxAdapter.PreviewBoxMaxBounds = value;
                }
            }
        }

        /// <summary>
        /// Gets or Sets the PreviewBox Bounds on the <see cref="EveViewerModel"/>
        /// </summary>
        public GeometryBounds PreviewBoxBounds
        {
            get => m_previewBoxAdapter.PreviewBoxBounds;
            set
            {
                // A different value is stored on the adapter and PreviewBoxBoundsChanged is
                // raised. Setting an equal value does nothing.
                if (m_previewBoxAdapter.PreviewBoxBounds != value)
                {
                    m_previewBoxAdapter.PreviewBoxBounds = value;
                    PreviewBoxBoundsChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        #endregion
        /// <summary>
        /// After a loading-state change, each id still being edited has its stored representation
        /// set to Visible = false again, and the scene is then redrawn.
        /// </summary>
        private void ObjectHandler_ObjectLoadingStateChanged(object sender, EventArgs e)
        {
            lock (m_tempObjectLock)
            {
                // Uses GetObject here as BeginEdit and EndEdit do, so every object type is
                // hidden and shown the same way.
                foreach (long objId in m_temporaryObjectIds)
                {
                    var objRep = m_viewerModel.ObjectHandler.ObjectStorage.GetObject(objId);
                    if (objRep != null)
                        objRep.Visible = false;
                }
                // Mark every scene prop dirty, then raise the geometry change. The same pair is
                // used throughout to make the view redraw.
                m_viewerModel.InternalModel.SceneGeometry.SetAllPropsDirty();
                m_viewerModel.InternalModel.RaiseModelChanges(EveModelChanges.Geometries);
            }
        }

        #region IViewerObjectEditSupport
        public int? GetObjectLimit() => null;
        /// <summary>
        /// Stops any running momentum and ends the interactive operation first, then hides each
        /// stored representation and records its id. The id is recorded even when GetObject returns
        /// null, so ObjectHandler_ObjectLoadingStateChanged can hide the object once it appears.
        /// </summary>
        public void BeginEdit(IEnumerable<long> objectIds)
        {
            if (m_viewerModel.InternalModel.RenderSettings.MomentumModeActive)
            {
                m_viewerModel.InternalModel.RenderSettings.resetMomentum();
                m_viewerModel.InternalModel.EndInteractiveOperation();
            }
            lock (m_tempObjectLock)
            {
                foreach (long objId in objectIds)
                {
                    var traceObject = m_viewerModel.ObjectHandler.ObjectStorage.GetObject(objId);
                    if (traceObject != null)
                        traceObject.Visible = false;

                    // Recording the id is what lets a later loading-state change hide this object
                    // again; EndEdit removes it.
                    m_temporaryObjectIds.Add(objId);
                }
            }
            m_viewerModel.InternalModel.SceneGeometry.SetAllPropsDirty();
            m_viewerModel.InternalModel.RaiseModelChanges(EveModelChanges.Geometries);
        }

        /// <summary>
        /// Reverses BeginEdit for each id: the stored representation is shown again, one occurrence
        /// of the id is dropped, and the temporary geometry and track synced for that id are
        /// collected. They are then taken off the GPU in one batch before the redraw.
        /// </summary>
        public void EndEdit(IEnumerable<long> objectIds)
        {
            lock (m_tempObjectLock)
            {
                List<GeometryInstance> geometries = new List<GeometryInstance>();
                List<Track3D> tracks = new List<Track3D>();
                foreach (long objId in objectIds)
                {
                    var objectRep = m_viewerModel.ObjectHandler.ObjectStorage.GetObject(objId);
                    if (objectRep != null)
                        objectRep.Visible = true;

                    m_temporaryObjectIds.Remove(objId);

                    CollectGeometry(objId, out var objGeometries, out var objTracks);
                    geometries.AddRange(objGeometries);
                    tracks.AddRange(objTracks);

                    // Marks the id as having nothing uploaded, so later removals for this id have
                    // nothing left to remove.
                    m_syncedGeometry[objId] = new List<GeometryInstance>();
                    m_syncedTracks.Remove(objId);
                }
                CleanGeometries(geometries, tracks);
            }
            m_viewerModel.InternalModel.SceneGeometry.SetAllPropsDirty();
            m_viewerModel.InternalModel.RaiseModelChanges(EveModelChanges.Geometries);
        }


        /// <summary>
        /// Builds a temporary representation for each (object, style) pair and uploads all of them
        /// in one batch. Pairs whose type is not handled, or whose data is missing (no mesh, no
        /// track layout), produce no representation and are skipped.
        /// </summary>
        public void CreateTemporaryObjects(IEnumerable<(StorageObject, ObjectStyle)> storageObjects)
        {
            // All three clip planes are off, so temporary geometry is drawn even where the
            // viewer's clipping planes would cut it.
            GeometryClipState clipState = new GeometryClipState()
            { ClipOnPlane1 = false, ClipOnPlane2 = false, ClipOnPlane3 = false };
            // Loading properties take the model's scope, clipping region as ROI, and current tick.
            // This handler is passed as the trace memory consumer.
            ObjectLoadingProperties props = new ObjectLoadingProperties(m_viewerModel.InternalModel, 
                m_viewerModel.getScope(), m_viewerModel.ClippingRegion, (int)m_viewerModel.getTick(), this);

            //Create object reps
            List<ObjectRepresentationBase> objectReps = new List<ObjectRepresentationBase>();
            lock (m_tempObjectLock)
            {
                foreach ((var obj, var objStyle) in storageObjects)
                {
                    // Style precedence: the style given with the object, then the style stored for
                    // its id, then a default ObjectStyle.
                    var style = objStyle ?? m_viewerModel.ObjectStyles.GetStyle(obj.Id, CancellationToken.None) ?? new ObjectStyle();

                    var objectRep = CreateObjectRepresetation(obj, style, CancellationToken.None, clipState, props);
                    if (objectRep != null)
                        objectReps.Add(objectRep);
                }
                // The upload runs inside the lock so uploads do not overlap with EndEdit or
                // RemoveTemporaryObjects.
                UploadToGpu(objectReps);
            }
        }

        /// <summary>
        /// Picks a builder by the object's runtime type; the first matching type wins, and other
        /// types return null. A built representation is marked temporary and visible, gets the
        /// no-clip state on each geometry instance, and replaces any earlier entry for the same id
        /// in m_objects.
        /// </summary>
        private ObjectRepresentationBase CreateObjectRepresetation(StorageObject storageObject, ObjectStyle style, CancellationToken cancellationToken,
            GeometryClipState clipState, ObjectLoadingProperties loadingProps)
        {
            ObjectRepresentationBase objectRepresentation = null;
            if (storageObject is Line3DObject line)
                objectRepresentation = CreateTemporaryLine3D(line, style, loadingProps, cancellationToken);
            else if(storageObject is MarkerObject marker)
                objectRepresentation = CreateTemporaryMarker(marker, style, loadingProps, cancellationToken);
            else if (storageObject is MultiMarkerObject multiMarker)
                objectRepresentation = CreateTemporaryMultiMarker(multiMarker, style, loadingProps, cancellationToken);
            else if (storageObject is RegionObject region)
                objectRepresentation = CreateTemporaryRegion(region, style, loadingProps, cancellationToken);
            else if (storageObject is SegmentObject segment)
                objectRepresentation = CreateTemporarySegment(segment, style, loadingProps, cancellationToken);
            else if (storageObject is SurfaceObject surface)
                objectRepresentation = CreateTemporarySurface(surface, style, loadingProps, cancellationToken);
            else if (storageObject is TraceObject trace)
                objectRepresentation = CreateTemporaryTrace(trace, style, loadingProps, cancellationToken);
            else if (storageObject is TrackObject track)
                objectRepresentation = CreateTemporaryTrack(track, style, loadingProps, cancellationToken);

            if (objectRepresentation != null)
            {
                objectRepresentation.Temporary = true;
                foreach (var geoInstance in objectRepresentation.GetGeometies())
                {
                    geoInstance.ClipState = clipState;
                }
                m_objects[storageObject.Id] = objectRepresentation;
                objectRepresentation.Visible = true;
                // Uses the object handler's visibility settings, so temporary objects follow the
                // same display settings as stored ones.
                objectRepresentation.VisibilitySettings = m_viewerModel.ObjectHandler.ObjectSettings;
            }
            return objectRepresentation;
        }

        /// <summary>
        /// Builds a measurement from the points of each line geometry that has at least two points.
        /// Each point becomes a marker: a sphere at the first point, a hexahedron at the last and
        /// cubes in between. All points of every geometry are appended to one line strip, so
        /// separate lines are drawn joined end to start.
        /// </summary>
        private ObjectRepresentationBase CreateTemporaryLine3D(Line3DObject measurement, ObjectStyle style, ObjectLoadingProperties loadingProps, 
            CancellationToken token)
        {
            var geoms = ((StorageObject)measurement).Geometries;

            List<Vector3> linestrip = new List<Vector3>();
            var roi = loadingProps.ROI;
            List<GeometryInstance> interactionInstances = new List<GeometryInstance>();
            foreach (var geo in geoms)
            {
                Line3DGeometry line3DGeometry = geo as Line3DGeometry;

                if (line3DGeometry.Line.Count >= 2)
                {

                    for (int i = 0; i < line3DGeometry.Line.Count; i++)
                    {
                        GeometryInstance? pointRepresentation = null;
                        var point = line3DGeometry.Line[i];
                        // Converts to ROI-relative coordinates and moves half a unit on each axis.
                        // Example: point X = 12 with ROI X = 10 gives pos.X = 2.5.
                        var pos = new Vector3((float)(point.X - roi.X), (float)(point.Y - roi.Y), (float)(point.Z - roi.Z));
                        pos += new Vector3(0.5f);

                        if (i == 0)
                        {
                            pointRepresentation = ObjectGeometryBuilder.BuildObjectPoint(pos, m_representationGeometry.Sphere);
                            pointRepresentation.Scaling = Vector3.One;
                        }
                        else if (i == line3DGeometry.Line.Count - 1)
                        {
                            pointRepresentation = ObjectGeometryBuilder.BuildObjectPoint(pos, m_representationGeometry.Hexahedron);
                            // End markers are drawn 1.8 times, and middle markers 1.3 times, the
                            // size of the start sphere, before normalization.
                            pointRepresentation.Scaling = new Vector3(1.8f);
                        }
                        else
                        {
                            pointRepresentation = ObjectGeometryBuilder.BuildObjectPoint(pos, m_representationGeometry.Cube);
                            pointRepresentation.Scaling = new Vector3(1.3f);
                        }
                        pointRepresentation.Visible = true;
                        interactionInstances.Add(pointRepresentation);
                        linestrip.Add(pos);
                    }
                }
            }
            // Marker sizes follow the data's scale: every marker is multiplied by 1% of the
            // normalized dimension. If NormalizeDimension returns 100, the factor is 1 and an end
            // marker keeps a scale of 1.8.
            var geomNormalizationFactor = EveSupport.Utilities.NormalizeDimension(loadingProps.VoxelScaling, loadingProps.ROI.ToVector()) * .01f;
            foreach (var geoInstance in interactionInstances)
            {
                geoInstance.Scaling *= geomNormalizationFactor;
            }
            // The strip gets a black backdrop so it stays readable against bright data.
            var lineWithBackdrop = new GeometryInstance(GeometryProvider.ProvideLinestrip(linestrip));
            lineWithBackdrop.Visible = true;
            lineWithBackdrop.RenderBackdrop = true;
            lineWithBackdrop.BackdropColor = new Color3(0);

            var objectRep = new calnera.eveviewer.geometry.Objects.Storage.MeasurementRepresentation(((StorageObject)measurement).Id, ((StorageObject)measurement).Name, ((StorageObject)measurement).NumericTypeId, style,
                int.MinValue, int.MaxValue, (int)m_viewerModel.getTick(), true, lineWithBackdrop, interactionInstances, ((StorageObject)measurement).Tags.Select(t => t.Name).ToArray());

            return objectRep;
        }

        /// <summary>
        /// Places a point marker at the ROI-adjusted lower corner of the object's bounds, plus half
        /// a unit, plus the offset of the first PointFGeometry if there is one. ApplyROI's result
        /// overwrites the storage object's own Bounds, so the caller's object is changed.
        /// </summary>
        private ObjectRepresentationBase CreateTemporaryMarker(MarkerObject marker, ObjectStyle style, ObjectLoadingProperties loadingProps,
            CancellationToken token)
        {
            ((StorageObject)marker).Bounds = Utilities.ApplyROI(((StorageObject)marker).Bounds, loadingProps.ROI);
            Vector3 pos = new Vector3((float)((StorageObject)marker).Bounds.X1, (float)((StorageObject)marker).Bounds.Y1, (float)((StorageObject)marker).Bounds.Z1) + new Vector3(.5f);

            var pointGeom = (((StorageObject)marker).Geometries)?.OfType<PointFGeometry>()?.FirstOrDefault();
            if (pointGeom != null)
            {
                // Example: Bounds.X1 = 10 after the ROI step and a point location X of 2.3 give
                // pos.X = 10 + 0.5 + 2.3 = 12.8.
                pos.X += pointGeom.Location.X; pos.Y += pointGeom.Location.Y; pos.Z += pointGeom.Location.Z;
            }
            GeometryInstance centroid = ObjectGeometryBuilder.BuildObjectPoint(pos, m_representationGeometry.Point);
            var objectRep = new ObjectRepresentation(((StorageObject)marker).Id, ((StorageObject)marker).Name, 10, style,
                int.MinValue, int.MaxValue, int.MinValue, int.MaxValue, true, ((StorageObject)marker).Tags.Select(t => t.Name).ToArray())
            { Centroid = centroid };
            return objectRep;
        }

        /// <summary>
        /// Collects all markers of every MultiMarkerGeometry as offsets from the ROI-adjusted
        /// bounds corner plus half a unit. These are then built into one point-list instance
        /// anchored at that position. As with single markers, the storage object's Bounds are
        /// overwritten.
        /// </summary>
        private ObjectRepresentationBase CreateTemporaryMultiMarker(MultiMarkerObject multiMarker, ObjectStyle style,
            ObjectLoadingProperties loadingProps, CancellationToken token)
        {
            ((StorageObject)multiMarker).Bounds = Utilities.ApplyROI(((StorageObject)multiMarker).Bounds, loadingProps.ROI);
            Vector3 pos = new Vector3((float)((StorageObject)multiMarker).Bounds.X1, (float)((StorageObject)multiMarker).Bounds.Y1, (float)((StorageObject)multiMarker).Bounds.Z1) + new Vector3(.5f);

            List<Vector3> points = new List<Vector3>();
            foreach (var item in ((StorageObject)multiMarker).Geometries)
            {
                if (item is MultiMarkerGeometry markerGeo)
                {
                    foreach (var marker in markerGeo.Markers)
                    {
                        var markerPos = new Vector3((float)marker.X, (float)marker.Y, (float)marker.Z);
                        // Points are stored relative to pos because BuildObjectPointList receives
                        // pos as the anchor. Example: marker X = 15 with pos.X = 10.5 gives 4.5.
                        markerPos -= pos;
                        points.Add(markerPos);
                    }
                }
            }
            GeometryInstance pointList = ObjectGeometryBuilder.BuildObjectPointList(loadingProps, points, pos);
            var objectRep = new ObjectRepresentation(((StorageObject)multiMarker).Id, ((StorageObject)multiMarker).Name, 10, style,
                int.MinValue, int.MaxValue, int.MinValue, int.MaxValue, true, ((StorageObject)multiMarker).Tags.Select(t => t.Name).ToArray()) { Centroid = pointList };
            return objectRep;
        }

        /// <summary>
        /// Draws the region as its ROI-adjusted bounding box with line width 2. The storage
        /// object's Bounds are overwritten with the adjusted value.
        /// </summary>
        private ObjectRepresentationBase CreateTemporaryRegion(RegionObject regionObject, ObjectStyle style, ObjectLoadingProperties loadingProps,
            CancellationToken token)
        {
            ((StorageObject)regionObject).Bounds = Utilities.ApplyROI(((StorageObject)regionObject).Bounds, loadingProps.ROI);

            var objectRep = new ObjectRepresentation(((StorageObject)regionObject).Id, "Region", 20, style,
                int.MinValue, int.MaxValue, int.MinValue, int.MaxValue, true, ((StorageObject)regionObject).Tags.Select(t => t.Name).ToArray());

            var boxGeo = ObjectGeometryBuilder.BuildObjectBoundingBox(((StorageObject)regionObject).Bounds, m_representationGeometry.BoundingBox);
            boxGeo.LineWidth = 2;
            objectRep.BoundingBox = boxGeo;

            return objectRep;
        }

        /// <summary>
        /// Returns null when there is no mesh, so the segment is skipped. Otherwise the mesh is
        /// deserialized for the current scope and moved from absolute to ROI-relative coordinates.
        /// </summary>
        private ObjectRepresentationBase CreateTemporarySegment(SegmentObject segmentObject, ObjectStyle style, ObjectLoadingProperties loadingProps,
            CancellationToken token)
        {
            if (segmentObject.Mesh == null)
                return null;

            var objectRep = new ObjectRepresentation(((StorageObject)segmentObject).Id, "Segment", 30, style,
                int.MinValue, int.MaxValue, int.MinValue, int.MaxValue, true, ((StorageObject)segmentObject).Tags.Select(t => t.Name).ToArray());
            var segmentGeometry = MeshSerialization.DeserializeMesh(segmentObject.Mesh, loadingProps.Scope, MeshSerialization.GetLegacySurfacePosition(loadingProps.Scope));
            var mesh = segmentGeometry.Geometry;
            // Subtracts the ROI origin so the mesh sits in the same frame as the other temporary
            // geometry.
            mesh.Position -= new Vector3(loadingProps.ROI.X, loadingProps.ROI.Y, loadingProps.ROI.Z);
            objectRep.Surface = mesh;
            return objectRep;
        }

        /// <summary>
        /// Same steps as for segments: no mesh gives null, and the deserialized mesh is moved into
        /// ROI-relative coordinates.
        /// </summary>
        private ObjectRepresentationBase CreateTemporarySurface(SurfaceObject surface, ObjectStyle style, ObjectLoadingProperties loadingProps,
          CancellationToken token)
        {
            if (surface.Mesh == null)
                return null;

            var objectRep = new ObjectRepresentation(((StorageObject)surface).Id, ((StorageObject)surface).Name, 70, style,
                int.MinValue, int.MaxValue, int.MinValue, int.MaxValue, true, ((StorageObject)surface).Tags.Select(t => t.Name).ToArray());
            var surfaceGeometry = MeshSerialization.DeserializeMesh(surface.Mesh, loadingProps.Scope, MeshSerialization.GetLegacySurfacePosition(loadingProps.Scope));
            var mesh = surfaceGeometry.Geometry;
            mesh.Position -= new Vector3(loadingProps.ROI.X, loadingProps.ROI.Y, loadingProps.ROI.Z);
            objectRep.Surface = mesh;

            return objectRep;
        }

        /// <summary>
        /// Builds a trace from four geometry sets: edge spheres at a common minimum radius, edge
        /// spheres at each part's own radius, cones for surfaces, and lines. All are colored per
        /// part by one selector. The lines, individual-radius spheres and cones are then indexed by
        /// component id so HighlightComponent can find them.
        /// </summary>
        private ObjectRepresentationBase CreateTemporaryTrace(TraceObject traceObject, ObjectStyle style, ObjectLoadingProperties loadingProps,
            CancellationToken token)
        {
            var trace = traceObject.Layout.Trace;
            // Uses the negated clipping-region origin plus half a unit as the offset, read from
            // the model rather than from loadingProps.
            var ROI = new Vector3(-m_viewerModel.ClippingRegion.X, -m_viewerModel.ClippingRegion.Y, -m_viewerModel.ClippingRegion.Z) + new Vector3(0.5f);
            m_sphereGeoObject_1um = m_sphereGeoObject_1um ?? GeometryProvider.ProvideSphere(0.5f, 18, 9, false);
            TracePartColorSelector colorSelector = TracePartColorSelector.GetColorSelector(trace, trace.Id, style);
            float spotEdgeMinRadius = ObjectLoadingJob.GetTraceCentroidRadius(loadingProps);
            List<TraceGeometryInstance> spotGeoInstancesEdge = TraceGeometryBuilder.BuildEdgeSphereGeometry(
                ROI, loadingProps.VoxelScaling, m_representationGeometry.Sphere, traceObject.Layout.Trace, colorSelector, spotEdgeMinRadius);
            List<TraceGeometryInstance> spotGeoInstancesEdgeIndividualRadius = TraceGeometryBuilder.BuildEdgeSphereGeometry(
                ROI, loadingProps.VoxelScaling, m_representationGeometry.Sphere, traceObject.Layout.Trace, colorSelector);
            List<TraceGeometryInstance> spotGeoInstancesSurface = TraceGeometryBuilder.BuildConeGeometry(
                ROI, loadingProps.VoxelScaling, traceObject.Layout.Trace, colorSelector);
            List<TraceGeometryInstance> lineGeoInstances = TraceGeometryBuilder.BuildLineGeometry(ROI, traceObject.Layout.Trace, colorSelector);

            var objectRep = new TraceRepresentation(((StorageObject)traceObject).Id, "Trace", 50, style,
                    int.MinValue, int.MaxValue, int.MinValue, int.MaxValue, true, ((StorageObject)traceObject).Tags.Select(t => t.Name).ToArray());
            objectRep.Temporary = true;
            // The third node list is passed empty.
            objectRep.SetNodes(spotGeoInstancesEdge, spotGeoInstancesEdgeIndividualRadius, new List<TraceGeometryInstance>());
            objectRep.SetLines(lineGeoInstances);
            objectRep.SetSurfaces(spotGeoInstancesSurface);
            objectRep.SetStyle(style, traceObject.Layout.Trace);

            // Replaces any earlier mapping for this id, so highlights refer only to the instances
            // just built. The common-radius edge spheres are not mapped and are never highlighted.
            m_idMapping[objectRep.ObjectId] = new Dictionary<CompoundId, List<GeometryInstance>>();
            UpdateMapping(m_idMapping[objectRep.ObjectId], lineGeoInstances);
            UpdateMapping(m_idMapping[objectRep.ObjectId], spotGeoInstancesEdgeIndividualRadius);
            UpdateMapping(m_idMapping[objectRep.ObjectId], spotGeoInstancesSurface);

            return objectRep;
        }

        /// <summary>
        /// Returns null for a track without layout, so it is skipped. Otherwise it builds the track
        /// geometry, passes the ids of all spots in all sections, and gives the track a black
        /// backdrop and a color mode derived from its style color.
        /// </summary>
        private ObjectRepresentationBase CreateTemporaryTrack(TrackObject track, ObjectStyle style, ObjectLoadingProperties loadingProps
            , CancellationToken token)
        {
            if (track.Layout == null)
            {
                return null;
            }
            var trackGeo = ObjectGeometryBuilder.BuildTrackGeometry(loadingProps, null, track, token);
            // A deferred LINQ query: it is evaluated by whatever enumerates it inside
            // TrackRepresentation, not here.
            var spotIds = track.Layout.Sections
                .SelectMany(s => s.Spots)
                .Select(sp => sp.Id);
            var objectRep = new TrackRepresentation(((StorageObject)track).Id, style,
                int.MinValue, int.MaxValue, int.MinValue, int.MaxValue, true, spotIds, ((StorageObject)track).Tags.Select(t => t.Name).ToArray());
            objectRep.TrackGeometry = trackGeo;
            objectRep.TrackGeometry.RenderBackdrop = true;
            objectRep.TrackGeometry.BackdropColor = (Vector3)new Color3(0);
            objectRep.ColorMode = ObjectColorSettings.GetTrackColorMode(objectRep.Style.Color);

            return objectRep;
        }

        /// <summary>
        /// Takes the synced geometry and tracks of each id off the GPU in one batch, without
        /// touching the visibility of stored objects. Ids with nothing synced add empty lists and
        /// have no effect.
        /// </summary>
        public void RemoveTemporaryObjects(IEnumerable<long> objectIds)
        {
            lock (m_tempObjectLock)
            {
                List<GeometryInstance> geometries = new List<GeometryInstance>();
                List<Track3D> tracks = new List<Track3D>();
                foreach (var objId in objectIds)
                {
                    CollectGeometry(objId, out var objGeometries, out var objTracks);
                    geometries.AddRange(objGeometries);
                    tracks.AddRange(objTracks);

                    m_syncedGeometry[objId] = new List<GeometryInstance>();
                    m_syncedTracks.Remove(objId);
                }
                CleanGeometries(geometries, tracks);
            }
            m_viewerModel.InternalModel.SceneGeometry.SetAllPropsDirty();
            m_viewerModel.InternalModel.RaiseModelChanges(EveModelChanges.Geometries);
        }

        /// <summary>
        /// Does nothing for ids that never got a representation. Otherwise the synced geometry and
        /// track are removed from the GPU, but the m_syncedGeometry and m_syncedTracks entries stay
        /// as they are, and only a positions change is raised.
        /// </summary>
        public void RemoveTemporaryObject(long objectId)
        {
            if (!m_objects.TryGetValue(objectId, out var objectRep))
            {
                return;
            }
            lock (m_tempObjectLock)
            {
                CleanGeometries(objectRep);
            }
            
        }

        /// <summary>
        /// Applies each style in turn; objects without a temporary representation are ignored. No
        /// redraw is raised here.
        /// </summary>
        public void UpdateStyles(IEnumerable<(StorageObject, ObjectStyle)> storageObjects)
        {
            foreach ((var storageObject, var style) in storageObjects)
            {
                UpdateStyle(storageObject, style);
            }
        }

        private void UpdateStyle(StorageObject storageObject, ObjectStyle style)
        {
            if (!m_objects.TryGetValue(storageObject.Id, out var objectRep)) 
            {
                return;
            }
            // Required for Traces
            if (storageObject is TraceObject trace && objectRep is TraceRepresentation traceRep)
            {
                traceRep.SetStyle(style, trace.Layout.Trace);
                return;
            }
            // Other types take the new style and rebuild their visualization from it.
            objectRep.Style = style;
            // Required for Tracks
            objectRep.RefreshVisualization();
        }

        /// <summary>
        /// Adds highlights to those already active rather than replacing them; RemoveAllHighlights
        /// clears them. Unknown object or component ids give an empty list, but the scene is still
        /// redrawn.
        /// </summary>
        public void HighlightComponent(long objectId, int componentId, int subComponentIndex)
        {
            var geos = GetMappedGeometry(objectId, componentId, subComponentIndex);
            List<GeometryInstance> hlObjects = m_highlightedObjects;
            foreach (var geo in geos)
            {
                hlObjects.Add(geo);
                geo.StylizeMode = StylizeMode.HighlightWithBase;
            }
            m_highlightedObjects = hlObjects;
            m_viewerModel.InternalModel.SceneGeometry.SetAllPropsDirty();
            m_viewerModel.InternalModel.RaiseModelChanges(EveModelChanges.Geometries);
        }

        /// <summary>
        /// Atomically takes the whole highlight list and puts an empty one in its place, then turns
        /// styling off on every instance taken.
        /// </summary>
        public void RemoveAllHighlights()
        {
            var removed = Interlocked.Exchange(ref m_highlightedObjects, new List<GeometryInstance>());
            foreach (var geo in removed)
            {
                geo.StylizeMode = StylizeMode.Off;
            }
            m_viewerModel.InternalModel.SceneGeometry.SetAllPropsDirty();
            m_viewerModel.InternalModel.RaiseModelChanges(EveModelChanges.Geometries);
        }

        public void Refresh()
        {
            m_viewerModel.InternalModel.SceneGeometry.SetAllPropsDirty();
            m_viewerModel.InternalModel.RaiseModelChanges(EveModelChanges.Geometries);
        }

        /// <summary>
        /// Keeps at most one overlay per source. The old overlay is detached from the dictionary
        /// first, the new bitmap (if any) is added centered on the render area, and only then is
        /// the old UI element removed. A null bitmap just removes the overlay.
        /// </summary>
        public void RefreshOverlay(object source, Bitmap? overlayImage)
        {
            Overlays.Remove(source, out var imageElement);
            if (overlayImage != null)
            {
                var windowWidth = m_viewerModel.InternalModel.RenderSettings.RenderWidth;
                var windowHeight = m_viewerModel.InternalModel.RenderSettings.RenderHeight;
                // Offset is half the size difference. Example: a 1200x900 image on a 1000x800
                // render gives xOffset 100 and yOffset 50. The center is set to (100, -50) because
                // the y sign is flipped for the UI.
                var xOffset = (overlayImage.Width - windowWidth) * .5f;
                var yOffset = (overlayImage.Height - windowHeight) * .5f;
                var uiImage = UIImage.FromBitmap(overlayImage);
                uiImage.Visible = true;
                uiImage.CenterOnX = true;
                uiImage.CenterOnY = true;
                uiImage.CenterPosition = new PointF(xOffset, -yOffset);
                m_viewerModel.UI.addUIElement(uiImage);
                Overlays[source] = uiImage;
            }
            if (imageElement != null)
            {
                m_viewerModel.UI.removeUIElement(imageElement);
            }
            m_viewerModel.InternalModel.RaiseModelChanges(EveModelChanges.UIElements);
        }

        public bool HasTraces() => false;

        /// <summary>
        /// Removes anything already uploaded for these ids, so recreating an object does not leave
        /// its old geometry on the GPU. Then tracks with geometry go into the TrackCollection, and
        /// all other representations upload their geometry in one split call.
        /// </summary>
        private void UploadToGpu(List<ObjectRepresentationBase> objectReps)
        {
            if (objectReps.Count == 0) return;
            CleanGeometries(objectReps);
            List<GeometryInstance> geometries = new List<GeometryInstance>();
            var tracks = objectReps.Where(o => o is TrackRepresentation t && t.TrackGeometry != null)
                .Select(t => t as TrackRepresentation);
            // Tracks without TrackGeometry fall into this set and upload whatever GetGeometies
            // returns for them. The deferred queries are re-evaluated here, so objectReps must not
            // change during the call.
            var others = objectReps.Except(tracks);

            foreach (var track in tracks)
            {
                m_syncedTracks[track.ObjectId] = track.TrackGeometry;
                m_viewerModel.InternalModel.RenderSettings.TrackCollection.AddTrack(track.TrackGeometry);
            }

            foreach (var other in others)
            {
                var otherGeom = other.GetGeometies();
                // Stores a copy of the instance list, so the next cleanup removes exactly what was
                // uploaded now.
                m_syncedGeometry[other.ObjectId] = otherGeom.ToList();
                geometries.AddRange(otherGeom);
            }
            ObjectHandler.UploadToGpuSplit(m_viewerModel.InternalModel, geometries);
            m_viewerModel.InternalModel.RaiseModelChanges(EveModelChanges.Positions);
        }

        /// <summary>
        /// Single-object form of the upload: it cleans the earlier upload for the id, then either
        /// adds the track or uploads the geometry. A track without geometry uploads nothing.
        /// </summary>
        private void UploadToGpu(ObjectRepresentationBase objRep)
        {
            if (objRep == null) return;
            CleanGeometries(objRep);

            if (objRep is TrackRepresentation track)
            {
                if (track.TrackGeometry != null)
                {
                    m_syncedTracks[track.ObjectId] = track.TrackGeometry;
                    m_viewerModel.InternalModel.RenderSettings.TrackCollection.AddTrack(track.TrackGeometry);
                    m_viewerModel.InternalModel.RaiseModelChanges(EveModelChanges.Positions);
                }

            }
            else
            {
                var geom = objRep.GetGeometies();
                m_syncedGeometry[objRep.ObjectId] = geom.ToList();
                ObjectHandler.UploadToGpuSplit(m_viewerModel.InternalModel, geom);
                m_viewerModel.InternalModel.RaiseModelChanges(EveModelChanges.Positions);
            }
        }

        /// <summary>
        /// Returns the synced list itself, or a new empty one for unknown ids, together with a list
        /// holding at most one track. Callers only read these lists; EndEdit and
        /// RemoveTemporaryObjects replace the entry afterwards instead of clearing it.
        /// </summary>
        private void CollectGeometry(long objectId, out List<GeometryInstance> geometries, out List<Track3D> tracks)
        {
            if (!m_syncedGeometry.TryGetValue(objectId, out geometries))
            {
                geometries = new List<GeometryInstance>();
            }
            tracks = new List<Track3D>();
            if (m_syncedTracks.TryGetValue(objectId, out var track))
            {
                tracks.Add(track);
            }
        }

        /// <summary>
        /// Gathers the synced geometry of all given representations so they are removed in one GPU
        /// call.
        /// </summary>
        private void CleanGeometries(List<ObjectRepresentationBase> objectReps)
        {
            List<GeometryInstance> geometries = new List<GeometryInstance>();
            List<Track3D> tracks = new List<Track3D>();
            foreach (var objRep in objectReps)
            {
                CollectGeometry(objRep.ObjectId, out var objGeometries, out var objTracks);
                geometries.AddRange(objGeometries);
                tracks.AddRange(objTracks);
            }
            CleanGeometries(geometries, tracks);
        }
        
        private void CleanGeometries(ObjectRepresentationBase objectRep)
        {
            if (objectRep == null) return;
            CollectGeometry(objectRep.ObjectId, out var geometries, out var tracks);
            CleanGeometries(geometries, tracks);
        }

        /// <summary>
        /// Removes instances from the GPU and tracks from the collection. The positions change is
        /// raised only when something was actually passed in, so cleanups with nothing to remove do
        /// not trigger a redraw.
        /// </summary>
        private void CleanGeometries(List<GeometryInstance> geometries, List<Track3D> tracks)
        {
            ObjectHandler.RemoveFromGpuSplit(m_viewerModel.InternalModel, geometries);
            m_viewerModel.InternalModel.RenderSettings.TrackCollection.RemoveRange(tracks);
            if (geometries.Count > 0 || tracks.Count > 0)
            {
                m_viewerModel.InternalModel.RaiseModelChanges(EveModelChanges.Positions);
            }
        }

        /// <summary>
        /// Returns the mapped list itself, not a copy, or an empty list when the object or the
        /// (component, sub-component) pair is unknown.
        /// </summary>
        private List<GeometryInstance> GetMappedGeometry(long objectId, int componentId, int subComponentIndex)
        {
            if (!m_idMapping.TryGetValue(objectId, out var mapping))
            {
                return new List<GeometryInstance>();
            }
            if (!mapping.TryGetValue(new CompoundId(componentId, subComponentIndex), out var geos))
            {
                return new List<GeometryInstance>();
            }
            return geos;
        }

        /// <summary>
        /// Groups instances by their compound id. Because several geometry sets are merged into one
        /// mapping, a single component can map to its line, sphere and cone instances together.
        /// </summary>
        private void UpdateMapping(Dictionary<CompoundId, List<GeometryInstance>> mapping, List<TraceGeometryInstance> traceGeometry)
        {
            foreach (var node in traceGeometry)
            {
                if (!mapping.TryGetValue(node.Id, out var geoInstances))
                {
                    geoInstances = new List<GeometryInstance>();
                    mapping[node.Id] = geoInstances;
                }
                geoInstances.Add(node.GeoInstance);
            }
        }

        /// <summary>
        /// Forwards the adapter's events with this handler as sender, so callers need no reference
        /// to the adapter.
        /// </summary>
        private void PreviewBoxAdapter_BoundsChanged(object sender, EventArgs e)
        {
            PreviewBoxBoundsChanged?.Invoke(this, EventArgs.Empty);
        }
        private void PreviewBoxAdapter_BoundsChanging(object sender, EventArgs e)
        {
            PreviewBoxBoundsChanging?.Invoke(this, EventArgs.Empty);
        }


        #endregion
    }
}
