/*
 * Lets the user draw a screen line across segmented objects, previews a cut plane for each crossed
 * object and schedules a job that splits them. Mouse down starts the line. Mouse move samples it
 * pixel by pixel with picking and hovers the crossed objects. Mouse up turns each object's hits
 * into a camera-aligned plane and sorts the results by distance to the camera. The planes are
 * shown as clipped quads plus hit line strips, tracked per object, and handed to the split dialog
 * through an ObjectSplittingProperties. Enter or the dialog applies the split, and a static flag
 * blocks new previews while a job runs.
 */
using calnera.@base.cs.ug3d;
using calnera.browser;
using calnera.browser.jobs;
using calnera.eve;
using calnera.eve.checkerboard;
using calnera.eve.interaction;
using calnera.eve.lutimages;
using calnera.eve.model;
using calnera.eve.support;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.commands.convert;
using calnera.objectstore.commands.jobs;
using calnera.objectstore.commands.objs;
using calnera.objectstore.features;
using calnera.objectstore.math;
using calnera.objectstore.queries;
using calnera.objectstore.queries.filter;
using calnera.objectstore.styles;
using calnera.vision.background;
using calnera.visionui;
using Microsoft.Extensions.Logging;
using SharpDX;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Point3D = calnera.objectstore.math.Point3D;
using Rectangle = System.Drawing.Rectangle;
using Point = System.Drawing.Point;
using Color = System.Drawing.Color;

using calnera.eveviewer.core;
using calnera.eveviewer.geometry.Objects.Geometry;
using calnera.eveviewer.geometry.Objects.Storage;

namespace calnera.eveviewer.tools {
    class ObjectSplitInteractor : ExtendedToolInteractor {
        /// <summary>
        /// Static, so every interactor instance shares it. It is set in ApplySplit and cleared only
        /// by the job's finished event.
        /// </summary>
        public static bool SplitJobRunning = false;

        /// <summary>
        /// A 3x1 image with dark semi-transparent outer columns and a white middle one. It is
        /// scaled and rotated in handleMouseMove to draw the line being dragged.
        /// </summary>
        private UIImage _indicator;
        /// <summary>
        /// Maps object id to the stack positions where line samples hit that object. It is replaced
        /// rather than edited on each mouse move.
        /// </summary>
        private Dictionary<Int32, List<Vector3>> _intersectedItems;

        private Point _lineStart, _lineEnd;
        private bool _linedrawMode;
        private bool _transformMode = false;
        /// <summary>
        /// Preview geometry per object id, so one object's quads and line strips can be taken out
        /// of the scene on their own.
        /// </summary>
        private Dictionary<long, List<GeometryInstance>> _splitVisualizations = null;

        private SplitDialog _splitDialog = null;
        /// <summary>
        /// Dialog size and location survive between activations. The location is kept relative to
        /// the viewer control, not the screen.
        /// </summary>
        private Size _splitDialogSize;
        private Point _splitDialogLocation;
        private ObjectSplittingProperties _currentSplitProps = null;
        #region initialisation

        public ObjectSplitInteractor(EveViewerModel eveViewModel)
            : base(eveViewModel, null, InteractionProfile.Tool) {
            _indicator = null;
            using (Bitmap bmp = new Bitmap(3, 1)) {
                using (Graphics gr = Graphics.FromImage(bmp)) {
                    using (SolidBrush sb = new SolidBrush(Color.FromArgb(220, 100, 100, 100))) {
                        gr.FillRectangle(sb, new Rectangle(0, 0, 1, 1));
                        gr.FillRectangle(Brushes.White, new Rectangle(1, 0, 1, 1));
                        gr.FillRectangle(sb, new Rectangle(2, 0, 1, 1));
                        _indicator = UIImage.FromBitmap(bmp);
                    }
                }
            }

            // Added to the UI once here, then only shown or hidden.
            m_viewerModel.UI.addUIElement(_indicator);
            _indicator.CenterPosition = new PointF(0, 0);
            _indicator.Visible = false;
            _intersectedItems = new Dictionary<Int32, List<Vector3>>();

            _splitVisualizations = new Dictionary<long, List<GeometryInstance>>();

            _splitDialogSize = new Size(240, 231);
            _splitDialogLocation = new Point(10, 10);
        }

