/*
 * Keeps the palette's view model and the viewer's object display settings in step in both
 * directions. When the viewer context, its document's analysis, the viewer type or the shared
 * style defaults change, UpdateFromModel copies current values into the view model. When the user
 * edits the view model, Model_PropertyChanged writes the value back, either into the stack's
 * ObjectSettings through UpdateSettings or into the static ObjectStyleDefaults through
 * UpdateStyleSettings. The counter m_suspendUpdate keeps a refresh from being written straight
 * back. The panel adapter builds, wires and tears down the control, view model and controller.
 */
using calnera.browser;
using calnera.objectstore.styles;
using calnera.visionui;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Vision.Wpf.Controls; // RelayCommand

namespace calnera.objectstoreui.palette
{
    /// <summary>
    /// Controller for object settings
    /// </summary>
    internal class ObjectSettingsController : IDisposable
    {
        /// <summary>
        /// LoadSettings and SaveSettings share these names, so renaming one loses the section
        /// states saved under the old name.
        /// </summary>
        private const string PREF_ID = "objectstoreui";
        private const string PREF_NODE = "ObjectSettingsPalette";
        private const string PREF_KEY_SEGMENTS = "segments";
        private const string PREF_KEY_TRACKS = "tracks";
        private const string PREF_KEY_TRACES = "traces";

        /// <summary>
        /// The command and saved section states are set before PropertyChanged is hooked, so
        /// loading them never runs Model_PropertyChanged. The static ObjectStyleDefaults.Changed
        /// subscription keeps the controller reachable until Dispose removes it.
        /// </summary>
        public ObjectSettingsController(ObjectSettingsViewModel vm)
        {
            m_model = vm;
            m_model.OpenObjectDialog = RelayCommand.Create(ShowObjectStoreDialog);
            LoadSettings();
            m_model.PropertyChanged += Model_PropertyChanged;
            ObjectStyleDefaults.Changed += HandleObjectSettingsChanged;
        }

        /// <summary>
        /// Passing null to SetViewerContext also unhooks the old document's AnalysisChanged handler
        /// through the synthetic document change.
        /// </summary>
        public void Dispose()
        {
            SaveSettings();
            SetViewerContext(null);
            ObjectStyleDefaults.Changed -= HandleObjectSettingsChanged;
        }

        /// <summary>
        /// Moves the event subscriptions from the current context to the given one, with null
        /// detaching. When the two contexts expose different documents, HandleDocumentChanged is
        /// called directly so the AnalysisChanged handler follows the document even though no
        /// DocumentChanged event announced the swap.
        /// </summary>
        internal void SetViewerContext(ViewerContext viewerContext)
        {
            Document oldDocument = null;
            Document newDocument = null;
            if (m_viewerContext != null)
            {
                m_viewerContext.ObjectSettingsChanged -= HandleObjectSettingsChanged;
                m_viewerContext.ViewerTypeChanged -= HandleViewerTypeChanged;
                m_viewerContext.DocumentChanged -= HandleDocumentChanged;
                oldDocument = m_viewerContext.getDocument();
            }
            m_viewerContext = viewerContext;
            UpdateFromModel();
            if (m_viewerContext != null)
            {
                m_viewerContext.ObjectSettingsChanged += HandleObjectSettingsChanged;
                m_viewerContext.ViewerTypeChanged += HandleViewerTypeChanged;
                m_viewerContext.DocumentChanged += HandleDocumentChanged;
                newDocument = m_viewerContext.getDocument();
            }
            if (oldDocument != newDocument)
                HandleDocumentChanged(null, new DocumentChangedEventArgs(oldDocument, newDocument));
        }

        private void ShowObjectStoreDialog()
        {
            // Runs the dialog action with the current viewer context, which may be null, and the
            // string "panel".
            BrowserUI.ActionManager.runActionWithLogging("objectstoreui.actions.ShowDialog", m_viewerContext, null, "panel");
        }

