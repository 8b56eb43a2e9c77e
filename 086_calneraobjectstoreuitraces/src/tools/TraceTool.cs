/*
 * Provides an interactive stack-viewer tool for drawing, selecting and connecting traces, and for
 * starting traces from segment objects used as cell bodies. On activation it hooks the viewer
 * adapter's mouse and key events, turns on the trace fade-out, and opens a TraceEditSession. The
 * session loads the type-50 objects of the working frame into NeuronEditSupport entries and a
 * preview adapter. Each input event refreshes the cursor's data location, the segment under it and
 * the nearest trace point, then passes a Trigger to UpdateToolState. UpdateToolState is a state
 * machine keyed on (ToolMode, ToolState, Trigger) that runs edits through ActionSupport and sets
 * the cursor and tooltips. Edits stay in the session until SaveEditSession writes them; most
 * document, scope, frame, plane and settings changes first offer to save and then queue a session
 * restart.
 */
namespace calnera.objectstoreui.traces.tools {
    using calnera.browser;
    using calnera.browser.commands;
    using calnera.browser.image;
    using calnera.browser.interop;
    using calnera.browser.preview;
    using calnera.browser.ui;
    using calnera.browser.util;
    using calnera.ImageAbstraction;
    using calnera.objectstore;
    using calnera.objectstore.commands;
    using calnera.objectstore.edit;
    using calnera.objectstore.edit.intern;
    using calnera.objectstore.edit.trace;
    using calnera.objectstore.edit.utils;
    using calnera.objectstore.features;
    using calnera.objectstore.regionmask;
    using calnera.objectstore.styles;
    using calnera.objectstoreui.traces.tools.vieweradapter;
    using calnera.shareui.tools;
    using calnera.shareui.tools.actions;
    using calnera.visionui;
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;

    using Preferences = calnera.objectstoreui.traces.preferences;

    
    /// <summary>
    /// Acts as the action context that TraceToolActions and ActionSupport call back into. All
    /// interaction state lives in instance fields plus the TraceToolModel in Model, and the
    /// session-bound parts are rebuilt by StartEditSession.
    /// </summary>
    public class TraceTool : AbstractToolImpl, TraceToolActionContext, IActionContext, IAdaptable {
        /// <summary>
        /// Bounds for the automatic pick radius in data pixels. CalculateAutoPickProximityValue
        /// clamps its zoom-derived value into 1..256 before applying the 3D and scope-size
        /// adjustments.
        /// </summary>
        private static int AutoPickProximityMin = 1;
        private static int AutoPickProximityMax = 256;


        /// <summary>
        /// Cursors are loaded once and shared by every instance; UpdateMousePointer chooses one
        /// from the tool mode and tool state.
        /// </summary>
        internal static Cursor NewCursor = CursorFactory.LoadCursor(Properties.Resources.cursor_new);
        internal static Cursor DrawCursor = CursorFactory.LoadCursor(Properties.Resources.cursor_draw);
        internal static Cursor SelectCursor = CursorFactory.LoadCursor(Properties.Resources.cursor_point);
        internal static Cursor AddCursor = CursorFactory.LoadCursor(Properties.Resources.cursor_add);
        internal static Cursor MoveCursor = CursorFactory.LoadCursor(Properties.Resources.cursor_move);
        internal static Cursor ForbiddenCursor = CursorFactory.LoadCursor(Properties.Resources.cursor_forbidden);
        internal static Cursor ConnectCursor = CursorFactory.LoadCursor(Properties.Resources.cursor_target);
        internal static Cursor CellBodyCursor = CursorFactory.LoadCursor(Properties.Resources.cursor_segment);
        internal static Cursor HandOpenCursor = CursorFactory.LoadCursor(TeltaTec.Resources.Cursors.hand_open_cursor);
        internal static Cursor HandClosedCursor = CursorFactory.LoadCursor(TeltaTec.Resources.Cursors.hand_closed_cursor);
        internal static Cursor WaitCursor = CursorFactory.LoadCursor(Properties.Resources.cursor_wait);
        /// <summary>
        /// The mouse must move at least 3 screen pixels on one axis before DragViewTo pans. Smaller
        /// moves leave the anchor where it is, so they add up until the threshold is crossed.
        /// </summary>
        private static int DragView_MinDistance = 3;
        /// <summary>
        /// Interaction state of the tool. It is only written through CurrentToolState, whose setter
        /// also refreshes the cursor.
        /// </summary>
        private enum ToolState {
            None = 0,
            CanNew = 1,
            CanNewCellBody = 2,
            CanSelect = 3,
            Selected = 4,
            Draw = 5,
            CanConnect = 6,
            CanConnectCellBody = 7,
            Forbidden = 8,
            Deselect = 9,
            CanDrag = 10,
            Drag = 11,
        }

        /// <summary>
        /// Kinds of events fed into UpdateToolState. BackgroundTaskFinished comes from the line
        /// tracer's CalculationStepFinished event.
        /// </summary>
        private enum Trigger {
            MouseDown,
            MouseUp,
            MouseMove,
            MouseLeave,
            MouseEnter,
            KeyDown,
            KeyUp,
            ActionPerformed,
            ModeChanged,
            BackgroundTaskFinished
        }
        /// <summary>
        /// In these states UpdateToolState hides the marker on the trace point under the cursor
        /// after every call. These are also the only states in which UpdateRegionPointMarker may
        /// show the region marker for a new point location.
        /// </summary>
        private static ToolState[] NoPointMarkerStates = new[] {
            ToolState.CanNew,
            ToolState.CanNewCellBody,
            ToolState.Draw,
            ToolState.CanConnectCellBody
        };

        /// <summary>
        /// In these states UpdateToolState shows a tooltip near the mouse, either a forbidden
        /// reason or a smart-draw hint, and hides it when there is nothing to say.
        /// </summary>
        private static ToolState[] NotificationStates = new[] {
            ToolState.Draw,
            ToolState.Forbidden
        };
        #region data access and property support
        /// <summary>
        /// Holds one edit support per trace loaded by StartEditSession, plus at most one with
        /// ObjectId 0 that GetEditSupportForNewTrace creates for new traces. The list is cleared in
        /// StopEditSession.
        /// </summary>
        private List<NeuronEditSupport> m_editSupports = new List<NeuronEditSupport>();
        /// <summary>
        /// Scope id recorded by StopEditSession; RestoreSelection compares it with the new working
        /// scope before reusing the selected points.
        /// </summary>
        private string m_lastScopeId = string.Empty;
        /// <summary>
        /// Lower bound for the live tracer's data scale; GetLineTracerScale never returns less than
        /// this.
        /// </summary>
        private float m_liveTracingScale = 0.5f; // also depending on image
        /// <summary>
        /// Edge length of the live PathTracer. GetLineTracerScale also uses its cube as the voxel
        /// budget for the scale.
        /// </summary>
        private int m_liveTracingResolution = 256;
        /// <summary>
        /// RefineTrace caps each pair's extent at this many samples and downscales the data beyond
        /// it.
        /// </summary>
        private int m_offlineTracingResolution = 768;
        /// <summary>
        /// Added on each side of the offline tracer's resolution, so its size is the resolution
        /// plus 32.
        /// </summary>
        private int m_offlineTracingBorder = 16;

        private TraceEditSession m_editSession;
        private TraceToolPreviewAdapter m_viewerAdapter;
        /// <summary>
        /// Fade-out settings restored by OnDeactivating. ObjectStyleDefaults_Changed overwrites
        /// them, so a style change made while the tool is active becomes the value restored on
        /// exit.
        /// </summary>
        private float m_originalTraceFadeOut;
        private bool m_originalShowTraceFadeOut;
        private ILineTracer m_lineTracer;
        private ToolTip m_notificationToolTip;
        /// <summary>
        /// Pick radius used when Model.PickProximity is 0. Recomputed on session start and on zoom
        /// changes.
        /// </summary>
        private int AutoPickProximityValue = 2;
        /// <summary>
        /// True only while SaveEditSession runs. Document_ObjectChanged and RestartSession check it
        /// to ignore the object-change events caused by the save itself.
        /// </summary>
        private bool m_savingSession;
        private IToolAdapter3d m_toolAdapter3d;
        /// <summary>
        /// Reason text set by CanConnect and CanConnectCellbody. It is shown as a tooltip in the
        /// Forbidden state and cleared when the state leaves Forbidden.
        /// </summary>
        private string m_lastForbiddenReason;

        /// <summary>
        /// Subscribes to Model property changes right away, so mode, selection and channel changes
        /// are routed through Model_PropertyChanged from the start.
        /// </summary>
        public TraceTool() {
            Model = new TraceToolModel();
            Model.PropertyChanged += Model_PropertyChanged;

            ActionSupport = new ActionSupport(this);
            m_notificationToolTip = new ToolTip();
        }

        public ActionSupport ActionSupport { get; internal set; }

        /// <summary>
        /// Returns the tool itself when it implements T. Otherwise it returns ActionSupport or
        /// Model when T is exactly their type, and default(T) for anything else.
        /// </summary>
        T IAdaptable.GetAdapter<T>() =>
            this is T ? this as T :
            typeof(T) == typeof(ActionSupport) ? ActionSupport as T :
            typeof(T) == typeof(TraceToolModel) ? Model as T :
            default(T);

        /// <summary>
        /// The order matters: tool adapters are hooked first, then the fade-out is forced, then
        /// style changes are subscribed, and finally the edit session starts. The session start
        /// needs the viewer context and style defaults in place.
        /// </summary>
        protected override void OnActivated() {
            Vision.ProductUsage.ProductUsage.LogUseModule("tracing", "tool");
            // load tool adapters
            if (StackViewModel is IToolAware p) {
                // Only view models implementing IToolAware provide an adapter; when none is
                // returned, no mouse or key events are hooked here.
                m_toolAdapter3d = p.ActivateTool(ToolInstance) as IToolAdapter3d;
            }

            if (m_toolAdapter3d != null) {
                m_toolAdapter3d.MouseMove += ViewerContext_MouseMove;
                m_toolAdapter3d.MouseDown += ViewerContext_MouseDown;
                m_toolAdapter3d.MouseUp += ViewerContext_MouseUp;
                m_toolAdapter3d.MouseWheel += ViewerContext_MouseWheel;
                m_toolAdapter3d.KeyDown += ViewerContext_KeyDown;
                m_toolAdapter3d.KeyUp += ViewerContext_KeyUp;
            }

            // The original fade-out values are captured before they may be forced below, so
            // OnDeactivating can put them back.
            m_originalShowTraceFadeOut = ObjectStyleDefaults.ShowTraceFadeOut;
            m_originalTraceFadeOut = ObjectStyleDefaults.TraceFadeOut;
            // activate z-projection
            if (!ObjectStyleDefaults.ShowTraceFadeOut || ObjectStyleDefaults.TraceFadeOut == 0) {
                // A fade-out is forced only when it is off or zero, using the default z-projection
                // from the trace preferences.
                ObjectStyleDefaults.ShowTraceFadeOut = true;
                ObjectStyleDefaults.TraceFadeOut = Preferences.TracePreferences.TraceToolDefaultZProjection;
                ObjectStyleDefaults.RaiseChanged();
            }

            // The subscription comes after the forced RaiseChanged so the forced values are not
            // recorded as the originals.
            ObjectStyleDefaults.Changed += ObjectStyleDefaults_Changed;
            // start editing session
            StartEditSession();
        }

        /// <summary>
        /// Asks about saving before StopEditSession drops the session, because answering No loses
        /// the pending edits at that point. Tool adapters are unhooked and the tool is deactivated
        /// last.
        /// </summary>
        protected override void OnDeactivating() {
            // save data
            AskForSave();
            // remove selection
            HideTracePointMarker();
            DeselectAllPoints();
            // stop editing session
            StopEditSession();
            // restore defaults
            ObjectStyleDefaults.Changed -= ObjectStyleDefaults_Changed;
            // Restores only when the current fade-out differs from the recorded original, which
            // avoids a needless RaiseChanged.
            if (m_originalTraceFadeOut != ObjectStyleDefaults.TraceFadeOut) {
                ObjectStyleDefaults.ShowTraceFadeOut = m_originalShowTraceFadeOut;
                ObjectStyleDefaults.TraceFadeOut = m_originalTraceFadeOut;
                ObjectStyleDefaults.RaiseChanged();
            }

            // unload tool adapters
            if (m_toolAdapter3d != null) {
                m_toolAdapter3d.MouseMove -= ViewerContext_MouseMove;
                m_toolAdapter3d.MouseDown -= ViewerContext_MouseDown;
                m_toolAdapter3d.MouseUp -= ViewerContext_MouseUp;
                m_toolAdapter3d.MouseWheel -= ViewerContext_MouseWheel;
                m_toolAdapter3d.KeyDown -= ViewerContext_KeyDown;
                m_toolAdapter3d.KeyUp -= ViewerContext_KeyUp;
            }

            if (StackViewModel is IToolAware p) {
                p.DeactivateTool(ToolInstance);
            }

            m_toolAdapter3d = null;
        }

        /// <summary>
        /// Tracks style changes made while the tool is active so deactivation restores the latest
        /// user choice rather than the value at activation.
        /// </summary>
        private void ObjectStyleDefaults_Changed(object sender, EventArgs e) {
            m_originalShowTraceFadeOut = ObjectStyleDefaults.ShowTraceFadeOut;
            m_originalTraceFadeOut = ObjectStyleDefaults.TraceFadeOut;
        }

        /// <summary>
        /// Builds a fresh rule on each call for the preview adapter, with object type 50 drawn at
        /// its center in both 2D and 3D.
        /// </summary>
        private IEngineRule GetTraceStyle() {
            return new BasicEngineRule(new ObjectStyle() {
                ObjectType = 50,
                Visualization2D = ObjectVisualization.Center,
                Visualization3D = ObjectVisualization.Center
            });
        }

        /// <summary>
        /// Without a viewer adapter, for example before the first session, the tool assumes 2D.
        /// </summary>
        public bool Is2D => m_viewerAdapter == null || m_viewerAdapter.Is2D;

        #region Edit Sessions