        #endregion

        #region activation

        internal void Activate() {
            _splitDialog = new SplitDialog(this);
            _splitDialog.Size = _splitDialogSize;
            BrowserUI.WindowManager.openToolWindow(_splitDialog);

            // The stored location is converted from viewer-control to screen coordinates after the
            // window opens. With the default (10,10), the dialog appears 10 pixels in from the
            // viewer's top-left corner.
            Point wpfPoint = BrowserUI.ViewerManager.getActiveViewer().getViewerControl().getControl().PointToScreen(_splitDialogLocation);
            _splitDialog.Location = wpfPoint;
        }

        internal void Deactivate() {
            if (_splitDialog is null) {
                return;
            }
            _splitDialogSize = _splitDialog.Size;
            // Converted back to control coordinates so the next Activate places the dialog
            // relative to the viewer.
            Point wpfPoint = BrowserUI.ViewerManager.getActiveViewer().getViewerControl().getControl().PointToClient(_splitDialog.Location);
            _splitDialogLocation = wpfPoint;
            _splitDialog.Close();

            // Only the hit map and preview geometry are removed here; _currentSplitProps is left
            // as it is.
            cleanupSplit();
        }

        #endregion

        #region Helper functions

        public override void disengage(bool rerender) {
            // The base interactor is disengaged only in alt mode, but the indicator, hits and
            // hover are reset in every case.
            if (IsInAltMode()) {
                base.disengage(rerender);
            }
            _indicator.Visible = false;
            _intersectedItems = new Dictionary<int, List<Vector3>>();
            if (rerender)
                m_viewerModel.InternalModel.RaiseModelChanges(EveModelChanges.RenderNeeded);
            m_viewerModel?.DehoverAll();
        }

        internal void SwitchToDefault() {
            BrowserUI.ToolManager.activateDefaultTool();
        }

        #endregion

        #region EventHandler

        /// <summary>
        /// Event handling for shortcut keys.
        /// </summary>
        /// <param name="key">The shortcut key to handle.</param>
        public override void handleKeyDown(Keys key) {
            // Enter applies the pending split even while a line is being drawn. Key events reach
            // the base interactor only when no line is in progress.
            if (key == Keys.Enter) {
                ApplySplit();
            }
            if (_linedrawMode)
                return;
            base.handleKeyDown(key);
        }

        public override void handleKeyUp(Keys key) {
            if (_linedrawMode)
                return;
            base.handleKeyUp(key);
            UpdateCursor(true);
        }

        #endregion

        /// <summary>
        /// Drops the hits and preview geometry but keeps _currentSplitProps. ClearSplit also resets
        /// those properties and the dialog.
        /// </summary>
        private void cleanupSplit() {
            _intersectedItems = new Dictionary<Int32, List<Vector3>>();
            clearSplitVisualizations();
            m_viewerModel.InternalModel.RaiseModelChanges(EveModelChanges.GeometryDefinitionChanged);
        }

        private void clearSplitVisualizations() {
            foreach (var keyPair in _splitVisualizations) {
                foreach (var gi in keyPair.Value) {
                    // Removed with the same usage hint the geometry was added with.
                    m_viewerModel.InternalModel.SceneGeometry.Remove(gi, UsageHint.DynamicDraw);
                }
            }
            _splitVisualizations.Clear();
        }

        #region Mouse Handling

        /// <summary>
        /// Called if any of the mousebuttons are pressed down. If the left mouse button is pressed the drawing of the line is initiated.
        /// </summary>
        /// <param name="location">The current mouse location.</param>
        /// <param name="button">The button that is pressed.</param>
        public override void handleMouseDown(Point location, MouseButtons button) {
            // Presses during a drag, or while the transformation interactor is interacting, are
            // ignored.
            if (_linedrawMode || m_transformationInteractor.IsInteracting)
                return;
            if (IsInAltMode() || button == MouseButtons.Right || button == MouseButtons.Middle) {
                base.handleMouseDown(location, button);
                return;
            }
            if (button == MouseButtons.Left) {
                // Starting a new line first discards the previous preview geometry and hits.
                cleanupSplit();
                m_transformationInteractor.disengage(false);
                _linedrawMode = true;
                _lineStart = location;
                // Paired with EndInteractiveOperation in handleMouseUp.
                m_viewerModel.InternalModel.StartInteractiveOperation();
                m_viewerModel.InternalModel.RaiseModelChanges(EveModelChanges.RenderNeeded);
            }
        }

