/*
 * Lets the user outline objects by clicking a point or dragging a box on the image. Each prompt
 * goes to a SAM predictor, whose region mask is shown as a preview while hovering and turned into
 * edit figures on release. SetupPredictor creates the predictor asynchronously; after that,
 * RunEncoder reads the working plane's visible channels into a byte tensor and schedules an
 * EncoderJob. The resulting embeddings are cached per plane, up to EmbeddingsCacheSize entries,
 * and reused by every prediction on that plane. Viewer, document and model-property changes drop
 * or refresh that cache and restart encoding. Holding Shift hands mouse events to the inherited
 * selection behaviour instead.
 */
using System;
using calnera.browser;
using calnera.browser.commands;
using calnera.browser.drawing;
using calnera.browser.jobs;
using calnera.analysis.preferences;
using calnera.cudaManagement;
using calnera.deeplearning.sam;
using calnera.ImageAbstraction;
using calnera.objectstore.geometry;
using calnera.objectstore.figures;
using calnera.objectstore.regionmask;
using calnera.objectstoreui.preferences;
using Microsoft.ML.OnnxRuntime.Tensors;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics;
using System.Linq;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;

namespace calnera.objectstoreui.tools
{
    /// <summary>
    /// Drawing tool derived from DrawToolSelect. The fields below hold the predictor, the per-plane
    /// embeddings cache, the last result and the mouse state of the current click or drag.
    /// </summary>
    internal class DrawToolSAM : DrawToolSelect
    {
        #region --- Members ---

        // Cache for SAM-encodings
        // key= (4D-)plane
        // value= Embeddings

        private Dictionary<int, SamEmbeddings> m_planeEmbeddings;
        /// <summary>
        /// Plane numbers with the most recently cached first, kept in step with m_planeEmbeddings
        /// so the last entry is the one evicted. Both collections stay null until the first
        /// embeddings are cached, and the parameterless ClearPlaneEmbeddings sets both back to null
        /// together.
        /// </summary>
        private List<int> m_lastUsedPlaneEmbeddings;

        // Cache for last sam result
        private RegionMask m_lastPrediction = null;
        /// <summary>
        /// Points of the last point prompt; set to null by a box prompt or by
        /// DiscardAllPlaneFigures. OnMouseMove needs both this and m_lastPrediction to decide
        /// whether the cursor is inside the last point result.
        /// </summary>
        private Point[] m_lastPredictionPoints = null;

        /// <summary>
        /// Null until CreatePredictor_JobFinished receives one, and again after ShutdownPredictor.
        /// </summary>
        private ISamPredictor m_predictor;
        /// <summary>
        /// Only the job stored here may update the cache and the tool state in EncoderJobFinished,
        /// so results of superseded jobs are dropped.
        /// </summary>
        private EncoderJob m_lastEncoderJob;

        /// <summary>
        /// Viewer position of the current left-button press. Point.Empty means no press is pending,
        /// and the move handler then shows a hover preview instead of drawing a box.
        /// </summary>
        private Point m_mouseDownPos = Point.Empty;
        /// <summary>
        /// Set on a left release that ran a prediction. While the cursor stays within
        /// MouseMoveEpsilon of it, no new hover preview is drawn over the fresh result.
        /// </summary>
        private Point m_mouseUpPos = Point.Empty;
        /// <summary>
        /// Rectangle drawn on the feedback layer while dragging. It is created on the first drag
        /// move and removed by RemoveBoxFigure.
        /// </summary>
        private RectanglePreviewFigure m_boxFigure;
        private DrawToolFigure m_samPreviewFigure = null;
        /// <summary>
        /// True right after the context menu closes. The next mouse down is then ignored, and any
        /// mouse move clears the flag.
        /// </summary>
        private bool m_contextMenuShownRecently;

        /// <summary>
        /// Upper bound of cached planes. For example, caching an eleventh plane evicts the plane
        /// cached longest ago.
        /// </summary>
        private static int EmbeddingsCacheSize = 10;

        /// <summary>
        /// Per-axis tolerance in viewer pixels, inclusive. For example, (100,100) and (105,96)
        /// count as very close, while (106,100) does not.
        /// </summary>
        private static int MouseMoveEpsilon = 5;

        internal static Cursor SamModeCursor = calnera.browser.util.CursorFactory.LoadCursor(Resources.AI_mode_cursor);

        #endregion --- Members ---

        #region --- Constructors ---

        /// <summary>
        /// Select mode starts off. Every mouse and key handler below re-evaluates it from the Shift
        /// key.
        /// </summary>
        public DrawToolSAM(DrawToolModel model) : base(model)
        {
            SelectModeEnabled = false;
            ToolCursor = SamModeCursor;
        }

        #endregion --- Constructors ---

        #region --- viewer context ---

        /// <summary>
        /// Pending encoding belongs to the old viewer, so it is cancelled first. Without a new
        /// viewer only the last prediction is dropped. Otherwise encoding restarts, and both stored
        /// mouse positions are reset so a press made in the old viewer cannot start a box in the
        /// new one.
        /// </summary>
        protected override void OnViewerContextChanged(ViewerContext oldViewerContext, ViewerContext newViewerContext)
        {
            base.OnViewerContextChanged(oldViewerContext, newViewerContext);

            StopEncoder();

            if (newViewerContext == null)
            {
                m_lastPrediction = null;
                return;
            }

            UpdateToolCursor();

            // start encoder
            RunEncoder();

            m_mouseDownPos = Point.Empty;
            m_mouseUpPos = Point.Empty;
        }