        /// <summary>
        /// Called by the DocumentChanged event and directly from SetViewerContext with a null
        /// sender; it only moves the AnalysisChanged subscription.
        /// </summary>
        private void HandleDocumentChanged(ViewModel sender, DocumentChangedEventArgs args)
        {
            if (args.OldDocument != null)
                args.OldDocument.AnalysisChanged -= HandleDocumentAnalysisChanged;
            if (args.NewDocument != null)
                args.NewDocument.AnalysisChanged += HandleDocumentAnalysisChanged;
        }

        private void HandleDocumentAnalysisChanged(
            object sender, calnera.browser.AnalysisChangedEventArgs e)
        {
            UpdateFromModel();
        }

        private void HandleViewerTypeChanged(object sender, EventArgs e)
        {
            UpdateFromModel();
        }

        private void HandleObjectSettingsChanged(object sender, EventArgs e)
        {
            UpdateFromModel();
        }

        /// <summary>
        /// The work goes through BrowserUI.RunAsync, so the null check on m_viewerContext is made
        /// when the lambda runs, not when UpdateFromModel is called.
        /// </summary>
        private void UpdateFromModel()
        {
            BrowserUI.RunAsync(() =>
            {
                if (m_viewerContext == null)
                    return;
                // While the counter is above zero, UpdateSettings and UpdateStyleSettings return
                // at once, so the assignments below do not write back into the settings they were
                // read from.
                ++m_suspendUpdate;
                var settings = m_viewerContext.getStackViewModel().ObjectSettings;
                m_model.IsFiltered = settings.Filtered;
                m_model.ShowObjects = settings.ShowObjects;
                // Bounding box
                m_model.ShowBoundingBox = settings.BoundingBox != ObjectBoundingBoxMode.None;
                // Object maps to index 0 and Rtree to 1; with mode None the index keeps its last
                // value.
                switch (settings.BoundingBox)
                {
                    case ObjectBoundingBoxMode.Object:
                        m_model.ObjectsWithBBIndex = 0;
                        break;
                    case ObjectBoundingBoxMode.Rtree:
                        m_model.ObjectsWithBBIndex = 1;
                        break;
                }
                // Tracks
                switch (ObjectStyleDefaults.TrackWidth)
                {
                    // Small, Medium and Large map to 0, 1 and 2, the order Model_PropertyChanged
                    // maps back; other values leave the index unchanged.
                    case TrackWidth.Small:
                        m_model.LineWidthIndex = 0;
                        break;
                    case TrackWidth.Medium:
                        m_model.LineWidthIndex = 1;
                        break;
                    case TrackWidth.Large:
                        m_model.LineWidthIndex = 2;
                        break;
                }
                m_model.TracksLine = ObjectStyleDefaults.ShowTrackGeometry;
                m_model.TracksSpots = ObjectStyleDefaults.ShowTrackSpots;
                m_model.TracksVectors = ObjectStyleDefaults.ShowTrackVector;
                m_model.DragonTail = ObjectStyleDefaults.ShowDragonTail;
                m_model.DimHead = ObjectStyleDefaults.DimFuture;
                m_model.TailLength = ObjectStyleDefaults.DragonTailLength;
                m_model.HeadLength = ObjectStyleDefaults.LookAheadLength;
                // Traces
                switch (ObjectStyleDefaults.TraceLineWidth)
                {
                    case TraceLineWidth.Small:
                        m_model.SkeletonWidthIndex = 0;
                        break;
                    case TraceLineWidth.Medium:
                        m_model.SkeletonWidthIndex = 1;
                        break;
                    case TraceLineWidth.Large:
                        m_model.SkeletonWidthIndex = 2;
                        break;
                }
                m_model.BranchPoints = ObjectStyleDefaults.TraceShowBranchingPoints;
                m_model.Terminals = ObjectStyleDefaults.TraceShowTerminalPoints;
                m_model.StartingPoints = ObjectStyleDefaults.TraceShowStartingPoints;
                m_model.CellBody = ObjectStyleDefaults.TraceShowCellBody;
                m_model.Spines = ObjectStyleDefaults.TraceShowSpines;

                m_model.ZProjection = ObjectStyleDefaults.ShowTraceFadeOut;
                // A fraction shown as a whole percentage clamped to 0 to 100: 0.25 gives 25, 1.7
                // gives 100, and 0.004 gives 0.4, truncated to 0 by the cast.
                m_model.ZprojectionPlanes = (int)Math.Max(
                    0, 
                    Math.Min(100, 100 * ObjectStyleDefaults.TraceFadeOut));

                // False only for the exact id "calnera.vr.viewer.VRViewer"; any other id, null
                // included, gives true.
                if (m_viewerContext.getViewerFactoryId() == "calnera.vr.viewer.VRViewer")
                {
                    m_model.DragonTailHeads = false;
                }
                else
                {
                    m_model.DragonTailHeads = true;
                }
                --m_suspendUpdate;
            });
        }