        /// <summary>
        /// Called if the mouse is moved. If the line dwawing mode is activated the drawn line is updated 
        /// and all segments that are intersected by the line are highlighted.
        /// </summary>
        /// <param name="newLoc">The new mouse location.</param>
        public override void handleMouseMove(Point newLoc) {
            base.handleMouseMove(newLoc);
            if (!_linedrawMode)
                return;
            _indicator.Visible = true;
            _lineEnd = newLoc;
            var startPos = new Vector3(_lineStart.X, _lineStart.Y, 0);
            var endPos = new Vector3(_lineEnd.X, _lineEnd.Y, 0);
            Vector3 dif = endPos - startPos;
            // Atan2(-1, 0) is -π/2, so the rotation is the line angle plus a quarter turn.
            // Example: from (100,200) to (100,100), dif is (0,-100), the angle is -π/2, the
            // rotation is 0, the length is 100 and the center is (100,150).
            double rot = Math.Atan2(dif.Y, dif.X) - Math.Atan2(-1, 0);
            float length = (endPos - startPos).Length();
            Vector3 center = startPos + (endPos - startPos) / 2;
            // The UI position measures Y against the render height, so screen Y is flipped. With a
            // render height of 600, the center (100,150) is placed at (100,450).
            float h = m_viewerModel.InternalModel.RenderSettings.RenderHeight - center.Y;
            _indicator.CenterPosition = new PointF(center.X, h);
            _indicator.SetScaling(1, length);
            _indicator.RotationAroundCenter = (float)rot;
            // Stepping along the axis with the larger extent keeps the slope within ±1, so
            // consecutive samples differ by at most one pixel on the other axis.
            bool alongX = Math.Abs(_lineStart.X - _lineEnd.X) > Math.Abs(_lineStart.Y - _lineEnd.Y);
            var tmp = collectIntersectedItems(_lineStart, _lineEnd, alongX);
            // Hover is rebuilt only when the set of hit object ids changes. Otherwise only the hit
            // positions are replaced and a UI redraw is requested.
            if (tmp.Keys.Count != _intersectedItems.Keys.Count || tmp.Keys.Except(_intersectedItems.Keys).ToList().Count > 0) {
                _intersectedItems = tmp;
                m_viewerModel?.DehoverAll();
                foreach (var keyPair in _intersectedItems) {
                    m_viewerModel.HoverItem(keyPair.Key, true, false);
                }

                m_viewerModel.InternalModel.SceneGeometry.SetAllPropsDirty();
                m_viewerModel.InternalModel.RaiseModelChanges(EveModelChanges.RenderNeeded);
                return;
            }
            _intersectedItems = tmp;
            m_viewerModel.InternalModel.RaiseModelChanges(EveModelChanges.UIModelChanged);
        }

        /// <summary>
        /// Samples the screen line pixel by pixel and collects the picked segments with their hit positions in the stack.
        /// </summary>
        private Dictionary<Int32, List<Vector3>> collectIntersectedItems(Point linestart, Point lineend, bool alongX) {
            var items = new Dictionary<Int32, List<Vector3>>();
            Point first, last;
            int from, to;
            float slope;
            if (alongX) {
                // The endpoints are ordered so the loop always counts upward along the chosen
                // axis.
                first = linestart.X < lineend.X ? linestart : lineend;
                last = linestart.X < lineend.X ? lineend : linestart;
                // Example: start (10,5) and end (13,6) give slope 1/3 and the samples (10,5),
                // (11,5), (12,6), (13,6).
                slope = (float)(last.Y - first.Y) / (float)(last.X - first.X);
                from = first.X;
                to = last.X;
            } else {
                first = linestart.Y < lineend.Y ? linestart : lineend;
                last = linestart.Y < lineend.Y ? lineend : linestart;
                slope = (float)(last.X - first.X) / (float)(last.Y - first.Y);
                from = first.Y;
                to = last.Y;
            }
            for (int step = from; step <= to; step++) {
                Point sample;
                if (alongX) {
                    sample = new Point(step, (int)Math.Round(slope * (step - first.X) + first.Y));
                } else {
                    sample = new Point((int)Math.Round(slope * (step - first.Y) + first.X), step);
                }
                // One picking query per sample, and only the first geometry id at that pixel is
                // used.
                PickingResult picking = m_viewerModel.Controller.getPickingInfo(sample.X, sample.Y);
                int geometryId = picking.GeometryIds.FirstOrDefault();
                ObjectRepresentation obj = m_viewerModel.ObjectHandler.GetObjectById(geometryId);
                // A hit counts only for an object of type 30 with a valid drop position. It does
                // not count when the picked id is that object's bounding-box instance.
                if (obj != null && obj.ObjectType == 30 && picking.IsGeoDropValid && obj.BoundingBox.InstanceId != geometryId) {
                    if (!items.ContainsKey(geometryId)) {
                        items.Add(geometryId, new List<Vector3>());
                    }
                    // An object crossed by several samples collects all their stack positions, in
                    // line order.
                    items[geometryId].Add(picking.GeoPosInStack);
                }
            }
            return items;
        }