        public override void OnViewerContextModified(ViewerContextChange change)
        {
            base.OnViewerContextModified(change);
            var viewPortChange = ViewerContext?.getStackViewModel();

            // Document, scope and channel-visibility changes alter the pixels that were encoded,
            // so every cached plane is dropped and the working plane is re-encoded. Closing only
            // drops the cache. Plane, frame, pixel-size and viewer-type changes are not handled
            // here.
            switch (change)
            {
                case ViewerContextChange.DocumentClosing:
                    ClearPlaneEmbeddings();
                    break;

                case ViewerContextChange.Document:
                case ViewerContextChange.Scope:
                case ViewerContextChange.ChannelVisibility:
                    ClearPlaneEmbeddings();
                    RunEncoder();
                    break;

                case ViewerContextChange.ViewPort:
                    // Viewport changes only matter when the encoded area is the visible part of
                    // the plane rather than the whole plane.
                    if (!m_model.SamWorkOnWholePlane)
                    {
                            ClearPlaneEmbeddings();
                            RunEncoder();
                    }
                    break;

                case ViewerContextChange.Plane:
                case ViewerContextChange.Frame:
                case ViewerContextChange.PixelSize:
                case ViewerContextChange.ViewerType:
                    break;

            }
        }

        #endregion --- viewer context ---

        #region --- event handling ---

        /// <summary>
        /// Any structure change invalidates every cached plane; the working plane is then encoded
        /// again.
        /// </summary>
        protected override void Document_StructureChanged(object sender, DocumentStructureChangedEventArgs e)
        {
            ClearPlaneEmbeddings();
            RunEncoder();
        }

        /// <summary>
        /// The embeddings come from image data read through GetRGB, so colour-setting changes drop
        /// them all and restart encoding.
        /// </summary>
        protected override void Document_ColorSettingsChanged(object sender, ColorSettingsEventArgs e)
        {
            ClearPlaneEmbeddings();
            RunEncoder();
        }

        /// <summary>
        /// Only the modified plane of the working frame is dropped; other cached planes survive.
        /// Encoding is forced only when that plane is the one being worked on.
        /// </summary>
        protected override void Document_RegionModified(object sender, RegionModifiedEventArgs e)
        {
            if (e.Frame == m_model.WorkingFrame)
            {
                ClearPlaneEmbeddings(e.Plane);
                if (e.Plane == m_model.WorkingPlane)
                    RunEncoder(true);
            }
        }

        #endregion --- event handling ---

        #region --- mouse action ---

        /// <summary>
        /// Leaving the viewer removes the hover preview and the notification, but keeps the box
        /// figure and the stored press position.
        /// </summary>
        protected override void OnMouseLeave(object sender, EventArgs e)
        {
            base.OnMouseLeave(sender, e);
            RemovePreview();
            HideNotification();
        }

        /// <summary>
        /// Drops the preview, the box and both stored positions before the base handles the wheel,
        /// so no drag continues across it.
        /// </summary>
        protected override void OnMouseWheel(object sender, MouseEventArgs e)
        {
            CancelPreview();
            base.OnMouseWheel(sender, e);
        }

        protected override void OnMouseDown(object sender, MouseEventArgs e)
        {
            // Swallows the first press after the context menu closed.
            if (m_contextMenuShownRecently)
            {
                m_contextMenuShownRecently = false;
                return;
            }

            SelectModeEnabled = ShiftKeyPressed;

            if (SelectModeEnabled)
            {
                base.OnMouseDown(sender, e);
                return;
            }

            // Only a single left click in the Ready state records a start position; the prediction
            // itself runs on release in OnMouseUp.
            if (e.Button == MouseButtons.Left && e.Clicks == 1
                && m_model.State == ToolState.Ready)
            {
                m_mouseDownPos = e.Location;
                m_mouseUpPos = Point.Empty;
            }
        }