        /// <summary>
        /// Any existing session is stopped first. The method returns without a session when there
        /// is no viewer context, document or scope, and every later handler checks for that.
        /// Otherwise it sets the working frame and channel, opens the session and preview adapter,
        /// builds the line tracer, and loads the visible traces as edit supports.
        /// </summary>
        protected void StartEditSession() {
            if (m_editSession != null) {
                StopEditSession();
            }

            if (ViewerContext == null) {
                return;
            }

            var doc = ViewerContext.getDocument();
            if (doc == null) {
                return;
            }

            Model.WorkingScope = StackViewModel.getScope();
            if (Model.WorkingScope == null) {
                return;
            }

            // The frame comes from the view model's tick. The channel is the first visible one, or
            // 0 when no channel is visible.
            Model.WorkingFrame = (int)StackViewModel.getTick();
            Model.WorkingChannel = (int)StackViewModel.getVisibleChannels().FirstOrDefault();

            // Whether traces are read from and saved to analysis storage or object storage follows
            // the object settings.
            var type = StackViewModel.ObjectSettings.UseAnalysis ? DocumentStorageType.Analysis : DocumentStorageType.Objects;
            // With no primary object setting the session opens with an empty tag list.
            var tags = StackViewModel.ObjectSettings.Primary?.Tags ?? new string[0];

            // The session name is the undo label passed to TraceEditSession.
            m_editSession = new TraceEditSession("Edit Traces");
            m_editSession.Open(doc, type, Model.WorkingScope, tags);

            // The callback given to the preview adapter switches the browser back to its default
            // tool.
            m_viewerAdapter = new TraceToolPreviewAdapter(PreviewAdapterFactory.CreatePreviewAdapter(ViewerContext,
                ViewerLayer.All,
                () => BrowserUI.ToolManager.activateDefaultTool()));
            m_viewerAdapter.PreviewName = "Trace tool";
            // Must run after WorkingFrame and WorkingChannel are set, because the tracer's
            // BufferedDataManager is bound to them.
            InitializeLineTracer();
            CalculateAutoPickProximityValue();


            // register edit supports with objects
            var objects = StackViewModel.ObjectSettings.ShowOnlySelected ?

                StackViewModel.getViewSelection().ToSet() : Enumerable.Empty<long>();

            // Current z plane, used to narrow the loaded traces when the primary setting uses
            // CurrentZ.
            var plane = StackViewModel.getPlane();
            int count = 0;
            var factory = doc.GetObjectStoreFactory(StackViewModel.ObjectSettings.UseAnalysis);
            // Traces are loaded only when objects are shown and the primary setting includes type
            // 50; otherwise count stays 0 and the tool starts in Draw mode.
            if (StackViewModel.ObjectSettings.ShowObjects) {
                if (StackViewModel.ObjectSettings.Primary.HasObjectType(50)) {
                    using (var command = factory.CreateCommands()) {
                        var scopeid = command.GetScopeID(Model.WorkingScope);
                        var selection = new Selection();
                        selection.SetScope(scopeid);
                        // With ShowOnlySelected only the ids in the view selection are loaded,
                        // which is why ViewSelectionChanged may restart the session.
                        if (StackViewModel.ObjectSettings.ShowOnlySelected) {
                            selection.SetIdRange(objects);
                        }
                        // Loads only objects present in the working frame (T1 = T2 = frame).
                        selection.SetBounds(new SelectionBounds() {
                            T1 = Model.WorkingFrame,
                            T2 = Model.WorkingFrame,
                        });
                        // Restricting z to the current plane is why PlaneChanged restarts the
                        // session only when CurrentZ is set.
                        if (StackViewModel.ObjectSettings.Primary.CurrentZ) {
                            selection.Bounds.Z1 = selection.Bounds.Z2 = (int)plane;
                        }
                        selection.SetTags(StackViewModel.ObjectSettings.Primary.Tags);
                        // AllTags requires every selected tag on an object; otherwise any one tag
                        // is enough.
                        selection.TagMode = StackViewModel.ObjectSettings.Primary.AllTags ? TagSelectionMode.ObjectContainsAllSelectedTags : TagSelectionMode.ObjectContainsAnyOfTheSelectedTags;
                        selection.ObjectTypes = new[] { 50 };
                        var objs = ObjectStoreHelper.LoadObjects(command.Store, selection);
                        // Objects for which the session returns no edit support are skipped and
                        // not counted.
                        foreach (var obj in objs) {
                            var editSupport = m_editSession.GetNeuronEditSupport(obj.Id);
                            if (editSupport != null) {
                                m_editSupports.Add(editSupport);
                                count++;
                            }
                        }
                        // Hands the preview adapter a snapshot of the loaded traces together with
                        // the trace style.
                        m_viewerAdapter.BeginEdit(m_editSupports.Select(x => new TraceObject() {
                            Id = x.ObjectId,
                            Layout = new TraceLayout() {
                                Trace = x.Trace.Trace
                            }
                        }), GetTraceStyle());

                    }
                }
            }
            // Example: count 0 gives "Create traces:", count 1 gives "Edit 1 trace:", and count 3
            // gives "Edit 3 traces:".
            OptionsBar.EditTargetText = count == 0 ? $"Create traces:" : $"Edit {count} trace{(count > 1 ? "s" : "")}:";
            // Refreshes m_segmentInViewSelection. A new trace from the selected segment is offered
            // only in Draw mode and only when no traces were loaded.
            if (CheckViewSelectionForSegment(StackViewModel.getViewSelection())) {
                if (ToolMode == ToolMode.Draw && count == 0) {
                    AskForStartNewTraceWithSegment(m_segmentInViewSelection);
                }
            }
            // if no trace selected activate draw mode
            if (count == 0) {
                // Drawing becomes the default when nothing is editable. The change goes through
                // Model.ToolMode, and Model_PropertyChanged reacts to the resulting "ToolMode"
                // property change.
                ToolMode = ToolMode.Draw;
            }
            RefreshToolbarActionItems();
        }

        /// <summary>
        /// Writes the backing field directly to skip the CurrentTracePoint setter's re-render, then
        /// hides the marker and clears the selection.
        /// </summary>
        public void RemoveSelection() {
            m_currentTracePoint = null;
            HideTracePointMarker();
            DeselectAllPoints();
        }

        /// <summary>
        /// When a shortcut fires, the hovered point is dropped; its setter hides the marker and
        /// re-renders the selection markers.
        /// </summary>
        private bool HandleShortcuts(Keys keyCode, Keys modifiers) {
            var handled = ActionUiBuilder.HandleShortcuts(TraceToolActions.GetActions(this), keyCode, modifiers);
            if (handled) {
                CurrentTracePoint = null;
            }

            return handled;
        }

        /// <summary>
        /// Always returns true so it can be chained with &amp;&amp; inside state-machine
        /// expressions.
        /// </summary>
        private bool HideTracePointMarker() {
            m_viewerAdapter?.HidePointerMarker();
            return true;
        }