        /// <summary>
        /// Called if the mouse button is released. Event is passed to the base interactor if not in linedraw mode.
        /// </summary>
        /// <param name="location">The current mouse location.</param>
        /// <param name="button">The button that is released.</param>
        public override void handleMouseUp(Point location, MouseButtons button) {
            if (!_linedrawMode) {
                base.handleMouseUp(location, button);
                return;
            }

            if (button == MouseButtons.Right && !_linedrawMode) {
                ClearSplit();
                return;
            }
            if (button != MouseButtons.Left || !_linedrawMode) {
                return;
            }
            // Ends the interactive operation begun in handleMouseDown before the preview is
            // computed.
            m_viewerModel.InternalModel.EndInteractiveOperation();
            _linedrawMode = false;
            _indicator.Visible = false;

            m_viewerModel.DehoverAll();
            m_viewerModel.InternalModel.SceneGeometry.SetAllPropsDirty();
            m_viewerModel.InternalModel.RaiseModelChanges(EveModelChanges.RenderNeeded);

            // This call also adds each object's hit line strip to the scene, which happens before
            // the running-job check below.
            List<ObjectIntersection> sortedIntersections = calculateObjectIntersections(_lineStart, _lineEnd);

            if (sortedIntersections.Count == 0)
                return;

            // While a job runs, no plane quads or split properties are created.
            if (SplitJobRunning) {
                _splitDialog.ShowSplitRunningWarning();
                return;
            }

            BuildSplitWindowVisualization(sortedIntersections);
            // The dialog and ApplySplit share this object, and RemoveAnnotationFromSplit edits its
            // list in place.
            _currentSplitProps = new ObjectSplittingProperties(sortedIntersections);

            _splitDialog.SetObjectSplitProperties(_currentSplitProps);
        }