        protected override void OnMouseMove(object sender, MouseEventArgs e)
        {
            m_contextMenuShownRecently = false;
            SelectModeEnabled = ShiftKeyPressed;

            if (SelectModeEnabled)
            {
                base.OnMouseMove(sender, e);
                return;
            }

            // A move with any button other than the left one, such as a right or middle drag, only
            // removes the preview. e.Button == 0 means no button is pressed.
            if (e.Button != 0 && e.Button != MouseButtons.Left)
            {
                RemovePreview();
                return;
            }

            // Without a feedback layer nothing can be drawn, so the move is ignored.
            if (m_feedbackLayer != null)
            {
                // current embedding
                var embeddings = Embeddings;

                // Instead of predicting, encoding is started when the tool is ErrorUnset, or Ready
                // without embeddings for the working plane, for example right after switching to a
                // plane that is not cached.
                if (m_model.State == ToolState.ErrorUnset
                    || (m_model.State == ToolState.Ready
                        && (embeddings == null || embeddings.IsEmpty)))
                {
                    RunEncoder();
                    return;
                }

                // approach
                // - if Mousebutton not pressed: handle preview (click & movement)
                // - else: handle interactive box creation (in MouceMoves)
                if (m_model.State == ToolState.Initializing
                    || m_model.State == ToolState.Calculating)
                {
                    // While busy, the cursor gets a notification 20 px below and to the right. The
                    // GPU flag is refreshed from the predictor so the text can tell an enabled but
                    // unused GPU from a disabled one.
                    string str = m_model.State == ToolState.Initializing
                        ? "Initializing..."
                        : "Preparing image data...";

                    if (m_predictor != null)
                        m_model.SamUsesGPU = m_predictor.UsesGPU;

                    if (!m_model.SamUsesGPU)
                    {
                        if (m_model.SamGpuSetup.Enabled)
                        {
                            str += "\nWarning: GPU is currently busy. Using CPU instead.\nMay take longer to complete.";
                        }
                        else
                        {
                            str += "\nWarning: Running without GPU support. May take longer to complete.";
                        }
                    }
                    ShowNotification(str, e.X + 20, e.Y + 20);
                    return;
                }

                // check if we are clicked recently
                // with a very close next interaction
                DrawToolFigure previewFigure = null;

                // Right after a release, moves within the tolerance return early and leave the new
                // result unobstructed. The first move beyond it clears m_mouseUpPos.
                if (!m_mouseUpPos.IsEmpty && IsVeryClose(m_mouseUpPos, e.Location))
                {
                    // let the user do the selection without intrusions
                    return;
                }

                // reset mouse up pos
                // => deactivates recently used quick selection
                m_mouseUpPos = Point.Empty;

                // With no press, or a press not yet dragged beyond the tolerance, a single-point
                // hover preview is computed; otherwise the move extends a box.
                if (m_mouseDownPos.IsEmpty || IsVeryClose(m_mouseDownPos, e.Location))
                {
                    // show normal preview

                    // don't show it if we're not in the bounds of the image
                    var imageBounds = ViewerContext.getStackViewModel().getStackBounds();

                    // Converts the cursor to stack coordinates; previews are only made while this
                    // point lies inside the stack bounds.
                    var locationStackOld = Transformation.ToStack(e.Location);

                    if (m_model.SamLivePreview && imageBounds.Contains(locationStackOld))
                    {
                        // Hovering inside the last point-prompt result removes the preview instead
                        // of predicting again, so the existing result is not covered.
                        bool anotherClickInsideLastPreview =
                            m_lastPrediction != null && m_lastPredictionPoints != null
                            && m_lastPredictionPoints.Length > 0
                            && m_lastPrediction.Contains(locationStackOld.X, locationStackOld.Y);

                        if (anotherClickInsideLastPreview)
                        {
                            RemovePreview();
                            return;
                        }

                        var regionMask = RunPredictionCore(new[] { locationStackOld });

                        if (regionMask != null)
                        {
                            // only use it, if we're not too exceed the expected size
                            int outBoundX = (int)(Embeddings.Area.Width * ObjectPreferences.SamResultMaxPercentage);
                            // Masks larger than the area times SamResultMaxPercentage in either
                            // direction are not previewed. For example, a 1000 px wide area with a
                            // percentage of 0.5 rejects masks wider than 500 px.
                            int outBoundY = (int)(Embeddings.Area.Height * ObjectPreferences.SamResultMaxPercentage);

                            if (!(regionMask.Bounds.SizeX > outBoundX || regionMask.Bounds.SizeY > outBoundY))
                                previewFigure = CreateFigureFromMask(PostprocessPrediction(PostprocessPreview(regionMask)), FigureType.Proposal);
                        }
                    }
                }
                else
                {
                    // The box is drawn in viewer coordinates and created once per drag.
                    if (m_boxFigure == null)
                    {
                        m_boxFigure = new RectanglePreviewFigure
                        {
                            ForegroundColor = ObjectToolsFigureStyle.RoiBoxColor,
                            BackgroundColor = ObjectToolsFigureStyle.RoiBoxFillColor,
                            LineWidth = 1.0f,
                        };
                        m_feedbackLayer.add(m_boxFigure);
                    }

                    m_boxFigure.SetBounds(m_mouseDownPos, e.Location);
                    m_feedbackLayer.update();

                    // Box previews start only once the drag leaves the tolerance. Both corners are
                    // converted to stack coordinates, and NormalizedRectangle orders them, so
                    // dragging in any direction gives the same rectangle.
                    if (m_model.SamLivePreview && !IsVeryClose(m_mouseDownPos, e.Location))
                    {
                        // create preview
                        var startLoc = Transformation.ToStack(m_mouseDownPos);
                        var endLoc = Transformation.ToStack(e.Location);

                        var roi = NormalizedRectangle.FromPoints(startLoc, endLoc);
                        var regionMask = RunPredictionCore(roi);
                        if (regionMask != null)
                            previewFigure = CreateFigureFromMask(PostprocessPrediction(PostprocessPreview(regionMask)), FigureType.Proposal);
                    }
                }

                // The old preview is always taken off the layer. If no new figure was produced,
                // the field is just cleared.
                if (m_model.SamLivePreview)
                {
                    if (m_samPreviewFigure != null)
                        m_feedbackLayer.remove(m_samPreviewFigure);

                    if (previewFigure != null)
                    {
                        previewFigure.FigureStyle = new ObjectToolsFigureStyle(ObjectToolsFigureStyle.PreviewColor);
                        m_samPreviewFigure = previewFigure;
                        m_feedbackLayer.add(m_samPreviewFigure);
                    }
                    else if (m_samPreviewFigure != null)
                    {
                        m_samPreviewFigure = null;
                    }

                    m_feedbackLayer.update();
                }
            }
        }

        /// <summary>
        /// Entering select mode drops any preview, box and pending press so they cannot linger
        /// under the selection behaviour.
        /// </summary>
        protected override void OnSelectModeChanged(bool selectModeEnabled)
        {
            if (selectModeEnabled)
                CancelPreview();

            base.OnSelectModeChanged(selectModeEnabled);
        }

        /// <summary>
        /// Both axes must lie within MouseMoveEpsilon; the region is a square, not a circle.
        /// </summary>
        private bool IsVeryClose(Point reference, Point location)
        {
            var xDelta = location.X - reference.X;
            var yDelta = location.Y - reference.Y;

            return System.Math.Abs(xDelta) <= MouseMoveEpsilon &&
                   System.Math.Abs(yDelta) <= MouseMoveEpsilon;
        }

        protected override void OnMouseUp(object sender, MouseEventArgs e)
        {
            SelectModeEnabled = ShiftKeyPressed;

            if (SelectModeEnabled)
            {
                base.OnMouseUp(sender, e);
                return;
            }

            // A single right release removes the box and raises the context-menu trigger at the
            // cursor.
            if (e.Button == MouseButtons.Right && e.Clicks == 1)
            {
                RemoveBoxFigure();
                FireActionTrigger_ContextMenu(e.Location);
                return;
            }

            if (e.Button == MouseButtons.Left && e.Clicks == 1
                && m_model.State == ToolState.Ready
                && !m_mouseDownPos.IsEmpty)
            {
                // Recorded before predicting; DoPrediction may clear it again when it advances to
                // the next plane.
                m_mouseUpPos = e.Location;

                // When live preview is on and a preview is required, a release only predicts if a
                // preview figure is currently shown; otherwise the release just discards the box.
                if (!m_model.SamLivePreview || !m_model.SamPreviewIsRequired || m_samPreviewFigure != null)
                {
                    // A release within the tolerance of the press counts as a point click;
                    // anything further is a box prompt.
                    if (IsVeryClose(m_mouseDownPos, e.Location))
                    {
                        // interpret it as a click
                        var locationStack = Transformation.ToStack(e.Location);
                        DoPrediction(locationStack);
                    }
                    else
                    {
                        var startLoc = Transformation.ToStack(m_mouseDownPos);
                        var endLoc = Transformation.ToStack(e.Location);

                        var roi = NormalizedRectangle.FromPoints(startLoc, endLoc);
                        DoPrediction(roi);
                    }
                }
                else
                {
                    // no prediction - remove box figure
                    RemoveBoxFigure();
                }
            }
            // The press is cleared on every non-Shift release, including right clicks and releases
            // that did not predict.
            m_mouseDownPos = Point.Empty;
        }

