using System;
using System.Collections.Generic;
using System.Threading;
using calnera.browser.util;
using calnera.eve;
using calnera.eve.Overlays;
using calnera.eveviewer.Properties;
using EveCore3.Desktop;
using SharpDX;
using Color = SharpDX.Color;
using Rectangle = SharpDX.Rectangle;
using Forms = System.Windows.Forms;
using Drawing = System.Drawing;
using Wpf = System.Windows;
using BrowserControls;
using calnera.eve.model;
using calnera.browser.tools;
using System.ComponentModel;
using calnera.eveviewer.tools.Interactors.Selection;
using System.Linq;
using calnera.eveviewer.tools.Interactors;
using calnera.browser;
using calnera.objectstore.commands;
using calnera.eveviewer.actions;
using calnera.browser.commands;

namespace calnera.eveviewer.tools
{
    /// <summary>
    /// Selection tool interactor for 3.0.
    /// </summary>
    /// <remarks>The original SelectionInteractor overrode many methods of the ToolInteractor, throwing exceptions 
    /// that prevented other important logic in the base class from being executed.
    /// Here instead we spin off a separate transform interactor and only delegate to it when 
    /// the alt key modifier should be held. This should ensure that the ToolInteractor behavior for everything else 
    /// is still valid and will respond to user input correctly.</remarks>
    internal class ExtendedSelectionInteractor : ExtendedToolInteractor, INotifyPropertyChanged
    {
        /// <summary>
        /// Geo ID of the last clip plane in the range of ids used by clip planes
        /// </summary>
        private const int LastClipPlaneID = 3;
        /// <summary>
        /// Geo ID of the last clipping geometry
        /// </summary>
        /// <remarks>ID's larger than this are assigned to the menu items (and picked here)</remarks>
        private const int LastClippingGeometryID = 12;
        /// <summary>
        /// Collection of colors (51,153,255,255), (0,99,198,72)
        /// </summary>
        private static readonly Color
            strokeColor = new Color(51, 153, 255, 255),
            fillColor = new Color(0, 99, 198, 72);
        /// <summary>
        /// Search radius around a point when picking
        /// </summary>
        private const int PickSearchRadius = 5;
        private bool m_supportsAltMode;