        internal void ApplySplit() {
            if (m_viewerModel == null) {
                return;
            }
            Document document = m_viewerModel.getDocument();
            if (document is null) {
                return;
            }
            if (_currentSplitProps is null) {
                return;
            }

            // Set before scheduling and cleared by SplitJob_JobFinished.
            SplitJobRunning = true;

            ObjectSplit[] splits = new ObjectSplit[_currentSplitProps.SortedSplits.Count];

            // Split windows are kept relative to the scope; the scope origin is added to X, Y
            // and Z, so the job gets absolute coordinates.
            int offsetX = m_viewerModel.getScope().Bounds.X;
            int offsetY = m_viewerModel.getScope().Bounds.Y;
            int offsetZ = m_viewerModel.getScope().Bounds.Z;

            int splitConstructIndex = 0;
            foreach (var split in _currentSplitProps.SortedSplits) {
                // Only the corner gets the scope offset. Example: P1 (5,5,2) with scope origin
                // (100,200,10) becomes (105,205,12).
                var splitP1 = new Point3D(split.SplittingWindow.P1.X + offsetX, split.SplittingWindow.P1.Y + offsetY, split.SplittingWindow.P1.Z + offsetZ);
                // The edge vectors are corner differences, so the offset cancels in them. P2 - P1
                // runs along the ray at the line start and P4 - P1 along the drawn line, matching
                // the corner order built in calculateIntersectionPlane.
                var splitVecX = new Vector3D(split.SplittingWindow.P2.X - split.SplittingWindow.P1.X, split.SplittingWindow.P2.Y - split.SplittingWindow.P1.Y, split.SplittingWindow.P2.Z - split.SplittingWindow.P1.Z);
                var splitVecY = new Vector3D(split.SplittingWindow.P4.X - split.SplittingWindow.P1.X, split.SplittingWindow.P4.Y - split.SplittingWindow.P1.Y, split.SplittingWindow.P4.Z - split.SplittingWindow.P1.Z);
                splits[splitConstructIndex] = new ObjectSplit();
                splits[splitConstructIndex].ObjectId = split.ObjectId;
                splits[splitConstructIndex].SplitWindow = new Rectangle3D(splitP1, splitVecX, splitVecY);
                splitConstructIndex++;
            }

            bool useAnalysis = m_viewerModel.ObjectSettings.UseAnalysis;
            // The scope id comes from the store chosen by UseAnalysis, the same flag the splitter
            // is given.
            var ScopeID = document.GetObjectStoreFactory(useAnalysis).GetScopeID(m_viewerModel.getScope());

            var job = new SplitObjectsJob(new ObjectSplitter() {
                Document = document,
                ScopeId = ScopeID,
                UseAnalysisStore = useAnalysis
            }, splits, true);

            job.JobFinished += SplitJob_JobFinished;
            Browser.JobManager.schedule(job, JobSchedulingFlags.None);

            // The job holds its own splits array, so the preview and properties are cleared right
            // after scheduling.
            ClearSplit();
        }

        private void SplitJob_JobFinished(Job job) {
            SplitJobRunning = false;
        }

        internal void ClearSplit() {
            _currentSplitProps = null;
            _splitDialog?.SetObjectSplitProperties(null);
            cleanupSplit();
        }

        #endregion

        internal void SelectItem(long annoId) {
            // Replaces the whole view selection with this single id.
            m_viewerModel.getViewSelection().Clear();
            m_viewerModel.getViewSelection().Add(annoId);
        }

        internal void RemoveAnnotationFromSplit(long annoId) {
            if (_currentSplitProps is null) {
                return;
            }
            // Removes every split entry for that object from the shared list.
            _currentSplitProps.SortedSplits.RemoveAll(a => a.ObjectId == annoId);

            // The object's geometry leaves the scene, while its entry stays in
            // _splitVisualizations.
            if (_splitVisualizations.TryGetValue(annoId, out var visualizations)) {
                foreach (var visualization in visualizations) {
                    m_viewerModel.InternalModel.SceneGeometry.Remove(visualization, UsageHint.DynamicDraw);
                }
                m_viewerModel.InternalModel.RaiseModelChanges(EveModelChanges.GeometryDefinitionChanged);
            }

            // Removing the last object ends the split, including resetting the dialog.
            if (_currentSplitProps.SortedSplits.Count == 0) {
                ClearSplit();
                return;
            }

            _splitDialog.SetObjectSplitProperties(_currentSplitProps);
        }

        #region Split Visualization