        /// <summary>
        /// Returns false when no trace point is hovered. This makes it usable as a guard that also
        /// shows the marker as a side effect when it succeeds.
        /// </summary>
        private bool ShowTracePointMarker() {
            if (HasTracePoint) {
                m_viewerAdapter.ShowPointerMarker(CurrentTracePoint);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true so callers can chain it like the other hide helpers.
        /// </summary>
        private bool HideProgressNotifications() {
            m_viewerAdapter.HideNotifications();
            return true;
        }

        /// <summary>
        /// Shows the region marker only when there is a location, the preference is on, and the
        /// current state is in NoPointMarkerStates. It never hides the marker itself;
        /// UpdateToolState and the other hide helpers do that.
        /// </summary>
        private bool UpdateRegionPointMarker(ImageDataCoordinates? dataLocation) {
            if (!dataLocation.HasValue) {
                return false;
            }

            if (!Preferences.TracePreferences.ShowRegionMarkerForNewPointLocation) {
                return false;
            }

            if (!NoPointMarkerStates.Contains(CurrentToolState)) {
                return false;
            }

            m_viewerAdapter.ShowPointerMarker(dataLocation.Value, PointMarkerType.Region);
            return true;
        }

        /// <summary>
        /// Returns false with no session or nothing to store. Otherwise it saves and merges the ids
        /// into the view selection. Example: selection {1,2}, added {5}, modified {2}, deleted {1}
        /// gives {2,5}. The m_savingSession flag brackets the whole save.
        /// </summary>
        protected bool SaveEditSession() {
            if (m_editSession == null) {
                return false;
            }

            if (!m_editSession.CanStore) {
                return false;
            }

            m_savingSession = true;
            bool changed = m_editSession.SaveChanges(out var del, out var add, out var mod);

            if (changed) {
                var selection = StackViewModel.getViewSelection().ToSet();
                selection.UnionWith(add);
                selection.UnionWith(mod);
                selection.ExceptWith(del);
                // Writing the merged set back makes the saved traces the selected objects; this
                // matters when ShowOnlySelected drives what the next session loads.
                StackViewModel.getViewSelection().SetRange(selection.ToArray());

                // update object settings
                ObjectSettingsHelper.UpdateObjectSettings(StackViewModel, 50);
            }
            m_savingSession = false;
            return changed;
        }

        /// <summary>
        /// Hides the tooltip even when no session exists. It then clears the history, preview, edit
        /// supports and line tracer, and finally the working scope.
        /// </summary>
        protected void StopEditSession() {
            HideNotification();

            if (m_editSession == null) {
                return;
            }

            Model.ResetHistory();
            // Must be read before WorkingScope is set to null at the end of this method.
            m_lastScopeId = Model.WorkingScope.Id;
            m_viewerAdapter.EndEdit();
            m_editSupports.Clear();
            m_editSession = null;
            m_lineTracer?.Dispose();
            m_lineTracer = null;
            Model.WorkingScope = null;
        }

        /// <summary>
        /// Ignored while a save is in progress. Selection and marker are cleared before the stop
        /// because the selected TracePointReferences are bound to the old session's edit supports.
        /// </summary>
        protected void RestartSession(bool save) {
            if (m_savingSession) {
                return; // redundant attempts: document object changed
            }

            if (save) {
                SaveEditSession();
            }
            HideTracePointMarker();
            DeselectAllPoints();
            StopEditSession();
            StartEditSession();
        }

        /// <summary>
        /// Queues RestartSession with save = false on the browser's async runner. Callers that want
        /// to keep edits call AskForSave first.
        /// </summary>
        private void SafeRestartSession() {
            BrowserUI.RunAsync((bool save) => {
                RestartSession(save);
            }, false);
        }

        /// <summary>
        /// When the scope differs from the one recorded at the last stop, the selection is cleared.
        /// Otherwise each selected point's stack position is rounded to a voxel in the working
        /// frame and looked up again with the current pick radius.
        /// </summary>
        private void RestoreSelection() {
            if (!Model.WorkingScope.Id.Equals(m_lastScopeId)) {
                Model.ClearSelection(false);
                return;
            }

            if (Model.SelectedPoints.Count == 0) {
                return;
            }

            var dataLocations = Model.SelectedPoints.Select(p => new ImageDataCoordinates {
                X = (int)Math.Round(p.PositionInStackSpace.X),
                Y = (int)Math.Round(p.PositionInStackSpace.Y),
                Z = (int)Math.Round(p.PositionInStackSpace.Z),
                T = Model.WorkingFrame,
                Image = Model.WorkingScope
            });
            if (dataLocations.Count() == 0) {
                return;
            }

            var points = dataLocations.Select(loc => FindPoint(loc, PickProximity));
            Model.SetSelectedPoints(points.ToArray(), true);
        }

        /// <summary>
        /// Disposes any previous tracer before building a PathTracer over the working frame and
        /// channel. It is called on session start and when WorkingChannel changes. The step event
        /// drives BackgroundTaskFinished.
        /// </summary>
        private void InitializeLineTracer() {
            if (StackViewModel == null) {
                return;
            }

            m_lineTracer?.Dispose();

            var doc = StackViewModel.getDocument();
            var scope = StackViewModel.getScope();
            m_lineTracer = new PathTracer(new BufferedDataManager(doc, scope, Model.WorkingFrame, Model.WorkingChannel, GetLineTracerScale()),
                m_liveTracingResolution,
                Preferences.TracePreferences.DrawToolUseVesselness);
            m_lineTracer.CalculationStepFinished += LineTracer_CalculationStepFinished;
        }

        /// <summary>
        /// Returns the ratio of the 256³ voxel budget to the scope's voxel count, clamped to
        /// 0.5..1. Example: 512×512×64 voxels gives exactly 1; 1024×1024×100 gives about 0.16,
        /// which is clamped to 0.5. Without a stack model or scope it returns 0.5.
        /// </summary>
        private double GetLineTracerScale() {
            var viewerContext = (StackViewModelEventHandler)ViewerContext;
            var stackModel = viewerContext?.getStackViewModel();
            if (stackModel == null || stackModel.getScope() == null) {
                return m_liveTracingScale;
            }

            var scope = stackModel.getScope();
            // Casting to double before multiplying keeps large stacks from overflowing int.
            double pixels = (double)scope.Bounds.SizeX*scope.Bounds.SizeY*scope.Bounds.SizeZ;
            double expected = m_liveTracingResolution*m_liveTracingResolution*m_liveTracingResolution;
            return Math.Max(m_liveTracingScale, Math.Min(1, expected/pixels));
        }

        #endregion

        /// <summary>
        /// Replaces OptionsBar with a toolbar built from the tool's actions.
        /// RefreshToolbarActionItems and StartEditSession write to this control.
        /// </summary>
        protected override void FillOptionsBar(OptionsBar toolOptionsBar) {
            OptionsBar = ActionUiBuilder.CreateActionToolbar(TraceToolActions.GetActions(this), ActionEntries.Toolbar, Preferences.TracePreferences.ShowCategoryLabelsInToolbar);
            OptionsBar.ContextHelpId = 10007;
            OptionsBar.Dock = DockStyle.Fill;
            toolOptionsBar.Container.Controls.Add(OptionsBar);
        }

        /// <summary>
        /// Builds a new menu on each call from the action list, hiding disabled items unless the
        /// model option says to show them. Setting m_menuShown makes ViewerContext_MouseDown ignore
        /// clicks while the menu is up.
        /// </summary>
        protected void ShowContextMenu(System.Drawing.Point location) {
            if (ViewerContext == null) {
                return;
            }

            var viewer = BrowserUI.ViewerManager.getViewer(ViewerContext);
            if (viewer == null) {
                return;
            }

            var mouseControl = viewer.getMouseControl();
            if (mouseControl == null) {
                return;
            }

            var menu = ActionUiBuilder.CreateMenu(TraceToolActions.GetActions(this), ActionEntries.ContextMenu, !Model.ShowDisabledItemsContextMenuOption, Preferences.TracePreferences.ShowCategoryHeaderInContextMenu);
            if (menu != null) {
                menu.KeyDown += Menu_KeyDown;
                menu.Closed += Menu_Closed;
                menu.Show(mouseControl, location);
                m_menuShown = true;
            }
        }

        /// <summary>
        /// True from ShowContextMenu until 500 ms after the menu closes. During that window
        /// mouse-down events are ignored and HideMenu sends Escape.
        /// </summary>
        private bool m_menuShown;

        private void Menu_Closed(object sender, ToolStripDropDownClosedEventArgs e) {
            System.Threading.Tasks.Task.Delay(500).ContinueWith(t => m_menuShown = false);
        }

        /// <summary>
        /// Forwards menu keystrokes to the tool's key handling so shortcuts still work.
        /// SuppressKeyPress keeps the menu from acting on them, and the menu is then closed.
        /// </summary>
        private void Menu_KeyDown(object sender, KeyEventArgs e) {
            ViewerContext_KeyDown(sender, e);
            e.SuppressKeyPress = true;
            var menu = sender as ContextMenuStrip;
            if (menu != null) {
                menu.Close();
            }
        }

        /// <summary>
        /// Sends an Escape keystroke to the focused window only while the menu flag is set. It is
        /// called on model changes, selections, actions and mode switches.
        /// </summary>
        private void HideMenu() {
            if (!m_menuShown) {
                return;
            }
            SendKeys.Send("{ESC}");
        }

        /// <summary>
        /// Marshals the toolbar refresh onto the UI thread through BrowserUI.RunUI.
        /// </summary>
        private void RefreshToolbarActionItems() {
            BrowserUI.RunUI(OptionsBar.RefreshItems);
        }

        /// <summary>
        /// Returns false when nothing is pending; otherwise it saves and reloads the session.
        /// </summary>
        public bool CommitChanges() {
            if (!IsDirty) {
                return false;
            }
            RestartSession(true);
            return true;
        }

        /// <summary>
        /// Restarting without saving discards the session and its pending edits.
        /// </summary>
        public bool DiscardChanges() {
            if (!IsDirty) {
                return false;
            }
            RestartSession(false);
            return true;
        }

        /// <summary>
        /// Dispatches model changes by property name. "DrawStart" is handled as a no-op so it does
        /// not close the context menu, while any property not listed closes it through HideMenu.
        /// </summary>
        private void Model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            switch (e.PropertyName) {
                case "ToolMode":
                    ToolMode_Changed(Model.ToolMode);
                    break;
                case "SelectedPoints":
                    // When the selection becomes empty, the state machine resets to None and any
                    // running path detection is stopped.
                    if (!Model.SelectedPoints.Any()) {
                        CurrentToolState = ToolState.None;
                        CancelPathFinder();
                    }
                    UpdateSelectionMarkers();
                    if (Preferences.TracePreferences.AdjustPlaneToSelectedPoint) {
                        // Moves the view plane to the last selected point when the preference asks
                        // for it; multi-point selections suppress this through
                        // m_supressPlaneChanges.
                        AdjustCurrentPlaneToTracePoint(Model.LastSelectedPoint);
                    }

                    RefreshToolbarActionItems();
                    break;
                case "SupportingPoints":
                    UpdateSelectionMarkers();
                    break;
                case "WorkingChannel":
                    // The tracer's data manager is bound to one channel, so a channel change
                    // rebuilds it.
                    InitializeLineTracer();
                    break;
                case "SmartDrawOption":
                    // Turning smart draw off stops a running path detection.
                    if (!Model.SmartDrawOption) {
                        CancelPathFinder();
                    }
                    break;
                case "DrawStart":
                    break;
                default:
                    HideMenu();
                    break;
            }
        }

        #region data access and property support

        /// <summary>
        /// True only while an open session holds changes it can store.
        /// </summary>
        public bool IsDirty => m_editSession != null ? m_editSession.CanStore : false;

        /// <summary>
        /// Only asks when dirty. Answering No leaves the edits in the session, and the restart or
        /// stop that callers run next discards them.
        /// </summary>
        private void AskForSave() {
            if (IsDirty && System.Windows.Forms.MessageBox.Show("There are unstored modifications. Do you want to apply the changes you have made?",
                "Apply trace modifications?",

                MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) {
                SaveEditSession();
            }
        }

        /// <summary>
        /// Reloads only when something was pending; a clean session is left alone.
        /// </summary>
        protected override void ViewerContext_DocumentClosing(object sender, DocumentClosingEventArgs args) {
            if (IsDirty) {
                AskForSave();
                SafeRestartSession();
            }
        }

        protected override void ViewerContext_DocumentChanged(ViewModel sender, DocumentChangedEventArgs args) {
            SafeRestartSession();
        }

        /// <summary>
        /// A scope change invalidates every loaded trace, so the tool offers to save and then
        /// reloads.
        /// </summary>
        protected override void ViewerContext_ScopeChanged(object sender, ScopeEventArgs args) {
            AskForSave();
            SafeRestartSession();
        }

        /// <summary>
        /// The session loads only the working frame, so a frame change offers to save and reloads.
        /// </summary>
        protected override void ViewerContext_FrameChanged(object sender, FramePlaneEventArgs args) {
            AskForSave();
            SafeRestartSession();
        }

        /// <summary>
        /// The loaded traces depend on the plane only when CurrentZ narrows loading to it, so only
        /// then does a plane change reload.
        /// </summary>
        protected override void ViewerContext_PlaneChanged(object sender, FramePlaneEventArgs args) {
            if (m_editSession == null) {
                return;
            }
            if (StackViewModel.ObjectSettings.Primary.CurrentZ) {
                AskForSave();
                SafeRestartSession();
            }
        }

        /// <summary>
        /// Only zoom changes alter the screen-to-data ratio used by the automatic pick radius.
        /// </summary>
        protected override void ViewerContext_ViewPortChanged(object sender, ViewPortChangedEventArgs e) {
            if (e.Change != ViewPortChange.ZoomFactor) {
                return;
            }
            CalculateAutoPickProximityValue();
        }

        /// <summary>
        /// Ignored without a session or during this tool's own save. A change to any loaded trace
        /// restarts the session. Otherwise the store is queried for changed ids of type 50 in the
        /// working frame, so a newly relevant object also triggers a reload.
        /// </summary>
        protected override void Document_ObjectChanged(object sender, ObjectEventArgs args) {
            if (m_editSession == null) {
                return;
            }
            if (m_savingSession) {
                return; // ignore redundant changes resulting from store
            }

            if (m_editSupports.Where(n => args.ObjectIds.Contains(n.ObjectId)).Any()) {
                SafeRestartSession();
                return;
            }

            using (var store = DocumentObjectStore.GetStore(ViewerContext.getDocument(), StackViewModel.ObjectSettings.UseAnalysis).CreateStore()) {
                var scopeid = store.GetScopeID(Model.WorkingScope);
                var selection = new Selection();
                selection.SetScope(scopeid);
                selection.SetIdRange(args.ObjectIds);
                selection.SetBounds(new SelectionBounds() {
                    T1 = Model.WorkingFrame,
                    T2 = Model.WorkingFrame
                });
                selection.ObjectTypes = new[] { 50 };

                var changedBorders = ObjectStoreHelper.LoadObjects(store, selection);
                if (changedBorders.Any()) {
                    SafeRestartSession();
                }
            }
        }

        protected override void Document_ColorSettingsChanged(object sender, ColorSettingsEventArgs e) {
            if (m_editSession == null) {
                return;
            }
            // Assigning the unchanged WorkingScope runs the model's setter again after color
            // settings change.
            Model.WorkingScope = Model.WorkingScope;
        }

        /// <summary>
        /// On a channel change the first visible channel becomes the working channel;
        /// Model_PropertyChanged then rebuilds the line tracer.
        /// </summary>
        protected override void Document_StructureChanged(object sender, DocumentStructureChangedEventArgs e) {
            if (e.IsChannelChange) {
                Model.WorkingChannel = (int)StackViewModel.getVisibleChannels().FirstOrDefault();
                Model.WorkingScope = Model.WorkingScope;
            }
        }

        protected override void ViewerContext_ObjectSettingsChanged(object sender, EventArgs e) {
            AskForSave();
            SafeRestartSession();
        }

        /// <summary>
        /// Each finished tracer step re-runs the state machine so the draw preview can use the new
        /// data. It also refreshes the cursor, which shows the wait cursor only while calculation
        /// runs.
        /// </summary>
        private void LineTracer_CalculationStepFinished(object sender, EventArgs e) {
            UpdateToolState(Trigger.BackgroundTaskFinished);
            UpdateMousePointer(ToolMode, CurrentToolState);
        }
        #endregion
        #region calnera.shareui.tools.actions.IActionContext

        ViewerContext IActionContext.ViewerContext => base.ViewerContext;

        public ActionToolbarControl OptionsBar { get; internal set; }

        #endregion

        #region Tool mode, action context and tool state
        public TraceToolModel Model { get; internal set; }


        /// <summary>
        /// Converts 30 screen pixels into data pixels at the current zoom, then clamps the result
        /// to 1..256. Examples: zoom 2 gives 15, zoom 0.1 gives 300 clamped to 256, and zoom 100
        /// gives 0.3, which rounds to 0 and is clamped to 1.
        /// </summary>
        private void CalculateAutoPickProximityValue() {
            if (Model.WorkingScope == null) {
                return;
            }

            double factor = StackViewModel.ZoomFactorX;
            double value = Math.Round(30/factor);
            value = Math.Max(AutoPickProximityMin, Math.Min(AutoPickProximityMax, value));
            // In 3D the zoom-based value is replaced by 10, or by 0.5 divided by the X pixel size
            // when that is larger. Example: a pixel size of 0.02 gives 25.
            if (!Is2D) { // 3d: 1 screen pixel corresponds to x µm
                float factor3d = (1/(float)Model.WorkingScope.PixelSize.X)*0.5f; // 0.5 µm ~ 1 screen pixel
                value = 10;
                value = Math.Max(value, factor3d);
            }
            // Never larger than half of the smaller scope dimension in X or Y. Example: a scope of
            // 40×200 caps the radius at 20.
            value = Math.Min(value, Math.Min(Model.WorkingScope.Bounds.SizeX/2, (Model.WorkingScope.Bounds.SizeY/2)));
            AutoPickProximityValue = (int)value;
        }

        /// <summary>
        /// Always refreshes the segment in the view selection. With ShowOnlySelected the session
        /// reloads when the loaded trace ids and the selection differ in either direction. Example:
        /// loaded {3,4} and selected {4,7} differ by {3,7}, so it reloads; selecting a non-trace
        /// object counts as a difference too.
        /// </summary>
        protected override void StackViewModel_ViewSelectionChanged(ViewSelection source, ViewSelectionEventArgs args) {
            CheckViewSelectionForSegment(source);
            if (m_editSession == null) {
                return;
            }
            if (StackViewModel.ObjectSettings.ShowOnlySelected) {
                // are traces in view selection?
                var traces = m_editSupports.Select(n => n.ObjectId);
                var selected = source.ToSet();
                if (traces.Except(selected).Union(selected.Except(traces)).Any()) {
                    AskForSave();
                    SafeRestartSession();
                }
            }
        }

        /// <summary>
        /// A segment is recognized only when exactly one object is selected. The first returned
        /// object whose time bounds contain the working frame is used, and only if it has numeric
        /// type 30. The toolbar refreshes only when the stored object reference changes.
        /// </summary>
        private bool CheckViewSelectionForSegment(ViewSelection selection) {
            var last = m_segmentInViewSelection;
            if (selection.Count == 1) {
                var firstId = selection.GetFirst();
                var doc = ViewerContext.getDocument();
                var settings = StackViewModel.ObjectSettings;
                using (var commands = DocumentObjectStore.GetStore(doc, settings.UseAnalysis).CreateCommands()) {
                    var obj = commands.GetObjects(new[] { firstId })
                        .Where(o => o.Bounds.T1 <= Model.WorkingFrame && Model.WorkingFrame <= o.Bounds.T2).FirstOrDefault();

                    m_segmentInViewSelection = obj != null && obj.NumericTypeId == 30 ? obj : null;
                }
            } else {
                m_segmentInViewSelection = null;
            }

            if (last != m_segmentInViewSelection) {
                RefreshToolbarActionItems();
            }
            return m_segmentInViewSelection != null;
        }

        /// <summary>
        /// Offers the segment as a cell body only in Draw mode and only when no trace uses it
        /// already. A Yes answer creates the trace and connects the segment.
        /// </summary>
        private bool AskForStartNewTraceWithSegment(StorageObject segment) {
            if (segment == null) {
                return false;
            }
            if (ToolMode != ToolMode.Draw) {
                return false;
            }
            if (!CanCreateNewTraceFrom(segment)) {
                return false;
            }

            if (MessageBox.Show("Do you want to use the selected object as a cell body and starting point for a new trace?",
                "Start new trace with cell body",

                MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) {
                return CreateNewTraceFromCellBody(segment);
            }

            return false;
        }

        /// <summary>
        /// A model value of 0 means automatic, so the zoom-based AutoPickProximityValue is used
        /// instead.
        /// </summary>
        private int PickProximity => (int)Model.PickProximity == 0 ? AutoPickProximityValue : (int)Model.PickProximity;

        /// <summary>
        /// With Shift, each object hit at the position toggles its membership in the view
        /// selection. Example: {1,2} with hits {2,3} gives {1,3}. Without Shift the hits replace
        /// the selection.
        /// </summary>
        private void SelectObjectAt(int x, int y) {
            var objects = m_viewerAdapter.FindObjects(x, y);
            var selection = StackViewModel.getViewSelection();
            if (ShiftKeyPressed) {
                var items = selection.ToSet();
                foreach (long o in objects) {
                    if (items.Contains(o)) {
                        items.Remove(o);
                    } else {
                        items.Add(o);
                    }
                }
                selection.SetRange(items);
            } else {
                selection.SetRange(objects);
            }
        }

        /// <summary>
        /// Delegates the lookup to the session's location provider. In 2D a hit is accepted only
        /// when the current plane lies within 0.85 × max(fade-out depth, point radius) of the
        /// point's z. Example: fade-out 0.1 with SizeZ 50 gives 5; with radius 3 the distance is
        /// 4.25, so a point at z 20 is found from planes 15.75 to 24.25.
        /// </summary>
        protected TracePointReference FindPoint(ImageDataCoordinates dataLocation, int proximity) {
            if (m_editSession == null) {
                return null;
            }

            var pointRef = m_editSession.LocationProvider.FindPointInStackSpace(dataLocation.X, dataLocation.Y, dataLocation.Z, proximity, Is2D, null);
            if (pointRef != null) {
                if (Is2D) {
                    var viewFadeOut = ObjectStyleDefaults.ShowTraceFadeOut ? ObjectStyleDefaults.TraceFadeOut*Model.WorkingScope.Bounds.SizeZ : 0;
                    var pointRadius = pointRef.PositionInStackSpace.Radius;
                    var distance = Math.Max(viewFadeOut, pointRadius)*0.85;
                    var z = pointRef.PositionInStackSpace.Z;
                    var plane = StackViewModel.getPlane();
                    if ((z-distance) <= plane && plane <= (z+distance)) {
                        return pointRef;
                    }
                } else {
                    return pointRef;
                }
            }
            return null;
        }

        /// <summary>
        /// Rounds the coordinates to a voxel in the working frame and searches with twice the
        /// normal pick radius.
        /// </summary>
        public TracePointReference FindPointNextTo(double x, double y, double z) {
            var dataLocation = new ImageDataCoordinates() {
                X = (int)Math.Round(x),
                Y = (int)Math.Round(y),
                Z = (int)Math.Round(z),
                T = Model.WorkingFrame,
                Image = Model.WorkingScope
            };
            return FindPoint(dataLocation, 2*PickProximity);
        }

        /// <summary>
        /// Skipped while a multi-point selection is being set. The point's z is truncated to an
        /// integer plane, and no command is issued when the view is already on it.
        /// </summary>
        protected void AdjustCurrentPlaneToTracePoint(TracePointReference pointRef) {
            if (m_supressPlaneChanges) {
                return;
            }

            if (pointRef == null) {
                return;
            }

            int plane = (int)pointRef.PositionInStackSpace.Z;
            if (StackViewModel.getPlane() == plane) {
                return;
            }

            StackViewModelCommands.SetPlane(ViewerContext, plane);
        }

        /// <summary>
        /// Resolves each reference to a node. A start on an edge uses the edge's start node; an end
        /// on an edge uses the endpoint that differs from the first node. The line is primary only
        /// when both nodes have branch level 0.
        /// </summary>
        private PointLineType GetSelectionType(TracePointReference start, TracePointReference end) {
            if (start == null || end == null) {
                return PointLineType.Unknown;
            }
            var type = PointLineType.Selection;

            var node1 = start.IsNode ? start.Node : start.Edge.StartNode;
            var node2 = end.IsNode ? end.Node : (node1 == end.Edge.StartNode ? end.Edge.EndNode : end.Edge.StartNode);
            if (node1.BranchLevel == 0 && node2.BranchLevel == 0) {
                type = PointLineType.PrimarySelection;
            }

            return type;
        }

        /// <summary>
        /// Chooses one preview line, in this order. First, a line along the last section when every
        /// selected point lies in it. Second, while a multiselect key is held and nothing is being
        /// drawn, a line from the single selected point to the hovered one. Third, the draw preview
        /// from the supporting points.
        /// </summary>
        protected void UpdateSelectionMarkers() {
            // update selection markers
            var descriptor = PointLineDescriptor.Empty;
            if (Model.SelectedPoints.Count > 1) {
                var points = this.ActionSupport.GetSortedPointsOfLastSection(Model.SelectedPoints).ToArray();
                // If any selected point falls outside the sorted last section, the lengths differ
                // and no section line is drawn.
                if (points.Length == Model.SelectedPoints.Count) {
                    var start = points.First();
                    var end = points.Last();
                    TracePoint[] selection = TraceEdgeReference.GetSupportingPointsBetween(start, end, true);
                    var type = GetSelectionType(start, end);
                    descriptor = new PointLineDescriptor(selection, type);
                }
            }
            if (MultiSelect && descriptor.IsEmpty && Model.SupportingPoints.Length == 0 && Model.SelectedPoints.Count == 1 && CurrentTracePoint != null) {
                var start = Model.LastSelectedPoint;
                var end = CurrentTracePoint;
                TracePoint[] selection = TraceEdgeReference.GetSupportingPointsBetween(start, end, true);
                var type = GetSelectionType(start, end);
                descriptor = new PointLineDescriptor(selection, type);
            }

            if (descriptor.IsEmpty && Model.SupportingPoints.Length != 0) {
                TracePoint[] supportingPoints;
                // DrawStart is put in front so the preview begins where UpdateTraceDraw started
                // the path, which TrimPoints may have moved off the selected point.
                if (Model.DrawStart != null) {
                    supportingPoints = new TracePoint[Model.SupportingPoints.Length + 1];
                    supportingPoints[0] = Model.DrawStart.PositionInStackSpace;
                    global::System.Array.Copy(Model.SupportingPoints, 0, supportingPoints, 1, Model.SupportingPoints.Length);
                } else {
                    supportingPoints = Model.SupportingPoints;
                }
                // The line is smart while smart draw is on and the tracer is still computing;
                // straight with at most 3 points, for example the 2-point fallback [start, end];
                // otherwise free.
                descriptor = new PointLineDescriptor(supportingPoints, Model.SmartDrawOption && LineTracerRunning ? PointLineType.FreeLineSmart :
                    HasStraightLineTraceDraw ? PointLineType.FreeLineStraight : PointLineType.FreeLine);
            }

            m_viewerAdapter.ShowTraceParts(Model.SelectedPoints, descriptor, CurrentTracePoint);
        }

        /// <summary>
        /// Setting several points at once suppresses plane jumps, and the flag is reset after the
        /// model update.
        /// </summary>
        public void SetSelection(params TracePointReference[] points) {
            HideMenu();
            if (points.Length > 1) {
                m_supressPlaneChanges = true;
            }
            Model.SetSelectedPoints(points, true);
            m_supressPlaneChanges = false;
        }

        public void UpdateVisualization(params TracePointReference[] points) {
            foreach (var point in points) {
                m_viewerAdapter.UpdateTrace(point);
            }
        }

        public void UpdateVisualization(TraceEditSupport editSupport) {
            m_viewerAdapter.UpdateTrace(editSupport);
        }

        public bool CanGoBackward => Model.CanHistoryGoBackward;
        public bool CanGoForward => Model.CanHistoryGoForward;

        /// <summary>
        /// Steps back in the model's navigation history. Only steps marked as undo/redo also undo
        /// the session edit, and the model then restores the selection stored for that step.
        /// </summary>
        public void GoBackwardOrUndo() {
            if (!Model.CanHistoryGoBackward) {
                return;
            }

            var context = Model.HistoryGoBackward();

            if (context.IsUndoRedo) {
                Undo();
            }
            Model.RestoreSelection();
        }

        /// <summary>
        /// The forward counterpart of GoBackwardOrUndo, redoing the session edit only for undo/redo
        /// steps.
        /// </summary>
        public void GoForwardOrRedo() {
            if (!Model.CanHistoryGoForward) {
                return;
            }

            var context = Model.HistoryGoForward();

            if (context.IsUndoRedo) {
                Redo();
            }
            Model.RestoreSelection();
        }

        public bool CanUndo => m_editSession != null && m_editSession.CanUndo;

        public bool CanRedo => m_editSession != null && m_editSession.CanRedo;

        /// <summary>
        /// Returns false when the session cannot undo. The marker and selection are cleared first.
        /// Each modified TraceEditSupport is redrawn, and OnActionPerformed may then auto-commit.
        /// </summary>
        public bool Undo() {
            if (!CanUndo) {
                return false;
            }
            HideTracePointMarker();
            Model.ClearSelection(false);
            var change = m_editSession.Undo();
            if (change != null) {
                foreach (var modifiedTrace in change.ModifiedObjects.OfType<TraceEditSupport>()) {
                    m_viewerAdapter.UpdateTrace(modifiedTrace);
                }
            }
            OnActionPerformed();
            return true;
        }

        /// <summary>
        /// Mirrors Undo, using the session's redo and redrawing the same kind of modified traces.
        /// </summary>
        public bool Redo() {
            if (!CanRedo) {
                return false;
            }
            HideTracePointMarker();
            Model.ClearSelection(false);
            var change = m_editSession.Redo();
            if (change != null) {
                foreach (var modifiedTrace in change.ModifiedObjects.OfType<TraceEditSupport>()) {
                    m_viewerAdapter.UpdateTrace(modifiedTrace);
                }
            }
            OnActionPerformed();
            return true;
        }

        public void CancelEdit(IActionToken actionToken) {
            return;
        }

        public void ConfirmEdit(IActionToken actionToken) {
            ConfirmEdit(actionToken, null);
        }

        /// <summary>
        /// A null newSelection keeps the current selection. If it contains only nulls, which OfType
        /// drops, the selection is cleared; otherwise the remaining points are selected. The token
        /// is then recorded as done and OnActionPerformed runs.
        /// </summary>
        public void ConfirmEdit(IActionToken actionToken, params TracePointReference[] newSelection) {
            if (newSelection != null) {
                var selection = newSelection.OfType<TracePointReference>().ToArray();
                if (selection.Length == 0) {
                    Model.ClearSelection(false);
                } else {
                    if (selection.Length > 1) {
                        m_supressPlaneChanges = true;
                    }
                    Model.SetSelectedPoints(selection, false);
                    m_supressPlaneChanges = false;
                }
            }
            Model.ActionDone(actionToken);
            OnActionPerformed();
        }

        /// <summary>
        /// The token is named after the calling member through CallerMemberName; for example,
        /// CreateNewTrace produces "CreateNewTrace".
        /// </summary>
        public IActionToken BeginEdit([CallerMemberName] string actionName = "") {
            return Model.CreateActionToken(actionName);
        }

        /// <summary>
        /// Drops the hovered point when the last edit made it invalid. With AutoCommitOption on,
        /// every action is saved at once and the session is reloaded.
        /// </summary>
        public void OnActionPerformed() {
            HideMenu();
            if (CurrentTracePoint != null && !CurrentTracePoint.IsValid) {
                CurrentTracePoint = null;
            }
            RefreshToolbarActionItems();
            if (Model.AutoCommitOption) {
                RestartSession(true);
            }
        }

        public ToolMode ToolMode {
            get { return Model.ToolMode; }
            set { Model.ToolMode = value; }
        }

        /// <summary>
        /// Entering Draw either offers the selected segment as a cell body (no selection) or
        /// narrows the selection to its last point. Leaving Draw clears the draw preview, the
        /// hovered segment and any running path detection.
        /// </summary>
        private void ToolMode_Changed(ToolMode mode) {
            RefreshToolbarActionItems();
            UpdateToolState(Trigger.ModeChanged);
            HideMenu();
            if (mode == ToolMode.Draw) {
                if (!HasSelection) {
                    AskForStartNewTraceWithSegment(m_segmentInViewSelection);
                } else {
                    Model.SetSelectedPoint(Model.LastSelectedPoint);
                }
            }
            if (mode != ToolMode.Draw) {
                Model.ClearSupportingPoints();
                SegmentAtCurrentDataLocation = null;
                CancelPathFinder();
            }
            HideTracePointMarker();
            UpdateMousePointer(mode, CurrentToolState);
        }

        private TraceTool.ToolState UpdateToolState(Trigger trigger) { return UpdateToolState(trigger, null, null); }
        private TraceTool.ToolState UpdateToolState(Trigger trigger, MouseEventArgs mouse) { return UpdateToolState(trigger, mouse, null); }
        private TraceTool.ToolState UpdateToolState(Trigger trigger, KeyEventArgs key) { return UpdateToolState(trigger, null, key); }
        /// <summary>
        /// The first matching case wins, so their order is part of the behavior. Guards and state
        /// expressions call methods with side effects, and &amp;&amp; skips the later calls once
        /// one returns false. A guard may also run side effects even when a later condition in the
        /// same guard fails; for example, the Draw KeyUp connect guard updates and shows the
        /// hovered point before the connect check.
        /// </summary>
        private TraceTool.ToolState UpdateToolState(Trigger trigger, MouseEventArgs mouse, KeyEventArgs key) {
            ToolState state;

            switch ((ToolMode, CurrentToolState, trigger)) {
                // dragging the view
                case (_, ToolState.Drag, Trigger.KeyDown) when DragModifierPressed: state = ToolState.Drag; break;
                // Both branches stay in Drag; DragViewTo only pans once the threshold is passed.
                case (_, ToolState.Drag, Trigger.MouseMove) when DragModifierPressed: state = DragViewTo(mouse.Location) ? ToolState.Drag : ToolState.Drag; break;
                // Releasing the button stops the pan and stays ready to drag while Alt is still
                // held.
                case (_, ToolState.Drag, Trigger.MouseUp): state = StopDragView() && DragModifierPressed ? ToolState.CanDrag : ToolState.None; break;
                case (_, ToolState.Drag, Trigger.KeyUp) when !DragModifierPressed: state = StopDragView() ? ToolState.None : ToolState.None; break;
                // In 2D, pressing Alt from any state arms dragging.
                case (_, _, Trigger.KeyDown) when Is2D && DragModifierPressed: state = ToolState.CanDrag; break;
                case (_, ToolState.CanDrag, Trigger.MouseDown) when Is2D && DragModifierPressed: state = StartDragView() ? ToolState.Drag : ToolState.CanDrag; break;
                case (_, ToolState.CanDrag, Trigger.KeyUp) when !DragModifierPressed: state = ToolState.None; break;

                // draw mode
                case (ToolMode.Draw, ToolState.None, _) when HasSelection: state = UpdateTraceDraw() ? ToolState.Draw : ToolState.Selected; break;
                // Without Shift, a hovered point is shown and can be selected.
                case (ToolMode.Draw, ToolState.None, _) when !PreventSnap && ShowTracePointMarker(): state = ToolState.CanSelect; break;
                // Key events other than Shift skip this case, so only mouse triggers or Shift
                // start a new trace from here.
                case (ToolMode.Draw, ToolState.None, _) when (key == null || IsPreventSnapKey(key.KeyCode)) && HasDataLocation: state = ToolState.CanNew; break;

                case (ToolMode.Draw, _, Trigger.ModeChanged) when HasDataLocation && HasSelection: state = UpdateTraceDraw() ? ToolState.Draw : ToolState.Selected; break;
                case (ToolMode.Draw, _, Trigger.ModeChanged) when HasDataLocation: state = ToolState.CanNew; break;
                case (ToolMode.Draw, _, Trigger.ModeChanged): state = HasSelection ? ToolState.Selected : ToolState.None; break;

                // Clicking a point selects it alone, refreshes the hovered point and starts path
                // detection from the cursor. The result is Selected whenever any selection
                // remains.
                case (ToolMode.Draw, ToolState.CanSelect, Trigger.MouseDown) when HasTracePoint: state = SelectCurrentPoint(false) && UpdateCurrentPoint() && TriggerPathFinder() ? ToolState.Selected : HasSelection ? ToolState.Selected : ToolState.None; break;
                case (ToolMode.Draw, ToolState.CanSelect, Trigger.KeyDown) when IsPreventSnapKey(key.KeyCode) && PreventSnap: state = HideTracePointMarker() && HasSelection ? ToolState.Selected : ToolState.None; break;

                // A click on empty data creates a new trace there; on failure the state stays
                // CanNew.
                case (ToolMode.Draw, ToolState.CanNew, Trigger.MouseDown) when HasDataLocation: state = CreateNewTrace() && HideTracePointMarker() ? ToolState.Draw : ToolState.CanNew; break;
                case (ToolMode.Draw, ToolState.CanNew, Trigger.MouseMove) when !PreventSnap && HasTracePoint: state = ToolState.CanSelect; break;
                // A hovered segment that no trace uses yet allows starting a trace with it as the
                // cell body.
                case (ToolMode.Draw, ToolState.CanNew, Trigger.MouseMove) when !PreventSnap && HasSegment && CanCreateNewTraceFrom(SegmentAtCurrentDataLocation): state = ToolState.CanNewCellBody; break;
                case (ToolMode.Draw, ToolState.CanNew, Trigger.MouseMove) when HasDataLocation: state = ToolState.CanNew; break;
                // Releasing Shift snaps again: to a point, else to a segment, else to idle.
                case (ToolMode.Draw, ToolState.CanNew, Trigger.KeyUp) when IsPreventSnapKey(key.KeyCode) && !PreventSnap: state = UpdateCurrentPoint() ? ToolState.CanSelect : HasSegment ? ToolState.CanNewCellBody : ToolState.None; break;

                // A click on the hovered segment creates a trace from it and starts drawing.
                case (ToolMode.Draw, ToolState.CanNewCellBody, Trigger.MouseDown) when HasDataLocation: state = CreateNewTraceFromCurrentSegment() ? ToolState.Draw : ToolState.CanNew; break;
                case (ToolMode.Draw, ToolState.CanNewCellBody, Trigger.MouseMove) when !PreventSnap && HasSegment: state = ToolState.CanNewCellBody; break;
                case (ToolMode.Draw, ToolState.CanNewCellBody, Trigger.MouseMove) when !PreventSnap && HasTracePoint: state = ToolState.CanSelect; break;
                case (ToolMode.Draw, ToolState.CanNewCellBody, Trigger.MouseMove) when HasDataLocation: state = ToolState.CanNew; break;
                case (ToolMode.Draw, ToolState.CanNewCellBody, Trigger.KeyDown) when IsPreventSnapKey(key.KeyCode) && PreventSnap: state = HasDataLocation ? ToolState.CanNew : ToolState.None; break;

                // Hovering the last selected point keeps Selected, and clicking it deselects
                // everything.
                case (ToolMode.Draw, ToolState.Selected, Trigger.MouseMove) when IsSelection(CurrentTracePoint): state = ToolState.Selected; break;
                case (ToolMode.Draw, ToolState.Selected, Trigger.MouseDown) when IsSelection(CurrentTracePoint): state = DeselectAllPoints() && HideTracePointMarker() ? ToolState.None : ToolState.Selected; break;
                // With a location and a selection, a preview is built and drawing starts.
                case (ToolMode.Draw, ToolState.Selected, _) when HasDataLocation: state = HasSelection && UpdateTraceDraw() ? ToolState.Draw : ToolState.Selected; break;

                // Draw is kept only when the finished tracer step covers the cursor position.
                case (ToolMode.Draw, _, Trigger.BackgroundTaskFinished) when HasDataLocation: state = UpdateTraceDraw() && HasLineTracerData ? ToolState.Draw : ToolState.Selected; break;

                // Escape drops the selection and preview state in Draw mode.
                case (ToolMode.Draw, _, Trigger.KeyDown) when key.KeyCode == Keys.Escape: state = DeselectAllPoints() && HideTracePointMarker() ? ToolState.None : ToolState.Selected; break;
                case (ToolMode.Draw, ToolState.CanConnect, Trigger.KeyDown) when IsPreventSnapKey(key.KeyCode) && PreventSnap: state = ToolState.Draw; break;
                case (ToolMode.Draw, ToolState.CanConnectCellBody, Trigger.KeyDown) when IsPreventSnapKey(key.KeyCode) && PreventSnap: state = ToolState.Draw; break;
                case (ToolMode.Draw, ToolState.Forbidden, Trigger.KeyDown) when IsPreventSnapKey(key.KeyCode) && PreventSnap: state = UpdateTraceDraw() && HideTracePointMarker() ? ToolState.Draw : HasSelection ? ToolState.Selected : ToolState.None; break;

                // A double click ends the current drawing by deselecting all points.
                case (ToolMode.Draw, ToolState.Draw, Trigger.MouseDown) when mouse.Clicks == 2: state = DeselectAllPoints() && HideTracePointMarker() ? ToolState.None : ToolState.Selected; break;
                // Moving back over the start point removes the preview.
                case (ToolMode.Draw, ToolState.Draw, Trigger.MouseMove) when !PreventSnap && IsSelection(CurrentTracePoint): state = HideTraceDraw() && HideTracePointMarker() ? ToolState.Selected : ToolState.Selected; break;
                // A point that may be connected snaps the preview onto it.
                case (ToolMode.Draw, ToolState.Draw, Trigger.MouseMove) when !PreventSnap && CanConnect(CurrentSelection, CurrentTracePoint): state = UpdateTraceDraw(CurrentTracePoint) ? ToolState.CanConnect : ToolState.Selected; break;
                // A hovered point that may not be connected shows the forbidden cursor; CanConnect
                // has just stored the reason.
                case (ToolMode.Draw, ToolState.Draw, Trigger.MouseMove) when !PreventSnap && HasSelection && HasTracePoint && !IsSelection(CurrentTracePoint) && !CanConnect(CurrentSelection, CurrentTracePoint): state = ToolState.Forbidden; break;
                // A segment that may become the cell body snaps the preview to the cursor
                // location.
                case (ToolMode.Draw, ToolState.Draw, Trigger.MouseMove) when !PreventSnap && HasSegment && CanConnectCellbody(SegmentAtCurrentDataLocation): state = UpdateTraceDraw(CurrentDataLocation) ? ToolState.CanConnectCellBody : ToolState.Selected; break;
                case (ToolMode.Draw, ToolState.Draw, Trigger.MouseMove) when !PreventSnap && HasSegment && HasDataLocation && !HasTracePoint && !CanConnectCellbody(SegmentAtCurrentDataLocation, CurrentSelection): state = ToolState.Forbidden; break;
                // The default while drawing: follow the cursor with the preview.
                case (ToolMode.Draw, ToolState.Draw, Trigger.MouseMove) when HasDataLocation: state = UpdateTraceDraw() ? ToolState.Draw : ToolState.Selected; break;
                case (ToolMode.Draw, ToolState.Draw, Trigger.MouseMove) when !HasDataLocation: state = HasSelection ? ToolState.Selected : ToolState.None; break;
                case (ToolMode.Draw, ToolState.Draw, Trigger.KeyUp) when IsPreventSnapKey(key.KeyCode) && !PreventSnap && UpdateCurrentPoint() && ShowTracePointMarker() && !IsSelection(CurrentTracePoint) && CanConnect(CurrentSelection, CurrentTracePoint): state = ToolState.CanConnect; break;
                case (ToolMode.Draw, ToolState.Draw, Trigger.KeyUp) when IsPreventSnapKey(key.KeyCode) && !PreventSnap && HasSelection && HasTracePoint && !IsSelection(CurrentTracePoint) && !CanConnect(CurrentSelection, CurrentTracePoint): state = ToolState.Forbidden; break;
                case (ToolMode.Draw, ToolState.Draw, Trigger.KeyUp) when IsPreventSnapKey(key.KeyCode) && !PreventSnap && HasSegment && !HasTracePoint && !CanConnectCellbody(SegmentAtCurrentDataLocation): state = ToolState.Forbidden; break;
                case (ToolMode.Draw, ToolState.Draw, Trigger.KeyUp) when IsPreventSnapKey(key.KeyCode) && !PreventSnap && HasSegment && CanConnectCellbody(SegmentAtCurrentDataLocation): state = ToolState.CanConnectCellBody; break;

                // A click connects the preview to the hovered point. On success, with
                // KeepAddModeAfterConnect off, the selection is dropped (None); with it on, the
                // state stays Selected. On failure the state returns to Draw.
                case (ToolMode.Draw, ToolState.CanConnect, Trigger.MouseDown) when HasTraceDraw: state = ConnectTraceDraw(CurrentTracePoint) ? (!Preferences.TracePreferences.KeepAddModeAfterConnect && DeselectAllPoints() && HideTracePointMarker() ? ToolState.None : ToolState.Selected) : ToolState.Draw; break;
                case (ToolMode.Draw, ToolState.CanConnect, Trigger.MouseMove) when !PreventSnap && CanConnect(CurrentSelection, CurrentTracePoint): state = UpdateTraceDraw(CurrentTracePoint) ? ToolState.CanConnect : ToolState.Selected; break;
                case (ToolMode.Draw, ToolState.CanConnect, Trigger.MouseMove) when PreventSnap || !CanConnect(CurrentSelection, CurrentTracePoint): state = ToolState.Draw; break;

                // Same as point connection, but the target is the segment as cell body; here the
                // marker is hidden before the preference is checked.
                case (ToolMode.Draw, ToolState.CanConnectCellBody, Trigger.MouseDown) when HasTraceDraw && HasSegment: state = ConnectTraceDrawToCellbody(SegmentAtCurrentDataLocation) ? (HideTracePointMarker() && !Preferences.TracePreferences.KeepAddModeAfterConnect && DeselectAllPoints() ? ToolState.None : ToolState.Selected) : ToolState.Draw; break;
                case (ToolMode.Draw, ToolState.CanConnectCellBody, Trigger.MouseMove) when !PreventSnap && HasSegment && CanConnectCellbody(SegmentAtCurrentDataLocation): state = UpdateTraceDraw(CurrentDataLocation) ? ToolState.CanConnectCellBody : ToolState.Selected; break;
                case (ToolMode.Draw, ToolState.CanConnectCellBody, Trigger.MouseMove) when PreventSnap || !CanConnectCellbody(SegmentAtCurrentDataLocation, CurrentSelection): state = ToolState.Draw; break;

                // Clicks do nothing while connecting is forbidden.
                case (ToolMode.Draw, ToolState.Forbidden, Trigger.MouseDown): state = ToolState.Forbidden; break;
                case (ToolMode.Draw, ToolState.Forbidden, Trigger.MouseMove) when !PreventSnap && HasSelection && HasTracePoint && !CanConnect(CurrentSelection, CurrentTracePoint): state = UpdateTraceDraw() ? ToolState.Forbidden : ToolState.Forbidden; break;
                case (ToolMode.Draw, ToolState.Forbidden, Trigger.MouseMove) when !PreventSnap && HasSegment && !CanConnectCellbody(SegmentAtCurrentDataLocation): state = UpdateTraceDraw() ? ToolState.Forbidden : ToolState.Forbidden; break;
                // Once the cursor leaves a forbidden target, drawing resumes or falls back to
                // Selected or None.
                case (ToolMode.Draw, ToolState.Forbidden, Trigger.MouseMove): state = UpdateTraceDraw() ? ToolState.Draw : HasSelection ? ToolState.Selected : ToolState.None; break;

                // Any other click in Draw while a preview exists commits it as a continuation of
                // the trace, clears the preview and keeps drawing.
                case (ToolMode.Draw, _, Trigger.MouseDown) when HasTraceDraw: state = ContinueTrace() && HideTraceDraw() && HideTracePointMarker() ? ToolState.Draw : ToolState.Selected; break;

                // selection
                case (_, ToolState.CanSelect, Trigger.MouseDown) when HasTracePoint: state = SelectCurrentPoint(MultiSelect) && UpdateCurrentPoint() ? ToolState.Selected : HasSelection ? ToolState.Selected : ToolState.None; break;
                case (_, ToolState.CanSelect, Trigger.MouseMove) when !HasTracePoint: state = HasSelection ? ToolState.Selected : ToolState.None; break;
                case (_, ToolState.None, Trigger.MouseMove): state = HasTracePoint ? ToolState.CanSelect : HasSelection ? ToolState.Selected : ToolState.None; break;
                // In Select mode, a click on empty space clears the selection.
                case (ToolMode.Select, ToolState.Selected, Trigger.MouseDown) when !HasTracePoint: state = DeselectAllPoints() && HideTracePointMarker() ? ToolState.None : ToolState.Selected; break;
                case (ToolMode.Select, ToolState.Selected, Trigger.MouseMove) when HasTracePoint: state = ToolState.CanSelect; break;
                // Pressing or releasing Shift or Ctrl re-renders the markers, because the hover
                // line in UpdateSelectionMarkers depends on MultiSelect.
                case (ToolMode.Select, _, Trigger.KeyDown) when IsMultiselectKey(key.KeyCode) && HasSelection && HasTracePoint: state = UpdateSelection() ? ToolState.CanSelect : ToolState.CanSelect; break;
                case (ToolMode.Select, _, Trigger.KeyUp) when IsMultiselectKey(key.KeyCode) && HasSelection && HasTracePoint: state = UpdateSelection() ? ToolState.CanSelect : ToolState.CanSelect; break;
                case (ToolMode.Select, _, Trigger.ModeChanged): state = HasTracePoint ? ToolState.CanSelect : HasSelection ? ToolState.Selected : ToolState.None; break;

                // general
                case (_, _, Trigger.KeyDown): state = HandleShortcuts(key.KeyCode, key.Modifiers) ? CurrentToolState : CurrentToolState; break;
                case (_, _, Trigger.ActionPerformed): state = HasSelection ? ToolState.Selected : ToolState.None; break;
                // Leaving the viewer hides the marker, the draw preview and the tooltip.
                case (_, _, Trigger.MouseLeave): state = HideTracePointMarker() && HideTraceDraw() && HideNotification() ? ToolState.None : ToolState.None; break;
                case (_, _, Trigger.MouseEnter): state = HasSelection ? ToolState.Selected : ToolState.None; break;
                case (_, ToolState.None, _): state = HasSelection ? ToolState.Selected : ToolState.None; break;

                default: state = CurrentToolState; break;
            }

            // On a change, a stale forbidden reason is cleared when leaving Forbidden. Writing
            // CurrentToolState updates the cursor, and the region marker is re-evaluated for the
            // new state.
            var oldState = CurrentToolState;
            if (oldState != state) {
                if (CurrentToolState == ToolState.Forbidden) {
                    m_lastForbiddenReason = null;
                }
                CurrentToolState = state;
                UpdateRegionPointMarker(CurrentDataLocation);
            }

            // This runs on every call, even without a state change, so the point marker a guard
            // may have shown is hidden again.
            if (NoPointMarkerStates.Contains(state)) {
                HideTracePointMarker();
            }

            if (NotificationStates.Contains(state)) {
                string reason = null;
                // The stored forbidden reason wins over the smart-draw hint. The hint appears when
                // the tracer is idle but has no data at the cursor.
                if (state == ToolState.Forbidden && m_lastForbiddenReason != null) {
                    reason = m_lastForbiddenReason;
                } else if (!LineTracerRunning && NeedLineTracerData) {
                    reason = "Too far away from start to use automatic mode." + Environment.NewLine + "Click and refine the section manually or move the mouse closer to the selected point and click several times on the way to the target point.";
                }
                // Key triggers carry no mouse event, so the tooltip is placed 20 pixels right of
                // and below the last mouse position seen.
                var ev = mouse ?? m_lastMouseEventArgs;
                if (reason != null && ev != null) {
                    ShowNotification(reason, ev.X + 20, ev.Y + 20);
                } else {
                    HideNotification();
                }
            }

            return CurrentToolState;
        }
        #endregion

        #region Traces

        private TracePointReference CurrentSelection => Model.LastSelectedPoint;

        private bool IsSelected(TracePointReference pointRef) => Model.SelectedPoints.Contains(pointRef);
        /// <summary>
        /// Compares only with the last selected point, not with the whole selection.
        /// </summary>
        private bool IsSelection(TracePointReference pointRef) {
            if (pointRef == null) {
                return false;
            }
            if (!HasSelection) {
                return false;
            }
            return Model.LastSelectedPoint.Equals(pointRef);
        }
        private bool SelectCurrentPoint(bool multiSelect = false) {
            return SelectPoint(CurrentTracePoint, multiSelect);
        }
        private bool ExtendSelectionWithCurrentPoint() {
            return SelectPoint(CurrentTracePoint, true, false);
        }
        /// <summary>
        /// Returns false only for null. When extending, the point is added if absent and removed if
        /// present, unless removeFromSelection is false. When not extending and the point is
        /// already the sole selection, the model is left as is and only the plane adjustment is
        /// applied again.
        /// </summary>
        private bool SelectPoint(TracePointReference pointRef, bool extendSelection = false, bool removeFromSelection = true) {
            if (pointRef == null) {
                return false;
            }

            if (extendSelection) {
                if (Model.SelectedPoints.Contains(pointRef)) {
                    if (removeFromSelection) {
                        Model.RemoveSelectedPoint(pointRef);
                    }
                } else {
                    Model.AddSelectedPoint(pointRef);
                }
            } else {
                if (Model.SelectedPoints.Count == 1 && Model.SelectedPoints.Last() == pointRef) {
                    if (Preferences.TracePreferences.AdjustPlaneToSelectedPoint) {
                        AdjustCurrentPlaneToTracePoint(Model.LastSelectedPoint);
                    }
                } else {
                    Model.SetSelectedPoint(pointRef);
                }
            }
            return true;
        }

        /// <summary>
        /// Always returns true so it can be chained in state expressions.
        /// </summary>
        public bool DeselectAllPoints() {
            if (!HasSelection) {
                return true;
            }
            Model.ClearSelection(true);
            return true;
        }
        private bool HasSelection => Model.SelectedPoints.Any();
        private bool HasTraceDraw => Model.SupportingPoints.Any();
        /// <summary>
        /// The non-smart fallback preview has exactly two points, [start, end], so it counts as
        /// straight.
        /// </summary>
        private bool HasStraightLineTraceDraw => Model.SupportingPoints.Length <= 3;
        private bool HasTracePoint => CurrentTracePoint != null;
        private bool HasDataLocation => CurrentDataLocation.HasValue;

        private bool LineTracerRunning => m_lineTracer != null && m_lineTracer.CalculationRunning;

        /// <summary>
        /// False while a calculation runs. Otherwise the cursor voxel is converted to world units
        /// by the pixel size, for example (100,50,10) with pixel size (0.2,0.2,1) becomes
        /// (20,10,10), and the tracer is asked whether that point lies in its prepared area.
        /// </summary>
        private bool HasLineTracerData {
            get {
                if (m_lineTracer == null) {
                    return false;
                }

                if (!HasDataLocation) {
                    return false;
                }

                if (m_lineTracer.CalculationRunning) {
                    return false;
                }

                var pixelSize = Model.WorkingScope.PixelSize;
                var p = new SharpDX.Vector3 {
                    X = (float)(CurrentDataLocation.Value.X*pixelSize.X),
                    Y = (float)(CurrentDataLocation.Value.Y*pixelSize.Y),
                    Z = (float)(CurrentDataLocation.Value.Z*pixelSize.Z)
                };
                return m_lineTracer.IsPointInAvailableArea(p);
            }
        }

        private bool NeedLineTracerData => Model.SmartDrawOption && !HasLineTracerData;

        /// <summary>
        /// A null value hides the point marker. Every assignment re-renders the selection markers,
        /// because the hover line depends on this point.
        /// </summary>
        private TracePointReference CurrentTracePoint {
            get { return m_currentTracePoint; }
            set {
                m_currentTracePoint = value;
                if (m_currentTracePoint == null) {
                    HideTracePointMarker();
                }
                UpdateSelectionMarkers();
            }
        }

        /// <summary>
        /// Every assignment re-evaluates the region marker for the new location.
        /// </summary>
        private ImageDataCoordinates? CurrentDataLocation {
            get { return m_currentDataLocation; }
            set {
                m_currentDataLocation = value;
                UpdateRegionPointMarker(m_currentDataLocation);
            }
        }

        private bool HasSegment => SegmentAtCurrentDataLocation != null;

        private StorageObject SegmentAtCurrentDataLocation {
            get { return m_segmentAtCurrentDataLocation; }
            set { m_segmentAtCurrentDataLocation = value; }
        }
        #endregion

        private TracePointReference m_currentTracePoint;
        private ImageDataCoordinates? m_currentDataLocation;
        private StorageObject m_segmentAtCurrentDataLocation;
        private StorageObject m_segmentInViewSelection;
        private ToolState m_currentToolState = ToolState.None;

        /// <summary>
        /// The reason is reset first, so false for null arguments carries no reason. When
        /// ActionSupport gives a reason, it is wrapped with a header and the Shift bypass hint.
        /// </summary>
        public bool CanConnect(TracePointReference pointA, TracePointReference pointB) {
            m_lastForbiddenReason = null;

            if (pointA == null || pointB == null) {
                return false;
            }

            var result = ActionSupport.CanConnect((pointA, pointB), out m_lastForbiddenReason);
            if (m_lastForbiddenReason != null) {
                m_lastForbiddenReason = "Unable to connect." + Environment.NewLine + m_lastForbiddenReason + Environment.NewLine + "Press and hold SHIFT to bypass connecting.";
            }
            return result;
        }

        /// <summary>
        /// Needs a segment and a selected start point. A segment already used by a trace is
        /// refused: a non-null parent means a loaded trace uses it, and a null parent means a trace
        /// that is not loaded does. Only when point is given does ActionSupport check the segment
        /// against that point.
        /// </summary>
        public bool CanConnectCellbody(StorageObject segment, TracePointReference point = null) {
            m_lastForbiddenReason = null;
            // can't connect to nothing
            if (segment == null) {
                return false;
            }

            // can't connect without untracked starting point
            if (!HasSelection) {
                return false;
            }

            bool result = false;
            NeuronEditSupport parent;
            bool isChild = IsChildOfATrace(segment, out parent);
            result = !isChild;
            if (isChild) {
                if (parent != null) {
                    m_lastForbiddenReason = "The segment is used by another trace as cell body already.";
                } else {
                    m_lastForbiddenReason = "The segment already belongs to a trace that is not visible currently and therefore cannot be edited.";
                }
            } else if (point != null) {
                // can't connect to itself without skipping itself
                // lastForbiddenReason is provided by CanConnectSegmentAsCellBody
                result = this.ActionSupport.CanConnectSegmentAsCellBody(point, segment, out m_lastForbiddenReason);
            }
            if (m_lastForbiddenReason != null) {
                m_lastForbiddenReason = "Unable to connect." + Environment.NewLine + m_lastForbiddenReason + Environment.NewLine + "Press and hold SHIFT to bypass connecting.";
            }
            return result;
        }

        /// <summary>
        /// Checks in order: a component of a loaded trace that references the segment; the
        /// segment's own parent list containing type 50; and the store's parent ids of type 50 that
        /// are not loaded. Loaded traces are excluded from the store check so that, for them, only
        /// their current in-session components from the first check count.
        /// </summary>
        private bool IsChildOfATrace(StorageObject segment, out NeuronEditSupport parent) {
            parent = null;
            if (segment == null) {
                return false;
            }

            parent = m_editSupports.Where(e => e.Trace.Trace.Components.Where(c => c.ReferenceObjectId == segment.Id).Any()).FirstOrDefault();
            if (parent != null) {
                return true;
            }
            if (segment.Parents != null) {
                if (segment.Parents.Where(p => p.NumericTypeId == 50).Any()) {
                    return true;
                }
            }

            var traces = m_editSupports.Select(e => e.ObjectId).ToList();

            using (var commands = DocumentObjectStore.GetStore(ViewerContext.getDocument(), StackViewModel.ObjectSettings.UseAnalysis).CreateCommands()) {
                IEnumerable<long> parents;
                parents = commands.GetParentIds(segment.Id);
                if (parents.Any() && commands.GetObjects(parents).Where(obj => obj.NumericTypeId == 50 && !traces.Contains(obj.Id)).Any()) {
                    return true;
                }

                return false;
            }
        }

        #region draw/edit support
        /// <summary>
        /// The last supporting point becomes the end of the new section and the others become
        /// intermediate points. The start is DrawStart, which is cleared here, falling back to the
        /// last selected point when DrawStart is null or no longer valid.
        /// </summary>
        private bool ContinueTrace(ImageDataCoordinates? dataLocation = null) {
            if (!HasSelection) {
                return false;
            }
            if (!HasTraceDraw) {
                return false;
            }

            TracePoint endPoint;
            var supportingPoints = Model.SupportingPoints;
            if (supportingPoints.Length != 0) {
                endPoint = supportingPoints.Last();
                supportingPoints = supportingPoints.Take(supportingPoints.Length - 1).ToArray();
            } else if (dataLocation != null) {
                var radius = DefaultRadius;
                if (supportingPoints.Length != 0) {
                    radius = supportingPoints.Last().Radius;
                }

                endPoint = NewTracePoint(dataLocation.Value, radius);
            } else {
                return false;
            }

            var start = Model.DrawStart;
            Model.DrawStart = null;
            if (start == null || !start.IsValid) {
                start = Model.LastSelectedPoint;
            }
            return this.ActionSupport.ContinueTrace(start, endPoint, supportingPoints);
        }

        /// <summary>
        /// The last supporting point is dropped because UpdateTraceDraw(TracePointReference)
        /// appended the target's own position, and the connection ends at pointRef itself.
        /// </summary>
        private bool ConnectTraceDraw(TracePointReference pointRef) {
            if (pointRef == null) {
                return false;
            }
            if (!HasSelection) {
                return false;
            }
            if (!HasTraceDraw) {
                return false;
            }

            return this.ActionSupport.AddConnection((Model.LastSelectedPoint, pointRef), Model.SupportingPoints.Take(Math.Max(0, Model.SupportingPoints.Length - 1)).ToArray());
        }

        /// <summary>
        /// All supporting points are passed, since the cell-body preview ends at the cursor rather
        /// than at an existing point.
        /// </summary>
        private bool ConnectTraceDrawToCellbody(StorageObject segment) {
            var start = Model.LastSelectedPoint;
            var supportingPoints = Model.SupportingPoints;

            if (segment == null) {
                return false;
            }
            if (start == null) {
                return false;
            }
            if (supportingPoints.Length == 0) {
                return false;
            }

            return this.ActionSupport.ConnectToSegmentAsCellBody(start, segment, supportingPoints, false);
        }
        private bool CreateNewTrace() {
            return CreateNewTrace(CurrentDataLocation);
        }

        /// <summary>
        /// A new trace starts with a point of radius 3 at the given voxel.
        /// </summary>
        public bool CreateNewTrace(ImageDataCoordinates? dataLocation) {
            if (dataLocation == null) {
                return false;
            }
            return CreateNewTrace(NewTracePoint(dataLocation.Value, DefaultRadius));
        }

        private bool m_supressPlaneChanges;

        private const double DefaultRadius = 3;

        /// <summary>
        /// Adds a component with a Start node to the single new-trace edit support and draws it.
        /// The edit is confirmed with the start node as the selection. It then starts path
        /// detection at the point so tracer data around it is prepared, and returns true whenever
        /// an edit support exists.
        /// </summary>
        public bool CreateNewTrace(TracePoint newPoint) {
            // check if there is a new trace (which should be the only new object)
            var editSupport = GetEditSupportForNewTrace();
            if (editSupport != null) {
                var action = BeginEdit();
                var added = editSupport.AddComponent(SemanticType.Default);
                var start = TraceEditSupport.AddNode(added, newPoint, NodeType.Start);
                UpdateVisualization(start);
                ConfirmEdit(action, start);
                TriggerPathFinder(newPoint.X, newPoint.Y, newPoint.Z);
                return true;
            }
            return false;
        }
        /// <summary>
        /// All new traces share one edit support with ObjectId 0. It is created and registered once
        /// per session, stamped with the working frame, and announced to the preview adapter.
        /// </summary>
        private NeuronEditSupport GetEditSupportForNewTrace() {
            var editSupport = m_editSupports.FirstOrDefault(edit => edit.ObjectId == 0);
            if (editSupport == null) {
                editSupport = m_editSession.GetNeuronEditSupport(0);
                editSupport.Timepoint = Model.WorkingFrame;
                m_editSupports.Add(editSupport);
                m_viewerAdapter.BeginEdit(null, GetTraceStyle());
            }

            return editSupport;
        }

        private bool TriggerPathFinder() {
            return TriggerPathFinder(CurrentDataLocation);
        }

        private bool TriggerPathFinder(ImageDataCoordinates? dataLocation) {
            if (!Model.SmartDrawOption) {
                return false;
            }

            if (dataLocation == null) {
                return false;
            }

            return TriggerPathFinder(dataLocation.Value.X, dataLocation.Value.Y, dataLocation.Value.Z);
        }

        /// <summary>
        /// Detects from p to p only to start the tracer's data preparation. The result is discarded
        /// after Any() enumerates it, and the method returns true whenever smart draw is on.
        /// </summary>
        private bool TriggerPathFinder(double x, double y, double z) {
            if (!Model.SmartDrawOption) {
                return false;
            }

            var pixelSize = Model.WorkingScope.PixelSize;
            var p = new SharpDX.Vector3((float)(x*pixelSize.X), (float)(y*pixelSize.Y), (float)(z*pixelSize.Z));
            bool pathFound;
            m_lineTracer.Detect(p, p, out pathFound, false, true, true).Any();
            return true;
        }

        /// <summary>
        /// Stops a running calculation and removes progress notifications from the viewer.
        /// </summary>
        private void CancelPathFinder() {
            if (m_lineTracer != null && m_lineTracer.CalculationRunning) {
                m_lineTracer.StopCalculation();
            }
            HideProgressNotifications();
        }
        private bool CreateNewTraceFromCurrentSegment() {
            return CreateNewTraceFromCellBody(SegmentAtCurrentDataLocation);
        }

        /// <summary>
        /// Accepts only type-30 objects with a non-empty region mask. The new trace starts at a
        /// point extracted from the mask, and the segment is then connected as its cell body with
        /// no supporting points. If the connect check fails, the new trace still exists and false
        /// is returned.
        /// </summary>
        private bool CreateNewTraceFromCellBody(StorageObject storageObject) {
            if (storageObject == null) {
                return false;
            }
            if (storageObject.NumericTypeId != 30) {
                return false;
            }

            var segmentInStackSpace = storageObject.GetRegionMask();
            if (segmentInStackSpace.IsEmpty) {
                return false;
            }

            var mainRegionMark = TraceEditSupport.ExtractTracePoint(segmentInStackSpace);
            string lastForbiddenReason;
            if (CreateNewTrace(mainRegionMark) && this.ActionSupport.CanConnectSegmentAsCellBody(Model.LastSelectedPoint, storageObject, out lastForbiddenReason)) {
                this.ActionSupport.ConnectToSegmentAsCellBody(Model.LastSelectedPoint, storageObject, global::System.Array.Empty<TracePoint>(), true);
                return true;
            }
            return false;
        }

        /// <summary>
        /// A type-30 object qualifies only when no trace, loaded or stored, already uses it.
        /// </summary>
        private bool CanCreateNewTraceFrom(StorageObject storageObject) {
            if (storageObject == null) {
                return false;
            }
            if (storageObject.NumericTypeId != 30) {
                return false;
            }

            NeuronEditSupport editSupport;
            return !IsChildOfATrace(storageObject, out editSupport);
        }

        /// <summary>
        /// Snaps the preview onto an existing point. The connection is checked, the preview is
        /// built to the point's rounded voxel, and the exact unrounded position is appended as the
        /// final supporting point unless it is already last.
        /// </summary>
        public bool UpdateTraceDraw(TracePointReference pointRef) {
            if (pointRef == null) {
                return false;
            }

            if (!this.ActionSupport.CanConnect((Model.LastSelectedPoint, pointRef))) {
                return false;
            }

            var dataLocation = new ImageDataCoordinates() {
                X = (int)Math.Round(pointRef.PositionInStackSpace.X),
                Y = (int)Math.Round(pointRef.PositionInStackSpace.Y),
                Z = (int)Math.Round(pointRef.PositionInStackSpace.Z),
                T = Model.WorkingFrame,
                Image = Model.WorkingScope
            };

            if (!UpdateTraceDraw(dataLocation)) {
                return false;
            }
            var next = pointRef.PositionInStackSpace;
            if (next != Model.SupportingPoints.LastOrDefault()) {
                Model.SupportingPoints = Model.SupportingPoints.Concat(new[] { next }).ToArray();
            }
            return true;
        }

        private bool HideTraceDraw() {
            Model.ClearSupportingPoints();
            return true;
        }

        private bool UpdateTraceDraw() {
            return UpdateTraceDraw(m_currentDataLocation);
        }

        /// <summary>
        /// Builds the preview from the last selected point to the location. In smart mode the
        /// tracer searches in world units and shows a wait notice while it prepares data. Without a
        /// found path the preview is the straight pair [start, end]. The end point takes the radius
        /// of the last selected point.
        /// </summary>
        public bool UpdateTraceDraw(ImageDataCoordinates? dataLocation) {
            if (dataLocation == null) {
                return false;
            }
            if (!HasSelection) {
                return false;
            }
            var start = Model.LastSelectedPoint;

            var pixelSize = Model.WorkingScope.PixelSize;
            var p = new SharpDX.Vector3 {
                X = (float)(dataLocation.Value.X * pixelSize.X),
                Y = (float)(dataLocation.Value.Y * pixelSize.Y),
                Z = (float)(dataLocation.Value.Z * pixelSize.Z)
            };

            IEnumerable<SharpDX.Vector4> lineTracerPoints = null;
            bool pathFound = false;
            if (Model.SmartDrawOption) {
                if (m_lineTracer.CalculationRunning) {
                    m_viewerAdapter.ShowTextNotification("Please wait: preparing data ...");
                } else {
                    m_viewerAdapter.HideNotifications();
                }
                lineTracerPoints = m_lineTracer.Detect(start.PositionInWorldSpace, p, out pathFound, false, true, true);
            }

            var radius = (float)Model.LastSelectedPoint.PositionInStackSpace.Radius;
            var end = NewTracePoint(dataLocation.Value, radius);
            if (!pathFound || lineTracerPoints == null || !lineTracerPoints.Any()) {
                Model.DrawStart = start;
                Model.SupportingPoints = new[] { start.PositionInStackSpace, end };
            } else {
                // World to stack: for pixel size (0.5,0.5,1), world (10,5,2) with W 1.5 becomes
                // (20,10,2) with radius 3. The radius is scaled by the X pixel size only.
                var newSupportingPoints = lineTracerPoints.Select(point => new TracePoint(
                    (float)(point.X/Model.WorkingScope.PixelSize.X),
                    (float)(point.Y/Model.WorkingScope.PixelSize.Y),
                    (float)(point.Z/Model.WorkingScope.PixelSize.Z),
                    (float)(point.W/Model.WorkingScope.PixelSize.X)
                    )).ToArray();

                var from = start;
                var to = newSupportingPoints.Last();
                // Leading points equal to the start are dropped, and points are taken only up to
                // the first one equal to the last, which itself is excluded.
                newSupportingPoints = newSupportingPoints
                    .SkipWhile(p => p == from.PositionInStackSpace)
                    .TakeWhile(p => p != to)
                    .ToArray();
                // TrimPoints may move the start along the path, so the adjusted start is stored as
                // DrawStart for the preview and ContinueTrace.
                newSupportingPoints = NeuronEditSupport.TrimPoints(ref from, to, newSupportingPoints);
                Model.DrawStart = from;
                // When trimming leaves nothing, the cursor point alone is kept, so the preview
                // always has at least one point.
                if (newSupportingPoints.Length == 0) {
                    newSupportingPoints = new[] { end };
                }
                Model.SupportingPoints = newSupportingPoints;
            }
            return true;
        }
        #endregion

        private TracePoint NewTracePoint(ImageDataCoordinates loc, double radius) {
            return new TracePoint(loc.X, loc.Y, loc.Z, radius);
        }
        /// <summary>
        /// Traces each consecutive pair of fix points with its own offline PathTracer and returns
        /// the path without the final fix point. Fewer than 2 fix points, or a missing stack model,
        /// document or scope, give an empty array. pathFound ends up holding the last pair's
        /// result, and the monitor advances one unit per pair.
        /// </summary>
        public TracePoint[] RefineTrace(IReadOnlyList<TracePointReference> fixPoints, out bool pathFound, IProgressMonitor monitor) {
            pathFound = false;
            if (fixPoints.Count < 2) {
                return new TracePoint[0];
            }
            var viewerContext = (StackViewModelEventHandler)ViewerContext;
            var stackModel = viewerContext.getStackViewModel();
            if (stackModel == null) {
                return new TracePoint[0];
            }

            var doc = stackModel.getDocument();
            if (doc == null) {
                return new TracePoint[0];
            }
            var scope = stackModel.getScope();
            if (scope == null) {
                return new TracePoint[0];
            }

            var pixelSize = scope.PixelSize;

            // The extents are measured in units of the finest pixel size: pixelSize.Minimum for
            // z-stacks, and the smaller of X and Y for single planes.
            double minScale = scope.Bounds.SizeZ > 1 ? pixelSize.Minimum : Math.Min(pixelSize.X, pixelSize.Y);
            var scaleX = pixelSize.X/minScale;
            var scaleY = pixelSize.Y/minScale;
            var scaleZ = pixelSize.Z/minScale;

            monitor.BeginTask(fixPoints.Count - 1);

            using (var enumerator = fixPoints.GetEnumerator()) {
                var results = new List<TracePoint>();
                TracePointReference start = null;
                if (enumerator.MoveNext()) {
                    start = enumerator.Current;
                }
                while (enumerator.MoveNext()) {
                    var start1 = start;
                    var end = enumerator.Current;
                    // Example: pixel size (0.2,0.2,1) on a z-stack with Minimum 0.2 gives scales
                    // (1,1,5). A pair differing by (1000,200,10) gives deltas 1000, 200 and 50, so
                    // resolution 1000.
                    int deltaX = (int)Math.Ceiling(Math.Abs(start1.PositionInStackSpace.X - end.PositionInStackSpace.X)*scaleX);
                    int deltaY = (int)Math.Ceiling(Math.Abs(start1.PositionInStackSpace.Y - end.PositionInStackSpace.Y)*scaleY);
                    int deltaZ = (int)Math.Ceiling(Math.Abs(start1.PositionInStackSpace.Z - end.PositionInStackSpace.Z)*scaleZ);



                    float scale = 1f;
                    int resolution = Math.Max(deltaX, Math.Max(deltaY, deltaZ));
                    // Continuing the example: 1000 exceeds 768, so the data scale becomes about
                    // 1.302 and the resolution 768, giving a tracer size of 768 + 32 = 800.
                    if (resolution > m_offlineTracingResolution) {
                        scale = resolution/(float)m_offlineTracingResolution;
                        resolution = m_offlineTracingResolution;
                    }


                    using (var dataManager = new BufferedDataManager(doc, scope, Model.WorkingFrame, Model.WorkingChannel, scale)) {
                        using (var lineTracer = new PathTracer(dataManager, resolution + 2*m_offlineTracingBorder, false)) {
                            var points = lineTracer.Detect(start1.PositionInWorldSpace, end.PositionInWorldSpace, out pathFound, false , false, false, new SubProgressMonitor(monitor, 1));
                            results.AddRange(points.Select(point => new TracePoint(
                                (float)(point.X/Model.WorkingScope.PixelSize.X),
                                (float)(point.Y/Model.WorkingScope.PixelSize.Y),
                                (float)(point.Z/Model.WorkingScope.PixelSize.Z),
                                (float)(point.W/Model.WorkingScope.PixelSize.X))));
                        }
                    }
                    // The exact position of each end fix point follows its detected path, so it
                    // also becomes the start of the next pair's output.
                    results.Add(end.PositionInStackSpace);
                    start = enumerator.Current;
                }
                // The final element, the last fix point's position, is removed, so only the points
                // leading up to it are returned.
                return results.Take(results.Count() - 1).ToArray();
            }
        }
        /// <summary>
        /// The cursor is updated only when the state actually changes.
        /// </summary>
        private ToolState CurrentToolState {
            get { return m_currentToolState; }
            set {
                if (value != m_currentToolState) {
                    m_currentToolState = value;
                    UpdateMousePointer(m_currentToolState);
                }
            }
        }

        /// <summary>
        /// Shift disables snapping, Shift or Ctrl enables multiselect, and Alt arms view dragging.
        /// The key handlers keep these flags in sync.
        /// </summary>
        private bool m_shiftKeyDown = false;
        private bool PreventSnap => m_shiftKeyDown;
        private static bool IsPreventSnapKey(Keys key) => key == Keys.ShiftKey;

        private bool m_ctrlKeyDown = false;

        private bool MultiSelect => m_shiftKeyDown || m_ctrlKeyDown;
        private static bool IsMultiselectKey(Keys key) => key == Keys.ShiftKey || key == Keys.ControlKey;

        private bool m_altKeyDown = false;
        private bool DragModifierPressed => m_altKeyDown;

        private void UpdateMousePointer(ToolState toolState) {
            UpdateMousePointer(ToolMode, toolState);
        }

        /// <summary>
        /// Select mode shows only the select and hand cursors. Draw mode maps each state to its
        /// cursor. Any other mode uses the select cursor.
        /// </summary>
        private void UpdateMousePointer(ToolMode toolMode, ToolState toolState) {
            Cursor cursor;
            switch (toolMode) {
                case ToolMode.Select:
                    switch (toolState) {
                        case ToolState.CanDrag: cursor = HandOpenCursor; break;
                        case ToolState.Drag: cursor = HandClosedCursor; break;
                        default: cursor = SelectCursor; break;
                    }
                    break;
                case ToolMode.Draw:
                    switch (toolState) {
                        case ToolState.CanDrag: cursor = HandOpenCursor; break;
                        case ToolState.Drag: cursor = HandClosedCursor; break;
                        case ToolState.CanNew: cursor = NewCursor; break;
                        case ToolState.CanNewCellBody: cursor = CellBodyCursor; break;
                        // While the tracer is computing, the drawing cursor becomes the wait
                        // cursor.
                        case ToolState.Draw: cursor = LineTracerRunning ? WaitCursor : AddCursor; break;
                        case ToolState.CanConnect: cursor = ConnectCursor; break;
                        case ToolState.CanConnectCellBody: cursor = CellBodyCursor; break;
                        case ToolState.Forbidden: cursor = ForbiddenCursor; break;
                        default: cursor = DrawCursor; break;
                    }
                    break;
                default:
                    cursor = SelectCursor;
                    break;
            }
            SetToolCursor(cursor);
        }

        private Control GetMouseControl() {
            var viewer = BrowserUI.ViewerManager.getViewer(ViewerContext);
            if (viewer == null) {
                return null;
            }
            return viewer.getMouseControl();
        }
        /// <summary>
        /// Empty text or no mouse control returns false. The regex inserts a line break after each
        /// whitespace that follows 54 other characters on the line. The tooltip shows for 5 seconds
        /// at the given control coordinates.
        /// </summary>
        private bool ShowNotification(string text, int x, int y) {
            if (String.IsNullOrEmpty(text)) {
                return false;
            }
            var mouseControl = GetMouseControl();
            if (mouseControl == null) {
                return false;
            }
            var move_long_text = new System.Text.RegularExpressions.Regex(@"(.{54}\s)").Replace(text, "$1\n");
            m_notificationToolTip.Show(move_long_text, mouseControl, x, y, 5000);
            return true;
        }

        /// <summary>
        /// Hides the tooltip on the mouse control when one exists, and removes all tooltip
        /// associations regardless.
        /// </summary>
        private bool HideNotification() {
            var mouseControl = GetMouseControl();
            if (mouseControl != null) {
                m_notificationToolTip.Hide(mouseControl);
            }
            m_notificationToolTip.RemoveAll();
            return true;
        }

        /// <summary>
        /// In Draw mode, while creating a new trace or while Shift is held, the ClampToRegion
        /// strategy is used; otherwise the location resolves by NearestRegion.
        /// </summary>
        private bool UpdateCurrentDataLocation(int x, int y) {
            var strategy = Model.ToolMode == ToolMode.Draw && (CurrentToolState == ToolState.CanNew || PreventSnap) ? 
                ImageDataLocationStrategy.ClampToRegion : ImageDataLocationStrategy.NearestRegion;
            CurrentDataLocation = m_viewerAdapter.GetImageDataLocation(x, y, strategy);
            return CurrentDataLocation != null;
        }

        private bool UpdateCurrentPoint() {
            return UpdateCurrentPoint(m_currentDataLocation);
        }

        /// <summary>
        /// Prefers the first node of a Body component that references the segment under the cursor.
        /// It falls back to FindPoint when no such node exists, or when multiselecting and that
        /// node is already selected. Returns whether a point is now hovered.
        /// </summary>
        private bool UpdateCurrentPoint(ImageDataCoordinates? dataLocation) {
            if (dataLocation == null) {
                return false;
            }

            TracePointReference pointRef = null;
            if (HasSegment) {
                foreach (NeuronEditSupport editSupport in m_editSupports) {
                    var node = editSupport.Trace.Trace.Components.Where(c => c.ReferenceObjectId == SegmentAtCurrentDataLocation.Id && c.Type == SemanticType.Body).FirstOrDefault();
                    if (node != null) {
                        pointRef = new TracePointReference(editSupport, node.Nodes.FirstOrDefault());
                        break;
                    }
                }
            }
            if (pointRef == null || (MultiSelect && IsSelected(pointRef))) {
                pointRef = FindPoint(dataLocation.Value, PickProximity);
            }
            // With nothing hovered yet, or the same point found, the new result is taken directly.
            if (CurrentTracePoint == null || pointRef == CurrentTracePoint) {
                CurrentTracePoint = pointRef;
                return CurrentTracePoint != null;
            }
            // With sticky points, the old point stays hovered until the new target, or the raw
            // cursor when none, is farther from it than its radius in world units. Example: radius
            // 4 voxels at 0.25 per pixel gives 1.0; a move of 0.8 keeps the old point.
            if (Preferences.TracePreferences.StickyPointByRadius && !PreventSnap) {
                var pixelSize = Model.WorkingScope.PixelSize;
                SharpDX.Vector3 p;
                if (pointRef == null) {
                    p = new SharpDX.Vector3(
                         (float)(dataLocation.Value.X * pixelSize.X),
                         (float)(dataLocation.Value.Y * pixelSize.Y),
                         (float)(dataLocation.Value.Z * pixelSize.Z));
                } else {
                    p = pointRef.PositionInWorldSpace;
                }

                var radius = CurrentTracePoint.PositionInStackSpace.Radius*pixelSize.X;
                if (Math.Abs(SharpDX.Vector3.Distance(p, CurrentTracePoint.PositionInWorldSpace)) > radius) {
                    CurrentTracePoint = pointRef;
                }
            } else {
                CurrentTracePoint = pointRef;
            }

            return CurrentTracePoint != null;
        }

        private bool UpdateSegmentAtCurrentDataLocation() {
            return UpdateSegmentAtCurrentDataLocation(m_currentDataLocation);
        }

        /// <summary>
        /// Uses the first type-30 object the preview adapter reports at the location, loaded from
        /// the store. The hovered segment is cleared when nothing is found there.
        /// </summary>
        private bool UpdateSegmentAtCurrentDataLocation(ImageDataCoordinates? dataLocation) {
            if (dataLocation == null) {
                return false;
            }

            var objects = m_viewerAdapter.FindObjects(dataLocation.Value);

            if (objects.Length == 0) {
                SegmentAtCurrentDataLocation = null;
                return false;
            }

            using (var commands = DocumentObjectStore.GetStore(ViewerContext.getDocument(), StackViewModel.ObjectSettings.UseAnalysis).CreateCommands()) {
                var objs = commands.GetObjects(objects).Where(obj => obj.NumericTypeId == 30);
                SegmentAtCurrentDataLocation = objs.FirstOrDefault();
            }
            return SegmentAtCurrentDataLocation != null;
        }

        private bool UpdateSelection() {
            UpdateSelectionMarkers();
            return true;
        }

        private System.Drawing.Point? m_dragStartPoint;

        /// <summary>
        /// The drag anchor is the mouse-down position, not the cursor's current position.
        /// </summary>
        private bool StartDragView() {
            if (!Is2D) {
                return false;
            }
            m_dragStartPoint = m_mouseDownPos;
            return true;
        }

        /// <summary>
        /// Pans opposite to the mouse delta and moves the anchor to the new position. Example:
        /// anchor (100,100) and mouse (110,95) shift the view offset by -10 in x and +5 in y.
        /// </summary>
        private bool DragViewTo(System.Drawing.Point p) {
            if (!Is2D) {
                return false;
            }
            if (!m_dragStartPoint.HasValue) {
                return false;
            }
            var xOffset = p.X - m_dragStartPoint.Value.X;
            var yOffset = p.Y - m_dragStartPoint.Value.Y;

            if (Math.Abs(xOffset) < DragView_MinDistance && Math.Abs(yOffset) < DragView_MinDistance) {
                return false;
            }
            var viewOffset = StackViewModel.getViewOffset();
            var newXOffset = viewOffset.X - xOffset;
            var newYOffset = viewOffset.Y - yOffset;
            StackViewModelCommands.SetViewOffset(ViewerContext, newXOffset, newYOffset);

            m_dragStartPoint = p;

            return true;
        }

        private bool StopDragView() {
            m_dragStartPoint = null;
            return true;
        }
        #endregion

        #region viewercontext event handling

        /// <summary>
        /// Position of the last single left-button press; StartDragView uses it as the drag anchor.
        /// </summary>
        private System.Drawing.Point m_mouseDownPos;
        /// <summary>
        /// Last mouse event seen, used to skip repeated moves and to place tooltips for
        /// key-triggered notifications.
        /// </summary>
        private MouseEventArgs m_lastMouseEventArgs;

        /// <summary>
        /// Ignored while the context menu flag is set. The middle button only hides the marker. A
        /// single right click clears the hover and opens the context menu. A single left click
        /// refreshes location and point when nothing is hovered. Double clicks go straight to the
        /// state machine.
        /// </summary>
        protected override void ViewerContext_MouseDown(object sender, MouseEventArgs e) {
            if (m_menuShown) {
                return;
            }
            if (e.Button == MouseButtons.Middle) {
                HideTracePointMarker();
                return;
            }

            if (e.Clicks == 1) {
                if (e.Button == MouseButtons.Right) {
                    HideTracePointMarker();
                    CurrentTracePoint = null;
                    UpdateSelectionMarkers();
                    ShowContextMenu(e.Location);
                    return;
                } else if (e.Button != MouseButtons.Left) {
                    return;
                }
                m_mouseDownPos = e.Location;
                if (CurrentTracePoint == null && UpdateCurrentDataLocation(e.X, e.Y)) {
                    UpdateCurrentPoint();
                }
            }
            UpdateToolState(Trigger.MouseDown, e);
        }

        /// <summary>
        /// Middle-button moves and repeats at the same pixel are ignored. When the cursor maps to
        /// no data location, the previous segment and point are kept. In Draw mode with Shift held
        /// the hovered point is cleared so nothing snaps.
        /// </summary>
        protected override void ViewerContext_MouseMove(object sender, MouseEventArgs e) {
            if (e.Button == MouseButtons.Middle) {
                return;
            }

            if (m_lastMouseEventArgs != null && m_lastMouseEventArgs.X == e.X && m_lastMouseEventArgs.Y == e.Y) {
                return; // same location, no need for update
            }
            m_lastMouseEventArgs = e;

            if (UpdateCurrentDataLocation(e.X, e.Y)) {
                UpdateSegmentAtCurrentDataLocation();
                if (ToolMode != ToolMode.Draw || !PreventSnap) {
                    UpdateCurrentPoint();
                } else {
                    CurrentTracePoint = null;
                }
            }
            UpdateToolState(Trigger.MouseMove, e);
        }

        protected override void ViewerContext_MouseUp(object sender, MouseEventArgs e) {
            if (e.Button == MouseButtons.Middle) {
                return;
            }
            UpdateToolState(Trigger.MouseUp, e);
        }

        /// <summary>
        /// Each flag is set when the pressed key is that modifier or the base class reports the
        /// modifier as held.
        /// </summary>
        protected override void ViewerContext_KeyDown(object sender, KeyEventArgs e) {
            m_shiftKeyDown = e.KeyCode == Keys.ShiftKey || ShiftKeyPressed;
            m_ctrlKeyDown = e.KeyCode == Keys.ControlKey || ControlKeyPressed;
            m_altKeyDown = e.KeyCode == Keys.Alt || AltKeyPressed;
            UpdateToolState(Trigger.KeyDown, e);
        }

        /// <summary>
        /// A flag is cleared when the released key is that modifier; otherwise it follows the
        /// reported modifier state.
        /// </summary>
        protected override void ViewerContext_KeyUp(object sender, KeyEventArgs e) {
            m_shiftKeyDown = e.KeyCode != Keys.ShiftKey && ShiftKeyPressed;
            m_ctrlKeyDown = e.KeyCode != Keys.ControlKey && ControlKeyPressed;
            m_altKeyDown = e.KeyCode != Keys.Alt && AltKeyPressed;
            UpdateToolState(Trigger.KeyUp, e);
        }

        /// <summary>
        /// Leaving the viewer resets to None and hides the marker, the preview and the tooltip.
        /// </summary>
        protected override void ViewerContext_MouseLeave(object sender, EventArgs e) {
            UpdateToolState(Trigger.MouseLeave);
        }

        /// <summary>
        /// Re-entering starts from Selected or None, depending on whether points are selected.
        /// </summary>
        protected override void ViewerContext_MouseEnter(object sender, EventArgs e) {
            UpdateToolState(Trigger.MouseEnter);
        }
        #endregion
    }
}