        /// <summary>
        /// Each known name is tested in turn and unmatched names are ignored. ShowObjects goes to
        /// the stack's ObjectSettings, every other handled property to ObjectStyleDefaults.
        /// </summary>
        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ShowObjects")
            {
                UpdateSettings(update =>
                {
                    // Comparing first keeps Changed false, and ObjectSettings unassigned, when the
                    // value already matches.
                    if (update.Value.ShowObjects != m_model.ShowObjects)
                    {
                        update.Value.ShowObjects = m_model.ShowObjects;
                        update.Changed = true;
                    }
                });
            }
            if (e.PropertyName == "ShowBoundingBox" || e.PropertyName == "ObjectsWithBBIndex")
            {
                UpdateStyleSettings(() =>
                {
                    // With ShowBoundingBox off the mode is None whatever the index; otherwise 0
                    // gives Object and any other index Rtree, so 1 and 5 both give Rtree.
                    var bbMode = ObjectStyleDefaults.BoundingBoxMode;
                    if (!m_model.ShowBoundingBox)
                        bbMode = ObjectBoundingBoxMode.None;
                    else
                        bbMode = m_model.ObjectsWithBBIndex == 0 
                            ? ObjectBoundingBoxMode.Object 
                            : ObjectBoundingBoxMode.Rtree;
                    ObjectStyleDefaults.BoundingBoxMode = bbMode;
                });
            }
            if (e.PropertyName == BranchPointsKey)
            {
                UpdateStyleSettings(() =>
                {
                    ObjectStyleDefaults.TraceShowBranchingPoints = m_model.BranchPoints;
                    // Only the five properties named by the Key constants are logged, each after
                    // its new value is stored.
                    LogPropertyUsage(BranchPointsKey, m_model.BranchPoints);
                });
            }
            if (e.PropertyName == TerminalsKey)
            {
                UpdateStyleSettings(() =>
                {
                    ObjectStyleDefaults.TraceShowTerminalPoints = m_model.Terminals;
                    LogPropertyUsage(TerminalsKey, m_model.Terminals);
                });
            }
            if (e.PropertyName == StartingPointsKey)
            {
                UpdateStyleSettings(() =>
                {
                    ObjectStyleDefaults.TraceShowStartingPoints = m_model.StartingPoints;
                    LogPropertyUsage(StartingPointsKey, m_model.StartingPoints);
                });
            }
            if (e.PropertyName == CellBodyKey)
            {
                UpdateStyleSettings(() =>
                {
                    ObjectStyleDefaults.TraceShowCellBody = m_model.CellBody;
                    LogPropertyUsage(CellBodyKey, m_model.CellBody);
                });
            }
            if (e.PropertyName == SpinesKey)
            {
                UpdateStyleSettings(() =>
                {
                    ObjectStyleDefaults.TraceShowSpines = m_model.Spines;
                    LogPropertyUsage(SpinesKey, m_model.Spines);
                });
            }
            if (e.PropertyName == "ZProjection")
            {
                UpdateStyleSettings(() => { ObjectStyleDefaults.ShowTraceFadeOut = m_model.ZProjection; });
            }
            if (e.PropertyName == "ZprojectionPlanes")
            {
                UpdateStyleSettings(() => 
                { 
                    // Inverse of the refresh mapping: capped at 100, divided by 100 and floored at
                    // 0.001, so 25 gives 0.25, 150 gives 1.0 and 0 gives 0.001.
                    ObjectStyleDefaults.TraceFadeOut = Math.Max(
                        0.001f, 
                        Math.Min(100, (float)m_model.ZprojectionPlanes) / 100);
                });
            }
            if (e.PropertyName == "SkeletonWidthIndex")
            {
                UpdateStyleSettings(() =>
                {
                    // Starting from the stored width means an index other than 0, 1 or 2 keeps it
                    // unchanged.
                    var traceLineWidth = ObjectStyleDefaults.TraceLineWidth;
                    if (m_model.SkeletonWidthIndex == 0)
                        traceLineWidth = TraceLineWidth.Small;
                    else if (m_model.SkeletonWidthIndex == 1)
                        traceLineWidth = TraceLineWidth.Medium;
                    else if (m_model.SkeletonWidthIndex == 2)
                        traceLineWidth = TraceLineWidth.Large;
                    ObjectStyleDefaults.TraceLineWidth = traceLineWidth;
                });
            }
            if (e.PropertyName == "TracksVectors")
            {
                UpdateStyleSettings(() => { ObjectStyleDefaults.ShowTrackVector = m_model.TracksVectors; });
            }
            if (e.PropertyName == "TracksLine")
            {
                UpdateStyleSettings(() => { ObjectStyleDefaults.ShowTrackGeometry = m_model.TracksLine; });
            }
            if (e.PropertyName == "TracksSpots")
            {
                UpdateStyleSettings(() => { ObjectStyleDefaults.ShowTrackSpots = m_model.TracksSpots; });
            }
            if (e.PropertyName == "HeadLength")
            {
                UpdateStyleSettings(() => { ObjectStyleDefaults.LookAheadLength = m_model.HeadLength; });
            }
            if (e.PropertyName == "TailLength")
            {
                UpdateStyleSettings(() => { ObjectStyleDefaults.DragonTailLength = m_model.TailLength; });
            }
            if (e.PropertyName == "DimHead")
            {
                UpdateStyleSettings(() => { ObjectStyleDefaults.DimFuture = m_model.DimHead; });
            }
            if (e.PropertyName == "DragonTail")
            {
                UpdateStyleSettings(() => { ObjectStyleDefaults.ShowDragonTail = m_model.DragonTail; });
            }
            if (e.PropertyName == "LineWidthIndex")
            {
                UpdateStyleSettings(() =>
                {
                    var trackWidth = ObjectStyleDefaults.TrackWidth;
                    if (m_model.LineWidthIndex == 0)
                        trackWidth = TrackWidth.Small;
                    else if (m_model.LineWidthIndex == 1)
                        trackWidth = TrackWidth.Medium;
                    else if (m_model.LineWidthIndex == 2)
                        trackWidth = TrackWidth.Large;
                    ObjectStyleDefaults.TrackWidth = trackWidth;
                });
            }
        }