        private void BuildSplitWindowVisualization(List<ObjectIntersection> sortedIntersections) {
            foreach (var split in sortedIntersections) {
                // The quad tint is the object color shifted by 0.25 against its brightness.
                var color = CalculateObjectColor(split.ObjectColor, 0.25f);

                var plane = split.SplittingWindow;
                Vector3 v1 = new Vector3(plane.P1.X, plane.P1.Y, plane.P1.Z);
                Vector3 v2 = new Vector3(plane.P2.X, plane.P2.Y, plane.P2.Z);
                Vector3 v3 = new Vector3(plane.P3.X, plane.P3.Y, plane.P3.Z);
                Vector3 v4 = new Vector3(plane.P4.X, plane.P4.Y, plane.P4.Z);


                var gi = calnera.eveviewer.geometry.Objects.Geometry.ObjectGeometryBuilder.ProvideQuad(v1, v2, v3, v4);

                // Lighting is off, so the quad shows its flat tint.
                gi.RenderStyle = gi.RenderStyle with { UseLighting = false };
                gi.SurfaceColor = (Color3)color;

                // The quad is clipped to the object's bounds grown by 10 on each side, so it shows
                // only around that object.
                GetObjectBoundsWorld(split.ObjectId, 10f, out Vector3? lowerByValue, out Vector3? upperByValue);

                if (lowerByValue is null || upperByValue is null) {
                    return;
                }

                gi.CustomClippingRegion = new GeometryClippingRegion() {
                    CustomClipRegionLower = (Vector3)lowerByValue,
                    CustomClipRegionUpper = (Vector3)upperByValue
                };

                if (!_splitVisualizations.ContainsKey(split.ObjectId)) {
                    _splitVisualizations[split.ObjectId] = new List<GeometryInstance>();
                }
                _splitVisualizations[split.ObjectId].Add(gi);

                m_viewerModel.InternalModel.SceneGeometry.Add(gi, UsageHint.DynamicDraw);
            }
            m_viewerModel.InternalModel.RaiseModelChanges(EveModelChanges.GeometryDefinitionChanged);
        }

        private Vector3 getAnnotationColor(ObjectRepresentation anno, float colorShift) {
            if (anno is null) {
                // A null object yields black, with all channels zero.
                return new Vector3(0);
            }
            return CalculateObjectColor(Color.FromArgb(anno.Style.Color.ARGB), colorShift);
        }

        internal static Vector3 CalculateObjectColor(Color c, float colorShift) {
            // Brightness uses weights that sum to 1. Colors below 0.5 are lightened and the rest
            // darkened, then clamped to [0,1]. Example: (20,40,60) gives 36.54/255 ≈ 0.14 and
            // becomes about (0.33, 0.41, 0.49). (200,200,200) gives about 0.78 and becomes about
            // 0.53 per channel.
            colorShift = (c.R * 0.241f + c.G * 0.691f + c.B * 0.068f) / 255 < 0.5f ? colorShift : -colorShift;
            var r = Math.Max(0, Math.Min(1f, c.R / 255f + colorShift));
            var g = Math.Max(0, Math.Min(1f, c.G / 255f + colorShift));
            var b = Math.Max(0, Math.Min(1f, c.B / 255f + colorShift));
            return new Vector3(r, g, b);
        }

        private void GetObjectBoundsWorld(long objectId, float margin, out Vector3? lower, out Vector3? upper) {
            ObjectBounds objBounds;
            using (var cmds = m_viewerModel.ObjectHandler.ObjectProvider.GetObjectStoreFactory().CreateCommands()) {
                StorageObject anno = cmds.GetObject(objectId);
                objBounds = anno?.Bounds;
            }

            // Both outputs are null and an error is logged when the object cannot be loaded.
            if (objBounds == null) {
                lower = null;
                upper = null;
                LogManager.GetLogger(typeof(EveViewerPlugin)).Error("Error retrieving object info for split: Object does not exist");
                return;
            }

            // The bounds are inclusive, so the extent is X2 + 1 - X1, and the box is then grown by
            // the margin on both sides. Example: X1 10, X2 19 and margin 10 give lower 0 and upper
            // 30.
            Vector3 sizeVector = new Vector3(objBounds.X2 + 1, objBounds.Y2 + 1, objBounds.Z2 + 1);
            Vector3 objBoundsMin = new Vector3(objBounds.X1, objBounds.Y1, objBounds.Z1);
            Vector3 objBoundsCenter = objBoundsMin;
            Vector3 objBoundsSize = sizeVector - objBoundsMin;

            Vector3 additional = new Vector3(margin, margin, margin);

            lower = objBoundsCenter - additional;
            upper = objBoundsCenter + objBoundsSize + additional;
        }

        #endregion

        #region Object Split Calculations

