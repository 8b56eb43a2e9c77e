/*
 * Drives a statistics chart page that plots two chosen numeric feature values of objects against
 * each other and keeps the plot in step with the viewer's document, selection, frame and plane.
 * Events from the dialog model, the viewer context, the document and the feature registry all lead
 * into LoadData, which chooses between a full reload and a reload of the selection only. A full
 * reload runs as a chain: the selected objects are preloaded and shown first, then all objects are
 * loaded in the background, and the selection is refreshed against what was loaded. Each
 * background step owns one CancellationTokenSource kept under m_tokenLock; starting a new step
 * cancels the previous one, and results whose token was cancelled are dropped. Axis units are
 * chosen from the loaded value range until the user picks one from a unit menu.
 */
using calnera.browser;
using calnera.browser.image;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.features;
using calnera.objectstore.styles;
using calnera.objectstoreui.dialog;
using calnera.units;
using calnera.units.text;
using calnera.visionui;
using BrowserControls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace calnera.objectstoreui.statistics
{
    internal partial class StatisticsPage : UserControl
    {
        #region Fields

        /// <summary>
        /// Dialog model whose view mode and two data sources decide which objects are loaded; it is
        /// set through Model so its event handlers move with the instance.
        /// </summary>
        private ObjectStoreDialogViewModel m_dialogModel;
        private ViewerContext m_viewerContext;
        /// <summary>
        /// Holds the descriptor and value index for each axis. Loads, marker calculations and
        /// button texts all read it, and UpdateFeatures fills it when it is empty.
        /// </summary>
        private DataItemFeatures m_features;
        /// <summary>
        /// LoadData does work only while this is true; becoming true starts a full load and
        /// becoming false cancels the running one.
        /// </summary>
        private bool m_active;
        /// <summary>
        /// True while this page writes the chart selection back into the viewer's selection, so the
        /// selection, object and style events this causes return early instead of starting a second
        /// load.
        /// </summary>
        private bool m_updating;
        /// <summary>
        /// Set when a full load starts and cleared only when LoadAllFinished completes under the
        /// current token. A full load that was cancelled is therefore redone by the next LoadData,
        /// even if that call asked for the selection only.
        /// </summary>
        private bool m_needsToLoadAll;
        /// <summary>
        /// Token of the load step now running, or null; StartLoading replaces it, and CancelLoading
        /// and FinishLoading clear it.
        /// </summary>
        private CancellationTokenSource m_loadingToken;
        /// <summary>
        /// While true, each finished load picks the X unit from the data range; a unit chosen in
        /// the menu sets it false, and the switch to the timeline sets it back to true.
        /// </summary>
        private bool m_featureXScaleAutoMode = true;
        private bool m_featureYScaleAutoMode = true;
        /// <summary>
        /// Guards m_loadingToken and m_needsToLoadAll, which are touched both from UI handlers and
        /// from the callbacks that follow background tasks.
        /// </summary>
        private object m_tokenLock = new object();

        #endregion Fields

        #region Constructor

        public StatisticsPage()
        {
            InitializeComponent();

            AutoSize = true;
            // A resize leads to recomputing the space left for the feature button texts.
            SizeChanged += OnStatisticsPageSizeChanged;

            // Chart selection and hover are turned into viewer selection and tooltips by the
            // handlers below.
            m_visualization.SelectionChanged += OnVisualizationSelectionChanged;
            m_visualization.ChartHovered += OnVisualizationHovered;
            // Clicking an axis title opens the same feature dialog as the toolbar buttons.
            m_visualization.XAxisTitleClicked += OnXFeatureButtonClicked;
            m_visualization.YAxisTitleClicked += OnYFeatureButtonClicked;

            // The registry is one shared instance, so it keeps this page referenced through this
            // handler until Close removes it.
            FeatureRegistry.Instance.FeaturesChanged += OnFeatureRegistryChanged;
        }

        /// <summary>
        /// Runs both property setters with null, which cancels loading and unsubscribes from the
        /// model, the viewer context and its document, then leaves the feature registry.
        /// </summary>
        public void Close()
        {
            Model = null;
            ViewerContext = null;

            FeatureRegistry.Instance.FeaturesChanged -= OnFeatureRegistryChanged;
        }

        #endregion Constructor

        #region Properties

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ObjectStoreDialogViewModel Model
        {
            get
            {
                return m_dialogModel;
            }
            set
            {
                // Setting the same model again does nothing, so handlers are never added twice.
                if (ReferenceEquals(m_dialogModel, value))
                {
                    return;
                }

                // Cancelling before the swap makes the finish callbacks of loads started for the
                // old model return early.
                CancelLoading();

                if (m_dialogModel != null)
                {
                    m_dialogModel.PropertyChanged -= OnDialogModelPropertyChanged;
                    // Data1, Data2 and their Source are read without null checks, so any model set
                    // here needs them.
                    m_dialogModel.Data1.Source.Changed -= OnDataSource1Changed;
                    m_dialogModel.Data2.Source.Changed -= OnDataSource2Changed;
                }
                m_dialogModel = value;
                if (m_dialogModel != null)
                {
                    m_dialogModel.PropertyChanged += OnDialogModelPropertyChanged;
                    m_dialogModel.Data1.Source.Changed += OnDataSource1Changed;
                    m_dialogModel.Data2.Source.Changed += OnDataSource2Changed;
                }
            }
        }

        public bool IsActive
        {
            get
            {
                return m_active;
            }
            set
            {
                if (m_active == value)
                {
                    return;
                }
                // Activation queues a full load and refreshes the frame and plane markers from the
                // current axis features; while no feature is chosen the markers come out as NaN.
                m_active = value;
                if (m_active)
                {
                    LoadData(loadAll: true, loadSelected: true);
                    m_visualization.XMarker = DetermineMarkerValue(m_viewerContext, m_features.XDescriptor, m_features.XIndex);
                    m_visualization.YMarker = DetermineMarkerValue(m_viewerContext, m_features.YDescriptor, m_features.YIndex);
                    m_visualization.MaxTimeX = DetermineMaxMarkerValue(m_viewerContext, m_features.XDescriptor, m_features.XIndex);
                }
                else
                {
                    CancelLoading();
                }
            }
        }

        /// <summary>
        /// True only in bar chart mode.
        /// </summary>
        public bool ShowsBarChartOnly => m_visualization.VisualizationType == Visualization.VisualizationMode.BarChart;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ViewerContext ViewerContext
        {
            get
            {
                return m_viewerContext;
            }
            set
            {
                if (ReferenceEquals(m_viewerContext, value))
                {
                    return;
                }

                // Cancelling before the swap drops results computed for the old context.
                CancelLoading();

                if (m_viewerContext != null)
                {
                    m_viewerContext.ViewerTypeChanging -= OnViewerTypeChanging;
                    m_viewerContext.ViewerTypeChanged -= OnViewerTypeChanged;
                    m_viewerContext.PlaneChanged -= OnFramePlaneChanged;
                    m_viewerContext.FrameChanged -= OnFramePlaneChanged;
                    m_viewerContext.DocumentChanged -= OnDocumentChanged;
                    // Calls the changing handler directly to detach the view-selection
                    // subscription from the old context before it is replaced.
                    OnViewerTypeChanging(m_viewerContext, EventArgs.Empty);
                    if (m_viewerContext.getDocument() != null)
                    {
                        m_viewerContext.getDocument().ObjectChanged -= OnObjectsChanged;
                        m_viewerContext.getDocument().ObjectStyleRuleChanged -= OnObjectStyleRuleChanged;
                    }
                }
                m_viewerContext = value;
                if (m_viewerContext != null)
                {
                    m_viewerContext.ViewerTypeChanging += OnViewerTypeChanging;
                    m_viewerContext.ViewerTypeChanged += OnViewerTypeChanged;
                    m_viewerContext.PlaneChanged += OnFramePlaneChanged;
                    m_viewerContext.FrameChanged += OnFramePlaneChanged;
                    m_viewerContext.DocumentChanged += OnDocumentChanged;
                    if (m_viewerContext.getDocument() != null)
                    {
                        m_viewerContext.getDocument().ObjectChanged += OnObjectsChanged;
                        m_viewerContext.getDocument().ObjectStyleRuleChanged += OnObjectStyleRuleChanged;
                    }

                    // Brings the page in sync with the new context: the view-selection handler is
                    // attached, the selection handler runs once, the markers are recomputed and a
                    // full load is queued.
                    OnViewerTypeChanged(m_viewerContext, EventArgs.Empty);
                    OnViewSelectionChanged(m_viewerContext.getStackViewModel().getViewSelection(), ViewSelectionEventArgs.Empty);
                    OnFramePlaneChanged(null, null);
                    LoadData(loadAll: true, loadSelected: true);
                }
            }
        }

        #endregion Properties

        #region Events

        public event EventHandler VisualizationTypeChanged;

        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            ContextHelpProvider.ShowHelp(5004);
            // Marks the request handled so it is not passed on to the parent control.
            hevent.Handled = true;
        }

        /// <summary>
        /// Computes where the chart draws its current-position marker for one axis, or NaN for no
        /// marker. For the plane feature, index 0 or 1 gives the current plane. For the frame
        /// feature, index 0 or 1 gives the tick plus one, so tick 0 becomes 1, and index 3 to 5
        /// gives the scope time of the current tick in seconds. Index 2, every other feature, and a
        /// missing descriptor, context or scope all give NaN.
        /// </summary>
        private static double DetermineMarkerValue(ViewerContext viewerContext, IFeatureDescriptor<IFeature> descriptor, int index)
        {
            if (descriptor is null)
            {
                return double.NaN;
            }
            if (viewerContext is null)
            {
                return double.NaN;
            }
            var scope = viewerContext.getStackViewModel().getScope();
            if (scope is null)
            {
                return double.NaN;
            }

            if (descriptor.Id.Equals("calnera.analysis.features.plane") && index < 2)
            {
                return viewerContext.getStackViewModel().getPlane();
            }
            if (descriptor.Id.Equals("calnera.analysis.features.frame"))
            {
                if (index < 2)
                {
                    return viewerContext.getStackViewModel().getTick() + 1u;
                }
                if (2 < index && index < 6)
                {
                    return scope.GetTime((int)viewerContext.getStackViewModel().getTick()).TotalSeconds;
                }
            }
            return double.NaN;
        }

        /// <summary>
        /// Same cases as DetermineMarkerValue but for the frame feature only, giving the upper end
        /// of the time axis: index 0 or 1 yields the tick count, so 10 ticks give 10 to match the
        /// one-based marker, and index 3 to 5 yields the time of the last tick, tick 9 in that
        /// example. Other cases give NaN.
        /// </summary>
        private static double DetermineMaxMarkerValue(ViewerContext viewerContext, IFeatureDescriptor<IFeature> descriptor, int index)
        {
            if (descriptor is null)
            {
                return double.NaN;
            }
            if (viewerContext is null)
            {
                return double.NaN;
            }
            var scope = viewerContext.getStackViewModel().getScope();
            if (scope is null)
            {
                return double.NaN;
            }

            if (descriptor.Id.Equals("calnera.analysis.features.frame"))
            {
                if (index < 2)
                {
                    return viewerContext.getStackViewModel().getTickCount();
                }
                if (2 < index && index < 6)
                {
                    return scope.GetTime((int)viewerContext.getStackViewModel().getTickCount() - 1).TotalSeconds;
                }
            }
            return double.NaN;
        }

        /// <summary>
        /// Only reads the current viewer state, so the arguments are unused and the method is also
        /// called with nulls after loads and when a context is set.
        /// </summary>
        private void OnFramePlaneChanged(object sender, FramePlaneEventArgs e)
        {
            if (m_dialogModel is null)
            {
                return;
            }
            if (!IsActive)
            {
                return;
            }

            m_visualization.XMarker = DetermineMarkerValue(m_viewerContext, m_features.XDescriptor, m_features.XIndex);
            m_visualization.YMarker = DetermineMarkerValue(m_viewerContext, m_features.YDescriptor, m_features.YIndex);
            m_visualization.MaxTimeX = DetermineMaxMarkerValue(m_viewerContext, m_features.XDescriptor, m_features.XIndex);
        }

        /// <summary>
        /// Moves the object-change subscription from the old document to the new one.
        /// </summary>
        private void OnDocumentChanged(ViewModel sender, DocumentChangedEventArgs args)
        {
            if (args.OldDocument != null)
            {
                args.OldDocument.ObjectChanged -= OnObjectsChanged;
            }
            if (args.NewDocument != null)
            {
                args.NewDocument.ObjectChanged += OnObjectsChanged;
            }
        }

        /// <summary>
        /// A details modification only reloads the selected subset and its colors from the data
        /// already plotted; any other change type or modification flag needs a full reload.
        /// </summary>
        private void OnObjectsChanged(object sender, ObjectEventArgs e)
        {
            if (m_updating)
            {
                return;
            }
            if (e.Change == ObjectChangeType.Modified && e.Modification.HasFlag(ObjectModification.Details))
            {
                LoadData(loadAll: false, loadSelected: true);
            }
            else
            {
                LoadData(loadAll: true, loadSelected: true);
            }
        }

        /// <summary>
        /// Style rule changes are handled by the selection reload, which recomputes colors through
        /// ReloadColors.
        /// </summary>
        private void OnObjectStyleRuleChanged(object sender, ObjectStyleRuleArgs e)
        {
            if (m_updating)
            {
                return;
            }
            LoadData(loadAll: false, loadSelected: true);
        }

        /// <summary>
        /// The view selection is reached through the current viewer type, so the handler is moved
        /// on each type change; the changing event detaches it from the old selection before the
        /// switch.
        /// </summary>
        private void OnViewerTypeChanged(object sender, EventArgs e)
        {
            m_viewerContext.getStackViewModel().getViewSelection().ViewSelectionChanged += OnViewSelectionChanged;
        }

        private void OnViewerTypeChanging(object sender, EventArgs e)
        {
            m_viewerContext.getStackViewModel().getViewSelection().ViewSelectionChanged -= OnViewSelectionChanged;
        }

        /// <summary>
        /// A selection change reloads only the selected subset; m_updating skips the echo of a
        /// selection this page made itself.
        /// </summary>
        private void OnViewSelectionChanged(object viewSelection, ViewSelectionEventArgs empty)
        {
            if (m_updating)
            {
                return;
            }
            LoadData(loadAll: false, loadSelected: true);
        }

        /// <summary>
        /// Only ViewMode matters here, since the mode decides which objects and documents are
        /// loaded.
        /// </summary>
        private void OnDialogModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ObjectStoreDialogViewModel.ViewMode))
            {
                OnViewModeChanged(sender, e);
            }
        }

        private void OnViewModeChanged(object sender, EventArgs e)
        {
            LoadData(loadAll: true, loadSelected: true);
        }

        private void OnDataSource1Changed(object sender, EventArgs e)
        {
            LoadData(loadAll: true, loadSelected: true);
        }

        /// <summary>
        /// In SelectedObjects mode the loads read the first document only, so changes to the second
        /// source are ignored.
        /// </summary>
        private void OnDataSource2Changed(object sender, EventArgs e)
        {
            if (m_dialogModel.ViewMode != ObjectFilterMode.SelectedObjects)
            {
                LoadData(loadAll: true, loadSelected: true);
            }
        }

        /// <summary>
        /// Runs inside BrowserUI.RunUI like the other handlers that touch controls. If an axis
        /// feature is no longer registered, a full load lets UpdateFeatures pick a replacement;
        /// otherwise the plotted data stays and only the button texts, unit menus and axis titles
        /// are rebuilt from the descriptors.
        /// </summary>
        private void OnFeatureRegistryChanged(object sender, EventArgs e)
        {
            BrowserUI.RunUI(() =>
            {
                if (!IsActive)
                {
                    return;
                }

                // Check for a feature to have been removed
                var updated = false;
                // Membership is tested by descriptor object here, while UpdateFeatures compares
                // Ids.
                if (m_features.XDescriptor != null && !FeatureRegistry.Instance.Features.Contains(m_features.XDescriptor))
                {
                    updated = true;
                }
                if (m_features.YDescriptor != null && !FeatureRegistry.Instance.Features.Contains(m_features.YDescriptor))
                {
                    updated = true;
                }
                if (updated)
                {
                    // Load everything new
                    LoadData(loadAll: true, loadSelected: true);
                }
                else
                {
                    UpdateFeature(m_xFeatureButton, m_xFeatureScale, m_features.XDescriptor, m_features.XIndex, xAxis: true, DetermineFeatureButtonSize());
                    UpdateFeature(m_yFeatureButton, m_yFeatureScale, m_features.YDescriptor, m_features.YIndex, xAxis: false, DetermineFeatureButtonSize());
                    UpdateVisualizationAxes();
                }
            });
        }

        private void OnStatisticsPageSizeChanged(object sender, EventArgs args)
        {
            // UpdateFeature returns at once for a null descriptor, so this does nothing before a
            // feature is chosen.
            UpdateFeature(m_xFeatureButton, m_xFeatureScale, m_features.XDescriptor, m_features.XIndex, xAxis: true, DetermineFeatureButtonSize());
            UpdateFeature(m_yFeatureButton, m_yFeatureScale, m_features.YDescriptor, m_features.YIndex, xAxis: false, DetermineFeatureButtonSize());
        }

        #endregion Events

        #region Visualization

        /// <summary>
        /// Writes the chart's selection back to the viewer. Item and group ids from every dataset
        /// go into one set, so an id present in both datasets is sent once. m_updating is held true
        /// around SetRange so the resulting view selection event returns early, and the reload is
        /// then started explicitly with EnqueueLoadSelected.
        /// </summary>
        private void OnVisualizationSelectionChanged(object sender, Visualization.SelectionEventArgs e)
        {
            m_updating = true;

            if (m_viewerContext != null && m_viewerContext.getStackViewModel() != null && m_viewerContext.getStackViewModel().getViewSelection() != null)
            {
                var allIds = new HashSet<long>();
                foreach (var dataset in e.Items.Values)
                {
                    foreach (var item in dataset)
                    {
                        allIds.Add(item.Id);
                    }
                }
                foreach (var dataset in e.Groups.Values)
                {
                    foreach (var group in dataset)
                    {
                        allIds.Add(group.Id);
                    }
                }
                m_viewerContext.getStackViewModel().getViewSelection().SetRange(allIds);
            }

            m_updating = false;

            EnqueueLoadSelected();
        }

        /// <summary>
        /// Builds the tooltip line by line: the object name, looked up by id through the first data
        /// source only, then X and Y in the chart's label format, then the count and selected
        /// count. For example, Count 12 and SelectedCount 3 end the text with "Count: 12 (selected:
        /// 3)". The commands object is disposed right after the single lookup.
        /// </summary>
        private void OnVisualizationHovered(object sender, Visualization.ChartHoveringEventArgs e)
        {
            var tooltip = string.Empty;
            if (e.FirstId != null)
            {
                using (var commands = m_dialogModel.Data1.Source.Factory.CreateCommands())
                {
                    var storageObject = commands.GetObject(e.FirstId.Value);
                    if (storageObject != null)
                    {
                        tooltip = $"{storageObject.Name}\n";
                    }
                }
            }

            if (e.X != null)
            {
                tooltip += $"X: {e.X.Value.ToString(m_visualization.LabelFormat)}\n";
            }
            if (e.Y != null)
            {
                tooltip += $"Y: {e.Y.Value.ToString(m_visualization.LabelFormat)}\n";
            }
            if (e.Count != null)
            {
                tooltip += "Count: " + e.Count.Value.ToString() + " ";
            }
            if (e.SelectedCount != null)
            {
                tooltip += "(selected: " + e.SelectedCount.Value.ToString() + ")";
            }
            m_visualization.Tooltip = tooltip;
        }

        private void OnXFeatureButtonClicked(object sender, EventArgs e)
        {
            SelectAxisFeature(xAxis: true);
        }

        private void OnYFeatureButtonClicked(object sender, EventArgs e)
        {
            SelectAxisFeature(xAxis: false);
        }

        /// <summary>
        /// Lets the user pick the numeric feature value of an axis among the features of the
        /// viewed scope; a new choice reloads the data.
        /// </summary>
        private void SelectAxisFeature(bool xAxis)
        {
            // A null at any step leaves scope null, and then the filter below allows every
            // feature.
            var scope = m_viewerContext?.getStackViewModel()?.getScope()?.ToScopeDescription();
            using (var dialog = new calnera.objectstoreui.features.SingleFeatureSelectionDialog { StartPosition = FormStartPosition.CenterParent })
            {
                // The first filter keeps features that support the scope; the second keeps value
                // indices with a numeric type, so any choice can be plotted.
                dialog.FeatureTreeView.Initialize(feature => scope == null || feature.IsScopeSupported(scope),
                                                  (feature, valueIndex) => feature.GetValueType(valueIndex).IsNumeric());
                // Cancelling the dialog or choosing nothing leaves both axes unchanged and starts
                // no reload.
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                var item = dialog.FeatureTreeView.GetSelectedItem();
                if (item == null)
                {
                    return;
                }
                if (xAxis)
                {
                    m_features.XDescriptor = item.Feature;
                    m_features.XIndex = item.ValueIndex;
                }
                else
                {
                    m_features.YDescriptor = item.Feature;
                    m_features.YIndex = item.ValueIndex;
                }
            }
            // Both axes are refreshed and a full load follows, because the item values are
            // computed from m_features when data is loaded.
            UpdateFeature(m_xFeatureButton, m_xFeatureScale, m_features.XDescriptor, m_features.XIndex, xAxis: true, DetermineFeatureButtonSize());
            UpdateFeature(m_yFeatureButton, m_yFeatureScale, m_features.YDescriptor, m_features.YIndex, xAxis: false, DetermineFeatureButtonSize());
            LoadData(loadAll: true, loadSelected: true);
        }

        private void OnScatterPlotButtonClicked(object sender, EventArgs e)
        {
            // Both axis features are required; without them the click is ignored and the checked
            // mode stays as it was.
            if (m_features.XDescriptor is null || m_features.YDescriptor is null)
            {
                return;
            }

            m_scatterPlotMenuItem.Checked = true;
            m_timelineMenuItem.Checked = false;
            m_columnChartMenuItem.Checked = false;
            m_barChartMenuItem.Checked = false;
            m_xLabel.Visible = true;
            m_xFeatureButton.Visible = true;
            // The scale button is shown only for a value whose measure is not Unitless.
            m_xFeatureScale.Visible = m_features.XDescriptor.GetValueMeasure(m_features.XIndex) != KnownMeasureInfos.Unitless;
            m_yLabel.Visible = true;
            m_yFeatureButton.Visible = true;
            m_yFeatureScale.Visible = m_features.YDescriptor.GetValueMeasure(m_features.YIndex) != KnownMeasureInfos.Unitless;
            m_visualizationModeButton.Image = m_scatterPlotMenuItem.Image;
            m_visualization.VisualizationType = Visualization.VisualizationMode.Scatterplot;
            m_visualization.UpdateVisualization();

            VisualizationTypeChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnTimelinePlotClicked(object sender, EventArgs e)
        {
            // Needs the frame feature of the current scope besides both axis features; any missing
            // piece leaves the mode unchanged.
            if (m_features.XDescriptor is null || m_features.YDescriptor is null)
            {
                return;
            }

            if (m_viewerContext is null)
            {
                return;
            }

            if (m_viewerContext.getStackViewModel().getScope() is null)
            {
                return;
            }

            var frameFeatures = new List<IFeatureDescriptor<IFeature>>();
            FeatureRegistry.Instance.GetFeatureDescriptors(m_viewerContext.getStackViewModel().getScope().ToScopeDescription(), frameFeatures);
            // The frame feature is looked up by id among the features registered for the scope.
            var frameFeature = frameFeatures.FirstOrDefault(feature => feature.Id.Equals("calnera.analysis.features.frame"));
            if (frameFeature is null)
            {
                return;
            }

            m_scatterPlotMenuItem.Checked = false;
            m_timelineMenuItem.Checked = true;
            m_columnChartMenuItem.Checked = false;
            m_barChartMenuItem.Checked = false;
            m_xLabel.Visible = true;
            m_xFeatureButton.Visible = true;
            m_xFeatureScale.Visible = m_features.XDescriptor.GetValueMeasure(m_features.XIndex) != KnownMeasureInfos.Unitless;
            m_yLabel.Visible = true;
            m_yFeatureButton.Visible = true;
            m_yFeatureScale.Visible = m_features.YDescriptor.GetValueMeasure(m_features.YIndex) != KnownMeasureInfos.Unitless;
            m_visualizationModeButton.Image = m_timelineMenuItem.Image;
            m_visualization.VisualizationType = Visualization.VisualizationMode.TimelinePlot;

            // Unless X is already a frame value other than the ones named Count or Duration, X is
            // switched to frame value index 3, one of the indices DetermineMarkerValue maps to
            // time in seconds. Changing X makes the loaded values stale, so the chart is cleared
            // and a full load is queued, with the X unit back on automatic choice.
            if (!m_features.XDescriptor.Id.Equals("calnera.analysis.features.frame") ||
                m_features.XDescriptor.GetValueName(m_features.XIndex).Equals("Count") ||
                m_features.XDescriptor.GetValueName(m_features.XIndex).Equals("Duration"))
            {
                m_features.XDescriptor = frameFeature;
                m_features.XIndex = 3;
                UpdateFeature(m_xFeatureButton, m_xFeatureScale, m_features.XDescriptor, m_features.XIndex, xAxis: true, DetermineFeatureButtonSize());
                m_featureXScaleAutoMode = true;
                m_visualization.Clear();
                m_visualization.UpdateVisualization();
                LoadData(loadAll: true, loadSelected: true);
            }
            else
            {
                // X already suits the timeline, so the loaded data is only redrawn.
                m_visualization.UpdateVisualization();
            }

            VisualizationTypeChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnColumnChartClicked(object sender, EventArgs e)
        {
            // Column charts show only the X controls; the Y feature is still required and still
            // loaded.
            if (m_features.XDescriptor is null || m_features.YDescriptor is null)
            {
                return;
            }

            m_scatterPlotMenuItem.Checked = false;
            m_timelineMenuItem.Checked = false;
            m_columnChartMenuItem.Checked = true;
            m_barChartMenuItem.Checked = false;
            m_xLabel.Visible = true;
            m_xFeatureButton.Visible = true;
            m_xFeatureScale.Visible = m_features.XDescriptor.GetValueMeasure(m_features.XIndex) != KnownMeasureInfos.Unitless;
            // Don't show Y axis selection for arbitrary height.
            m_yLabel.Visible = false;
            m_yFeatureButton.Visible = false;
            m_yFeatureScale.Visible = false;
            m_visualizationModeButton.Image = m_columnChartMenuItem.Image;
            m_visualization.VisualizationType = Visualization.VisualizationMode.ColumnChart;
            m_visualization.UpdateVisualization();

            VisualizationTypeChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnBarChartClicked(object sender, EventArgs e)
        {
            // Mirror of the column chart, keeping only the Y controls.
            if (m_features.XDescriptor is null || m_features.YDescriptor is null)
            {
                return;
            }

            m_scatterPlotMenuItem.Checked = false;
            m_timelineMenuItem.Checked = false;
            m_columnChartMenuItem.Checked = false;
            m_barChartMenuItem.Checked = true;
            // Don't show X axis selection for arbitrary width.
            m_xLabel.Visible = false;
            m_xFeatureButton.Visible = false;
            m_xFeatureScale.Visible = false;
            m_yLabel.Visible = true;
            m_yFeatureButton.Visible = true;
            m_yFeatureScale.Visible = m_features.YDescriptor.GetValueMeasure(m_features.YIndex) != KnownMeasureInfos.Unitless;
            m_visualizationModeButton.Image = m_barChartMenuItem.Image;
            m_visualization.VisualizationType = Visualization.VisualizationMode.BarChart;
            m_visualization.UpdateVisualization();

            VisualizationTypeChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Menu entry for one unit of an axis measure; it keeps the unit and its axis so one click
        /// handler serves both scale menus, and its text is the unit symbol.
        /// </summary>
        private class UnitItemToolStripItem : ToolStripMenuItem
        {
            public UnitItem Unit;
            public bool XAxis;

            public UnitItemToolStripItem(UnitItem unit, bool xAxis, EventHandler onClick, bool isChecked) : base(unit.Symbol, image: null, onClick)
            {
                Unit = unit;
                XAxis = xAxis;
                Checked = isChecked;
            }
        }

        private void OnUnitItemClicked(object sender, EventArgs args)
        {
            // Clicks from items of any other type are ignored.
            if (!(sender is UnitItemToolStripItem item))
            {
                return;
            }

            // A unit picked by hand turns automatic choice off for that axis, so later loads keep
            // it; the scale and titles are then recomputed.
            UpdateFeatureScale(item.Unit, item.XAxis, auto: false);
            UpdateVisualizationAxes();
        }

        private void OnToolClick(object sender, EventArgs e)
        {
            // Makes the two tool buttons act as a pair: the clicked one is checked and the other
            // unchecked.
            m_selectionTool.Checked = m_selectionTool == sender;
            m_zoomTool.Checked = m_zoomTool == sender;

            m_visualization.ZoomIsPrimaryInteraction = m_zoomTool.Checked;
        }

        private void OnZoomResetButtonClicked(object sender, EventArgs e)
        {
            m_visualization.ResetZoom();
        }

        /// <summary>
        /// Axis title pattern: {0} is the feature button's tooltip text and {1} the unit symbol.
        /// </summary>
        public static string VisualizationAxisTitleFormat = "{0} in {1}";

        private void m_saveAsImageButton_Click(object sender, EventArgs e)
        {
            var bounds = m_visualization.Bounds;
            // Bounds are relative to the page, and the designer places the chart at (0, 76); the
            // rectangle is moved to (0, 0) because DrawToBitmap draws into the bitmap's own
            // coordinates.
            bounds = new Rectangle(0, 0, bounds.Width, bounds.Height);
            using (var bmp = new Bitmap(bounds.Width, bounds.Height))
            {
                m_visualization.DrawToBitmap(bmp, bounds);
                // Any clipboard failure is shown in a message box instead of leaving the click
                // handler as an exception.
                try
                {
                    Clipboard.SetImage(bmp);
                }
                catch
                {
                    System.Windows.Forms.MessageBox.Show("An unknown error occurred trying to write data to the clipboard.", Browser.Product.GetApplicationName(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        #endregion Visualization

        #region Methods

        /// <summary>
        /// Makes sure both axes have a feature that is still registered, returning true only when a
        /// missing or unregistered one was replaced. When both are null, the first two numeric
        /// feature columns of the first view model are taken, and a choice made this way does not
        /// set the result. Any remaining gap falls back to the first registered feature whose name
        /// contains "Center of Geometry", with value index 0 for X and 1 for Y; that lookup gives
        /// null when no such feature exists.
        /// </summary>
        private bool UpdateFeatures()
        {
            if (m_dialogModel is null)
            {
                return false;
            }
            if (m_viewerContext is null)
            {
                return false;
            }
            if (!IsActive)
            {
                return false;
            }
            if (m_viewerContext.getStackViewModel().getScope() is null)
            {
                return false;
            }

            var updated = false;
            // A copy of the registry list, used for the Id checks below.
            var features = new List<IFeatureDescriptor<IFeature>>(FeatureRegistry.Instance.Features);

            if (m_features.XDescriptor is null && m_features.YDescriptor is null)
            {
                // Load the first two features.
                var firstColumns = m_dialogModel.ViewModel1.FeatureColumns.Where(c => c.Feature.GetValueType(c.ValueIndex).IsNumeric()).Take(2).ToArray();
                // With only one numeric column just X is filled, and Y falls through to the
                // fallback below.
                if (firstColumns.Length != 0)
                {
                    m_features.XDescriptor = firstColumns[0].Feature;
                    m_features.XIndex = firstColumns[0].ValueIndex;
                }
                if (firstColumns.Length > 1)
                {
                    m_features.YDescriptor = firstColumns[1].Feature;
                    m_features.YIndex = firstColumns[1].ValueIndex;
                }
            }

            if (m_features.XDescriptor is null || !features.Exists(feature => feature.Id == m_features.XDescriptor.Id))
            {
                m_features.XDescriptor = features.Where(f => f.Name.Contains("Center of Geometry")).FirstOrDefault();
                m_features.XIndex = 0;
                updated = true;
            }
            if (m_features.YDescriptor is null || !features.Exists(feature => feature.Id == m_features.YDescriptor.Id))
            {
                m_features.YDescriptor = features.Where(f => f.Name.Contains("Center of Geometry")).FirstOrDefault();
                m_features.YIndex = 1;
                updated = true;
            }

            UpdateFeature(m_xFeatureButton, m_xFeatureScale, m_features.XDescriptor, m_features.XIndex, xAxis: true, DetermineFeatureButtonSize());
            UpdateFeature(m_yFeatureButton, m_yFeatureScale, m_features.YDescriptor, m_features.YIndex, xAxis: false, DetermineFeatureButtonSize());

            return updated;
        }

        /// <summary>
        /// Width left on the upper strip for one feature button: the page width minus the mode
        /// button, the separator and the X label with their margins, and the save button. For
        /// example, a 480 wide page with those items totalling 120 leaves 360. The Y button gets
        /// the same budget.
        /// </summary>
        private int DetermineFeatureButtonSize()
        {
            return Width - (m_visualizationModeButton.Width + m_visualizationModeButton.Margin.Horizontal +
                            m_xSeparator.Width + m_xSeparator.Margin.Horizontal +
                            m_xLabel.Width + m_xLabel.Margin.Horizontal +
                            m_saveAsImageButton.Width);
        }

        /// <summary>
        /// Shortens name until it plus "..." fits maximumWidth. The width of "..." is taken off
        /// first, then characters are dropped from the end; because of the pre-decrement the first
        /// cut already removes two characters, and the loop stops once one character is left. The
        /// ellipsis is appended even when the name fitted from the start, and an empty name comes
        /// back as "..." alone.
        /// </summary>
        private string TrimString(string name, Font font, int maximumWidth)
        {
            var trimmed = "...";

            maximumWidth = maximumWidth - TextRenderer.MeasureText(trimmed, font).Width;
            var characterIndex = name.Length - 1;
            while ((characterIndex > 1) && (TextRenderer.MeasureText(name, font).Width > maximumWidth))
            {
                name = name.Substring(startIndex: 0, length: --characterIndex);
            }
            name += trimmed;
            return name;
        }

        /// <summary>
        /// Returns the widest label that fits, tried in order: "value, feature" unchanged; the
        /// trimmed feature name when there is no value name; the trimmed value name when even it is
        /// too wide; the value name with a trimmed feature name; and finally the value name alone
        /// when that join still does not fit, which can happen since TrimString keeps at least one
        /// character and its ellipsis.
        /// </summary>
        private string TrimFeatureString(string featureName, string valueName, Font font, int maximumWidth)
        {
            // Check for trimming of only the feature name.
            var joinedName = string.IsNullOrWhiteSpace(valueName) ? featureName : valueName + ", " + featureName;
            if (TextRenderer.MeasureText(joinedName, font).Width <= maximumWidth)
            {
                return joinedName;
            }
            // Check for trimming the feature name to the base value name.
            if (string.IsNullOrEmpty(valueName))
            {
                return TrimString(featureName, font, maximumWidth);
            }
            // Check for trimming only the value name.
            if (TextRenderer.MeasureText(valueName, font).Width > maximumWidth)
            {
                return TrimString(valueName, font, maximumWidth);
            }
            // Trim the feature name only, accounting for the value.
            var featureNameMaximumWidth = maximumWidth - TextRenderer.MeasureText(", " + valueName, font).Width;
            joinedName = valueName + ", " + TrimString(featureName, font, featureNameMaximumWidth);

            // Check for trimming to the value name alone.
            if (TextRenderer.MeasureText(joinedName, font).Width <= maximumWidth)
            {
                return joinedName;
            }

            return valueName;
        }

        /// <summary>
        /// Rebuilds one axis button and its unit menu for the given feature value. The menu lists
        /// every unit of the value's measure with the base unit checked and shown; unitless or
        /// measure-less values get an empty hidden scale. The text budget shrinks by the visible
        /// scale button and a further 15 before TrimFeatureString runs, while the tooltip keeps the
        /// full "value, feature" name.
        /// </summary>
        private void UpdateFeature(ToolStripDropDownButton featureButton, ToolStripDropDownButton featureScale,
            IFeatureDescriptor<IFeature> descriptor, int index, bool xAxis, int maximumWidth)
        {
            if (descriptor is null)
            {
                return;
            }
            // Cleared first because every call adds a complete new set of unit items.
            featureScale.DropDownItems.Clear();

            // Add unit menu items.
            var measure = descriptor.GetValueMeasure(index);
            bool scaleVisible;
            if (!(measure is null) && measure != KnownMeasureInfos.Unitless)
            {
                var unit = measure.Items[measure.BaseUnitIndex];
                featureScale.DropDownItems.AddRange(measure.Items.Select(item => new UnitItemToolStripItem(item, xAxis, OnUnitItemClicked, item == unit)).ToArray()
                );

                // Shows the base unit again; the automatic-choice flags are not changed here.
                featureScale.Text = unit.Symbol;
                // Scale visibility follows the feature button, so controls hidden by the column or
                // bar mode stay hidden.
                featureScale.Visible = scaleVisible = featureButton.Visible;
            }
            else
            {
                featureScale.Text = string.Empty;
                featureScale.Visible = scaleVisible = false;
            }

            if (scaleVisible)
            {
                maximumWidth -= featureScale.Width + featureScale.Margin.Horizontal;
            }

            // Take checkbox into account.
            maximumWidth -= 15;

            var featureName = descriptor.Name;
            var valueName = string.Empty;
            var tooltipFeatureValueName = featureName;
            // Value names appear only for features with more than one value.
            if (descriptor.ValueCount > 1)
            {
                valueName = descriptor.GetValueName(index);
                tooltipFeatureValueName = descriptor.GetValueName(index) + ", " + tooltipFeatureValueName;
            }

            featureButton.Text = TrimFeatureString(featureName, valueName, featureButton.Font, maximumWidth);
            featureButton.ToolTipText = tooltipFeatureValueName;
        }

        /// <summary>
        /// Chooses the unit for one axis from the loaded range. Signs are dropped, so a range of -5
        /// to 2 becomes 5 and 2, and findBestUnitItem picks a unit for the larger, 5. If a next
        /// unit exists, a threshold is taken from the ratio of its Factor to the current one,
        /// divided by 100 above 10000 and by 10 otherwise. With Factors 1 and 1000 the threshold is
        /// 100, so a value of 250 moves to the next unit. The result is applied with automatic
        /// choice still on.
        /// </summary>
        private void UpdateBestUnit(MeasureInfo measure, double min, double max, bool xAxis)
        {
            if (measure is null || measure == KnownMeasureInfos.Unitless)
            {
                return;
            }
            min = Math.Abs(min);
            max = Math.Abs(max);
            // Determine the best smaller unit
            var unit = UnitConverter.findBestUnitItem(Math.Max(min, max), measure);

            var index = Array.IndexOf(measure.Items, unit);
            if (index + 1 < measure.Items.Length)
            {
                var nextUnit = measure.Items[index + 1];
                var factor = nextUnit.Factor / unit.Factor;
                if (factor > 10000.0)
                {
                    factor /= 100.0;
                }
                else
                {
                    factor /= 10.0;
                }
                if (min / unit.Factor > factor || max / unit.Factor > factor)
                {
                    unit = nextUnit;
                }
            }
            UpdateFeatureScale(unit, xAxis, auto: true);
        }

        /// <summary>
        /// Checks only the menu item holding this unit, shows its symbol on the scale button and
        /// records whether the choice came from the data or from the user.
        /// </summary>
        private void UpdateFeatureScale(UnitItem unit, bool xAxis, bool auto)
        {
            if (xAxis)
            {
                foreach (var item in m_xFeatureScale.DropDownItems)
                {
                    if (item is UnitItemToolStripItem unitItem)
                    {
                        unitItem.Checked = unitItem.Unit == unit;
                    }
                }
                m_xFeatureScale.Text = unit.Symbol;
                m_featureXScaleAutoMode = auto;
            }
            else
            {
                foreach (var item in m_yFeatureScale.DropDownItems)
                {
                    if (item is UnitItemToolStripItem unitItem)
                    {
                        unitItem.Checked = unitItem.Unit == unit;
                    }
                }
                m_yFeatureScale.Text = unit.Symbol;
                m_featureYScaleAutoMode = auto;
            }
        }

        /// <summary>
        /// Turns the shown unit into a scale and title for each axis. A unitless or measure-less
        /// value gets scale 1 and the plain tooltip title; otherwise the unit is found by matching
        /// its symbol to the scale button text and the scale is 1 / Factor, so a Factor of 1000
        /// gives 0.001. When no symbol matches, the previous scale and title stay. Both descriptors
        /// must be non-null here.
        /// </summary>
        private void UpdateVisualizationAxes()
        {
            var xMeasure = m_features.XDescriptor.GetValueMeasure(m_features.XIndex);
            var yMeasure = m_features.YDescriptor.GetValueMeasure(m_features.YIndex);

            if (xMeasure is null || xMeasure == KnownMeasureInfos.Unitless)
            {
                m_visualization.XScale = 1.0;
                m_visualization.XAxisTitle = m_xFeatureButton.ToolTipText;
            }
            else
            {
                var xUnit = xMeasure.Items.FirstOrDefault(unit => unit.Symbol.Equals(m_xFeatureScale.Text));
                if (xUnit != null)
                {
                    m_visualization.XScale = 1.0 / xUnit.Factor;
                    m_visualization.XAxisTitle = string.Format(VisualizationAxisTitleFormat, m_xFeatureButton.ToolTipText, xUnit.Symbol);
                }
            }

            if (yMeasure is null || yMeasure == KnownMeasureInfos.Unitless)
            {
                m_visualization.YScale = 1.0;
                m_visualization.YAxisTitle = m_yFeatureButton.ToolTipText;
            }
            else
            {
                var yUnit = yMeasure.Items.FirstOrDefault(unit => unit.Symbol.Equals(m_yFeatureScale.Text));
                if (yUnit != null)
                {
                    m_visualization.YScale = 1.0 / yUnit.Factor;
                    m_visualization.YAxisTitle = string.Format(VisualizationAxisTitleFormat, m_yFeatureButton.ToolTipText, yUnit.Symbol);
                }
            }
            m_visualization.UpdateVisualization();
        }

        /// <summary>
        /// Entry point that every change handler ends in. Inside BrowserUI.RunUI it returns when
        /// the page is disposed, hidden or inactive, adds a pending full load, and lets
        /// UpdateFeatures replace missing axis features, which clears the chart and forces a full
        /// load. Without a context, a model or both features it only repaints. A full load starts
        /// with EnqueuePreloadSelected, which later chains into EnqueueLoadAll; otherwise only the
        /// selection is reloaded.
        /// </summary>
        private void LoadData(bool loadAll, bool loadSelected)
        {
            BrowserUI.RunUI(() =>
            {
                if (IsDisposed || !Visible)
                {
                    return;
                }
                else if (!IsActive)
                {
                    return;
                }

                // Hides a progress bar left over from a cancelled step; the next step shows it
                // again on its first progress report.
                m_progressPanel.IsProgressBarVisible = false;

                loadAll |= m_needsToLoadAll;
                if (!loadAll && !loadSelected)
                {
                    return;
                }

                if (UpdateFeatures())
                {
                    loadAll = true;
                    loadSelected = true;

                    m_visualization.Clear();
                    // Update only repaints the control; it does not reload anything.
                    m_visualization.Update();
                }

                if (m_viewerContext is null ||
                    m_dialogModel is null ||
                    m_features.XDescriptor is null ||
                    m_features.YDescriptor is null)
                {
                    m_visualization.Update();
                    return;
                }

                if (loadAll)
                {
                    EnqueuePreloadSelected();
                }
                else
                {
                    EnqueueLoadSelected();
                }
            });
        }

        /// <summary>
        /// Forwards progress to the panel, ignoring reports from a cancelled monitor. The bar is
        /// shown and set only when the percentage differs from the one shown, and hidden when the
        /// task is done or cancelled.
        /// </summary>
        private void ProgressChanged(IProgressMonitor sender, calnera.ImageAbstraction.ProgressChangedEventArgs e)
        {
            if (sender.IsCanceled)
            {
                return;
            }

            BrowserUI.RunUI(() =>
            {
                switch (e.Change)
                {
                    case ProgressMonitorChanges.Progress:
                        if (m_progressPanel.ProgressBarValue != sender.Percentage)
                        {
                            m_progressPanel.IsProgressBarVisible = true;
                            m_progressPanel.ProgressBarValue = sender.Percentage;
                        }
                        break;

                    case ProgressMonitorChanges.Done:
                    case ProgressMonitorChanges.Canceled:
                        m_progressPanel.IsProgressBarVisible = false;
                        break;
                }
            });
        }

        /// <summary>
        /// Every caller runs CancelLoading first, since the previous token is overwritten here
        /// without being cancelled.
        /// </summary>
        private CancellationTokenSource StartLoading(bool all)
        {
            CancellationTokenSource token;
            lock (m_tokenLock)
            {
                token = m_loadingToken = new CancellationTokenSource();
                if (all)
                {
                    m_needsToLoadAll = true;
                }
            }
            return token;
        }

        /// <summary>
        /// Cancelling makes the running task stop at its next ThrowIfCancellationRequested and
        /// makes its finish callback return early.
        /// </summary>
        private void CancelLoading()
        {
            lock (m_tokenLock)
            {
                if (m_loadingToken != null)
                {
                    m_loadingToken.Cancel();
                    m_loadingToken = null;
                }
            }
        }

        /// <summary>
        /// Only the token that is still current clears the state, so a late callback cannot clear
        /// the token or the pending full-load flag of a newer step.
        /// </summary>
        private void FinishLoading(CancellationTokenSource token, bool all)
        {
            lock (m_tokenLock)
            {
                if (m_loadingToken == token)
                {
                    m_loadingToken = null;
                    if (all)
                    {
                        m_needsToLoadAll = false;
                    }
                }
            }
        }

        /// <summary>
        /// First stage of a full load: cancels the current step, flags a full load as pending and
        /// loads only the selected objects on a background task. The rule context is created here
        /// and disposed by the task when it ends. The continuation runs only when the task
        /// completes normally, so a cancelled or failed load never reaches PreloadSelectedFinished.
        /// </summary>
        private void EnqueuePreloadSelected()
        {
            CancelLoading();

            m_progressPanel.StatisticsInformationText = "Loading Selected Data";

            // A missing ObjectStyles gives a null rule context, which PreloadSelected answers with
            // empty data.
            var ruleContext = m_viewerContext?.getStackViewModel()?.ObjectStyles?.CreateContext();
            var token = StartLoading(all: true);
            Task.Factory.StartNew(() =>
            {
                try
                {
                    return PreloadSelected(m_dialogModel, ruleContext, token.Token);
                }
                finally
                {
                    ruleContext?.Dispose();
                }
            }, token.Token).ContinueWith((input) => BrowserUI.RunAsync(PreloadSelectedFinished, input.Result, token), TaskContinuationOptions.OnlyOnRanToCompletion);
        }

        /// <summary>
        /// Loads data items for the current viewer selection using the features in m_features. No
        /// document, no rule context or an empty selection gives an empty result. Whole-store and
        /// selected-object modes load the selection from the first document; comparison mode loads
        /// both documents, giving each half of the progress.
        /// </summary>
        private VisualizationData PreloadSelected(ObjectStoreDialogViewModel model, RuleContext ruleContext, CancellationToken token)
        {
            var data = new VisualizationData();
            var stackViewModel = m_viewerContext.getStackViewModel();
            if (stackViewModel.getDocument() is null || ruleContext is null)
            {
                return data;
            }

            if (stackViewModel.getViewSelection().ToArray().Length == 0)
            {
                token.ThrowIfCancellationRequested();
                return data;
            }

            // ok, let's find out what our selection is
            var monitor = new ProgressMonitor(token);
            monitor.ProgressChanged += ProgressChanged;
            switch (model.ViewMode)
            {
                case ObjectFilterMode.WholeObjectStore:
                case ObjectFilterMode.SelectedObjects:
                    // based on selected objects
                    DataItemCalculator.LoadSelectedDataItems(stackViewModel, ruleContext, primary: true, data.Items1, data.Groups1, m_features, monitor);
                    break;

                case ObjectFilterMode.SameInOtherDocument:
                    monitor.BeginTask(2);
                    DataItemCalculator.LoadDataItems(stackViewModel, firstDocument: true, data.Items1, data.Groups1, m_features, new SubProgressMonitor(monitor, 1));
                    DataItemCalculator.LoadDataItems(stackViewModel, firstDocument: false, data.Items2, data.Groups2, m_features, new SubProgressMonitor(monitor, 1));
                    break;
            }
            monitor.Done();
            token.ThrowIfCancellationRequested();
            return data;
        }

        /// <summary>
        /// Shows the preloaded selection before the full load ends. Items and groups of both
        /// datasets extend one shared X and Y range, from which units are chosen for axes in
        /// automatic mode, and comparison is shown only in SameInOtherDocument mode. EnqueueLoadAll
        /// follows whether or not anything was loaded. FinishLoading gets all false, so the pending
        /// full-load flag stays set until LoadAllFinished.
        /// </summary>
        private void PreloadSelectedFinished(VisualizationData data, CancellationTokenSource token)
        {
            if (token.IsCancellationRequested)
            {
                return;
            }
            FinishLoading(token, all: false);

            var isUpdated = false;
            double minX = double.PositiveInfinity;
            double maxX = double.NegativeInfinity;
            double minY = double.PositiveInfinity;
            double maxY = double.NegativeInfinity;

            m_visualization.Clear();
            if (data.Items1.Count > 0)
            {
                var items1 = data.Items1.ToArray();
                GatherMinMax(items1, ref minX, ref maxX, ref minY, ref maxY);
                m_visualization.SetSelectedItems(0, items1);
                isUpdated = true;
            }
            if (data.Items2.Count > 0)
            {
                var items2 = data.Items2.ToArray();
                GatherMinMax(items2, ref minX, ref maxX, ref minY, ref maxY);
                m_visualization.SetSelectedItems(1, items2);
                isUpdated = true;
            }
            if (data.Groups1.Count > 0)
            {
                var groups1 = data.Groups1.ToArray();
                GatherMinMax(groups1, ref minX, ref maxX, ref minY, ref maxY);
                m_visualization.SetSelectedGroups(0, groups1);
                isUpdated = true;
            }
            if (data.Groups2.Count > 0)
            {
                var groups2 = data.Groups2.ToArray();
                GatherMinMax(groups2, ref minX, ref maxX, ref minY, ref maxY);
                m_visualization.SetSelectedGroups(1, groups2);
                isUpdated = true;
            }

            if (isUpdated)
            {
                m_progressPanel.StatisticsInformationText = string.Empty;
                m_progressPanel.IsProgressBarVisible = false;

                // Both units are chosen only when the X range is finite; LoadAllFinished tests
                // each axis on its own.
                if (!(double.IsInfinity(minX) || double.IsInfinity(maxX) || double.IsNaN(minX) || double.IsNaN(maxX)))
                {
                    if (m_featureXScaleAutoMode)
                    {
                        UpdateBestUnit(m_features.XDescriptor.GetValueMeasure(m_features.XIndex), minX, maxX, xAxis: true);
                    }
                    if (m_featureYScaleAutoMode)
                    {
                        UpdateBestUnit(m_features.YDescriptor.GetValueMeasure(m_features.YIndex), minY, maxY, xAxis: false);
                    }
                    UpdateVisualizationAxes();
                }

                switch (m_dialogModel.ViewMode)
                {
                    case ObjectFilterMode.WholeObjectStore:
                    case ObjectFilterMode.SelectedObjects:
                        m_visualization.ShowComparison = false;
                        break;

                    case ObjectFilterMode.SameInOtherDocument:
                        m_visualization.ShowComparison = true;
                        break;
                }
            }

            EnqueueLoadAll();
            OnFramePlaneChanged(null, null);
            m_visualization.UpdateVisualization();
            m_saveAsImageButton.Enabled = m_visualization.HasData();
        }

        /// <summary>
        /// Second stage of a full load: loads every object in the background and hands the result
        /// to LoadAllFinished only on normal completion.
        /// </summary>
        private void EnqueueLoadAll()
        {
            CancelLoading();

            m_progressPanel.StatisticsInformationText = "Loading Background Data";

            var token = StartLoading(all: true);
            Task.Factory.StartNew(() => LoadAll(m_dialogModel, token.Token), token.Token)
                .ContinueWith((input) => BrowserUI.RunAsync(LoadAllFinished, input.Result, token), TaskContinuationOptions.OnlyOnRanToCompletion);
        }

        /// <summary>
        /// Whole-store and selected-object modes both load every item of the first document;
        /// comparison mode also loads the second, each taking half of the progress. No document
        /// gives an empty result.
        /// </summary>
        private VisualizationData LoadAll(ObjectStoreDialogViewModel model, CancellationToken token)
        {
            VisualizationData data = new VisualizationData();
            var stackViewModel = m_viewerContext.getStackViewModel();
            if (stackViewModel.getDocument() is null)
            {
                return data;
            }

            // ok, let's find out what our selection is
            var monitor = new ProgressMonitor(token);
            monitor.ProgressChanged += ProgressChanged;
            switch (model.ViewMode)
            {
                case ObjectFilterMode.WholeObjectStore:
                    DataItemCalculator.LoadDataItems(stackViewModel, firstDocument: true, data.Items1, data.Groups1, m_features, monitor);
                    break;

                case ObjectFilterMode.SelectedObjects:
                    DataItemCalculator.LoadDataItems(stackViewModel, firstDocument: true, data.Items1, data.Groups1, m_features, monitor);
                    break;

                case ObjectFilterMode.SameInOtherDocument:
                    monitor.BeginTask(2);
                    DataItemCalculator.LoadDataItems(stackViewModel, firstDocument: true, data.Items1, data.Groups1, m_features, new SubProgressMonitor(monitor, 1));
                    DataItemCalculator.LoadDataItems(stackViewModel, firstDocument: false, data.Items2, data.Groups2, m_features, new SubProgressMonitor(monitor, 1));
                    break;
            }
            monitor.Done();
            token.ThrowIfCancellationRequested();
            return data;
        }

        /// <summary>
        /// Replaces all plotted data with the full load and clears the pending flag. Each axis with
        /// a finite range gets a unit in automatic mode. With no viewer selection,
        /// EnqueueLoadSelected follows to recolor every item; an empty result shows "No data to
        /// show" instead.
        /// </summary>
        private void LoadAllFinished(VisualizationData data, CancellationTokenSource token)
        {
            if (token.IsCancellationRequested)
            {
                return;
            }
            FinishLoading(token, all: true);

            var isUpdated = false;
            double minX = double.PositiveInfinity;
            double maxX = double.NegativeInfinity;
            double minY = double.PositiveInfinity;
            double maxY = double.NegativeInfinity;

            // ClearAll drops all plotted data, unlike Clear in the preload stage.
            m_visualization.ClearAll();
            if (data.Items1.Count > 0)
            {
                var items1 = data.Items1.ToArray();
                GatherMinMax(items1, ref minX, ref maxX, ref minY, ref maxY);
                m_visualization.SetAllItems(0, items1);
                isUpdated = true;
            }
            if (data.Items2.Count > 0)
            {
                var items2 = data.Items2.ToArray();
                GatherMinMax(items2, ref minX, ref maxX, ref minY, ref maxY);
                m_visualization.SetAllItems(1, items2);
                isUpdated = true;
            }
            if (data.Groups1.Count > 0)
            {
                var groups1 = data.Groups1.ToArray();
                GatherMinMax(groups1, ref minX, ref maxX, ref minY, ref maxY);
                m_visualization.SetAllGroups(0, groups1);
                isUpdated = true;
            }
            if (data.Groups2.Count > 0)
            {
                var groups2 = data.Groups2.ToArray();
                GatherMinMax(groups2, ref minX, ref maxX, ref minY, ref maxY);
                m_visualization.SetAllGroups(1, groups2);
                isUpdated = true;
            }

            if (isUpdated)
            {
                m_progressPanel.StatisticsInformationText = string.Empty;
                m_progressPanel.IsProgressBarVisible = false;

                if (!(double.IsInfinity(minX) || double.IsInfinity(maxX) || double.IsNaN(minX) || double.IsNaN(maxX)))
                {
                    if (m_featureXScaleAutoMode)
                    {
                        UpdateBestUnit(m_features.XDescriptor.GetValueMeasure(m_features.XIndex), minX, maxX, xAxis: true);
                    }
                }
                if (!(double.IsInfinity(minY) || double.IsInfinity(maxY) || double.IsNaN(minY) || double.IsNaN(maxY)))
                {
                    if (m_featureYScaleAutoMode)
                    {
                        UpdateBestUnit(m_features.YDescriptor.GetValueMeasure(m_features.YIndex), minY, maxY, xAxis: false);
                    }
                }
                UpdateVisualizationAxes();

                switch (m_dialogModel.ViewMode)
                {
                    case ObjectFilterMode.WholeObjectStore:
                    case ObjectFilterMode.SelectedObjects:
                        m_visualization.ShowComparison = false;
                        break;

                    case ObjectFilterMode.SameInOtherDocument:
                        m_visualization.ShowComparison = true;
                        break;
                }

                if (m_viewerContext.getStackViewModel().getViewSelection().ToArray().Length == 0)
                {
                    EnqueueLoadSelected();
                }
            }
            else
            {
                m_progressPanel.StatisticsInformationText = "No data to show";
            }

            OnFramePlaneChanged(null, null);
            m_visualization.UpdateVisualization();
            m_saveAsImageButton.Enabled = m_visualization.HasData();
        }

        /// <summary>
        /// Refreshes the highlighted subset from the data already plotted, falling back to a full
        /// preload when nothing is plotted. With no viewer selection every item is recolored,
        /// otherwise only the selected ones. Above 100 objects the work runs on a background task;
        /// at 100 or fewer it runs right here and finishes at once, so 40 selected objects need no
        /// task while 150 do. With no selection the plotted item count is compared instead.
        /// </summary>
        private void EnqueueLoadSelected()
        {
            CancelLoading();

            if (m_visualization.GetAllGroups().Count == 0 && m_visualization.GetAllItems().Count == 0)
            {
                EnqueuePreloadSelected();
                return;
            }

            var selection = m_viewerContext.getStackViewModel().getViewSelection().ToArray();

            m_progressPanel.StatisticsInformationText = selection.Length == 0 ? "Loading Colors" : "Loading Selected Data";

            var token = StartLoading(all: false);
            if (selection.Length == 0 ? m_visualization.GetNumberOfItems() > 100 : selection.Length > 100)
            {
                var ruleContext = m_viewerContext.getStackViewModel().ObjectStyles?.CreateContext();
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        return LoadSelected(m_dialogModel, ruleContext, selection, m_visualization.GetAllItems(), m_visualization.GetAllGroups(), token.Token);
                    }
                    finally
                    {
                        ruleContext?.Dispose();
                    }
                }, token.Token)
                .ContinueWith((input) => BrowserUI.RunAsync(LoadSelectedFinished, input.Result, token), TaskContinuationOptions.OnlyOnRanToCompletion);
            }
            else
            {
                // The using block disposes the rule context after the synchronous load; a null
                // context is passed on and gives empty data.
                using (var ruleContext = m_viewerContext.getStackViewModel().ObjectStyles?.CreateContext())
                {
                    var data = LoadSelected(m_dialogModel, ruleContext, selection, m_visualization.GetAllItems(), m_visualization.GetAllGroups(), token.Token);
                    LoadSelectedFinished(data, token);
                }
            }
        }

        /// <summary>
        /// Takes the plotted items and groups of each dataset, filtered by selected id or all of
        /// them when the selection is empty, then recomputes their colors through the rule context.
        /// Dataset keys 0 and 1 map to the first and second lists, and a missing key leaves its
        /// list empty. Without a document or rule context it returns empty data.
        /// </summary>
        private VisualizationData LoadSelected(ObjectStoreDialogViewModel model, RuleContext ruleContext, long[] selection, Dictionary<int, DataItem[]> allItems, Dictionary<int, DataGroup[]> allGroups, CancellationToken token)
        {
            var data = new VisualizationData();
            if (m_viewerContext.getStackViewModel().getDocument() is null || ruleContext is null)
            {
                return data;
            }

            if (selection.Length == 0)
            {
                if (allItems.ContainsKey(0)) data.Items1.AddRange(allItems[0]);
                if (allItems.ContainsKey(1)) data.Items2.AddRange(allItems[1]);
                if (allGroups.ContainsKey(0)) data.Groups1.AddRange(allGroups[0]);
                if (allGroups.ContainsKey(1)) data.Groups2.AddRange(allGroups[1]);
            }
            else
            {
                var selectionSet = new HashSet<long>(selection);
                if (allItems.ContainsKey(0)) data.Items1.AddRange(allItems[0].Where(item => selectionSet.Contains(item.Id)));
                if (allItems.ContainsKey(1)) data.Items2.AddRange(allItems[1].Where(item => selectionSet.Contains(item.Id)));
                if (allGroups.ContainsKey(0)) data.Groups1.AddRange(allGroups[0].Where(group => selectionSet.Contains(group.Id)));
                if (allGroups.ContainsKey(1)) data.Groups2.AddRange(allGroups[1].Where(group => selectionSet.Contains(group.Id)));
            }

            var monitor = new ProgressMonitor(token);
            monitor.ProgressChanged += ProgressChanged;
            switch (model.ViewMode)
            {
                case ObjectFilterMode.WholeObjectStore:
                    DataItemCalculator.ReloadColors(ruleContext, data.Items1, data.Groups1, monitor);
                    break;

                case ObjectFilterMode.SelectedObjects:
                    DataItemCalculator.ReloadColors(ruleContext, data.Items1, data.Groups1, monitor);
                    break;

                case ObjectFilterMode.SameInOtherDocument:
                    monitor.BeginTask(2);
                    DataItemCalculator.ReloadColors(ruleContext, data.Items1, data.Groups1, new SubProgressMonitor(monitor, 1));
                    DataItemCalculator.ReloadColors(ruleContext, data.Items2, data.Groups2, new SubProgressMonitor(monitor, 1));
                    break;
            }
            monitor.Done();
            token.ThrowIfCancellationRequested();
            return data;
        }

        /// <summary>
        /// Replaces only the selection layer of the chart while all plotted data stays; an empty
        /// result leaves the selection cleared.
        /// </summary>
        private void LoadSelectedFinished(VisualizationData result, CancellationTokenSource token)
        {
            if (token.IsCancellationRequested)
            {
                return;
            }
            FinishLoading(token, all: false);

            m_progressPanel.StatisticsInformationText = string.Empty;
            m_progressPanel.IsProgressBarVisible = false;

            m_visualization.ClearSelection();
            if (result.Items1.Count > 0)
            {
                var items1 = result.Items1.ToArray();
                m_visualization.SetSelectedItems(0, items1);
            }
            if (result.Items2.Count > 0)
            {
                var items2 = result.Items2.ToArray();
                m_visualization.SetSelectedItems(1, items2);
            }
            if (result.Groups1.Count > 0)
            {
                var groups1 = result.Groups1.ToArray();
                m_visualization.SetSelectedGroups(0, groups1);
            }
            if (result.Groups2.Count > 0)
            {
                var groups2 = result.Groups2.ToArray();
                m_visualization.SetSelectedGroups(1, groups2);
            }
            m_visualization.UpdateVisualization();
            m_saveAsImageButton.Enabled = m_visualization.HasData();
        }

        /// <summary>
        /// Result of one load step: the lists ending in 1 and 2 hold the first and second dataset,
        /// which map to chart dataset indexes 0 and 1.
        /// </summary>
        private class VisualizationData
        {
            public List<DataItem> Items1 = new List<DataItem>();
            public List<DataItem> Items2 = new List<DataItem>();
            public List<DataGroup> Groups1 = new List<DataGroup>();
            public List<DataGroup> Groups2 = new List<DataGroup>();
        }

        /// <summary>
        /// A group's range comes from its member items.
        /// </summary>
        private void GatherMinMax(DataGroup[] groups, ref double minX, ref double maxX, ref double minY, ref double maxY)
        {
            foreach (var group in groups)
            {
                GatherMinMax(group.Items, ref minX, ref maxX, ref minY, ref maxY);
            }
        }

        /// <summary>
        /// Widens the running range by each finite coordinate, skipping NaN and infinite values per
        /// axis. With X values 2, NaN and -5, min becomes -5 and max 2. If nothing is finite the
        /// bounds keep their infinite start values, which the callers treat as no range.
        /// </summary>
        private void GatherMinMax(DataItem[] items, ref double minX, ref double maxX, ref double minY, ref double maxY)
        {
            foreach (var item in items)
            {
                if (!(double.IsNaN(item.X) || double.IsInfinity(item.X)))
                {
                    minX = Math.Min(minX, item.X);
                    maxX = Math.Max(maxX, item.X);
                }
                if (!(double.IsNaN(item.Y) || double.IsInfinity(item.Y)))
                {
                    minY = Math.Min(minY, item.Y);
                    maxY = Math.Max(maxY, item.Y);
                }
            }
        }

        #endregion Methods
    }
}