        /// <summary>
        /// No write happens during a refresh or without a viewer context; RaiseChanged follows once
        /// the value is stored.
        /// </summary>
        private void UpdateStyleSettings(Action updateFunc)
        {
            if (m_suspendUpdate > 0)
                return;
            if (m_viewerContext == null)
                return;

            updateFunc();
            ObjectStyleDefaults.RaiseChanged();
        }

        /// <summary>
        /// Value holds the stack's ObjectSettings; the lambda sets Changed when it alters it.
        /// </summary>
        private class SettingsUpdate
        {
            public ObjectViewSettings Value;
            public bool Changed;
        }

        /// <summary>
        /// The settings are edited by updateFunc and assigned back to the stack view model only
        /// when Changed is true.
        /// </summary>
        private void UpdateSettings(Action<SettingsUpdate> updateFunc)
        {
            if (m_suspendUpdate > 0)
                return;
            if (m_viewerContext == null)
                return;

            var stackViewModel = m_viewerContext.getStackViewModel();
            var update = new SettingsUpdate() { Value = stackViewModel.ObjectSettings, Changed = false };
            updateFunc(update);
            if (update.Changed)
                stackViewModel.ObjectSettings = update.Value;
        }

        #region Preferences

        /// <summary>
        /// A missing key yields true, so the segments, tracks and traces sections start expanded on
        /// first use.
        /// </summary>
        private void LoadSettings()
        {
            if (m_model != null)
            {
                var preferences = Browser.PreferencesService
                    .getPreferences(PREF_ID)
                    .getPreferencesNode(PREF_NODE);
                m_model.SegmentsExpanded = preferences.getBoolean(PREF_KEY_SEGMENTS, true);
                m_model.TracksExpanded = preferences.getBoolean(PREF_KEY_TRACKS, true);
                m_model.TracesExpanded = preferences.getBoolean(PREF_KEY_TRACES, true);
            }
        }