        /// <summary>
        /// Calculates an image plane in world coordinates oriented along the camera view direction.
        /// </summary>
        private IntersectionPlane calculateIntersectionPlane(Point linestartScreen, Point lineendScreen, Vector3 intersectionModel) {
            var renderSettings = m_viewerModel.InternalModel.RenderSettings;
            // The transposed model transform is applied to the scaled hit point below.
            var modelRotationInverted = Matrix.Transpose(renderSettings.Camera.ModelTransform);
            var imagePlaneNormal1 = IntersectionUtilities.CalculateDirectionWorld(linestartScreen, m_viewerModel);
            var imagePlaneNormal2 = IntersectionUtilities.CalculateDirectionWorld(lineendScreen, m_viewerModel);
            var camPosition = new Vector3(renderSettings.Camera.Position.X, renderSettings.Camera.Position.Y, renderSettings.Camera.Position.Z);
            var camViewDirection = new Vector3(renderSettings.Camera.ViewDirection.X, renderSettings.Camera.ViewDirection.Y, renderSettings.Camera.ViewDirection.Z);

            // The hit point is scaled by voxel size, with Z also scaled by ZScaling, before the
            // transform.
            intersectionModel.X *= renderSettings.GetVoxelScaling().X;
            intersectionModel.Y *= renderSettings.GetVoxelScaling().Y;
            intersectionModel.Z *= renderSettings.GetVoxelScaling().Z * renderSettings.ZScaling;

            Vector3 intersectionTransformed = MatrixEx.TransformPoint(modelRotationInverted, intersectionModel);

            // Each screen endpoint's ray is intersected with the image plane through the hit
            // point, which gives the two near corners in world space.
            var linestartWorld = IntersectionUtilities.CalculateIntersectionWithImagePlane(intersectionTransformed, camPosition, camViewDirection, imagePlaneNormal1);
            var lineendWorld = IntersectionUtilities.CalculateIntersectionWithImagePlane(intersectionTransformed, camPosition, camViewDirection, imagePlaneNormal2);

            // The far corners lie 1.5 × ZScaling along each ray. The near corners are then moved
            // 0.03 back against their rays, and the quad is ordered start, start-far, end-far,
            // end.
            Vector3 p2 = linestartWorld + imagePlaneNormal1 * 1.5f * renderSettings.ZScaling;
            Vector3 p3 = lineendWorld + imagePlaneNormal2 * 1.5f * renderSettings.ZScaling;

            linestartWorld = linestartWorld + imagePlaneNormal1 * -0.03f;
            lineendWorld = lineendWorld + imagePlaneNormal2 * -0.03f;

            return new IntersectionPlane(linestartWorld, p2, p3, lineendWorld);
        }

