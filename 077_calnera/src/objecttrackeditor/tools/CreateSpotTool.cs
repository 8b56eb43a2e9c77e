/*
 * Lets the user create spots and link them into tracks by clicking in a 2D or 3D viewer. Mouse
 * moves show a spot preview (a circle figure in 2D, a feedback marker in 3D) and a line from the
 * selected spot to the cursor. A left click turns the cursor position into a data frame and point,
 * then opens a TrackEditOperation and creates a sphere, a marker or a magic-wand spot.
 * OnSpotCreated then commits a new spot, a new track or an appended track spot, and cancels
 * anything left uncommitted. Holding Shift hands mouse handling to the inherited spot selection,
 * and Escape or other mouse buttons cancel.
 */
using calnera.browser;
using calnera.objectstore;
using calnera.objectstore.geometry;
using calnera.objectstoreui.tools;
using calnera.trackeditor;
using calnera.visionui;
using calnera.ImageAbstraction;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace calnera.objecttrackeditor.tools
{
    class CreateSpotTool : SelectSpotTool
    {
        /// <summary>
        /// 2D preview figures living in the feedback layer; they are set to null when the preview
        /// is cleared, so the next Show call recreates them.
        /// </summary>
        private SpotPreviewFigure m_spotPreviewFigure;
        private TrackPreviewFigure m_trackPreviewFigure;
        /// <summary>
        /// The pending edit; it is non-null from StartNewEditOperation until commit or cancel, and
        /// CreateNewSpotAt ignores clicks while it is set, which includes the time a magic wand job
        /// is running.
        /// </summary>
        private TrackEditOperation m_currentEditOperation;

        // 3D marker
        private calnera.browser.interop.IFeedbackMarker m_trackPreview3DMarker = null;
        private calnera.browser.interop.IFeedbackMarker m_spotPreview3DMarker = null;
        private calnera.browser.interop.IFeedbackMarker m_selectedSpot3DMarker = null;
        /// <summary>
        /// Set by UpdateSpotPreviewType from SpotMode and used whenever the spot preview marker is
        /// created.
        /// </summary>
        private calnera.browser.interop.MarkerType m_spotPreview3dMarkerType;


        public CreateSpotTool(TrackToolModel model)
            : base(model)
        {

        }

        /// <summary>
        /// Closing the document goes through Cancel, which drops any pending edit and its jobs and
        /// clears the 3D markers.
        /// </summary>
        public override void OnDocumentClosing(calnera.browser.DocumentClosingEventArgs args)
        {
            Cancel();
        }

        /// <summary>
        /// Resets the region and sphere radii for the new activation before the preview type is
        /// chosen, because UpdateSpotPreviewType copies SpotRegionDefaultRadius into
        /// SpotRegionRadius.
        /// </summary>
        protected override void OnActivated()
        {
            base.OnActivated();
            StackViewModel svm = ViewerContext?.getStackViewModel();

            if (Is3DMode)
            {
                // Subscribed here and unsubscribed in OnDeactivating, so the marker fields stay in
                // step with markers removed from outside this tool.
                m_toolAdapter3d.FeedbackMarkerRemoved += OnFeedbackMarker3dRemoved;

                // adjust spot radius to data set size
                if (svm != null)
                {
                    var b = svm.getScope().Bounds;
                    int sx = b.SizeX;
                    int sy = b.SizeY;
                    int sz = b.SizeZ;

                    int maxSize = Math.Max(Math.Max(sx, sy), sz);
                    // The default scales with the largest data dimension; for a 400x300x60 stack
                    // maxSize is 400, the region radius is 20 and the sphere radius is 20/3 = 6 in
                    // integer division.
                    int defaultRadius = maxSize / 20;
                    m_model.SpotRegionRadius = m_model.SpotRegionDefaultRadius = defaultRadius;

                    int defaultSphereRadius = defaultRadius / 3;
                    m_model.NewSphereRadius = m_model.NewSphereDefaultRadius = defaultSphereRadius;
                }
            }
            else
            {
                // 2D viewers use fixed defaults of 30 for the region and 10 for new spheres.
                m_model.SpotRegionRadius = m_model.SpotRegionDefaultRadius = 30;
                m_model.NewSphereRadius = m_model.NewSphereDefaultRadius = 10;
            }

            ObjectSettingsHelper.UpdateTrackSettings(svm, true);
            UpdateSpotPreviewType();
        }

        protected override void OnDeactivating()
        {
            if (Is3DMode)
            {
                // Markers are removed while the handler is still attached, then the handler is
                // detached and the pending edit is cancelled.
                m_toolAdapter3d.RemoveAllFeedbackMarker();
                m_toolAdapter3d.FeedbackMarkerRemoved -= OnFeedbackMarker3dRemoved;
            }

            base.OnDeactivating();
            CancelCurrentEditOperation();
        }

        protected override void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnModelPropertyChanged(sender, e);

            // Only mode and region radius changes affect the preview; a mode change also resets
            // the radius to its default.
            switch (e.PropertyName)
            {
                case nameof(TrackToolModel.SpotMode):
                    UpdateSpotPreviewType();
                    break;
                case nameof(TrackToolModel.SpotRegionRadius):
                    UpdateSpotRegionRadius();
                    break;
            }
        }

        private void UpdateSpotPreviewType()
        {
            // Any radius changed by Alt+wheel is dropped here in favor of the default.
            int radius = m_model.SpotRegionDefaultRadius;
            m_model.SpotRegionRadius = radius;

            if (Is3DMode && m_toolAdapter3d != null)
            {
                switch (m_model.SpotMode)
                {
                    case SpotMode.Sphere:
                        m_spotPreview3dMarkerType = calnera.browser.interop.MarkerType.Sphere;
                        break;
                    // Marker mode shows a sphere too, but sized by NewSphereRadius instead of the
                    // region radius.
                    case SpotMode.Marker:
                        m_spotPreview3dMarkerType = calnera.browser.interop.MarkerType.Sphere;
                        radius = m_model.NewSphereRadius;
                        break;
                    case SpotMode.MagicWand:
                        m_spotPreview3dMarkerType = calnera.browser.interop.MarkerType.Region;
                        break;
                }

                // An existing marker is replaced by a new one at its current position, so it picks
                // up the new type and radius.
                if (m_spotPreview3DMarker != null)
                {
                    var pos = m_spotPreview3DMarker.Position;
                    m_toolAdapter3d.RemoveFeedbackMarker(m_spotPreview3DMarker);
                    m_spotPreview3DMarker = m_toolAdapter3d.AddPointFeedbackMarker(m_spotPreview3dMarkerType, pos, radius);
                }
            }
        }

        /// <summary>
        /// Only the 3D marker is resized here; in 2D, AddSpotPreviewFigure reads the radius when it
        /// creates the figure, and ShowSpotPreview later only moves that figure.
        /// </summary>
        private void UpdateSpotRegionRadius()
        {
            if (Is3DMode)
            {
                if (m_spotPreview3DMarker != null)
                    m_spotPreview3DMarker.Size = new calnera.browser.interop.Vector3(m_model.SpotRegionRadius);
            }
        }

        private void AddSpotPreviewFigure(Point center)
        {
            // The old figure is removed from the feedback layer first, so the layer holds one spot
            // preview at a time.
            if (m_spotPreviewFigure != null && m_feedbackLayer != null)
            {
                var cf = m_feedbackLayer as calnera.browser.drawing.CompoundFigure;
                cf.remove(m_spotPreviewFigure);
            }

            m_spotPreviewFigure = new SpotPreviewFigure { Radius = m_model.SpotRegionRadius, Center = center };

            AddPreviewFigure(m_spotPreviewFigure);
        }

        /// <summary>
        /// P1 is fixed when the figure is built; later moves only update P2 through
        /// ShowTrackPreview.
        /// </summary>
        private void AddTrackPreviewFigure(Point p1, Point p2)
        {
            if (m_trackPreviewFigure != null && m_feedbackLayer != null)
            {
                var cf = m_feedbackLayer as calnera.browser.drawing.CompoundFigure;
                cf.remove(m_trackPreviewFigure);
            }

            m_trackPreviewFigure = new TrackPreviewFigure() { P1 = p1, P2 = p2 };

            AddPreviewFigure(m_trackPreviewFigure);
        }

        /// <summary>
        /// Drops the figure references so the next Show call creates fresh ones, and clears every
        /// 3D marker.
        /// </summary>
        protected override void OnPreviewCleared()
        {
            base.OnPreviewCleared();
            m_spotPreviewFigure = null;
            m_trackPreviewFigure = null;

            if (Is3DMode)
            {
                m_toolAdapter3d.RemoveAllFeedbackMarker();
            }
        }

        protected void ShowSpotPreview(Point targetPoint)
        {
            if (Is3DMode)
            {
                if (ViewerContext?.getStackViewModel() == null)
                    return;

                // In 3D the screen point is mapped into data space through the adapter; the marker
                // is created on first use and moved afterwards.
                var dp = m_toolAdapter3d.TransformToDataPosition(targetPoint);
                var p = dp.AsPoint3d();

                if (m_spotPreview3DMarker == null)
                {
                    m_spotPreview3DMarker = m_toolAdapter3d.AddPointFeedbackMarker(m_spotPreview3dMarkerType, p, m_model.SpotRegionRadius);
                }
                else
                {
                    m_spotPreview3DMarker.Position = p;
                }
                m_spotPreview3DMarker.Visibility = true;
            }
            else
            {
                // In 2D the point is aligned before the preview is created or moved, and the layer
                // is redrawn so the change is visible.
                Point p = AlignPoint(targetPoint);

                if (m_spotPreviewFigure == null)
                    AddSpotPreviewFigure(p);
                else
                {
                    m_spotPreviewFigure.Center = p;
                    m_spotPreviewFigure.Visible = true;
                }
                if (m_feedbackLayer != null)
                    m_feedbackLayer.update();
            }
        }

        /// <summary>
        /// Draws a line from the selected spot's center to the cursor, but only when a spot is
        /// selected and it belongs to a frame other than the current tick.
        /// </summary>
        protected void ShowTrackPreview(Point targetPoint)
        {
            Spot selectedSpot = m_model.SelectedSpot;
            if (selectedSpot == null)
                return;

            Point3DD c = selectedSpot.CenterPoint;

            StackViewModel svm = ViewerContext?.getStackViewModel();
            if (svm == null)
                return;

            if (selectedSpot.Frame == svm.getTick())
                return;

            if (Is3DMode)
            {
                var p1 = new calnera.browser.interop.Vector3((float)c.X, (float)c.Y, (float)c.Z);
                var dp2 = m_toolAdapter3d.TransformToDataPosition(targetPoint);
                var p2 = dp2.AsPoint3d();

                if (m_trackPreview3DMarker != null)
                {
                    // In 3D the line marker is removed and rebuilt on every move instead of being
                    // moved.
                    m_toolAdapter3d.RemoveFeedbackMarker(m_trackPreview3DMarker);
                }
                m_trackPreview3DMarker = m_toolAdapter3d.AddLineFeedbackMarker(p1, p2);
                m_trackPreview3DMarker.Visibility = true;
            }
            else
            {
                // The spot center is truncated to whole data pixels and then transformed into view
                // coordinates.
                Point p1 = TransformPointToView(new Point((int)c.X, (int)c.Y), true);
                Point p2 = AlignPoint(targetPoint);

                if (m_trackPreviewFigure == null)
                    AddTrackPreviewFigure(p1, p2);
                else
                    m_trackPreviewFigure.P2 = p2;

                Rectangle rc = svm.getViewBounds();
                // Moving the view rectangle to the origin makes the test run in view coordinates;
                // view bounds (50,20,800,600) accept points from (0,0) up to (800,600).
                rc.Location = Point.Empty;
                m_trackPreviewFigure.Visible = rc.Contains(p2);


                if (m_feedbackLayer != null)
                    m_feedbackLayer.update();
            }
        }

        protected override void OnSelectModeChanged(bool selectModeEnabled)
        {
            base.OnSelectModeChanged(selectModeEnabled);

            if (selectModeEnabled)
            {
                HidePreviewFigures();
            }
        }

        /// <summary>
        /// Hides the previews without removing them, so the next Show call makes them visible again
        /// at the new position.
        /// </summary>
        private void HidePreviewFigures()
        {
            if (Is3DMode)
            {
                if (m_trackPreview3DMarker != null)
                {
                    m_trackPreview3DMarker.Visibility = false;
                }
                if (m_spotPreview3DMarker != null)
                {
                    m_spotPreview3DMarker.Visibility = false;
                }
            }
            else
            {
                if (m_trackPreviewFigure != null)
                    m_trackPreviewFigure.Visible = false;
                if (m_spotPreviewFigure != null)
                    m_spotPreviewFigure.Visible = false;
                if (m_feedbackLayer != null)
                    m_feedbackLayer.update();
            }
        }

        /// <summary>
        /// The matching fields are set to null, so later code creates new markers instead of using
        /// ones already removed.
        /// </summary>
        private void OnFeedbackMarker3dRemoved(calnera.browser.IToolAdapter3d sender, calnera.browser.interop.FeedbackMarkerEventArgs e)
        {
            // track 3d markers in case they are removed by user interaction
            if (e.Markers.Contains(m_selectedSpot3DMarker))
                m_selectedSpot3DMarker = null;
            if (e.Markers.Contains(m_trackPreview3DMarker))
                m_trackPreview3DMarker = null;
            if (e.Markers.Contains(m_spotPreview3DMarker))
                m_spotPreview3DMarker = null;
        }

        /// <summary>
        /// A middle press hides the previews; for other buttons Shift decides whether the base
        /// selection tool handles the press. Creation itself happens on mouse up.
        /// </summary>
        protected override void OnMouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Middle)
            {
                HidePreviewFigures();
            }
            else
            {
                SelectMode = ShiftKeyPressed;
                if (SelectMode)
                {
                    base.OnMouseDown(sender, e);
                    return;
                }
            }
        }

        protected override void OnMouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Middle)
            {
                // On middle release the previews return at the release point.
                ShowSpotPreview(e.Location);
                ShowTrackPreview(e.Location);
            }
            else if (SelectMode)
            {
                base.OnMouseUp(sender, e);
                return;
            }
            else if (e.Button == MouseButtons.Left)
            {
                // In 3D the raw screen point is passed because CreateNewSpotAt maps it through the
                // 3D adapter; in 2D it is aligned first.
                CreateNewSpotAt(Is3DMode? e.Location : AlignPoint(e.Location));
            }
            else
            {
                // Any button other than left or middle cancels the current edit.
                Cancel();
            }
        }

        /// <summary>
        /// The radius can be changed only while a 3D spot preview exists, Alt is held and the mode
        /// is not Marker.
        /// </summary>
        protected override void OnMouseWheel(object sender, MouseEventArgs e)
        {
            if (m_spotPreview3DMarker == null)
                return;

            if (!AltKeyPressed)
                return;

            if (m_model.SpotMode == SpotMode.Marker)
                return;

            // Each wheel notch of 120 moves the radius by 10% of its current value, at least 1; at
            // radius 30 one notch is 3, and at radius 5 it is 0.5, raised to 1.
            int step = (int)Math.Round(Math.Max(Math.Abs(e.Delta) / 120.0f * m_model.SpotRegionRadius * 0.1f, 1.0f));
            int delta = Math.Sign(e.Delta) * step;
            // The result is clamped to between a fifth and four times the default; a default of 30
            // allows values from 6 to 120.
            m_model.SpotRegionRadius = Math.Max(m_model.SpotRegionDefaultRadius / 5, Math.Min(m_model.SpotRegionDefaultRadius * 4, m_model.SpotRegionRadius + delta));
        }

        protected override void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Middle)
            {
                HidePreviewFigures();
            }
            else
            {
                // Shift is checked on every move, so the tool switches into and out of selection
                // mode as the cursor moves.
                SelectMode = ShiftKeyPressed;
                if (SelectMode)
                {
                    base.OnMouseMove(sender, e);
                    return;
                }

                ShowSpotPreview(e.Location);
                ShowTrackPreview(e.Location);
            }
        }

        protected override void OnMouseLeave(object sender, EventArgs e)
        {
            HidePreviewFigures();
            base.OnMouseLeave(sender, e);
        }


        /// <summary>
        /// Shift is checked again on key events, so pressing or releasing it switches the mode
        /// without any mouse movement.
        /// </summary>
        protected override void OnKeyDown(object sender, KeyEventArgs e)
        {
            SelectMode = ShiftKeyPressed;

            if (e.KeyCode == Keys.Escape)
            {
                // Escape cancels and is marked handled before the base class sees the key.
                Cancel();
                e.Handled = true;
            }
            base.OnKeyDown(sender, e);
        }

        protected override void OnKeyUp(object sender, KeyEventArgs e)
        {
            SelectMode = ShiftKeyPressed;
        }

        private void StartNewEditOperation()
        {
            // Only one edit operation exists at a time; an earlier one is cancelled before a new
            // one is opened.
            if (m_currentEditOperation != null)
                CancelCurrentEditOperation();

            m_currentEditOperation = new TrackEditOperation(ViewerContext?.getStackViewModel(), getFilterTags());
        }

        private void CancelCurrentEditOperation()
        {
            if (m_currentEditOperation == null)
                return;

            // Running object creation jobs are cancelled first, so a magic wand result cannot
            // arrive for an operation that has already been dropped.
            Browser.JobManager.cancelFamily(ObjectCreationJob.Family);
            m_currentEditOperation.Cancel();
            m_currentEditOperation = null;
        }

        /// <summary>
        /// Returns false when there is no operation or the commit fails; the field is cleared in
        /// every case, so a later CancelCurrentEditOperation does nothing.
        /// </summary>
        private bool FinishCurrentEditOperation(string description)
        {
            try
            {
                return m_currentEditOperation != null && m_currentEditOperation.CommitOperation(description);
            }
            finally
            {
                m_currentEditOperation = null;
            }
        }

        private void CreateNewSpotAt(Point targetPoint)
        {
            // A click is ignored while an earlier operation, such as a running magic wand job, is
            // still pending.
            if (m_currentEditOperation != null)
                return;

            StackViewModel svm = ViewerContext?.getStackViewModel();
            if (svm == null)
                return;

            int frame;
            Point3D p;

            if (Is3DMode)
            {
                var dp = m_toolAdapter3d.TransformToDataPosition(targetPoint);
                // Points that map outside the data are rejected in both modes before any operation
                // is opened.
                if (dp.IsInvalid)
                    return;

                p = new Point3D(dp.X, dp.Y, dp.Plane);
                frame = dp.Frame;
            }
            else
            {
                var dlocation = svm.TransformViewerLocation(targetPoint);
                if (dlocation.IsInvalid)
                    return;

                frame = (int)dlocation.Tick;
                var pt = dlocation.Bounds;
                p = new Point3D(pt.X, pt.Y, (int)dlocation.Plane);
            }

            // ignore double clicks on same spot
            if (m_model.SelectedSpot != null &&
                m_model.SelectedSpot.Frame == frame)
                return;

            StartNewEditOperation();

            // For Sphere and Marker the operation is opened and finished inside this call; for
            // MagicWand it stays open until OnMagicWandJobFinished.
            using (new BlockEvents(this))
            {
                switch (m_model.SpotMode)
                {
                    case SpotMode.Sphere:
                        {
                            int radius = m_model.NewSphereRadius;
                            Spot newSpot = m_currentEditOperation.CreateSphereAsNewSpot(frame, p, radius);
                            OnSpotCreated(newSpot, m_model.SpotMode);
                            break;
                        }

                    case SpotMode.MagicWand:
                        RunMagicWandJob(frame, p);
                        break;

                    // Marker and any other mode create a marker spot at the point.
                    default:
                        {
                            Spot newSpot = m_currentEditOperation.CreateMarkerAsNewSpot(frame, p, null);
                            OnSpotCreated(newSpot, m_model.SpotMode);
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// The finally block cancels whatever was not committed, so every call ends with no pending
        /// operation.
        /// </summary>
        private void OnSpotCreated(Spot newSpot, SpotMode mode)
        {
            try
            {
                if (m_currentEditOperation == null)
                    return;
                if (newSpot == null)
                    return;

                // Determine whether we need to update the center based on the full calculated shape
                bool updateCenters = false;
                // CenterOfIntensity recomputes centers only for magic-wand spots, and
                // CenterOfGeometry recomputes them for every mode except Marker.
                switch (m_model.CenterType)
                {
                    case TrackCenterType.CenterOfIntensity:
                        if (mode == SpotMode.MagicWand)
                            updateCenters = true;
                        break;
                    case TrackCenterType.CenterOfGeometry:
                        if (mode != SpotMode.Marker)
                            updateCenters = true;
                        break;
                }

                if (updateCenters)
                {
                    var svm = m_model.ToolInstance.getViewerContext()?.getStackViewModel();
                    if (svm != null)
                    {
                        calnera.objecttrackeditor.util.TrackSpotCenterCalculationJob.UpdateSpotCenters(svm.getDocument(), svm.getScope(), svm.ObjectSettings.UseAnalysis,
                            m_model.CenterType, m_model.CenterChannel, new[] { newSpot }, true);
                    }
                }

                // With neither a track nor a spot selected, the spot is created on its own; with
                // only a spot selected, the two spots form a new track.
                if (m_model.SelectedTrack == null && m_model.SelectedSpot == null)
                {
                    // new spot without track
                    m_model.AddSpot(newSpot);

                    // select new spot
                    m_model.SelectedSpot = newSpot;

                    FinishCurrentEditOperation("Create new spot");
                }
                else if (m_model.SelectedTrack == null && m_model.SelectedSpot != null)
                {
                    // create new spot and track as a new segment
                    m_model.AddSpot(newSpot);
                    var newTrack = m_currentEditOperation.CreateNewTrack(m_model.SelectedSpot, newSpot);

                    // assign new track
                    m_model.SelectedTrack = newTrack;

                    // select new spot
                    m_model.SelectedSpot = newSpot;

                    FinishCurrentEditOperation("Create new track");
                }
                else if (m_model.SelectedTrack != null && m_model.SelectedSpot != null)
                {
                    //  add new spot to selected track after the last spot and ...
                    m_model.AddSpot(newSpot);
                    m_currentEditOperation.AppendTrack(m_model.SelectedTrack, m_model.SelectedSpot, newSpot);

                    // select new spot
                    m_model.SelectedSpot = newSpot;

                    FinishCurrentEditOperation("Add new spot to the track");
                }

                // The view selection is set to the new spot in every case that passes the null
                // checks above.
                StackViewModel svm2 = ViewerContext?.getStackViewModel();
                if (svm2 != null)
                    svm2.getViewSelection().Set(newSpot.Id);
            }
            finally
            {
                CancelCurrentEditOperation();
            }
        }

        /// <summary>
        /// Drops the pending edit and its jobs after the base cancel, then clears every 3D marker.
        /// </summary>
        internal override void Cancel()
        {
            base.Cancel();
            CancelCurrentEditOperation();

            if (Is3DMode)
            {
                m_toolAdapter3d.RemoveAllFeedbackMarker();
            }
        }

        protected override void OnSpotSelected(Spot selectedSpot)
        {
            StackViewModel svm = ViewerContext?.getStackViewModel();
            if (svm == null)
                return;

            int selectedFrame = (int)svm.getTick();
            int currentPlane = (int)svm.getPlane();

            if (selectedSpot != null)
            {
                // With AutoAdvance on, selecting a spot in the current frame moves to the next
                // frame, because CreateNewSpotAt ignores clicks in the selected spot's frame.
                if (m_model.AutoAdvance && selectedSpot.Frame == selectedFrame)
                {
                    if (calnera.browser.commands.StackViewModelCommands.SetFrame(ViewerContext, selectedFrame + 1))
                        selectedFrame = (int)svm.getTick();
                }

                if (!Is3DMode)
                {
                    ObjectBounds bounds = LoadObjectBounds(selectedSpot.Id);
                    // In 2D the viewer jumps to the middle plane of the spot's bounds; Z1=4 and
                    // Z2=9 give plane 6 in integer division.
                    int midPlane = (bounds.Z1 + bounds.Z2) / 2;
                    if (currentPlane != midPlane)
                    {
                        if (calnera.browser.commands.StackViewModelCommands.SetPlane(ViewerContext, midPlane))
                            currentPlane = (int)svm.getPlane();
                    }
                }

                if (Is3DMode)
                {
                    // add visual marker at center points
                    calnera.browser.interop.Vector3 pos = new calnera.browser.interop.Vector3((float)selectedSpot.CenterPoint.X, (float)selectedSpot.CenterPoint.Y, (float)selectedSpot.CenterPoint.Z);

                    // update visual marker
                    if (m_selectedSpot3DMarker != null)
                    {
                        // Any earlier selection marker is removed before the new one is added, so
                        // only one is shown.
                        m_toolAdapter3d.RemoveFeedbackMarker(m_selectedSpot3DMarker);
                    }

                    // Marker mode shows a sphere of NewSphereRadius; the other modes show a marker
                    // bound to the spot's object id.
                    if (m_model.SpotMode == SpotMode.Marker)
                    {
                        m_selectedSpot3DMarker = m_toolAdapter3d.AddPointFeedbackMarker(calnera.browser.interop.MarkerType.Sphere, pos, m_model.NewSphereRadius);
                    }
                    else
                    {
                        var objref = new calnera.browser.interop.ObjectRef()
                        {
                            ObjectId = selectedSpot.Id,
                            Position = pos,
                            Size = new browser.interop.Vector3(m_model.NewSphereRadius)
                        };
                        m_selectedSpot3DMarker = m_toolAdapter3d.AddObjectFeedbackMarker(objref);
                    }
                    m_selectedSpot3DMarker.Visibility = true;
                }
            }

            // The base class is called last, also when selectedSpot is null.
            base.OnSpotSelected(selectedSpot);
        }

        /// <summary>
        /// If the viewer, the scope or any visible channel is missing, the operation opened by
        /// CreateNewSpotAt is cancelled here.
        /// </summary>
        private void RunMagicWandJob(int frame, Point3D p)
        {
            StackViewModel svm = ViewerContext?.getStackViewModel();
            if (svm == null)
            {
                CancelCurrentEditOperation();
                return;
            }

            IImage5D scope = svm.getScope();
            if (scope == null)
            {
                CancelCurrentEditOperation();
                return;
            }

            bool is3d = (scope.GetSizeZ(frame) > 1);

            // Pixel sizes are divided by the smallest one, so the region radius is counted in the
            // finest pixel unit; Z takes part only when the frame has more than one plane.
            double minPixelSize = Math.Min(scope.PixelSize.X, scope.PixelSize.Y);
            if (is3d) minPixelSize = Math.Min(minPixelSize, scope.PixelSize.Z);
            double scaleXY = scope.PixelSize.X / minPixelSize;
            double scaleY = scope.PixelSize.Y / minPixelSize;
            double scaleZ = scope.PixelSize.Z / minPixelSize;

            // The radius becomes a per-axis pixel offset; pixel sizes 0.2, 0.2 and 1.0 with radius
            // 30 give offsets 30, 30 and 6.
            int offsetX = (int)(m_model.SpotRegionRadius / scaleXY);
            int offsetY = (int)(m_model.SpotRegionRadius / scaleY);
            int offsetZ = (int)(m_model.SpotRegionRadius / scaleZ);

            Rectangle rc = new Rectangle(p.X, p.Y, 0, 0);
            // Inflating a zero-size rectangle at the point gives a box centered on it, for example
            // (p.X-30, p.Y-30, 60, 60).
            rc.Inflate(offsetX, offsetY);

            if (svm.getVisibleChannels().Length == 0)
            {
                CancelCurrentEditOperation();
                return;
            }

            SetToolCursor(Cursors.WaitCursor);

            // The tolerance is a quarter of the largest channel range among visible channels; a
            // RangeMax of 4095 gives 1023.75.
            double toleranceThreshold = svm.getVisibleChannels().Max(c => scope.GetChannelSettings((int)c).RangeMax) / 4.0;

            // sort channels to avoid deadlocks caused by random order when locking objects!!!
            SortedSet<uint> visibleChannels = new SortedSet<uint>(svm.getVisibleChannels());

            Dictionary<uint, float> minimums = new Dictionary<uint, float>(visibleChannels.Count);
            // Every visible channel gets a minimum of 0.
            foreach (uint channel in visibleChannels)
                minimums.Add(channel, 0);

            ViewModelInfo vmi = new ViewModelInfo
            {
                Minimums = minimums,
                CurrentView = rc,
                Document = ViewerContext.getDocument(),

                Frame = frame,
                Location = rc.Center(),
                Plane = (int)p.Z,
                FirstPlane = (is3d ? Math.Max(0, p.Z - offsetZ) : p.Z),
                LastPlane = (is3d ? Math.Min(scope.Bounds.SizeZ - 1, p.Z + offsetZ) : p.Z),
                ScopeView = scope.Bounds.Bounds2D,
                ToleranceThreshold = toleranceThreshold,
                ZoomFactorX = 1.0,
                ZoomFactorY = 1.0,
                Is3D = is3d,
                UseHoles = false,
                ThresholdLimits = AbstractSpotCreationTool.ThresholdLimit.ShowUpperAndLowerLimit,
                Zoom = 1.0
            };

            var job = new ObjectCreationJob(scope, vmi, svm.getDocument());
            job.JobFinished += OnMagicWandJobFinished;
            job.Name = "Define spot with Magic Wand";
            // Earlier object creation jobs are cancelled before scheduling, so only the latest
            // magic wand job runs.
            Browser.JobManager.cancelFamily(ObjectCreationJob.Family);
            Browser.JobManager.schedule(job);
        }

        private void OnMagicWandJobFinished(calnera.browser.jobs.Job job)
        {
            // The whole result is handled inside BrowserUI.RunAsync, and the wait cursor is always
            // reset there.
            BrowserUI.RunAsync(() =>
            {
                SetDefaultToolCursor();
                // If the operation was cancelled meanwhile, the job result is ignored.
                if (m_currentEditOperation != null)
                {
                    ObjectCreationJob ocj = (ObjectCreationJob)job;
                    if (job.Result == calnera.browser.jobs.JobResult.Finished)
                    {
                        // create spot
                        int time = ocj.getTargetFrame();
                        List<Geometry> geometryList = ocj.getPolylineList();

                        using (new BlockEvents(this))
                        {
                            // The spot is built from the job's polylines at the job's target
                            // frame; any result other than Finished cancels the operation.
                            Spot newSpot = m_currentEditOperation.CreateNewSpotWithGeometry(time, geometryList, null);
                            OnSpotCreated(newSpot, SpotMode.MagicWand);
                        }
                    }
                    else
                    {
                        CancelCurrentEditOperation();
                    }
                }
            });
        }
    }


}