        /// <summary>
        /// Called only from Dispose, so section states changed during a session are stored when the
        /// controller is disposed.
        /// </summary>
        private void SaveSettings()
        {
            if (m_model != null)
            {
                var preferences = Browser.PreferencesService
                    .getPreferences(PREF_ID)
                    .getPreferencesNode(PREF_NODE);
                preferences.setBoolean(PREF_KEY_SEGMENTS, m_model.SegmentsExpanded);
                preferences.setBoolean(PREF_KEY_TRACKS, m_model.TracksExpanded);
                preferences.setBoolean(PREF_KEY_TRACES, m_model.TracesExpanded);
            }
        }

        #endregion

        /// <summary>
        /// Logs a product usage event stamped with local time, carrying the property name and its
        /// new value.
        /// </summary>
        private void LogPropertyUsage(string propertyName, bool value)
        {
            Vision.ProductUsage.ProductUsage.LogEvent(DateTime.Now, null,
                "objectstoreui.palette.objectsettings", "ObjectSettings_PropertyChanged", "panel",
                new
                {
                    propertyName = propertyName,
                    value = value
                });
        }

        /// <summary>
        /// These serve both as view-model property names matched in Model_PropertyChanged and as
        /// names in the usage log.
        /// </summary>
        private const string BranchPointsKey = "BranchPoints";
        private const string CellBodyKey = "CellBody";
        private const string SpinesKey = "Spines";
        private const string StartingPointsKey = "StartingPoints";
        private const string TerminalsKey = "Terminals";

        private readonly ObjectSettingsViewModel m_model;
        /// <summary>
        /// Null until SetViewerContext supplies a context and again after Dispose.
        /// </summary>
        private ViewerContext m_viewerContext = null;
        private int m_suspendUpdate;
    }

    /// <summary>
    /// The PanelAdapter object creates the ObjectSettingsControl (and its View Model) and the ObjectSettingsController.
    /// Its Dispose method releases the control and the view model and disposes the controller.
    /// </summary>
    internal class ObjectSettingsPanelAdapter : PanelAdapter
    {
        ObjectSettingsControl m_control;
        ObjectSettingsViewModel m_viewModel;
        ObjectSettingsController m_controller;
        /// <summary>
        /// The control and controller share one view model, bound to the control through
        /// DataContext.
        /// </summary>
        public ObjectSettingsPanelAdapter(string id) : base(id)
        {
            HelpId = 5032;
            m_control = new ObjectSettingsControl();
            m_viewModel = new ObjectSettingsViewModel();
            m_controller = new ObjectSettingsController(m_viewModel);
            m_control.DataContext = m_viewModel;
        }

        public override FrameworkElement GetControl()
        {
            return m_control;
        }

        /// <summary>
        /// The null-conditional call makes this do nothing once Dispose has released the
        /// controller.
        /// </summary>
        public override void SetViewerContext(ViewerContext viewerContext)
        {
            m_controller?.SetViewerContext(viewerContext);
        }

        /// <summary>
        /// Unbinds the control before dropping both references, then disposes the controller, which
        /// saves section states and detaches from the viewer context and style defaults. Each field
        /// is checked and nulled, so repeated calls do nothing more.
        /// </summary>
        public override void Dispose()
        {
            if (m_control != null)
            {
                m_control.DataContext = null;
                m_control = null;
                m_viewModel = null;
            }
            if (m_controller != null)
            {
                m_controller.Dispose();
                m_controller = null;
            }
        }
    }
}