        #endregion --- mouse action ---

        #region --- key handling ---

        protected override void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Checking the key code turns on select mode on the Shift press itself, in addition to
            // ShiftKeyPressed.
            SelectModeEnabled = e.KeyCode == Keys.ShiftKey || ShiftKeyPressed;

            base.OnKeyDown(sender, e);
        }

        protected override void OnKeyUp(object sender, KeyEventArgs e)
        {
            SelectModeEnabled = ShiftKeyPressed;

            // Escape aborts a drag and removes both the box and the preview.
            if (e.KeyCode == Keys.Escape)
            {
                m_mouseUpPos = Point.Empty;
                m_mouseDownPos = Point.Empty;
                RemoveBoxFigure();
                RemovePreview();
            }

            base.OnKeyUp(sender, e);
        }

        #endregion --- key handling ---

        protected override void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnModelPropertyChanged(sender, e);
            switch (e.PropertyName)
            {
                case "SamLivePreview":
                    if (!m_model.SamLivePreview)
                        RemovePreview();
                    break;

                // Busy states switch to the wait cursor. Reaching Ready hides the notification
                // that OnMouseMove showed while busy.
                case "State":
                    UpdateToolCursor();

                    if (m_model.State == ToolState.Ready)
                        HideNotification();
                    break;

                case "Function":
                    // Resetting the function releases the cached embeddings and the predictor,
                    // leaving the state at SetupNeeded.
                    if (m_model.Function == FunctionStyle.ErrorUnset)
                    {
                        ClearPlaneEmbeddings();
                        ShutdownPredictor();
                    }
                    break;

                // The cache is keyed by plane only, so a frame change must drop every entry.
                case "WorkingFrame":
                    if (IsActive)
                    {
                        ClearPlaneEmbeddings();
                        RunEncoder();
                    }
                    break;

                // Here the cache is kept because it is keyed by plane. RunEncoder reuses a cached
                // entry or encodes the new plane.
                case "WorkingPlane":
                    if (IsActive)
                    {
                        RemovePreview();
                        m_lastPrediction = null;
                        RunEncoder();
                    }
                    break;

                // Switching between whole plane and visible area changes the encoded region, so
                // re-encoding is forced.
                case "SamWorkOnWholePlane":
                    if (IsActive)
                        RunEncoder(true);
                    break;

                case "EditFigure":
                    if (!m_model.HasEditFigure)
                        m_lastPrediction = null;
                    break;

                // The flag becomes true when the menu closes, which makes OnMouseDown ignore the
                // next press.
                case "ContextMenuShown":
                    m_contextMenuShownRecently = !m_model.ContextMenuShown;
                    break;
            }
       }

        protected override void UpdateToolCursor()
        {
            // Busy states show the wait cursor; every other state falls back to the base cursor
            // logic.
            if (m_model.State == ToolState.Initializing
                    || m_model.State == ToolState.Calculating)
            {
                SetToolCursor(Cursors.WaitCursor);
                return;
            }
            base.UpdateToolCursor();
        }

        protected override void SetDefaultToolCursor()
        {
            SetToolCursor(SamModeCursor);
        }

        public override void PrepareFinishEditing()
        {
            CancelPreview();
            base.PrepareFinishEditing();
        }

        protected override void DiscardAllPlaneFigures()
        {
            // Discarding the plane's figures also forgets the last result, so hovering inside its
            // old outline shows previews again.
            m_lastPrediction = null;
            m_lastPredictionPoints = null;
            base.DiscardAllPlaneFigures();
        }

        /// <summary>
        /// Removes every transient visual and forgets the press and release positions.
        /// </summary>
        private void CancelPreview()
        {
            RemovePreview();
            RemoveBoxFigure();

            m_mouseDownPos = Point.Empty;
            m_mouseUpPos = Point.Empty;
        }

        /// <summary>
        /// The layer is refreshed even if no preview figure existed.
        /// </summary>
        private void RemovePreview()
        {
            if (m_feedbackLayer == null)
                return;

            if (m_samPreviewFigure != null)
            {
                m_feedbackLayer.remove(m_samPreviewFigure);
                m_samPreviewFigure = null;
            }

            m_feedbackLayer.update();
        }

        /// <summary>
        /// Encoding is stopped and all transient figures and the last result are dropped before the
        /// base finishes editing.
        /// </summary>
        public override void EditFinished()
        {
            StopEncoder();
            RemoveBoxFigure();
            RemovePreview();
            m_lastPrediction = null;
            base.EditFinished();
        }

        /// <summary>
        /// The feedback layer may already be gone; the field is still cleared.
        /// </summary>
        private void RemoveBoxFigure()
        {
            if (m_boxFigure != null)
            {
                m_feedbackLayer?.remove(m_boxFigure);
                m_boxFigure = null;
                m_feedbackLayer?.update();
            }
        }

        private void SetupPredictor()
        {
            // Runs only from ErrorUnset. Switching to Initializing right away keeps repeated calls
            // from scheduling several predictor jobs.
            if (m_model.State != ToolState.ErrorUnset)
                return;
            m_model.State = ToolState.Initializing;

            // detect model type to be used
            var modelType = ObjectPreferences.SamModel;
            var normalModelAvailable = false;
            try
            {
                // Probes for the Normal encoder model, falling back to Lite. If neither resolves,
                // the state becomes Error and no predictor job is scheduled.
                SamUtil.ResolveEncoderModelPath(SamModelType.Normal);
                normalModelAvailable = true;
            }
            catch (Exception)
            {
                //no normal model available
                try
                {
                    SamUtil.ResolveEncoderModelPath(SamModelType.Lite);
                }
                catch (Exception)
                {
                    m_model.State = ToolState.Error; //no model found
                    return;
                }
            }

            // create Gpu support
            CudaPreferences cudaPreferences = Browser.GetApplicationService<CudaPreferences>()
                                              ?? new CudaPreferences();

            m_model.SamGpuSetup = new SamGpuSupport(cudaPreferences.EffectiveUseCudaONNX(),
                cudaPreferences.CudaDeviceUuid);

            if (ObjectPreferences.SamModelAuto)
            {
                // In auto mode the Normal model is used only if it resolved, the GPU is enabled
                // and the device has at least GpuLargeModelRequiredMemory; otherwise Lite is used.
                modelType = normalModelAvailable && m_model.SamGpuSetup.Enabled && !(m_model.SamGpuSetup.DeviceMemory < SamUtil.GpuLargeModelRequiredMemory)
                                    ? SamModelType.Normal
                                    : SamModelType.Lite;
            }

            m_model.SamWorkOnWholePlane = ObjectPreferences.SamWorkOnWholePlane;
            if (ObjectPreferences.SamWorkOnWholePlaneAuto)
            {
                // In auto mode the whole plane is encoded on CPU, and only the visible area with a
                // GPU.
                m_model.SamWorkOnWholePlane = !m_model.SamGpuSetup.Enabled;
            }

            // Initial guess; CreatePredictor_JobFinished replaces it with what the created
            // predictor reports.
            m_model.SamUsesGPU = m_model.SamGpuSetup.Enabled;

            var getPredictorJob = new CreatePredictorJob(modelType, m_model.SamGpuSetup);
            getPredictorJob.JobFinished += new JobFinishedEventHandler(CreatePredictor_JobFinished);
            Browser.JobManager.schedule(getPredictorJob);
        }

        private void CreatePredictor_JobFinished(Job job)
        {
            // On success the tool subscribes to device-usage changes and forces encoding. It also
            // selects the Create function if none was chosen yet. A null predictor leaves the tool
            // at SetupNeeded.
            m_predictor = (job as CreatePredictorJob).Predictor;
            if (m_predictor != null)
            {
                m_model.SamUsesGPU = m_predictor.UsesGPU;
                CudaManagement.DeviceUsageManagement.DeviceUsageChanged += DeviceUsageManagement_DeviceUsageChanged;
                RunEncoder(true); // force

                if (m_model.Function == FunctionStyle.ErrorUnset) // no function selected yet: switch to create mode
                { m_model.Function = FunctionStyle.Create; }
            }
            else
            {
                m_model.State = ToolState.SetupNeeded;
            }
        }

        private void DeviceUsageManagement_DeviceUsageChanged(object sender, CudaUsageEventArgs e)
        {
            if (m_predictor == null)
                return;

            // A predictor that fell back to CPU is rebuilt once the device-usage event reports a
            // change while the GPU setup is enabled.
            if (m_predictor.UsesGPU == false && m_model.SamGpuSetup.Enabled) // still using CPU?
            {
                Trace.WriteLine("GPU is avialable again - try to re-initialite SAM predictor");
                ReinitializePredictor();
            }
        }

        private void ReinitializePredictor()
        {
            // All steps run inside one callback on the UI thread, in this order: stop encoding,
            // remove visuals, drop the cache, shut down, then set up.
            BrowserUI.RunUI(() =>
               {
                   StopEncoder();
                   RemoveBoxFigure();
                   RemovePreview();
                   ClearPlaneEmbeddings();
                   ShutdownPredictor();
                   SetupPredictor();
               });
        }

        private void ShutdownPredictor()
        {
            // Unsubscribes before releasing the predictor. The cleanup job receives the predictor
            // reference before the field is cleared.
            CudaManagement.DeviceUsageManagement.DeviceUsageChanged -= DeviceUsageManagement_DeviceUsageChanged;
            StopEncoder();
            Browser.JobManager.schedule(new SAMToolCleanUpJob(m_predictor));
            m_predictor = null;
            m_model.State = ToolState.SetupNeeded;
        }

        #region --- encoder jobs

        public void RunEncoder(bool force = false)
        {
            // skip if embeddings exist (except forced)
            if (!force && Embeddings != null)
            {
                m_model.State = ToolState.Ready;
                return;
            }

            // no predictor created
            if (m_predictor == null)
            {
                // Without a predictor only setup is started. CreatePredictor_JobFinished later
                // calls this method again with force set.
                SetupPredictor();
                return;

            }

            // Without a viewer or an image there is nothing to encode, and the state stays
            // unchanged.
            var sliceViewModel = ViewerContext?.getStackViewModel();
            if (sliceViewModel == null)
                return;

            // usability test: scope owns an image 
            IImage5D image = sliceViewModel.getScope();
            if (image == null)
                return;


            // Cancels earlier encoding before the state becomes Calculating.
            StopEncoder();
            m_model.State = ToolState.Calculating;

            // prepare area and other meta data
            int plane = m_model.WorkingPlane;
            int frame = m_model.WorkingFrame;

            // stack area
            var stackBounds = sliceViewModel.getStackBounds();

            // get area of current roi
            var roi = sliceViewModel.getViewBounds();
            // The area defaults to the whole stack. When only the visible part is encoded, the
            // viewer rectangle transformed into stack coordinates replaces it, but only if the
            // transform is valid.
            var area = sliceViewModel.getStackBounds();

            if (!m_model.SamWorkOnWholePlane)
            {
                var imageOnTargetViewer = sliceViewModel.TransformViewerRectangle(
                    new Rectangle(0, 0, roi.Width, roi.Height));
                if (imageOnTargetViewer.IsValid)
                {
                    area = imageOnTargetViewer.Bounds;
                }
            }

            // An empty area cannot be encoded, so the state becomes Error.
            if (area.IsEmpty)
            {
                // not available info
                // -> no preview
                m_model.State = ToolState.Error;
                return;
            }

            // embeddings
            SamEmbeddings embeddings = new SamEmbeddings(plane, area);

            // stack image
            var scaledArea = embeddings.ScaledArea;
            // The whole stack is scaled by the same factor as the area, with edges floored. For
            // example, 2000x1000 at scale 0.5 gives 1000x500, from which ReadRGB takes scaledArea.
            var stackScaledArea = ScaleRectangle(stackBounds, embeddings.Scale, embeddings.Scale);

            // get interpolation mode (resize)
            var interpolation = embeddings.Scale < 1.0 ? Interpolation.Lanczos3 : Interpolation.Nearest;

            // visible channels
            var channels = Array.ConvertAll<uint, int>(
                sliceViewModel.getVisibleChannels().Where(c => c < image.Bounds.SizeC).ToArray(),
                item => (int)item);

            // create a image data tensor
            DenseTensor<byte> imageData =
                new DenseTensor<byte>(new[] { scaledArea.Height, scaledArea.Width, 4 });

            // Fills the height x width x 4 byte tensor with grey data for the working frame and
            // plane. Lanczos3 is used when shrinking, nearest neighbour otherwise. Channel indices
            // at or above the image's SizeC are filtered out beforehand.
            image.GetRGB().ReadRGB(stackScaledArea, scaledArea, imageData.Buffer.Span,
                frame, plane, RgbMode.Gray, interpolation, 1.0f, channels);

            // start async encoding process /w last viewer roi & plane constraint
            var job = new EncoderJob(m_predictor, imageData,
                    embeddings, ObjectPreferences.SamEncodingDelay);

            // The job is remembered after scheduling, so EncoderJobFinished accepts only this one.
            job.JobFinished += EncoderJobFinished;
            Browser.JobManager.schedule(job);
            m_lastEncoderJob = job;
        }

        private void StopEncoder()
        {
            // Cancels the whole EncoderJob family, not just the last job.
            Browser.JobManager.cancelFamily(EncoderJob.Family);
        }

        private void EncoderJobFinished(Job job)
        {
            // Finishes arriving after the tool fell back to ErrorUnset are ignored.
            if (m_model.State == ToolState.ErrorUnset)
                return;

            var encoderJob = job as EncoderJob;

            // only last encoder job is used (transfer state)

            if (encoderJob == m_lastEncoderJob)
            {
                m_lastEncoderJob = null;
                // Success caches the embeddings under the job's plane and marks the tool Ready. A
                // failure drops that plane; a cancellation with a live predictor still returns to
                // Ready, and everything else becomes ErrorUnset.
                if (job.Result == JobResult.Success)
                {
                    // store result
                    CachePlaneEmbeddings(encoderJob.Plane, encoderJob.Embeddings);
                    m_model.State = ToolState.Ready;
                }
                else
                {
                    ClearPlaneEmbeddings(encoderJob.Plane);
                    m_model.State = job.Result == JobResult.Cancelled && m_predictor != null
                        ? ToolState.Ready
                        : ToolState.ErrorUnset;
                }
            }
        }

        #endregion --- encoder jobs

        #region --- plane embeddings ---

        /// <summary>
        /// Embeddings for the working plane, or null if nothing is cached or that plane is missing.
        /// </summary>
        protected SamEmbeddings Embeddings
        {
            get
            {
                if (m_planeEmbeddings == null)
                    return null;

                // get embeddings for current plane
                if (m_planeEmbeddings.TryGetValue(m_model.WorkingPlane, out SamEmbeddings embeddings))
                {
                    return embeddings;
                }

                return null;
            }
        }

        private void CachePlaneEmbeddings(int plane, SamEmbeddings embeddings)
        {
            if (embeddings == null)
                return;

            if (m_planeEmbeddings == null)
            {
                m_planeEmbeddings = new Dictionary<int, SamEmbeddings>();
                m_lastUsedPlaneEmbeddings = new List<int>(EmbeddingsCacheSize + 2);
            }

            // Overwrites any earlier entry for the plane and moves the plane to the front of the
            // history.
            m_planeEmbeddings[plane] = embeddings;

            // update history
            m_lastUsedPlaneEmbeddings.Remove(plane);
            m_lastUsedPlaneEmbeddings.Insert(0, plane);

            // cleanup embeddings caches
            while (m_lastUsedPlaneEmbeddings.Count > EmbeddingsCacheSize)
            {
                var forgetPlane = m_lastUsedPlaneEmbeddings.Last();
                ClearPlaneEmbeddings(forgetPlane);
            }
        }

        private void ClearPlaneEmbeddings(int plane)
        {
            if (m_planeEmbeddings == null)
                return;

            // Removes the plane from both collections so they stay in step.
            m_planeEmbeddings.Remove(plane);
            m_lastUsedPlaneEmbeddings.Remove(plane);
        }

        private void ClearPlaneEmbeddings()
        {
            // Drops the whole cache; the next CachePlaneEmbeddings call creates new collections.
            m_planeEmbeddings = null;
            m_lastUsedPlaneEmbeddings = null;
        }

        #endregion --- plane embeddings ---

        #region --- scale image coordinates ---

        private int ScaleValue(int value, double scale, bool roundUp = false)
        {
            // Floors by default, ceilings on request. For example, scale 0.25 and value 7 give
            // 1.75, which becomes 1, or 2 with roundUp. Negative products floor downward, so -1.75
            // becomes -2.
            return roundUp
                ? (int)Math.Ceiling(scale * value)
                : (int)Math.Floor(scale * value);
        }

        private Point ScalePoint(Point p,
            double scaleX, double scaleY,
            Point? offset = null)
        {
            // Subtracts the offset first, then scales each axis.
            var off = offset ?? Point.Empty;

            return new Point(
                ScaleValue(p.X - off.X, scaleX),
                ScaleValue(p.Y - off.Y, scaleY)
            );
        }

        private Rectangle ScaleRectangle(Rectangle r,
            double scaleX, double scaleY,
            Point? offset = null)
        {
            var off = offset ?? Point.Empty;

            // Each edge is scaled on its own. For example, left 3 and right 8 at scale 0.5 become
            // 1 and 4, a width of 3 rather than 2.5 rounded.
            return Rectangle.FromLTRB(
                ScaleValue(r.Left - off.X, scaleX),
                ScaleValue(r.Top - off.Y, scaleY),
                ScaleValue(r.Right - off.X, scaleX),
                ScaleValue(r.Bottom - off.Y, scaleY)
            );
        }

        #endregion --- scale image coordinates ---

        #region --- sam prediction & preview

        public void DoPrediction(params Point[] points)
        {
            // Stored before the empty check, so an empty call also replaces the previous points.
            m_lastPredictionPoints = points;

            if (points == null || points.Length == 0)
                return;

            var prompt = CreateSamPrompt(points);

            DoPrediction(prompt);
        }

        public void DoPrediction(Rectangle roi)
        {
            // A box prompt clears the stored points, which turns off the inside-last-result check
            // in OnMouseMove.
            m_lastPredictionPoints = null;
            var prompt = CreateSamPrompt(roi);

            DoPrediction(prompt);
        }

        // core method that uses the SamEmbeddings/Sam Predictor Api
        private void DoPrediction(ISamPrompt prompt)
        {
            // Without embeddings nothing is predicted; encoding is restarted if the tool was
            // Ready. The result runs through the component filter only, not through preview
            // contact handling, before ShowPrediction.
            var embeddings = Embeddings;
            if (embeddings == null || embeddings.IsEmpty)
            {
                if (m_model.State == ToolState.Ready)
                    RunEncoder(); // reload embeddings?
                return;
            }

            var segmentationResult = RunPredictionCore(prompt);
            ShowPrediction(PostprocessPrediction(segmentationResult));

            RemoveBoxFigure();

            // advance to the next plane while an edit figure exists
            if (m_model.AutoAdvanceToTheNextPlane)
                if (EditFigure != null)
                {
                    // After a successful prediction with an edit figure, auto-advance moves the
                    // viewer one plane forward and clears the release position.
                    var stackViewModel = ViewerContext.getStackViewModel();
                    StackViewModelCommands.SetPlane(ViewerContext,
                        (int)stackViewModel.getPlane() + 1);

                    // deactivates recently created preview until clicking into the workarea
                    m_mouseUpPos = Point.Empty;
                }
        }

        private ISamPrompt CreateSamPrompt(Rectangle roi)
        {
            // Returns null without embeddings. The box is first clipped to the encoded area, then
            // shifted by AreaOffset and scaled into embedding pixels. For example, offset (100,50)
            // and scale 0.5 turn stack box (120,60)-(140,80) into (10,5)-(20,15).
            var embeddings = Embeddings;
            if (embeddings == null || embeddings.IsEmpty)
                return null;

            // clip area
            var scaledArea = Rectangle.Intersect(roi, embeddings.Area);

            // transform roi => embedded area
            var embeddedArea =
                ScaleRectangle(scaledArea, embeddings.ScaleX, embeddings.ScaleY,
                    offset: embeddings.AreaOffset);

            return new SamRectanglePrompt(embeddedArea);
        }

        private ISamPrompt CreateSamPrompt(Point[] points, Point? outPoint = null)
        {
            var currentPlaneEmbeddings = Embeddings;
            if (currentPlaneEmbeddings == null || currentPlaneEmbeddings.IsEmpty)
                return null;

            // Each point is converted like the box corners. A given outPoint is converted the same
            // way through AreaOffsetX and AreaOffsetY.
            var embeddedPoints =
                points?.Select(p =>
                    ScalePoint(p, currentPlaneEmbeddings.ScaleX, currentPlaneEmbeddings.ScaleY,
                        offset: currentPlaneEmbeddings.AreaOffset)).ToArray();

            var embeddedOutPoint = !outPoint.HasValue
                ? (Point?)null
                : new Point(ScaleValue(outPoint.Value.X - currentPlaneEmbeddings.AreaOffsetX,
                        currentPlaneEmbeddings.ScaleX),
                    ScaleValue(outPoint.Value.Y - currentPlaneEmbeddings.AreaOffsetY,
                        currentPlaneEmbeddings.ScaleY));

            return new SamPointPrompt(embeddedPoints, embeddedOutPoint);
        }

        private RegionMask RunPredictionCore(Rectangle roi)
        {
            return RunPredictionCore(CreateSamPrompt(roi));
        }

        private RegionMask RunPredictionCore(params Point[] points)
        {
            return RunPredictionCore(CreateSamPrompt(points));
        }

        /// <summary>
        /// Returns null without a predictor or a prompt. A failure inside the predictor is logged
        /// and also yields null.
        /// </summary>
        private RegionMask RunPredictionCore(ISamPrompt prompt)
        {
            // predictor needed?
            if (m_predictor == null)
                return null;

            // prediction area needed
            if (prompt == null)
                return null;

            // we need embeddings
            var plane = Embeddings;
            if (plane.IsEmpty)
                return null;

            RegionMask retMask = null;

            // use the prompt...
            try
            {
                retMask = m_predictor.PredictRegionMask(plane.Tensor, prompt, CancellationToken.None);
            }
            catch (Exception e)
            {
                var log = LogManager.GetLogger(typeof(DrawToolSAM));
                log.Error($"Prediction failed: {e}");
            }
            if (retMask == null)
                return null;

            // Passes the area offset and the inverse scales 1/ScaleX and 1/ScaleY to Zoom, undoing
            // the mapping of CreateSamPrompt and returning the mask in stack coordinates.
            return RegionMaskOperations.Zoom(retMask,
                0, 0,
                plane.AreaOffsetX, plane.AreaOffsetY,
                1.0 / plane.ScaleX, 1.0 / plane.ScaleY);
        }

        private RegionMask PostprocessPrediction(RegionMask mask)
        {
            if (mask == null)
                return null;
            // Filtering only runs when the mask splits into more than one connected component.
            if (m_model.SamPostprocessing != SamPostprocessing.Nothing)
            {
                RegionMask[] components =
                    RegionMaskOperations.ExtractConnectedComponents(mask, ObjectPreferences.DrawToolUseFullConnectivity);

                if (components.Length > 1)
                {
                    RegionMask thresholdUnion = RegionMask.Empty;
                    RegionMask largestObject = RegionMask.Empty;
                    var maxObjectSize = 0;
                    var thresholdWidth = (int)(mask.Bounds.SizeX * ObjectPreferences.SamResultMinPercentage);
                    // Minimum component size is the mask's bounds times SamResultMinPercentage.
                    // For example, bounds of 200x100 at 0.1 give 20x10, so a 25x8 component is
                    // dropped.
                    var thresholdHeight = (int)(mask.Bounds.SizeY * ObjectPreferences.SamResultMinPercentage);

                    // DiscardSmalls unites components strictly larger than the minimum in both
                    // directions; if none qualifies, the result is the empty mask. LargestOnly
                    // compares bounding-box areas and keeps the first of equal sizes.
                    foreach (var comp in components)
                    {
                        // filter 1: discards smalls
                        if (m_model.SamPostprocessing == SamPostprocessing.DiscardSmalls &&
                            comp.Bounds.SizeX > thresholdWidth && comp.Bounds.SizeY > thresholdHeight)
                            thresholdUnion = RegionMaskOperations.Union(thresholdUnion, comp);

                        // filter 2: take only the largest
                        var compSize = comp.Bounds.SizeX * comp.Bounds.SizeY;
                        if (compSize > maxObjectSize)
                        {
                            maxObjectSize = compSize;
                            largestObject = comp;
                        }
                    }

                    mask = base.m_model.SamPostprocessing switch
                    {
                        SamPostprocessing.DiscardSmalls => thresholdUnion,
                        SamPostprocessing.LargestOnly => largestObject,
                        _ => mask
                    };
                }
            }

            return mask;
        }

        private RegionMask PostprocessPreview(RegionMask mask)
        {
            if (mask == null)
                return null;

            // Works on a copy. Neighbours are tested against the unmodified mask, even after
            // earlier neighbours changed the copy.
            var returnMask = RegionMaskOperations.Copy(mask);
            if (m_model.SamPreviewContactHandling)
            {
                var neighbours = m_model.PlaneFigures
                        .Where(f => f.Type == FigureType.Normal)
                        .ToList();
                foreach (var neighbour in neighbours)
                {
                    // Touch cuts intersecting Normal figures out of the preview, and Merge adds
                    // them. Any other handling leaves the preview as is. Hole filling applies only
                    // inside this contact-handling branch.
                    if (neighbour.intersects(mask))
                    {
                        switch (m_model.ContactHandling)
                        {
                            case DrawToolContactHandling.Touch:
                                returnMask = RegionMaskOperations.Difference(returnMask, neighbour.RegionMask);
                                break;

                            case DrawToolContactHandling.Merge:
                                returnMask = RegionMaskOperations.Union(returnMask, neighbour.RegionMask);
                                break;

                            default:
                                // cut out, like the user wants
                                break;
                        }
                    }
                }
                if (m_model.PreventHoles)
                    returnMask = RegionMaskOperations.FillInclusions(returnMask);
            }

            return returnMask;
        }

        #endregion --- sam prediction & preview

        /// <summary>
        /// Shows a given prediction as edit figures
        /// </summary>
        /// <param name="prediction">Mask to show</param>
        public void ShowPrediction(RegionMask prediction)
        {
            // A null prediction changes nothing.
            if (prediction == null)
                return;

            // multi object preview
            var remainingMask = prediction;
            // first, remove the preview
            RemovePreview();

            // update edit object requires to be discarded in this case...
            if (m_model.ContactHandling != DrawToolContactHandling.Merge)
                EditFigure = null;

            // handle overlapping constraints
            remainingMask = ConsiderContactHandling(remainingMask);

            // postprocess mask
            if (m_model.ContactHandling == DrawToolContactHandling.Touch)
                remainingMask = PostprocessPrediction(remainingMask);

            // save last prediction
            m_lastPrediction = remainingMask;

            // Each connected component of the result either merges into an intersecting edit
            // figure, in Merge mode, or becomes its own edit figure.
            if (remainingMask != null)
            {
                foreach (RegionMask maskPart in RegionMaskOperations.ExtractConnectedComponents(remainingMask,
                             ObjectPreferences.DrawToolUseFullConnectivity))
                {
                    // check edit intersection to merge
                    if (m_model.ContactHandling == DrawToolContactHandling.Merge
                        && EditFigure != null && EditFigure.intersects(maskPart))
                    {
                        var union = RegionMaskOperations.Union(EditFigure.RegionMask, maskPart);
                        UpdateFigure(EditFigure, union);
                    }
                    else
                    {
                        CreateEditFigure(maskPart);
                    }
                }

                // fill holes
                if (EditFigure != null && m_model.PreventHoles)
                {
                    // Fills holes only in the current edit figure after all components were
                    // applied.
                    var difference = RegionMaskOperations.FillInclusions(EditFigure.RegionMask);
                    UpdateFigure(EditFigure, difference);
                }
            }

            // Simplification runs within the edit figure's bounds, and the layer is redrawn only
            // when it reports a change. The plane-figure trigger fires in every non-null case.
            if (m_model.ActiveSimpleDrawClass != null && EditFigure != null)
            {
                if (SimplifyPlaneFigures(this.m_model.EditFigure.Bounds))
                    m_feedbackLayer?.update();
            }

            FireActionTrigger_PlaneFigureUpdated();
        }
    }
}
