/*
 * Turns mouse and keyboard input into camera navigation. Each press goes to one of four
 * sub-interactors: trackball rotation, panning, zoom or first-person flight. The choice comes from
 * the current InteractionProfile, the pressed button and alt mode. m_downedButton records the one
 * button being tracked. Down, move, up and disengage test the profile in the same order, so they
 * all reach the sub-interactor that started the gesture. Keyboard shortcuts cover H (temporary
 * pull-back), Ctrl+C and Ctrl+V (clipboard), and L (toggle level-of-detail loading). Zoom gestures
 * and the wheel then update the center of rotation, and most events refresh the cursor.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using calnera.browser;
using calnera.eve;
using calnera.eve.Interaction;
using calnera.eve.model;
using calnera.eve.Rendering.SceneObjects;
using calnera.eveviewer.actions;
using calnera.eveviewer.Services;
using calnera.eveviewer.tools;
using calnera.eveviewer.viewer;

using SharpDX;

using Point = System.Drawing.Point;
using Vector3 = SharpDX.Vector3;

namespace calnera.eveviewer.tools
{
    internal class ExtendedTransformationInteractor : ToolInteractorBase, Interactor
    {
        /// <summary>
        /// When true, UpdateCursor resets the override cursor only on mouse up, so it does not keep
        /// clearing a cursor set by the owning tool.
        /// </summary>
        private readonly bool m_asSecondary;
        private readonly TrackballInteractor m_rotationInteractor;
        private readonly ZoomInteractor m_zoomInteractor;
        private readonly PanningInteractor m_panningInteractor;
        private readonly FPSInteractor m_fpsInteractor;
        private InteractionProfile m_currentInteractionProfile;
        /// <summary>
        /// None means no press is being tracked. Only the first pressed button is recorded until
        /// its release.
        /// </summary>
        private MouseButtons m_downedButton = MouseButtons.None;
        private Point m_mouseDownLocation;
        private bool m_clickMove;
        /// <summary>
        /// Volatile because the background animation loop reads it while the UI thread clears it
        /// when H is released.
        /// </summary>
        private volatile bool m_overviewMode = false;
        /// <summary>
        /// Alt mode is captured at press time, so a whole gesture keeps rotating even if Alt is
        /// released mid-drag.
        /// </summary>
        private bool m_altMode = false;
        /// <summary>
        /// Sum of the drag offsets seen during a zoom drag. Its sign decides how the center of
        /// rotation is updated on release.
        /// </summary>
        private float m_operationZoomDelta;

        /// <summary>
        /// Other code can only assign the profile. Reads go through the private getter.
        /// </summary>
        public InteractionProfile CurrentButtonMapping { private get { return m_currentInteractionProfile; } set { m_currentInteractionProfile = value; } }

        public bool IsInteracting => m_downedButton != MouseButtons.None;

        public ExtendedTransformationInteractor(EveViewerModel viewModel, bool asSecondary) : base(viewModel, null)
        {
            m_asSecondary = asSecondary;
            m_rotationInteractor = new TrackballInteractor(m_viewerModel.EveCore);
            m_zoomInteractor = new ZoomInteractor(m_viewerModel.EveCore);
            m_panningInteractor = new PanningInteractor(m_viewerModel.EveCore);
            m_fpsInteractor = new FPSInteractor(m_viewerModel.EveCore);
            m_currentInteractionProfile = InteractionProfile.Rotation;
            // Wheel zoom keeps the center of rotation fixed inside ZoomInteractor, because
            // handleMouseWheel updates it itself through UpdateCenterOfRotation.
            m_zoomInteractor.UpdateCorOnWheelZoom = false;
        }

        public bool UsesFlythroughInteractor
        {
            get
            {
                // The explicit None checks matter because HasFlag(None) is true for any value.
                // Without them, the idle state would count as flythrough.
                return m_currentInteractionProfile.FlythroughButtons != MouseButtons.None && m_downedButton != MouseButtons.None && m_currentInteractionProfile.FlythroughButtons.HasFlag(this.m_downedButton);
            }
        }

        public Interactor PrimaryInteractor
        {
            get
            {
                // Keys go to the FPS interactor only while a flythrough button is held; otherwise
                // they go to the trackball.
                if (UsesFlythroughInteractor)
                {
                    return m_fpsInteractor;
                }
                return m_rotationInteractor;
            }
        }

        public void handleKeyDown(Keys key)
        {
            PrimaryInteractor.handleKeyDown(key);

            // The pull-back starts only once per H press, because auto-repeat key downs find
            // m_overviewMode already set. Level-of-detail loading is suspended until H is
            // released.
            if (key == Keys.H && !m_overviewMode)
            {
                this.m_overviewMode = true;
                this.m_viewerModel.InternalModel.RenderSettings.SuspendLoDLoadingUpdates = true;
                this.runOverviewAnimation();
            }

            if (key == Keys.C && Control.ModifierKeys.HasFlag(Keys.Control))
            {
                // If the surface-selection action is enabled, the single selected surface is
                // copied; otherwise the current view is copied.
                var res = new SurfaceSelectionAvailableActionEnabler().isEnabled(this.m_viewerModel.ViewerContext);
                if (!res)
                {
                    Utilities.CopyViewToClipboard(this.m_viewerModel);
                }
                else
                {
                    var surfId = this.m_viewerModel.getViewSelection().GetSingle();
                    Utilities.CopySurfaceToClipboard(this.m_viewerModel, surfId);
                }
            }

            if (key == Keys.V && Control.ModifierKeys.HasFlag(Keys.Control))
            {
                // Paste tries a surface first and falls back to loading a view only if that fails.
                if (Utilities.LoadSurfaceFromClipboard(this.m_viewerModel)) return;
                Utilities.LoadViewFromClipboard(this.m_viewerModel);
            }

            UpdateCursor();
        }
        public void handleKeyUp(Keys key)
        {
            PrimaryInteractor.handleKeyUp(key);

            // Clearing the flag is what ends the animation's first loop and starts the return
            // movement.
            if (key == Keys.H && this.m_overviewMode)
            {
                this.m_overviewMode = false;
                this.m_viewerModel.InternalModel.RenderSettings.SuspendLoDLoadingUpdates = false;
            }

            // L toggles level-of-detail loading only while LOD debug colors are on, then requests
            // a redraw.
            if (key == Keys.L && this.m_viewerModel.InternalModel.RenderSettings.DebugSettings.LODDebugColors)
            {
                this.m_viewerModel.InternalModel.RenderSettings.SuspendLoDLoadingUpdates = !this.m_viewerModel.InternalModel.RenderSettings.SuspendLoDLoadingUpdates;
                this.m_viewerModel.InternalModel.RaiseModelChanges(EveModelChanges.VisualAppearanceChange);
            }

            UpdateCursor();
        }

        private void runOverviewAnimation()
        {
            // Must be called from a thread that has a SynchronizationContext. Every camera change
            // is sent back to it and blocks the task until the UI thread has run it.
            var uiContext = System.Threading.SynchronizationContext.Current;
            var animationTask = new System.Threading.Tasks.Task(() =>
            {
                var current = EveTimer.Milliseconds;
                var offset = 0.0f;
                var maxOffset = 1.5f;
                var velo = 5.0f;

                // StartInteractiveOperation here is paired with EndInteractiveOperation after both
                // loops.
                uiContext.Send(_ => this.m_viewerModel.InternalModel.StartInteractiveOperation(), null);

                // While H is held, the camera backs off at 5 units per second until offset reaches
                // 1.5. The loop keeps polling after that until the flag clears. Example: 100 ms
                // elapsed gives 5 × 100 / 1000 = 0.5, so three such steps reach 1.5.
                while (this.m_overviewMode)
                {
                    var millis = EveTimer.Milliseconds;
                    var elapsed = millis - current;
                    current = millis;

                    if (offset < maxOffset)
                    {
                        var tMoveBack = velo * elapsed / 1000.0f;
                        offset += tMoveBack;
                        uiContext.Send(_ =>
                        {
                            this.m_viewerModel.RenderCamera.moveForward(-tMoveBack);
                            this.m_viewerModel.InternalModel.RaiseModelChanges(EveModelChanges.CameraPositionChange);
                        }, null);
                    }
                }

                // Moves the camera forward at the same speed until the accumulated offset is used
                // up. Math.Min stops the last step from overshooting: if 1.6 was backed off and
                // 0.6 is left, a 1.0 step moves only 0.6.
                while (offset > 0)
                {
                    var millis = EveTimer.Milliseconds;
                    var elapsed = millis - current;
                    current = millis;

                    var tMoveBack = velo * elapsed / 1000.0f;
                    uiContext.Send(_ =>
                    {
                        this.m_viewerModel.RenderCamera.moveForward(Math.Min(tMoveBack, offset));
                        this.m_viewerModel.InternalModel.RaiseModelChanges(EveModelChanges.CameraPositionChange);
                    }, null);
                    // Reduced by the full step after the clamped move, so offset can drop below
                    // zero, which ends the loop.
                    offset -= tMoveBack;
                }
                uiContext.Send(_ =>
                {
                    this.m_viewerModel.InternalModel.EndInteractiveOperation();
                    this.m_viewerModel.InternalModel.RaiseModelChanges(EveModelChanges.VisualAppearanceChange);
                }, null);
            });
            animationTask.Start();
        }

        protected override bool IsInAltMode()
        {
            // The base alt check counts only when the profile allows alternative mode.
            return base.IsInAltMode() && m_currentInteractionProfile.AllowAlternativeMode;
        }

        public void handleMouseDown(Point location, MouseButtons button)
        {
            // Extra buttons pressed during a gesture are ignored until the tracked button is
            // released.
            if (m_downedButton != MouseButtons.None) { return; }

            EveModel model = m_viewerModel.EveCore.Model;

            // A new press stops any ongoing momentum movement and closes its interactive operation
            // before the new gesture starts.
            if (model.RenderSettings.MomentumModeActive)
            {
                model.RenderSettings.resetMomentum();
                model.EndInteractiveOperation();
                model.RaiseModelChanges(EveModelChanges.VisualAppearanceChange);
            }

            m_downedButton = button;
            m_mouseDownLocation = location;
            m_operationZoomDelta = 0;
            m_clickMove = false;
            m_altMode = IsInAltMode();

            // Slice handles stay disabled for the whole gesture and are re-enabled in
            // handleMouseUp or disengage.
            SetSliceHandlesEnabled(false);

            // Each sub-interactor receives Left whatever the real button was, so the profile alone
            // decides which sub-interactor reacts.
            if (this.m_currentInteractionProfile.RotationButtons.HasFlag(m_downedButton) || m_altMode)
            {
                this.m_rotationInteractor.handleMouseDown(location, MouseButtons.Left);
            }
            else if (this.m_currentInteractionProfile.PanningButtons.HasFlag(m_downedButton))
            {
                this.m_panningInteractor.handleMouseDown(location, MouseButtons.Left);
            }
            else if (this.m_currentInteractionProfile.ZoomButtons.HasFlag(m_downedButton))
            {
                this.m_zoomInteractor.handleMouseDown(location, MouseButtons.Left);
            }
            else if (this.m_currentInteractionProfile.FlythroughButtons.HasFlag(m_downedButton))
            {
                // Ticks the timer for the fly through navigation once - otherwise the distance
                // is 0 and causes weird behaviour
                this.m_fpsInteractor.handleMouseDown(location, MouseButtons.Left);
                this.m_fpsInteractor.handleMouseUp(location, MouseButtons.Left);
            }

            UpdateCursor();
        }

        public void handleMouseUp(Point location, MouseButtons button)
        {
            // Runs before the button check, so releasing any button, tracked or not, re-enables
            // slice handles.
            SetSliceHandlesEnabled(true);

            // Releasing a button other than the tracked one leaves the gesture running.
            if (button != m_downedButton) { return; }

            if (m_currentInteractionProfile.RotationButtons.HasFlag(m_downedButton) || m_altMode)
            {
                this.m_rotationInteractor.handleMouseUp(location, MouseButtons.Left);
                m_altMode = false;
            }
            else if (m_currentInteractionProfile.PanningButtons.HasFlag(m_downedButton))
            {
                this.m_panningInteractor.handleMouseUp(location, MouseButtons.Left);
            }
            else if (m_currentInteractionProfile.ZoomButtons.HasFlag(m_downedButton))
            {
                this.m_zoomInteractor.handleMouseUp(location, MouseButtons.Left);
                // After a zoom drag, the center of rotation is updated from the press location,
                // using the accumulated drag as the zoom direction.
                UpdateCenterOfRotation(m_mouseDownLocation, m_operationZoomDelta);
            }
            else if (m_currentInteractionProfile.FlythroughButtons.HasFlag(m_downedButton))
            {
                // The release is also sent as a down then up pair, which ticks the flythrough
                // timer again the same way the press did.
                this.m_fpsInteractor.handleMouseDown(location, MouseButtons.Left);
                this.m_fpsInteractor.handleMouseUp(location, MouseButtons.Left);
            }

            m_downedButton = MouseButtons.None;

            UpdateCursor(true);
        }

        public void handleMouseDoubleClick(Point location, MouseButtons button)
        {
            // When no button is tracked, HasFlag(None) is true, so an idle double click always
            // reaches UpdateCenterOfRotation.
            if (m_currentInteractionProfile.RotationButtons.HasFlag(m_downedButton))
            {
                UpdateCenterOfRotation(location);
            }
        }

        public void handleMouseMove(Point newLoc)
        {
            // The offset is measured from the press location, not the last move. Down at (100,100)
            // with moves to (100,90) and (100,80) gives delta.Y 10 then 20, so a zoom drag adds up
            // to 30.
            Point delta = new Point(m_mouseDownLocation.X - newLoc.X, m_mouseDownLocation.Y - newLoc.Y);

            // A drag counts once either axis moves more than 4 pixels. UpdateCursor needs this
            // before it shows the rotation cursor for a left-button rotation.
            if (m_downedButton != MouseButtons.None && System.Math.Max(System.Math.Abs(delta.X), System.Math.Abs(delta.Y)) > 4)
            {
                m_clickMove = true;
            }

            // With no button tracked, HasFlag(None) is true, so hover moves also reach the
            // trackball interactor.
            if (m_currentInteractionProfile.RotationButtons.HasFlag(m_downedButton) || m_altMode)
            {
                m_rotationInteractor.handleMouseMove(newLoc);
            }
            else if (m_currentInteractionProfile.PanningButtons.HasFlag(m_downedButton))
            {
                this.m_panningInteractor.handleMouseMove(newLoc);
            }
            else if (m_currentInteractionProfile.ZoomButtons.HasFlag(m_downedButton))
            {
                this.m_operationZoomDelta += delta.X + delta.Y;
                this.m_zoomInteractor.handleMouseMove(newLoc);
            }
            else if (m_currentInteractionProfile.FlythroughButtons.HasFlag(m_downedButton))
            {
                this.m_fpsInteractor.handleMouseMove(newLoc);
            }

            UpdateCursor();
        }

        public void handleMouseWheel(float delta, Point location)
        {
            // The wheel drives the FPS interactor only while a flythrough button is held.
            // Otherwise it is ignored during any press and while Alt is down.
            if (this.UsesFlythroughInteractor)
            {
                m_fpsInteractor.handleMouseWheel(delta, location);
            }
            else
            {
                if (m_downedButton != MouseButtons.None) { return; }
                if (Control.ModifierKeys.HasFlag(Keys.Alt)) { return; }

                m_zoomInteractor.handleMouseWheel(delta, location);
                // The wheel delta's sign serves as the zoom direction for choosing the new center
                // of rotation.
                UpdateCenterOfRotation(location, delta);
            }
        }

        public void disengage(bool rerender)
        {
            // Captured before the reset below, so a redraw is requested only if a gesture was
            // actually cut off.
            bool wereInteracting = m_downedButton != MouseButtons.None;
            SetSliceHandlesEnabled(true);

            // Uses the same branch order as the press handler, so the sub-interactor that started
            // the gesture is the one disengaged.
            if (m_currentInteractionProfile.RotationButtons.HasFlag(m_downedButton) || m_altMode)
            {
                m_rotationInteractor.disengage(rerender);
            }
            else if (m_currentInteractionProfile.PanningButtons.HasFlag(m_downedButton))
            {
                m_panningInteractor.disengage(rerender);
            }
            else if (m_currentInteractionProfile.ZoomButtons.HasFlag(m_downedButton))
            {
                m_zoomInteractor.disengage(rerender);
            }
            else if (m_currentInteractionProfile.FlythroughButtons.HasFlag(m_downedButton))
            {
                m_fpsInteractor.disengage(rerender);
            }

            m_downedButton = MouseButtons.None;
            m_altMode = false;

            if (wereInteracting)
            {
                m_viewerModel.InternalModel.RaiseModelChanges(EveModelChanges.VisualAppearanceChange);
            }
        }

        public void UpdateCursor(bool mouseUp = false)
        {
            bool altmode = IsInAltMode();

            //Set cursor for rotation.
            if ((m_downedButton == MouseButtons.Left && m_clickMove && m_currentInteractionProfile.RotationButtons.HasFlag(m_downedButton)) ||
                m_downedButton == MouseButtons.Right || altmode)
            {
                System.Windows.Forms.Cursor rcursor;

                // An axis lock on the trackball picks the cursor for that axis. Any other lock
                // value falls back to the free-rotation cursor.
                if (m_rotationInteractor.LockToAxis.HasValue)
                {
                    switch (m_rotationInteractor.LockToAxis.Value)
                    {
                        case OrientationCrossAxis.X:
                            rcursor = RotationInteractorTool.RotateXCursor;
                            break;
                        case OrientationCrossAxis.Y:
                            rcursor = RotationInteractorTool.RotateYCursor;
                            break;
                        case OrientationCrossAxis.Z:
                            rcursor = RotationInteractorTool.RotateZCursor;
                            break;
                        default:
                            rcursor = RotationInteractorTool.RotateFreeCursor;
                            break;
                    }
                }
                else
                {
                    rcursor = RotationInteractorTool.RotateFreeCursor;
                }
                SetToolOverrideCursor(rcursor);
            }
            //Set cursor for panning.
            else if (m_downedButton == MouseButtons.Left && this.m_currentInteractionProfile.PanningButtons.HasFlag(m_downedButton) || m_downedButton == MouseButtons.Middle)
            {
                SetToolOverrideCursor(PanningInteractorTool.PanActiveCursor);
            }
            else if (UpdateCursorForSliceHandleInteraction())
            {
                return; //Set cursor for slice handle interaction
            }
            else
            {
                // A secondary instance leaves the override cursor in place unless this call comes
                // from a mouse up.
                if (mouseUp || !m_asSecondary)
                {
                    ResetToolOverrideCursor();
                }
            }
        }

        public override void SetParent(Tool tool)
        {
            base.SetParent(tool);
        }

        /// <summary>
        /// With zoom-to-cursor off, the center is reset. Otherwise it moves to the
        /// maximum-intensity point under the cursor, and stays unchanged if there is no such point.
        /// </summary>
        public void UpdateCenterOfRotation(Point location)
        {
            var activeModel = m_viewerModel.GetAdapter<RenderSettingsModel>();
            var renderService = m_viewerModel.GetService<RenderService>();

            if (!activeModel.IsZoomToCursorActive)
            {
                renderService.ResetCenterOfRotation();
                return;
            }

            Vector3? positionUnderMouse = m_viewerModel.StackLocationProvider.GetFocusPoint(location, ImageDataLocationStrategy.MaximumIntensity);

            if (!positionUnderMouse.HasValue) { return; }

            renderService.SetCenterOfRotation(positionUnderMouse.Value);
        }

        /// <summary>
        /// Zooming out while the whole dataset fits resets the center. Zooming in over data while
        /// it does not fit moves the center to the point under the cursor. Anything else only
        /// refreshes the marker; for example, a zero delta or zooming in over empty space.
        /// </summary>
        public void UpdateCenterOfRotation(Point location, float zoomDelta)
        {
            var activeModel = m_viewerModel.GetAdapter<RenderSettingsModel>();
            var renderService = m_viewerModel.GetService<RenderService>();

            if (!activeModel.IsZoomToCursorActive)
            {
                renderService.ResetCenterOfRotation();
                return;
            }

            Vector3? positionUnderMouse = m_viewerModel.StackLocationProvider.GetFocusPoint(location, ImageDataLocationStrategy.MaximumIntensity);
            var isFullDataVisible = IsFullDataSetVisible();

            if (zoomDelta < 0 && isFullDataVisible)
            {
                renderService.ResetCenterOfRotation();
            }
            else if (zoomDelta > 0 && positionUnderMouse.HasValue && !isFullDataVisible)
            {
                renderService.SetCenterOfRotation(positionUnderMouse.Value);
            }
            else
            {
                renderService.UpdateCorMaker();
            }
        }

        /// <summary>
        /// Returns true when there is no scope, or when the scope box projected into view is below
        /// 1 on both axes. The box is built from the scope sizes with its origin at the scope's X
        /// and Y.
        /// </summary>
        private bool IsFullDataSetVisible()
        {
            var scope = m_viewerModel.getScope();
            if (scope == null)
            {
                return true;
            }

            var bounds = scope.Bounds;

            var boundingBox = new calnera.objectstore.ObjectBounds(0, bounds.SizeX, 0, bounds.SizeY, 0, bounds.SizeZ, 0, 0);

            var size = Utilities.CalculateProjectedBoundingBoxSize(m_viewerModel, boundingBox, new Vector3(bounds.X, bounds.Y, 0f));
            var max = Math.Max(size.X, size.Y);

            return max < 1;
        }

        public override void SliceInteraction(SliceInteractionEventType eventType, DataSlice slice, int sliceID, System.Drawing.Point mouseLocation)
        {
            // Adding a slice counts as a mouse up, so a secondary instance may reset the cursor.
            // Other changes refresh it normally.
            if (eventType == SliceInteractionEventType.AddSlice)
            {
                UpdateCursor(true);
            }
            else if (eventType == SliceInteractionEventType.Changed)
            {
                UpdateCursor();
            }
        }

        /// <summary>
        /// Non-slice activity is reported exactly while a button is being tracked.
        /// </summary>
        public override bool HasActiveNonSliceInteraction => IsInteracting;
    }
}
