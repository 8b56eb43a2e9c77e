/*
 * Shows the object store as one or two object grids, a top (master) and a bottom (detail) grid,
 * each with its own filter panel, plus an optional statistics page, all driven by one
 * ObjectStoreDialogViewModel. ShowInstance creates at most one dialog at a time on the UI thread
 * and hands it the active ViewerContext. The constructor wires model events, restores saved
 * columns, summaries, sort orders and splitter sizes, and enables row caching. OnShown starts the
 * loaders and the refresh timer, and OnFormClosed stops them, saves the settings and clears the
 * static instance. Header controls write into the view model, and its PropertyChanged events
 * update the controls and panels. Every selection change is pushed into the viewer's stack model
 * through ApplySelectionToViewer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using calnera.browser;
using calnera.browser.ui;
using calnera.gridview;
using calnera.objectstore.features;
using calnera.objectstoreui.data;
using calnera.visionui;
using BrowserControls;
using BrowserControls.SegmentedControl;
using calnera.browser.image;
using calnera.objectstoreui.statistics;
using System.Drawing;
using TeltaTec.Resources;
using Microsoft.Extensions.Logging;

namespace calnera.objectstoreui.dialog 
{
    #region ~ member list ~

    partial class ObjectStoreDialog   // class members
    {
        /// <summary>
        /// Holds both data sets (Data1 and Data2), their grid view models and controllers, and the
        /// ShowTags, ShowStatistics, ViewMode and StorageType state. Its PropertyChanged event
        /// drives the UI updates in OnViewModelPropertyChanged.
        /// </summary>
        private ObjectStoreDialogViewModel m_dialogModel;
        /// <summary>
        /// Owns the current ViewerContext. The ViewerContext property reads from and stores into
        /// this handler.
        /// </summary>
        private ObjectStoreDialogEventHandler m_eventHandler;

        /// <summary>
        /// Actions for the top grid, which also receives the bottom grid. m_actions2 serves the
        /// bottom grid and gets null in that place.
        /// </summary>
        private ObjectGridViewActions m_actions1;
        private ObjectGridViewActions m_actions2;
        private ObjectGridViewSelectionAdapter m_selectionAdapter;
        private ObjectStoreDialogContextMenu m_contextMenuBar;
        /// <summary>
        /// Stays null when the StatisticsPage constructor throws NotImplementedException. Every
        /// access either uses ?. or runs only when ShowStatistics is true, and the constructor sets
        /// ShowStatistics to false when the page is missing.
        /// </summary>
        private StatisticsPage m_statisticsPage;
        private ToolStripPinButton m_pinWindowButton;

        /// <summary>
        /// The single open dialog. ShowInstance sets it and OnFormClosed clears it, so the next
        /// ShowInstance after a close builds a new dialog.
        /// </summary>
        private static ObjectStoreDialog m_instance;
    }

    #endregion

    #region ~ public static methods ~

    partial class ObjectStoreDialog   // class public static methods
    {

        /// <summary>
        /// If an instance of this dialog is already open brings it to the front.
        /// If it isn't, it creates a new one.
        /// </summary>
        public static void ShowInstance(bool noActivate, DialogOpeningSettings settings)
        {
            // Everything runs inside BrowserUI.RunUI, including the reads and writes of
            // m_instance.
            BrowserUI.RunUI(delegate
            {
                // While a modal window is open, the call does nothing at all, and
                // settings.ShowTags is not applied either.
                if (BrowserUI.WindowManager.IsModalWindowOpen())
                {
                    return;
                }

                if (m_instance == null)
                {
                    m_instance = new ObjectStoreDialog();

                    // The saved pin state decides between a tool window and a normal window. The
                    // constructor reads the same flag to set up the pin button and the taskbar
                    // entry.
                    if (DialogSettings.Instance.IsPinned)
                    {
                        BrowserUI.WindowManager.openToolWindow(m_instance);
                    }
                    else
                    {
                        BrowserUI.WindowManager.openWindow(m_instance);
                    }
                    // Assigned only for a newly created dialog. The setter passes the context on
                    // to all sub-components and re-syncs the view mode, storage type and viewer
                    // selection.
                    m_instance.ViewerContext = BrowserUI.ViewerManager.getActiveViewerContext();

                }

                // With noActivate set, an existing dialog keeps its window state and position.
                // Only the ShowTags setting below is applied.
                if (noActivate == false)
                {
                    m_instance.Activate();

                    if (m_instance.WindowState == FormWindowState.Minimized)
                    {
                        m_instance.WindowState = FormWindowState.Normal;
                    }

                    // Runs after a minimized window is restored, so the restored bounds also go
                    // through FitOnScreen.
                    m_instance.Bounds = calnera.browser.ui.Screen.FitOnScreen(m_instance.Bounds);
                }

                // Applies to an already open dialog too. Because it goes through the model, the
                // Filter toggle and the left panel follow it.
                if (settings != null && settings.ShowTags.HasValue)
                {
                    m_instance.m_dialogModel.ShowTags = settings.ShowTags.Value;
                }
            });
        }

        /// <summary>
        /// Returns null when no dialog is open.
        /// </summary>
        public static ObjectStoreDialog FindInstance()
        {
            return m_instance;
        }
    }

    /// <summary>
    /// Index of the tab that is shown according to the view
    /// </summary>
    partial class ObjectStoreDialog   // class indices
    {
        private const int ViewIndex_Single = 0;
        private const int ViewIndex_DrillDown = 1;
        private const int ViewIndex_Split = 2;
        /// <summary>
        /// Passed to EnableCaching for each grid: at most 1000 pages of 50 entries, which is 50,000
        /// entries per grid.
        /// </summary>
        private const int Cache_PageSize = 50;
        private const int Cache_MaxPageCount = 1000;
    }

    #endregion

    partial class ObjectStoreDialog
    {
        #region ~ constructor ~       

        /// <summary>
        /// Private, so ShowInstance is the only way in. The model events are subscribed before
        /// InitializeComponent, and InitializeComponent must run before any control field below is
        /// used, since it creates them.
        /// </summary>
        private ObjectStoreDialog()
        {
            m_dialogModel = new ObjectStoreDialogViewModel();
            m_dialogModel.PropertyChanged += OnViewModelPropertyChanged;
            m_dialogModel.Data1.Source.SelectionChanged += OnData1SelectionChanged;
            m_dialogModel.Data2.Source.SelectionChanged += OnData2SelectionChanged;

            m_eventHandler = new ObjectStoreDialogEventHandler(m_dialogModel);

            InitializeComponent();

            m_pinWindowButton = new ToolStripPinButton();
            m_pinWindowButton.Alignment = ToolStripItemAlignment.Right;
            m_pinWindowButton.Name = "m_pinWindowButton";
            m_pinWindowButton.Overflow = ToolStripItemOverflow.Never;
            m_pinWindowButton.Size = new System.Drawing.Size(23, 20);
            m_pinWindowButton.Text = "Float on top";
            m_pinWindowButton.Click += OnPinWindowClick;

            m_showObjectColorSettings.Image = Images.color_wheel_16;
            m_showObjectColorSettings.TextImageRelation = TextImageRelation.ImageBeforeText;

            try
            {
                m_statisticsPage = new StatisticsPage();
                m_statisticsPage.Dock = DockStyle.Fill;
                m_statisticsPage.VisualizationTypeChanged += OnStatisticsVisualizationTypeChanged;
            }
            catch (NotImplementedException)
            {
                // No chart control on this platform: the dialog opens without its statistics page.
                m_showStatistics.Visible = false;
            }

            bool pinned = DialogSettings.Instance.IsPinned;
            m_pinWindowButton.IsPinned = pinned;
            ShowInTaskbar = (pinned == false);
            // Removes the designer's "placeholder" button, leaving only the pin button in the
            // strip.
            m_pinToolStrip.Items.Clear();
            m_pinToolStrip.Items.Add(m_pinWindowButton);

            // restore previous bounds
            Rectangle bounds = DialogSettings.Instance.Bounds;
            // Rectangle.Empty means no bounds were saved, so the designer's default start position
            // is kept. Saved bounds use a manual start position and are fitted onto the current
            // screens.
            if (bounds != Rectangle.Empty)
            {
                StartPosition = FormStartPosition.Manual;
                Bounds = calnera.browser.ui.Screen.FitOnScreen(bounds);
            }

            // attach data to views
            m_topGridView.Model = m_dialogModel.ViewModel1;
            m_topTags.Model = m_dialogModel.Controller1.FilterModel;

            m_bottomGridView.Model = m_dialogModel.ViewModel2;
            m_bottomTags.Model = m_dialogModel.Controller2.FilterModel;
            // Skipped when the statistics page could not be created.
            m_statisticsPage?.Model = m_dialogModel;

            // enable caching
            m_topGridView.EnableCaching(m_dialogModel.Data1.FeatureLoader, Cache_MaxPageCount, Cache_PageSize);
            m_bottomGridView.EnableCaching(m_dialogModel.Data2.FeatureLoader, Cache_MaxPageCount, Cache_PageSize);

            // Only the top grid's actions get a reference to the bottom grid.
            m_actions1 = new ObjectGridViewActions(m_topGridView, m_dialogModel.Controller1, m_bottomGridView);
            m_actions2 = new ObjectGridViewActions(m_bottomGridView, m_dialogModel.Controller2, null);            

            m_topGridView.HeaderContextMenu = new FeatureColumnContextMenu(m_dialogModel.Controller1, m_actions1);
            m_bottomGridView.HeaderContextMenu = new FeatureColumnContextMenu(m_dialogModel.Controller2, m_actions2);

            // attach toolbars to views
            m_actions1.InitToolbar(m_masterToolstrip, ViewIndex_Single);
            // Both toolbars start in the single-view layout. UpdateToolbar and OnViewModeChanged
            // later adjust them to the data.
            m_actions2.InitToolbar(m_detailsToolstrip, ViewIndex_Single);

            // create selection
            m_topGridView.Selection.Changed += m_topGridView_SelectionChanged;
            m_selectionAdapter = new ObjectGridViewSelectionAdapter(m_dialogModel, m_topGridView, m_bottomGridView);

            // attach context menu
            m_contextMenuBar = new ObjectStoreDialogContextMenu(this);

            // toggle buttons
            m_showTags.Segments[0].Image = Images.object_filter_16;

            // apply previous configuration
            DialogSettings settings = DialogSettings.Instance;
            m_topGridView.Columns.AddRange(DialogSettings.ToFeatureColumns(settings.View1), false);
            m_bottomGridView.Columns.AddRange(DialogSettings.ToFeatureColumns(settings.View2), false);

            // A null summary setting means none was saved. After configuring a summary, the
            // toolbar is refreshed to match it.
            if (settings.SummarySetting1 != null)
            {
                m_dialogModel.Controller1.ConfigureSummary(settings.SummarySetting1, false);
                m_actions1.UpdateToolbar(m_dialogModel.Data1, m_masterToolstrip);
            }
            if (settings.SummarySetting2 != null)
            {
                m_dialogModel.Controller2.ConfigureSummary(settings.SummarySetting2, false);
                m_actions2.UpdateToolbar(m_dialogModel.Data2, m_detailsToolstrip);
            }

            // Assigned through the model so PropertyChanged updates the toggles and panels. Charts
            // stay off when the statistics page is missing.
            m_dialogModel.ShowTags = settings.ShowTags;
            m_dialogModel.ShowStatistics = settings.ShowStatistics && m_statisticsPage != null;
            // Saved splitter fractions are applied only when the matching panel is shown and the
            // value is positive. Otherwise the designer defaults stay: SplitLeft 0.25 and
            // SplitRight 0.7.
            if (m_dialogModel.ShowTags &&  settings.WidthTags > 0)
            {
                m_contentPanel.SplitLeft = settings.WidthTags;
            }
            if (m_dialogModel.ShowStatistics && settings.WidthStatistics > 0)
            {
                m_contentPanel.SplitRight = settings.WidthStatistics;
            }

            // Runs after the saved columns have been added, because LoadSortOrder looks up the
            // sort column among them.
            LoadSortOrder(m_dialogModel.ViewModel1, m_dialogModel.Controller1, DialogSortSettings.PrimaryOrderSetting);
            LoadSortOrder(m_dialogModel.ViewModel2, m_dialogModel.Controller2, DialogSortSettings.SecondaryOrderSetting);
        }

        /// <summary>
        /// Returns without doing anything when the setting has no FeatureId, the registry no longer
        /// knows the feature, or no shown column displays it. Otherwise it marks that column as
        /// sorted and starts a load with the saved sort. For example, Direction Ascending gives
        /// SortOrder.Ascending, and any other direction gives Descending.
        /// </summary>
        private void LoadSortOrder(ObjectGridViewModel model, ObjectGridViewController controller, SortFeatureSetting setting)
        {
            if (string.IsNullOrEmpty(setting.FeatureId))
            {
                return;
            }

            IFeatureDescriptor<IFeature> feature = FeatureRegistry.Instance.GetFeatureDescriptor(setting.FeatureId);
            if (feature == null)
            {
                return;
            }

            // When several columns show the same feature, FirstOrDefault picks the first one in
            // column order.
            FeatureColumn col = model.Columns.FindAll(delegate (GridViewColumn column)
            {
                FeatureColumn fc = column as FeatureColumn;
                return (fc != null && fc.Feature == feature);

            }).FirstOrDefault() as FeatureColumn;
            if (col == null)
            {
                return;
            }

            // Built from a copy of the model's current description. The data view type comes from
            // the controller's content mode.
            GridViewDescription desc = new GridViewDescription(model.ViewDescription);
            desc.DataViewType = controller.DataModel.ContentMode;
            desc.SortFeature = feature;
            desc.SortValueIndex = setting.FeatureValue;
            desc.SortDirection = setting.Direction;

            model.SortColumn = col;
            col.SortIndicator = desc.SortDirection == SortDirection.Ascending ? SortOrder.Ascending : SortOrder.Descending;
            col.Sorting = true;

            // Loading starts only after the column is marked, so the grid shows the sort indicator
            // for the requested order.
            controller.BeginLoadObjects(desc, false);
        }

        #endregion

        #region ~ public members ~

        /// <summary>
        /// The getter reads from m_eventHandler. The setter does nothing when the value is
        /// unchanged; otherwise it passes the context to both action sets, both filter panels, the
        /// selection adapter and the statistics page. It then re-syncs the view mode and storage
        /// type controls, and OnViewModeChanged pushes both selections to the new viewer. Setting
        /// null on close goes through the same path, and ApplySelectionToViewer then returns early.
        /// </summary>
        public ViewerContext ViewerContext
        {
            get { return m_eventHandler.ViewerContext; }
            set
            {
                if (m_eventHandler.ViewerContext != value)
                {
                    m_eventHandler.ViewerContext = value;
                    m_actions1.ViewerContext = value;
                    m_actions2.ViewerContext = value;
                    m_topTags.ViewerContext = value;
                    m_bottomTags.ViewerContext = value;
                    m_selectionAdapter.ViewerContext = value;
                    m_statisticsPage?.ViewerContext = value;

                    OnViewModeChanged();
                    OnStorageTypeChanged();
                }
            }
        }

        public ObjectGridViewActions Actions1
        {
            get { return m_actions1; }
        }

        #endregion        

        #region ~ event handlers ~

        /// <summary>
        /// Global event subscriptions are made here and removed in OnFormClosed. The timer and
        /// loaders start only once the dialog is visible, after the constructor has set up caching.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            BrowserUI.ViewerManager.ViewerContextActivated += OnViewerContextActivated;
            FeatureRegistry.Instance.FeaturesChanged += OnFeaturesChanged;

            // start async reading
            m_updateTimer.Start();
            m_dialogModel.Data1.FeatureLoader.Start();
            m_dialogModel.Data2.FeatureLoader.Start();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            // A pinned dialog is closed instead of being left minimized.
            if (WindowState == FormWindowState.Minimized && m_pinWindowButton.IsPinned == true)
            {
                Close();
            }
        }

        /// <summary>
        /// Shutdown order: the timer, loaders and controller tasks stop first, the charts are
        /// detached before the statistics page is closed and disposed, then the settings are saved
        /// and the events detached. Finally the instance is cleared and ViewerContext is set to
        /// null.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // stop update timer
            m_updateTimer.Stop();
            m_dialogModel.Data1.FeatureLoader.Stop();
            m_dialogModel.Data2.FeatureLoader.Stop();

            // cancel controller tasks
            m_dialogModel.Controller1.CancelTasks();
            m_dialogModel.Controller2.CancelTasks();

            // cleanup right panel with charts first
            m_rightPanel.Controls.Clear();
            m_statisticsPage?.Close();
            m_statisticsPage?.Dispose();

            // save dialog settings
            DialogSettings settings = DialogSettings.Instance;
            // RestoreBounds is used when the window is maximized or minimized, so the normal-size
            // rectangle is what gets saved.
            settings.Bounds = (WindowState == FormWindowState.Normal ? Bounds : RestoreBounds);
            settings.ShowTags = m_dialogModel.ShowTags;
            settings.ShowStatistics = m_dialogModel.ShowStatistics;
            settings.View1 = DialogSettings.ToColumnSettings(m_topGridView.GetFeatureColumns(false));
            settings.View2 = DialogSettings.ToColumnSettings(m_bottomGridView.GetFeatureColumns(false));
            settings.SummarySetting1 = m_topGridView.ObjectModel.SummaryModel.ToSetting();
            settings.SummarySetting2 = m_bottomGridView.ObjectModel.SummaryModel.ToSetting();
            settings.WidthTags = m_contentPanel.SplitLeft;
            settings.WidthStatistics = m_contentPanel.SplitRight;
            DialogSettings.Save();

            // detach events
            BrowserUI.ViewerManager.ViewerContextActivated -= OnViewerContextActivated;
            FeatureRegistry.Instance.FeaturesChanged -= OnFeaturesChanged;

            base.OnFormClosed(e);

            m_instance = null;
            ViewerContext = null;
        }

        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            ContextHelpProvider.ShowHelp(5000);
            hevent.Handled = true;
        }

        private void OnViewerContextActivated(ViewerContext viewerContext)
        {
            ViewerContext = viewerContext;
        }

        /// <summary>
        /// The column refresh for both grids is queued through BrowserUI.RunAsync rather than run
        /// inside the FeaturesChanged handler.
        /// </summary>
        void OnFeaturesChanged(object sender, EventArgs e)
        {
            BrowserUI.RunAsync(delegate
            {
                m_actions1.UpdateFeatureColumns();
                m_actions2.UpdateFeatureColumns();
            });
        }

        /// <summary>
        /// Keys the form itself handles win. Any remaining key that has a binding runs that action
        /// against the current viewer with the source "shortcut". The key counts as handled only
        /// when a viewer context and a binding both exist.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (base.ProcessCmdKey(ref msg, keyData) == true)
            {
                return true;
            }

            ViewerContext viewerContext = m_eventHandler.ViewerContext;
            if (viewerContext == null)
            {
                return false;
            }

            calnera.browser.ui.keys.Binding binding = BrowserUI.BindingService.getBinding(keyData);
            if (binding == null)
            {
                return false;
            }

            string actionId = binding.ActionId;
            BrowserUI.ActionManager.runActionWithLogging(actionId, viewerContext, null, "shortcut");
            return true;
        }

        /// <summary>
        /// Matches on property name strings. HasAnalysis and StorageType both refresh the storage
        /// selector. On a toggle, index 0 means on and -1 means nothing is selected.
        /// </summary>
        private void OnViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            BrowserUI.RunUI(delegate
            {
                switch (e.PropertyName)
                {
                    case "ViewMode":
                        OnViewModeChanged();
                        break;
                    case "HasAnalysis":
                    case "StorageType":
                        OnStorageTypeChanged();
                        break;
                    case "ShowTags":
                        m_showTags.SelectedIndex = m_dialogModel.ShowTags == true ? 0 : -1;
                        m_contentPanel.ShowLeft = m_dialogModel.ShowTags;
                        break;
                    case "ShowStatistics":
                        m_showStatistics.SelectedIndex = m_dialogModel.ShowStatistics == true ? 0 : -1;
                        UpdateRightPanel(true);
                        m_statisticsPage?.IsActive = m_dialogModel.ShowStatistics;
                        break;
                }
            });
        }

        /// <summary>
        /// Empties the right panel. When charts are on, it turns the panel into a single 100% cell
        /// holding the statistics page, then asks the content panel to relayout. The two chart
        /// flags are true only when charts are shown and the page is not bar-chart-only, and
        /// enlarging also needs enlargeForCharts. If anything throws, the error is logged. If
        /// charts were shown, they are switched off and the layout is retried once; since that
        /// retry has ShowStatistics false, another failure is only logged.
        /// </summary>
        private void UpdateRightPanel(bool enlargeForCharts)
        {
            try
            {
                m_rightPanel.Controls.Clear();

                if (m_dialogModel.ShowStatistics == true)
                {
                    m_rightPanel.ColumnCount = 1;
                    m_rightPanel.ColumnStyles.Clear();
                    m_rightPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));

                    m_rightPanel.RowCount = 1;
                    m_rightPanel.RowStyles.Clear();
                    m_rightPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100));

                    m_rightPanel.Controls.Add(m_statisticsPage, 0, 0);
                }

                m_contentPanel.UpdateRightPanel(false, enlargeForCharts && m_dialogModel.ShowStatistics && !m_statisticsPage.ShowsBarChartOnly, m_dialogModel.ShowStatistics && !m_statisticsPage.ShowsBarChartOnly);
                m_contentPanel.ShowRight = m_dialogModel.ShowStatistics;
            }
            catch (Exception ex)
            {
                Microsoft.Extensions.Logging.LogManager.GetLogger(typeof(ObjectStoreDialog)).Error($"Could not layout right panel. Charts visible {m_dialogModel.ShowStatistics}. Dialog height {Height}.", ex);
                if (m_dialogModel.ShowStatistics)
                {
                    m_dialogModel.ShowStatistics = false;
                    UpdateRightPanel(false);
                }
            }
        }

        /// <summary>
        /// Relayouts the right panel when the statistics page changes its visualization, using the
        /// same bar-chart-only test as UpdateRightPanel.
        /// </summary>
        private void OnStatisticsVisualizationTypeChanged(object source, EventArgs args)
        {
            int numCharts = 0;
            if (m_dialogModel.ShowStatistics)
            {
                ++numCharts;
            }

            m_contentPanel.UpdateRightPanel(numCharts == 3, m_dialogModel.ShowStatistics && !m_statisticsPage.ShowsBarChartOnly, m_dialogModel.ShowStatistics && !m_statisticsPage.ShowsBarChartOnly);
        }

        /// <summary>
        /// Refreshes both toolbars and shows the bottom pane exactly when Data2's source is
        /// enabled. It selects the matching view-mode segment, with any unknown mode falling back
        /// to segment 0. It then pushes both selections to the viewer.
        /// </summary>
        private void OnViewModeChanged()
        {
            m_actions1.UpdateToolbar(m_dialogModel.Data1, m_masterToolstrip);
            m_actions2.UpdateToolbar(m_dialogModel.Data2, m_detailsToolstrip);

            if (m_contentPanel.ShowBottom != m_dialogModel.Data2.Source.IsEnabled)
            {
                m_contentPanel.ShowBottom = m_dialogModel.Data2.Source.IsEnabled;
            }

            switch (m_dialogModel.ViewMode)
            {
                case ObjectFilterMode.Show:
                    m_viewMode.SelectedIndex = 0;
                    break;
                case ObjectFilterMode.Parents:
                    m_viewMode.SelectedIndex = 1;
                    break;
                case ObjectFilterMode.SplitView:
                    m_viewMode.SelectedIndex = 2;
                    break;
                default:
                    m_viewMode.SelectedIndex = 0;
                    break;
            }

            ApplySelectionToViewer(true, true);
        }

        /// <summary>
        /// TrackingDocument selects segment 0 ("Document"), AnalysisDocument selects segment 1
        /// ("Analysis"), and any other value clears the selection. The Analysis segment is usable
        /// only when the model reports an analysis.
        /// </summary>
        private void OnStorageTypeChanged()
        {
            switch (m_dialogModel.StorageType)
            {
                case DocumentStorageType.TrackingDocument:
                    m_storageType.SelectedIndex = 0;
                    break;
                case DocumentStorageType.AnalysisDocument:
                    m_storageType.SelectedIndex = 1;
                    break;
                default:
                    m_storageType.SelectedIndex = -1;
                    break;
            }

            m_storageType.Segments[1].Enabled = m_dialogModel.HasAnalysis;
        }

        /// <summary>
        /// Switches between tool window and normal window, with the taskbar entry shown only when
        /// unpinned. The new state is saved at once, so the next ShowInstance opens the dialog the
        /// same way.
        /// </summary>
        private void OnPinWindowClick(Object sender, EventArgs e)
        {
            if (m_pinWindowButton.IsPinned == true)
            {
                BrowserUI.WindowManager.RemoveToolWindow(this);
                m_pinWindowButton.IsPinned = false;
                ShowInTaskbar = true;
            }
            else
            {
                BrowserUI.WindowManager.MakeToolWindow(this);
                m_pinWindowButton.IsPinned = true;
                ShowInTaskbar = false;
            }

            DialogSettings.Instance.IsPinned = m_pinWindowButton.IsPinned;
        }

        /// <summary>
        /// On each tick, both grids are invalidated to repaint, and the status labels are copied
        /// from the controllers' Status text.
        /// </summary>
        private void OnUpdateTimerTick(object sender, EventArgs e)
        {
            m_topGridView.Invalidate();
            m_masterStatusbar.Text = m_dialogModel.Controller1.Status;

            m_bottomGridView.Invalidate();
            m_detailsStatusbar.Text = m_dialogModel.Controller2.Status;
        }

        /// <summary>
        /// Only in Parents (Master-Detail) mode do the ids of the objects selected in the top grid
        /// become Data2's ParentIds. In the other modes, the top selection does not touch Data2
        /// here.
        /// </summary>
        private void m_topGridView_SelectionChanged(object sender, EventArgs e)
        {
            if (m_dialogModel.ViewMode == ObjectFilterMode.Parents)
            {
                long[] parentIds = m_topGridView.Selection.GetObjectIds();
                m_dialogModel.Data2.Source.UpdateSelection(delegate (ObjectSelection sel) { sel.ParentIds = parentIds; });
            }
        }

        /// <summary>
        /// Index 0 maps to Show, 1 to Parents and 2 to SplitView; anything else, including -1, maps
        /// to Show. Writing the mode to the model triggers OnViewModeChanged through
        /// PropertyChanged.
        /// </summary>
        private void m_viewMode_SelectionChanged(SegmentedControl sender, SelectionChangedEventArgs args)
        {
            ObjectFilterMode mode = ObjectFilterMode.Show;
            switch (m_viewMode.SelectedIndex)
            {
                case 0:
                    mode = ObjectFilterMode.Show;
                    break;
                case 1:
                    mode = ObjectFilterMode.Parents;
                    break;
                case 2:
                    mode = ObjectFilterMode.SplitView;
                    break;
                default:
                    mode = ObjectFilterMode.Show;
                    break;
            }

            m_dialogModel.ViewMode = mode;
        }

        /// <summary>
        /// Runs the object style action for the current viewer context, which may be null, with
        /// "objects_dialog" as the source.
        /// </summary>
        private void OnShowObjectColorSettings_Click(object sender, EventArgs e)
        {
            BrowserUI.ActionManager.runActionWithLogging("calnera.objectstoreui.wpf.actions.EditObjectStyle", m_eventHandler.ViewerContext, null, "objects_dialog");
        }

        /// <summary>
        /// The single segment is either selected (index 0, charts on) or not (index -1, charts
        /// off).
        /// </summary>
        private void m_showStatistics_SelectionChanged(SegmentedControl sender, SelectionChangedEventArgs args)
        {
            bool show = m_showStatistics.SelectedIndex == 0;
            m_dialogModel.ShowStatistics = show;
        }

        private void m_showTags_SelectionChanged(SegmentedControl sender, SelectionChangedEventArgs args)
        {
            bool show = m_showTags.SelectedIndex == 0;
            m_dialogModel.ShowTags = show;
        }

        /// <summary>
        /// The storage choice is not stored in the dialog model. It is written to the viewer's
        /// ObjectSettings instead: index 0 gives UseAnalysis false, and any other index gives true.
        /// With no viewer, nothing happens.
        /// </summary>
        private void m_source_SelectionChanged(SegmentedControl sender, SelectionChangedEventArgs args)
        {
            var stackModel = m_eventHandler.ViewerContext?.getStackViewModel();
            if (stackModel != null)
            {
                ObjectViewSettings settings = stackModel.ObjectSettings;
                settings.UseAnalysis = (m_storageType.SelectedIndex != 0);
                stackModel.ObjectSettings = settings;
            }
        }

        /// <summary>
        /// Only a right click opens the context menu; other buttons are ignored. Both enum values
        /// are compared as integers.
        /// </summary>
        private void m_topGridView_CellClick(object sender, GridViewMouseEventArgs e)
        {
            if ((int)e.Button == (int)MouseButtons.Right)
            {
                m_contextMenuBar.ShowContextMenu(m_topGridView, e);
            }
        }

        private void m_bottomGridView_CellClick(object sender, GridViewMouseEventArgs e)
        {
            if ((int)e.Button == (int)MouseButtons.Right)
            {
                m_contextMenuBar.ShowContextMenu(m_bottomGridView, e);
            }
        }

        /// <summary>
        /// A change in the top data always updates the viewer's primary filter.
        /// </summary>
        private void OnData1SelectionChanged(object sender, EventArgs e)
        {
            ApplySelectionToViewer(true, false);
        }

        private void OnData2SelectionChanged(object sender, EventArgs e)
        {

            // In Show mode the viewer's secondary filter is cleared anyway, so Data2 selection
            // changes are ignored there.
            if (m_dialogModel.ViewMode != ObjectFilterMode.Show)
            {
                ApplySelectionToViewer(false, true);
            }
        }

        /// <summary>
        /// Works on a copy of the stack model's ObjectSettings and always stores the current view
        /// mode in it. With primary set, it rebuilds the primary filter from the top selection; in
        /// Parents mode with no object type chosen, it limits the filter to parent objects. With
        /// secondary set, it rebuilds the secondary filter. The result is written back only when it
        /// differs from the current settings.
        /// </summary>
        private void ApplySelectionToViewer(bool primary, bool secondary)
        {
            var stackModel = ViewerContext?.getStackViewModel();
            if (stackModel == null)
            {
                return;
            }

            ObjectViewSettings oldObjectSettings = stackModel.ObjectSettings;
            ObjectViewSettings settings = oldObjectSettings;

            settings.FilterMode = m_dialogModel.ViewMode;

            if (primary == true)
            {
                ObjectSelection objectSelection = m_dialogModel.ViewModel1.DataModel.Selection;
                settings.Primary = UpdateObjectViewSettings(settings.Primary, objectSelection);

                if (m_dialogModel.ViewMode == ObjectFilterMode.Parents && settings.Primary.ObjectTypes == null)
                {
                    settings.Primary.ObjectTypes = calnera.objectstore.ObjectTypes.AllParentObjects;
                }
            }

            if (secondary == true)
            {
                // In Show mode a null selection is passed, which makes the secondary filter null.
                ObjectSelection objectSelection2 = m_dialogModel.ViewMode == ObjectFilterMode.Show ? null : m_dialogModel.ViewModel2.DataModel.Selection;
                settings.Secondary = UpdateObjectViewSettings(settings.Secondary, objectSelection2);
            }

            if (oldObjectSettings != settings)
            {
                stackModel.ObjectSettings = settings;
            }
        }

        /// <summary>
        /// A null selection gives a null filter. Otherwise it starts from a copy of the old filter
        /// (or a default one) and overwrites the tags, all-tags value, parent ids and Z/T flags.
        /// CurrentZ and CurrentT are true whenever the selection holds a Z or T value. A selected
        /// object type becomes a one-element array, for example type 3 gives {3}, and no type gives
        /// null.
        /// </summary>
        private ObjectFilterSettings UpdateObjectViewSettings(ObjectFilterSettings oldSettings, ObjectSelection selection)
        {
            if (selection == null)
            {
                return null;
            }

            ObjectFilterSettings filter = ObjectFilterSettings.CopyOrDefault(oldSettings);
            filter.Tags = selection.Tags;
            filter.AllTags = selection.AllTags;
            filter.ParentIds = selection.ParentIds;
            filter.CurrentZ = selection.Z != null;
            filter.CurrentT = selection.T != null;

            if (selection.ObjectType != null)
            {
                filter.ObjectTypes = new int[] { (int)selection.ObjectType };
            }
            else
            {
                filter.ObjectTypes = null;
            }

            return filter;
        }


    }

    #endregion
}