        /// <summary>
        /// Gets whether we are currently selecting an element
        /// </summary>
        public bool IsSelecting
        {
            get => isSelecting;
            private set
            {
                isSelecting = value;
                // Live accumulation is paused for the whole selection gesture and resumed when
                // IsSelecting goes false, so every assignment must go through this setter.
                m_viewerModel.InternalModel.RenderSettings.PauseLiveAccumulation = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelecting)));
            }
        }

        /// <summary>
        /// PropertyChanged event, required for INotifyPropertyChanged
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The viewer's selection interactor: navigates with the selection profile's buttons; the alternative
        /// (axis lock) mode is on where that profile allows it.
        /// </summary>
        public ExtendedSelectionInteractor(EveViewerModel viewerModel) : base(viewerModel, null, InteractionProfile.Selection)
        {
            m_supportsAltMode = InteractionProfile.Selection.AllowAlternativeMode;
        }

        /// <summary>
        /// Override of SetParent that unlinks tool state updates from UI Contribution's Enabler state updates if tool parent was already set
        /// </summary>
        /// <param name="tool">the Tool this interactor is parenting under</param>
        public override void SetParent(calnera.browser.Tool tool)
        {
            // The handler is detached from the old tool's enabler before reparenting, so that
            // repeated SetParent calls do not stack handlers or keep listening to an inactive
            // tool.
            var previousParent = m_parent;
            if (previousParent != null)
                previousParent.Enabler.PropertyChanged -= Enabler_PropertyChanged;

            base.SetParent(tool);

            var newParent = m_parent;
            if (newParent != null)
                newParent.Enabler.PropertyChanged += Enabler_PropertyChanged;
        }

        /// <summary>
        /// Checks if the current modifiers call in, that changes the brush radius are pressed
        /// </summary>
        private bool BrushSizeModifierPressed => ModifierKeys.IsKeyPressed(ModifierKeys.BrushSize);

        /// <summary>
        /// Takes in a model that describes the interaction mode of the selection tool
        /// </summary>
        /// <param name="selectionModeModel">model describing the desired interaction mode</param>
        internal void SetModeModel(SelectionToolModel selectionModeModel)
        {
            this.selectionToolModel = selectionModeModel;

            // Each call adds one more handler, so a model set more than once raises handlers more
            // than once.
            selectionToolModel.PropertyChanged += SelectionToolModel_PropertyChanged;
        }

        /// <summary>
        /// Disengages the interactor
        /// </summary>
        /// <param name="rerender">iff true, triggers a model updated event that re-renders the panel</param>
        /// <remarks>This method should only be called by ViewerController.disengageInteractor, and never 
        /// directly by external callers</remarks>
        public override void disengage(bool rerender)
        {
            // Read before base.disengage, because a pressed button means that a view change may
            // still be pending and needs a final re-render.
            var updateRequired = m_downedButton != default;

            base.disengage(rerender);

            m_downedButton = default;

            CleanupSelectionFigures();
            CleanupBrushFigure();

            liveSelectionUpdateCooldownTimer.Stop();
            brushPreviewTimer.Stop();
            
            if (updateRequired)
                m_viewerModel.InternalModel.RaiseModelChanges
                    (EveModelChanges.ViewModelChanged, null);
        }

        public override void handleKeyDown(Forms.Keys key)
        {
            bool isAltModeActive = IsInAltMode();
            bool isAxisLockKey = IsAxisLockKey(key);

            // Alt or an axis key only passes to the base transform handling while no selection is
            // running.
            if ((isAltModeActive || isAxisLockKey) && m_supportsAltMode && !IsSelecting)
            {
                base.handleKeyDown(key);
                UpdateBrushFigure();
            }
            else if (isAltModeActive && m_supportsAltMode && IsSelecting)
            {
                //if currently selecting elements is canceled by pressing alt, restart the selection to allow the rotation interactor to take over
                //if selection was cancelled, the logic of MouseDown and UpdateSelection should take care of resetting the selection to its former state
                handleMouseDown(currentMousePosition, Forms.MouseButtons.Left);
                UpdateBrushFigure();
            }
            //brush radius need not be updated here, the change will update figures accordingly
            else if (key == Forms.Keys.OemMinus)
            {
                if (selectionToolModel != null && selectionToolModel.SelectionMode == SelectionMode.Brush)
                {
                    var delta = GetBasicBrushDelta();
                    // Steps are 10% of the current radius and at least 1, so the radius of 25
                    // changes by 2.
                    selectionToolModel.BrushRadius -= delta;
                    RecreateBrushCircle();
                }
            }
            else if (key == Forms.Keys.Oemplus)
            {
                if (selectionToolModel != null && selectionToolModel.SelectionMode == SelectionMode.Brush)
                {
                    var delta = GetBasicBrushDelta();
                    selectionToolModel.BrushRadius += delta;
                    RecreateBrushCircle();
                }
            }
            else if (key == Forms.Keys.Delete)
            {
                var selection = m_viewerModel.getViewSelection();
                if (selection.Count == 0)
                    return;

                var dc = new DeleteObjectsCommand(m_viewerModel.getDocument());
                dc.SetObjectIds(selection.ToArray());
                dc.UseAnalysisStore = m_viewerModel.ObjectSettings.UseAnalysis;

                Browser.ExecuteCommand(dc);
            }
            else if (key == Forms.Keys.Escape && IsSelecting)
            {
                // Restores the selection from the start of the gesture; the cancelled flag makes
                // mouse up skip the commit.
                isSelectionCancelled = true;
                liveSelectionUpdateCooldownTimer.Stop();
                m_viewerModel.getViewSelection().SetRange(currentlySelected);

                CleanupSelectionFigures();
                CleanupBrushBuffer();
            }
            else if (key == Forms.Keys.F)
            {
                selectionToolModel.SelectionMode = SelectionMode.Free;
            }
            else if (key == Forms.Keys.B)
            {
                selectionToolModel.SelectionMode = SelectionMode.Brush;
            }
            else if (key == Forms.Keys.R)
            {
                selectionToolModel.SelectionMode = SelectionMode.Rectangle;
            }
            else if (key == Forms.Keys.C && IsInCtrlMode()) //Copy & Paste for surfaces and views
            {
                if (!new SurfaceSelectionAvailableActionEnabler().isEnabled(m_viewerModel.ViewerContext))
                    // Copy view information into Clipboard
                    Utilities.CopyViewToClipboard(m_viewerModel);
                else
                {
                    // Copy surface information into clipboard
                    long surfaceId = (long)m_viewerModel.getViewSelection().GetSingle();
                    Utilities.CopySurfaceToClipboard(m_viewerModel, surfaceId);
                }
            }
            else if (key == Forms.Keys.V && IsInCtrlMode())
            {
                // 1st try: Surface information in clipboard?
                if (Utilities.LoadSurfaceFromClipboard(m_viewerModel))
                    return;

                // 2nd try: View information in Clipboard?
                Utilities.LoadViewFromClipboard(m_viewerModel);
            }

            // Refreshes the add or invert cursor as soon as Shift or Ctrl is pressed, without
            // waiting for a mouse move.
            if (IsInCtrlMode() || IsInShiftMode())
            {
                UpdateCursor(0);
            }
        }

        // all keys the interactors listen to 
        public override void handleKeyUp(Forms.Keys key)
        {
            bool isAltModeLost = key == Forms.Keys.Alt;
            bool isAxisLockKey = IsAxisLockKey(key);

            //alt may not be registered down because of EVE viewer interactions
            //although the update is triggered here, we are assuming that the brush is not interacting
            //if the brush update should encounter resistance, e.g. during interaction, the whole function should no longer be called here
            if (isAltModeLost && selectionToolModel.SelectionMode == SelectionMode.Brush && !isNavigationInteraction)
            {
                UpdateBrushFigure();
            }

            if ((isAltModeLost || isAxisLockKey) && m_supportsAltMode)
            {
                base.handleKeyUp(key);
                base.UpdateCursor(true);
            }

            UpdateCursor(0);
        }

        //delegate the work of actually changing the brush radius to the model change
        public override void handleMouseWheel(float delta, Drawing.Point location)
        {
            if (BrushSizeModifierPressed && selectionToolModel != null)
            {
                // Only the sign of the wheel delta is used, so one notch changes the radius by one
                // step whatever the wheel speed.
                selectionToolModel.BrushRadius += GetBasicBrushDelta() * Math.Sign(delta);
                RecreateBrushCircle();
                return;
            }    

            base.handleMouseWheel(delta, location);
        }

        public override void handleMouseDown(Drawing.Point location, Forms.MouseButtons button)
        {
            //tries to solve a problem where after enabling the interactor, the ViewAction of that first interaction is void
            //we try to circumvent it by cancelling the interaction and clearing the ViewAction
            if (ignoreNextMouseInteraction > 0)
            {
                return;
            }

            // A click stops leftover momentum so the new gesture does not start inside a running
            // rotation.
            if (m_viewerModel.InternalModel.RenderSettings.MomentumModeActive)
            {
                m_viewerModel.InternalModel.RenderSettings.resetMomentum();
                m_viewerModel.InternalModel.EndInteractiveOperation();
            }

            m_downedButton = button;
            m_mouseDownPos = location;
            m_clickMove = false;

            // A still open gesture leaves shapes and the brush mask behind, and those are cleared
            // before a new one starts.
            if (IsSelecting)
                CleanupSelectionFigures();

            if (IsSelecting)
                CleanupBrushBuffer();

            // Only the left button without alt selects; every other press is navigation.
            IsSelecting = button == Forms.MouseButtons.Left && !IsInAltMode();
            isNavigationInteraction = !IsSelecting;

            if (IsSelecting)
            {
                var pickedGeometryIds = PickGeometryIds(location);
                //this also filters away geometry id's of clip planes and clipping geometry
                FindNonSliceGeometryId(pickedGeometryIds);

                // Snapshot taken at press, used for Shift union, Ctrl invert and Escape restore.
                currentlySelected = GetCurrentSelection();

                if (selectionToolModel.SelectionMode == SelectionMode.Brush)
                {
                    DrawBrushCircleOnBuffer(location.X, location.Y, selectionToolModel.BrushRadius);
                    isSelectionUpToDate = false;

                    // Brush selects at once on press, so a click without movement still selects
                    // under the circle.
                    UpdateSelection();
                }
                else if (selectionToolModel.SelectionMode == SelectionMode.Free)
                {
                    selectionPath = new PathOverlayShape();
                    selectionPath.StrokeColor = strokeColor;
                    selectionPath.FillColor = fillColor;
                    selectionPath.IsClosed = true;
                    selectionPath.IsVisible = true;
                    selectionPath.AddLineSegment(new Wpf.Media.LineSegment(new Wpf.Point(location.X, location.Y), true));

                    m_viewerModel.EveCore.OverlayManager.AddShape(selectionPath);
                }
                else
                {
                    selectionRectangle = new SimpleOverlayShape(ShapeType.Rectangle, new Rectangle(0, 0, 0, 0),
                        strokeColor, fillColor, 1);
                    selectionRectangle.IsVisible = true;

                    m_viewerModel.EveCore.OverlayManager.AddShape(selectionRectangle);
                }

                isSelectionCancelled = false;

                // Slice handles are disabled during selection, so the drag cannot grab them; they
                // are enabled again on a committed mouse up.
                SetSliceHandlesEnabled(false);
            }
            else
            {
                base.handleMouseDown(location, button);

                var pickedObjects = m_viewerModel.Controller.getPickingInfo(location.X, location.Y);
                var pickedGeometryIds = pickedObjects.GeometryIds.FirstOrDefault();

                // don't overwrite transforming cursor
                if (m_transformationInteractor is { IsInteracting: false })
                {
                    UpdateCursor(pickedGeometryIds);
                }
                else
                {
                    CleanupBrushFigure();
                }
            }
        }

        public override void handleMouseMove(Drawing.Point newLoc)
        {
            currentMousePosition = newLoc;
            var delta = new Drawing.Point(newLoc.X - m_mouseDownPos.X, newLoc.Y - m_mouseDownPos.Y);
            int maxXYDelta = Math.Max(Math.Abs(delta.X), Math.Abs(delta.Y));

            UpdateCursor(0);

            // selection stays active when mouse moves out of window
            if (IsSelecting)
            {
                if (!isSelectionCancelled)
                {
                    // Movement of more than 4 pixels on either axis from the press point turns a
                    // click into a drag; 3,4 is still a click, 5,0 is a drag.
                    if (maxXYDelta > 4)
                        m_clickMove = true;

                    UpdateBrushFigure();
                    HandleSelectionMove(newLoc);
                }
                // mouse move was interrupted by shortcut while selecting, we need to check if the rotation interactor can take over the interaction
                // otherwise mouse move is ignored
            }
            else if (isNavigationInteraction)
            {
                // can the model respond with a real interaction cursor?
                // we already know that we are in rotation/navigation mode

                base.handleMouseMove(newLoc);

                // Once a drag has started, hover picking is skipped for the rest of that drag.
                if (m_clickMove || (m_downedButton != default && maxXYDelta > 4))
                {
                    m_clickMove = true;
                    return;
                }

                //only update if it is not a slice handle
                if (m_transformationInteractor is { IsInteracting: false })
                {
                    var pickedGeometryIds = PickGeometryIds(newLoc);
                    int gid = FindNonSliceGeometryId(pickedGeometryIds);
                    UpdateCursor(gid);
                }
            }
            else
            {
                var pickedGeometryIds = PickGeometryIds(newLoc);
                UpdateBrushFigure();

                int gid = FindNonSliceGeometryId(pickedGeometryIds);
                UpdateCursor(gid);

                // selection active (alt key pressed) or mouse hovers changes
                if (IsInAltMode())
                {
                    m_transformationInteractor.handleMouseMove(newLoc);
                }
            }
        }

        public override void handleMouseUp(Drawing.Point location, Forms.MouseButtons button)
        {
            if (ignoreNextMouseInteraction > 0)
            {
                Interlocked.Decrement(ref ignoreNextMouseInteraction);
                return;
            }

            //button press event is neglected
            //mouse button during selection was changed, but selection stays active
            if (button != m_downedButton)
            {
                base.handleMouseUp(location, button);
                return;
            }

            var pickedGeometryIds = PickGeometryIds(location);
            int pickedItem = FindNonSliceGeometryId(pickedGeometryIds);

            //code transplanted from handle navigation interactor handler, we updated the brush figure here, therefore we should delegate it
            //if no interaction took place, should the brush circle still be updated?
            if (isNavigationInteraction)
            {
                base.handleMouseUp(location, button);
                isNavigationInteraction = false;

                RecreateBrushCircle();
            }
            else if (IsSelecting)
            {
                IsSelecting = false;

                if (isSelectionCancelled)
                {
                    isSelectionCancelled = false;
                }
                else
                {
                    liveSelectionUpdateCooldownTimer.Stop();

                    // A drag commits the area selection; a plain click picks one item, except in
                    // brush mode, which already selected on press.
                    if (m_clickMove)
                    {
                        isSelectionUpToDate = false;
                        UpdateSelection();
                    }
                    else if (selectionToolModel.SelectionMode != SelectionMode.Brush)
                    {
                        HandleSelectionClick(pickedItem);
                    }

                    CleanupSelectionFigures();
                    CleanupBrushBuffer();

                    // Slice handles are only enabled again on a committed finish; a cancelled
                    // gesture leaves them disabled.
                    SetSliceHandlesEnabled(true);
                }
            }

            m_downedButton = default;
            m_clickMove = false;

            UpdateCursor(pickedItem);

            // requires colors to be updated in the image
            m_viewerModel.InternalModel.RaiseModelChanges
                (EveModelChanges.ViewModelChanged, null);
        }

        public override void handleMouseDoubleClick(Drawing.Point location, Forms.MouseButtons button)
        {
            // A left double click moves the center of rotation to the point under the cursor.
            if (button == Forms.MouseButtons.Left)
                m_transformationInteractor.UpdateCenterOfRotation(location);
        }

        public override void SliceInteraction(SliceInteractionEventType eventType, DataSlice slice, int sliceID,
            Drawing.Point mouseLocation)
        {
            if (eventType == SliceInteractionEventType.MouseMove)
            {
                var pickedGeometryIds = PickGeometryIds(mouseLocation);
                UpdateCursor(FindNonSliceGeometryId(pickedGeometryIds));
            }
            else
            {
                // -1 is never above the clipping geometry range, so the pointing hand cursor is
                // not shown.
                UpdateCursor(-1);
            }
        }

        public override bool HasActiveNonSliceInteraction
        {
            get
            {
                return
                    m_clickMove
                    || IsSelecting
                    || m_transformationInteractor?.IsInteracting == true;
            }
        }

        private bool IsAxisLockKey(Forms.Keys key) =>
            key == Forms.Keys.X
            || key == Forms.Keys.Y
            || key == Forms.Keys.Z;
    
        private void ViewerContext_MouseEnter(object sender, EventArgs e)
        {
            if (m_parent == null)
                return;

            // The preview flag is reset because the live brush now follows the mouse.
            isMouseInBounds = true;
            isBrushPreviewVisible = false;

            UpdateBrushFigure();
        }

        private void ViewerContext_MouseLeave(object sender, EventArgs e)
        {
            isMouseInBounds = false;
            isBrushPreviewVisible = false;

            // gets overridden by hover situations otherwise
            UpdateCursor(0);
            UpdateBrushFigure();
        }

        private void RecreateBrushCircle()
        {
            CleanupBrushFigure();
            UpdateBrushFigure();
        }

        // all selected objects
        private HashSet<long> GetCurrentSelection() => [..m_viewerModel.getViewSelection().ToSet()];

        // updates selection if mouse movement was halted
        private void SelectionPreviewCooldownTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (isSelectionUpToDate)
                return;

            // The timer fires on a pool thread; selection and overlays are changed on the UI
            // thread only.
            BrowserUI.RunUI(UpdateSelection);
        }

        // brush preview is idle
        // can also be triggered on key down, for when key down event had low priority and failed to set brush preview visible before user moved cursor
        private void BrushPreviewTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            
            // Hides the out of window preview once the timer runs out after the last radius
            // change.
            BrowserUI.RunUI(() =>
            {
                isBrushPreviewVisible = false;
                UpdateBrushFigure();
            });
        }

        private void UpdateBrushFigure()
        {
            if (selectionToolModel == null)
                return;

            // transform click causes exception because its null
            // could also be that the brush overlay was uninitialized, then we also need to return
            bool updateBrush =
                 selectionToolModel.SelectionMode == SelectionMode.Brush 
                 && !IsInAltMode()
                 && (isMouseInBounds || isBrushPreviewVisible)
                 && m_parent?.isActive() == true;

            if (!updateBrush)
            {
                CleanupBrushFigure();
                return;
            }

            // The value is the radius; the square drawn is twice its size, so a radius of 20 gives
            // a 40 by 40 box around the cursor.
            int brushDiameter = selectionToolModel.BrushRadius;

            var rectX = currentMousePosition.X - brushDiameter;
            var rectY = currentMousePosition.Y - brushDiameter;

            // if mouse is outside, clamp situation within bounds
            if (!isMouseInBounds)
            {
                int width = m_viewerModel.InternalModel.RenderSettings.RenderWidth;
                int height = m_viewerModel.InternalModel.RenderSettings.RenderHeight;

                // Keeps the preview fully inside the render area, for example x in 0 to 760 for
                // width 800 and radius 20. A brush wider than the area is placed at 0.
                rectX = Math.Clamp(rectX, 0, Math.Max(0, width - brushDiameter * 2));
                rectY = Math.Clamp(rectY, 0, Math.Max(0, height- brushDiameter * 2));
            }

            if (brushCircleOverlay == null)
            {
                brushCircleOverlay = new SimpleOverlayShape(
                    ShapeType.Ellipse,
                    new Rectangle(rectX, rectY, brushDiameter * 2, brushDiameter * 2),
                    strokeColor,
                    fillColor,
                    1
                );

                m_viewerModel.EveCore.OverlayManager.AddShape(brushCircleOverlay);
            }
            else
            {
                // An existing overlay is only moved, not resized; a radius change goes through
                // RecreateBrushCircle.
                brushCircleOverlay.X = rectX;
                brushCircleOverlay.Y = rectY;
            }                 
        }

        private void CleanupBrushFigure()
        {
            if (brushCircleOverlay == null)
                return;

            m_viewerModel.EveCore.OverlayManager.RemoveShape(brushCircleOverlay);
            brushCircleOverlay = null;
        }

        // updates selection
        private void HandleSelectionMove(Drawing.Point newLoc)
        {
            if (!IsSelecting)
                return;

            if (selectionToolModel.SelectionMode == SelectionMode.Brush)
            {
                // draw brush circle
                DrawBrushCircleOnBuffer(newLoc.X, newLoc.Y, selectionToolModel.BrushRadius);
            }
            else if (selectionToolModel.SelectionMode == SelectionMode.Free)
            {
                // add point to path
                selectionPath?.AddLineSegment(new Wpf.Media.LineSegment(new Wpf.Point(newLoc.X, newLoc.Y), true));
            }
            // rectangle
            else if (selectionRectangle != null)
            {
                var rectangle = CalculateSelectionRect(m_mouseDownPos, newLoc);
                selectionRectangle.X = rectangle.X;
                selectionRectangle.Y = rectangle.Y;
                selectionRectangle.Width = rectangle.Width;
                selectionRectangle.Height = rectangle.Height;
            }

            // preview
            // note: we must use a method that does not recreate an overlay shape
            var currentTicks = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
            // Live preview is run at most once every 10 ms for the brush and 50 ms for other
            // modes; skipped updates are marked stale for the cooldown timer.
            int updateCooldown = selectionToolModel.SelectionMode == SelectionMode.Brush ? 10 : 50;

            if (currentTicks - msLastLiveSelectionUpdate > updateCooldown)
            {
                isSelectionUpToDate = false;
                UpdateSelection();
                msLastLiveSelectionUpdate = currentTicks;
            }
            else
            {
                isSelectionUpToDate = false;
            }

            // Restarting the timer runs a final update once the mouse stops, so the last position
            // is not lost.
            liveSelectionUpdateCooldownTimer.Stop();
            liveSelectionUpdateCooldownTimer.Start();
        }

        // updates selection
        private void HandleSelectionClick(int pickedGeoId)
        {
            // Ctrl also counts as additive here, so a Ctrl click into empty space keeps the
            // selection.
            var isShift = IsInCtrlMode() || IsInShiftMode();
            var isCtrl = IsInCtrlMode();

            // 0 stands for no pickable object, from FindNonSliceGeometryId.
            if (pickedGeoId != 0)
            {
                m_viewerModel.SelectItem(pickedGeoId, isShift, isCtrl);
            }
            else if (!isShift)
            {
                // prevents that shift-clicking into the void deselects existing selection
                m_viewerModel.DeselectAll();
            }
        }

        private void Enabler_PropertyChanged(object sender, UIContributionPropertyChangedEventArgs e)
        {
            if (e.PropertyName != "Active")
                return;

            UpdateBrushFigure();
        }

        private void ViewerContext_ActiveStateChanged(bool state)
        {
            if (!state || isMouseInBounds == false)
                return;

            // deactivation and then reactivation bug fix
            // otherwise mouse click would have to occur inside tool window first
            Interlocked.Increment(ref ignoreNextMouseInteraction);
        }

        private void CleanupBrushBuffer()
        {
            selectionBrushBuffer = null;
        }

        private void CleanupSelectionFigures()
        {
            // tool interactor base cleans up slice handles
            if (selectionToolModel == null)
                return;

            // Only the shape of the current mode is removed, so a mode change mid gesture can
            // leave the other shape in place.
            if (selectionToolModel.SelectionMode == SelectionMode.Free && selectionPath != null)
            {
                m_viewerModel.EveCore.OverlayManager.RemoveShape(selectionPath);
                selectionPath = null;   
            }
            else if (selectionRectangle != null)
            {
                m_viewerModel.EveCore.OverlayManager.RemoveShape(selectionRectangle);
                selectionRectangle = null;
            }
        }

        // draws brush circle mask
        private void DrawBrushCircleOnBuffer(int centerX, int centerY, int radius)
        {
            int width = m_viewerModel.InternalModel.RenderSettings.RenderWidth;
            int height = m_viewerModel.InternalModel.RenderSettings.RenderHeight;

            // Allocated once per gesture at the render size, 4 bytes per pixel; a render size
            // change during a gesture is not reflected.
            selectionBrushBuffer ??= new byte[width * height * 4];

            for (int x = -radius; x <= radius; x++)
            {
                for (int y = -radius; y <= radius; y++)
                {
                    int pixelX = centerX + x;
                    int pixelY = centerY + y;

                    // outside render bounds
                    bool isOutside = pixelX < 0 || pixelX >= width || pixelY < 0 || pixelY >= height;
                    // Circle test without square roots: the offset 3,4 is within a radius of 5,
                    // and 4,4 is not.
                    bool isOutsideCircle = x * x + y * y > radius * radius;

                    if (isOutside || isOutsideCircle)
                        continue;

                    // Row major BGRA, so pixel 2,1 with a width of 10 starts at index 48.
                    int index = (pixelY * width + pixelX) * 4;

                    // BGRA color order
                    selectionBrushBuffer[index] = fillColor.B;
                    selectionBrushBuffer[index + 1] = fillColor.G;
                    selectionBrushBuffer[index + 2] = fillColor.R;
                    selectionBrushBuffer[index + 3] = fillColor.A;
                }
            }
        }

        // updates currently selected selection with given mask 
        private void UpdateSelection()
        {
            // Each call clears the stale flag, and callers set it to false again to force an
            // update.
            if (isSelectionUpToDate)
                return;

            isSelectionUpToDate = true;

            var selection = new HashSet<long>();

            if (selectionToolModel.SelectionMode == SelectionMode.Brush)
            {
                selection = objectSelector.GetIntersectedObjects(selectionBrushBuffer, true);
            }
            else if (selectionToolModel.SelectionMode == SelectionMode.Free)
            {
                selection = objectSelector.GetIntersectedObjects(selectionPath, false);
            }
            // must not be null also, because of clip plane potential
            else if (selectionRectangle != null)
            {
                var rectangle = new Drawing.Rectangle(
                    (int)selectionRectangle.X,
                    (int)selectionRectangle.Y,
                    (int)selectionRectangle.Width,
                    (int)selectionRectangle.Height);

                selection = objectSelector.GetIntersectedObjects(rectangle, false);
            }

            // multi select
            var viewSelection = m_viewerModel.getViewSelection();

            // Shift adds to the selection, and Ctrl toggles the objects under the area against the
            // snapshot from the press.
            if (IsInShiftMode())
            {
                selection.UnionWith(currentlySelected);
            }
            // invert
            else if (IsInCtrlMode())
            {
                selection.SymmetricExceptWith(currentlySelected);
            }

            viewSelection.SetRange(selection);
        }

        private List<int> PickGeometryIds(Drawing.Point location) =>
            m_viewerModel.Controller.PickGeometryId(location.X, location.Y, PickSearchRadius, true);

        //this method not only picks an id, but also filters away slice ids
        private int FindNonSliceGeometryId(List<int> pickedIds)
        {
            foreach (var id in pickedIds)
            {
                // IDs up to 3 are clip planes; an opaque or binary textured plane blocks picking
                // behind it, and any other plane is passed through.
                if (id <= LastClipPlaneID)
                {
                    //clip plane geometry ID's are odd, this conversion works
                    ClippingPlaneDimension clipPlaneDim = (ClippingPlaneDimension)(id - 1);
                    var renderMode = m_viewerModel.GetAdapter<ClippingSettingsModel>()?
                                    .ClippingPlanes[clipPlaneDim]?.RenderMode;

                    if (renderMode is SliceRenderMode.TexturedOpaque or SliceRenderMode.TexturedBinary)
                    {
                        return 0;
                    }
                }
                else if (id > LastClippingGeometryID)
                {
                    return id;
                }
            }

            return 0;
        }

        private void UpdateCursor(int pickedId)
        {
            if (selectionToolModel == null)
                return;

            bool isAltModeActive = IsInAltMode();
            bool isShiftMode = IsInShiftMode();
            bool isCtrlMode = IsInCtrlMode();
            var isBrush = selectionToolModel.SelectionMode == SelectionMode.Brush;

            if (isAltModeActive)
            {
                // do nothing, allows alt + x axis locking
            }
            else if (isShiftMode)
            {
                SetToolOverrideCursor(SelectionCursors.MultiSelectAddCursor);
            }
            else if (isCtrlMode)
            {
                SetToolOverrideCursor(SelectionCursors.MultiSelectInvertCursor);
            }
            else if (IsSelecting && selectionToolModel.SelectionMode != SelectionMode.Brush)
            {
                ResetToolOverrideCursor();
            }
            // brush uses "invisible" cursor 
            else if (isBrush)
            {
                ResetToolOverrideCursor();
            }
            else if (!m_supportsAltMode)
            {
                // keeps whatever cursor this tool has set
                ResetToolOverrideCursor();
            }
            else if (UpdateCursorForSliceHandleInteraction())
            {
                return;
            }
            else if (pickedId > LastClippingGeometryID)
            {
                SetToolOverrideCursor(SelectionCursors.PointHandCursor);
            }
            else
            {
                ResetToolOverrideCursor();
            }
        }

        private static Drawing.Rectangle CalculateSelectionRect(Drawing.Point mouseDownPos, Drawing.Point newLoc)
        {
            int minX = Math.Min(mouseDownPos.X, newLoc.X);
            int maxX = Math.Max(mouseDownPos.X, newLoc.X);
            int minY = Math.Min(mouseDownPos.Y, newLoc.Y);
            int maxY = Math.Max(mouseDownPos.Y, newLoc.Y);
            return new Drawing.Rectangle(minX, minY, maxX - minX, maxY - minY);
        }

        private void SelectionToolModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(SelectionToolModel.SelectionMode):
                    RecreateBrushCircle();
                    break;
                case nameof(SelectionToolModel.BrushRadius):
                    // The preview is only forced visible and timed when the mouse is outside the
                    // view; inside, the live brush already shows the size.
                    bool previewVisible = isBrushPreviewVisible = !isMouseInBounds;

                    if (previewVisible)
                    {
                        brushPreviewTimer.Stop();
                        brushPreviewTimer.Start();
                    }

                    RecreateBrushCircle();
                    break;
            }
        }

        private int GetBasicBrushDelta()
        {
            if (selectionToolModel == null)
                return 1;
            
            // At least 1, so small brushes can still change size; a radius of 5 gives 0.5, which
            // becomes 1.
            return (int)Math.Max(1, selectionToolModel.BrushRadius * 0.1f);
        }

        // mouse position at button press
        private Drawing.Point m_mouseDownPos;
        // mouse button pressed at the start of the interaction
        private Forms.MouseButtons m_downedButton;
        // mouse moved beyond click threshold while pressed
        private bool m_clickMove;

        // main
        private readonly ObjectIntersector objectSelector;

        // configuration
        private SelectionToolModel selectionToolModel;

        // brush coloring canvas, flat 8bit per pixel per color
        private byte[] selectionBrushBuffer;
        // brush visualization
        private SimpleOverlayShape brushCircleOverlay;
        // selection visualization
        private SimpleOverlayShape selectionRectangle;
        // free selection visualization
        private PathOverlayShape selectionPath;

        // selection at the start of the interaction
        private HashSet<long> currentlySelected;

        // selection did not change if recieved
        private bool isSelectionCancelled;
        // used for some interactions
        private Drawing.Point currentMousePosition;

        // selection update throttle
        private long msLastLiveSelectionUpdate;
        private System.Timers.Timer liveSelectionUpdateCooldownTimer;
        private bool isSelectionUpToDate;
        
        // in case mouse moves out of window
        private bool isMouseInBounds;

        // preview visibility if mouse is outside but user wants to see preview
        private bool isBrushPreviewVisible;
        private System.Timers.Timer brushPreviewTimer;

        // need this because events can be wrongly sent from the system by the engine
        private int ignoreNextMouseInteraction;

        private bool isNavigationInteraction;
        /// <summary>
        /// Flag for IsSelecting property
        /// </summary>
        private bool isSelecting;
    }
}