        /// <summary>
        /// Calculates the object intersections.
        /// </summary>
        private List<ObjectIntersection> calculateObjectIntersections(Point linestartScreen,
            Point lineendScreen) {
            List<ObjectIntersection> intersections = new List<ObjectIntersection>();

            // No hits gives an empty list, so handleMouseUp returns early.
            if (_intersectedItems.Count == 0)
                return intersections;

            var scope = m_viewerModel.getScope();
            var stackImagingSize = new Vector3(scope.Bounds.SizeX, scope.Bounds.SizeY, scope.Bounds.SizeZ);

            foreach (KeyValuePair<Int32, List<Vector3>> keyPair in _intersectedItems) {
                var annoCurrent = m_viewerModel.ObjectHandler.GetObjectById(keyPair.Key);

                if (annoCurrent is null) {
                    continue;
                }

                string name = m_viewerModel.ObjectHandler.GetNameForId(annoCurrent.ObjectId);
                var volume = m_viewerModel.InternalModel.RenderSettings.GetVolumeDimension();
                float minSquaredDist = float.MaxValue;
                float maxSquaredDist = float.MinValue;
                Vector3 closestIntersectionPoint = new Vector3(0, 0, 0);
                List<Vector3> intersectionPointsScaled = new List<Vector3>();
                foreach (Vector3 intersectionStack in keyPair.Value) {

                    // Stack positions are shifted by 0.5 and multiplied by the volume dimension.
                    // Example: (0.5, 0.25, 1) with volume (2,2,1) becomes (0, -0.5, 0.5).
                    Vector3 intersectionModel = new Vector3(
                        (intersectionStack.X - 0.5f) * volume.X,
                        (intersectionStack.Y - 0.5f) * volume.Y,
                        (intersectionStack.Z - 0.5f) * volume.Z);

                    float squaredIntersectionDistance = calculcateIntersectionDistance(intersectionModel);
                    // The hit nearest the camera anchors the cut plane and supplies the sort key.
                    if (squaredIntersectionDistance < minSquaredDist) {
                        minSquaredDist = squaredIntersectionDistance;
                        closestIntersectionPoint = intersectionStack;
                    }

                    if (squaredIntersectionDistance > maxSquaredDist) {
                        maxSquaredDist = squaredIntersectionDistance;
                    }
                    // Line strip points are the stack positions scaled by the scope size.
                    intersectionPointsScaled.Add(intersectionStack * stackImagingSize);
                }

                var linestrip = new GeometryInstance(GeometryProvider.ProvideLinestrip(intersectionPointsScaled), UsageHint.DynamicDraw);
                linestrip.Visible = true;

                linestrip.LineWidth = 2;
                linestrip.SurfaceColor = (Color3)getAnnotationColor(annoCurrent, 0.25f);

                if (!_splitVisualizations.ContainsKey(annoCurrent.ObjectId)) {
                    _splitVisualizations[annoCurrent.ObjectId] = new List<GeometryInstance>();
                }
                _splitVisualizations[annoCurrent.ObjectId].Add(linestrip);
                m_viewerModel.InternalModel.SceneGeometry.Add(linestrip, UsageHint.DynamicDraw);

                var closestIntersectionModel = new Vector3((closestIntersectionPoint.X - 0.5f) * volume.X, (closestIntersectionPoint.Y - 0.5f) * volume.Y,
                    (closestIntersectionPoint.Z - 0.5f) * volume.Z);
                // The plane is built in world space and converted back to stack coordinates.
                IntersectionPlane intersectionPlane = IntersectionPlane.WorldToStack(calculateIntersectionPlane(linestartScreen, lineendScreen, closestIntersectionModel), m_viewerModel);

                var roi = m_viewerModel.DataReader.ROI;
                // The nearest hit's location within the data reader's ROI. Example: ROI origin X
                // 100, size X 50 and hit X 0.2 give X 110.
                var str_loc = new Point3D(roi.X + roi.SizeX * closestIntersectionPoint.X, roi.Y + roi.SizeY * closestIntersectionPoint.Y, roi.Z + roi.SizeZ * closestIntersectionPoint.Z);

                var intersection = new ObjectIntersection(
                    annoCurrent.ObjectId,
                    name,
                    Color.FromArgb(annoCurrent.Style.Color.ARGB),
                    str_loc,
                    minSquaredDist,
                    intersectionPlane
                );

                intersections.Add(intersection);
            }
            // Sorted by ascending distance, so the object nearest the camera comes first.
            List<ObjectIntersection> sortedSplits = intersections.OrderBy(a => a.IntersectionDistance).ToList();

            return sortedSplits;
        }

        /// <summary>
        /// Calculates the distance of the given intersection point to the camera.
        /// </summary>
        /// <param name="intersectionModel">The intersection in the stack.</param>
        /// <returns>The intersection distance.</returns>
        private float calculcateIntersectionDistance(Vector3 intersectionModel) {
            var camPosition = m_viewerModel.RenderCamera.Position;
            var camInv = MatrixGenerator.Transpose(m_viewerModel.RenderCamera.ModelTransform);
            // The point is scaled by voxel size and transformed. The value returned is the length
            // of the camera-to-point vector.
            intersectionModel.X *= m_viewerModel.InternalModel.RenderSettings.GetVoxelScaling().X;
            intersectionModel.Y *= m_viewerModel.InternalModel.RenderSettings.GetVoxelScaling().Y;
            intersectionModel.Z *= m_viewerModel.InternalModel.RenderSettings.GetVoxelScaling().Z;

            Vector3 intersectionTransformed = MatrixEx.TransformPoint(camInv, intersectionModel);
            float squaredIntersectionDistance = (camPosition - intersectionTransformed).Length();
            return squaredIntersectionDistance;
        }

        #endregion
    }

    /// <summary>
    /// Holds the sorted intersections shared by the interactor and the split dialog. The list stays
    /// mutable and is edited in place when an object is removed.
    /// </summary>
    class ObjectSplittingProperties {
        public List<ObjectIntersection> SortedSplits { get; private set; }

        public ObjectSplittingProperties(List<ObjectIntersection> sortedSplits) {
            SortedSplits = sortedSplits;
        }
    }
}
