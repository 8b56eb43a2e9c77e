/*
 * Runs a single aggregation window and the commands bound to it. ShowInstance creates the window
 * and controller on the UI thread the first time it is called, and brings the same window forward
 * on later calls. On load, the controller restores saved geometry, subscribes to viewer
 * activation, viewer disposal and well-preference changes, and attaches to the active viewer. On
 * close, it undoes those subscriptions, detaches the viewer, clears the static instance and stores
 * the geometry. Moving between viewers hands each viewer's document to the data controller and
 * remembers, per viewer, which run was selected for which document, so it can be selected again on
 * return.
 */
using calnera.analysisui.actions;
using calnera.analysisui.documents;
using calnera.analysisui.preferences;
using calnera.browser;
using calnera.browser.commands;
using calnera.browser.jobs;
using calnera.browser.ui;
using calnera.browser.util;
using calnera.ImageAbstraction;
using calnera.objectstore.aggregation;
using calnera.objectstore.features;
using calnera.objectstore.features.aggregation;
using calnera.objectstore.features.export;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Vision.Wpf.Controls;

namespace calnera.analysisui.aggregation;
internal class AggregationWindowController : IDispatcher, IAggregationWindowCommands
{
    /// <summary>
    /// The one open controller; it is set in ShowInstance and cleared in HandleWindowClosed, so
    /// while a window is open, ShowInstance only re-activates it.
    /// </summary>
    private static AggregationWindowController? m_instance;

    private readonly AggregationWindow m_window;
    private readonly AggregationViewModel m_viewModel;
    private readonly AggregationDataController m_dataController;
    /// <summary>
    /// The viewer whose DocumentChanged event is currently subscribed; SetActiveViewer is the only
    /// place that changes it.
    /// </summary>
    private ViewerContext? m_viewerContext;
    /// <summary>
    /// The document last handed to the data controller; while it is null, the export, configure and
    /// jump commands return without doing anything.
    /// </summary>
    private Document? m_document;

    #region Commands

    /// <summary>
    /// Export the aggregation data to a file
    /// </summary>
    public ICommand ExportToFileCommand { get; }

    /// <summary>
    /// Export the aggregation pipeline
    /// </summary>
    public ICommand ExportToHubCommand { get; }

    /// <summary>
    /// Edit the AggregationPipeline
    /// </summary>
    public ICommand ConfigureFeaturesCommand { get; }

    /// <summary>
    /// Edit the AggregationPipeline with the selected feature preselected
    /// </summary>
    public ICommand EditGradientCommand { get; }

    /// <summary>
    /// Jump to the image of the selected well or field
    /// </summary>
    public ICommand JumpToImageCommand { get; }

    /// <summary>
    /// Select the Column
    /// </summary>
    public ICommand SelectColumnCommand { get; }

    private void ConfigureFeatures_Execute()
    {
        EditConfigureAggregation();
    }

    /// <summary>
    /// Builds a fresh config view model from the data controller's factory and shows it in a modal
    /// dialog. On OK, it applies the view model, saves the document's pipelines when the factory
    /// reports no pipeline, reloads the data and restores the feature selection by name. A missing
    /// document or factory ends the method silently.
    /// </summary>
    private void EditConfigureAggregation(bool preSelectAColumn = false)
    {
        if (m_document == null)
        {
            return;
        }

        var factory = m_dataController.GetConfigFactory();
        if (factory == null)
        {
            return;
        }

        var vm = factory.Create();
        var dlg = new ConfigAggregateDialog { DataContext = vm, Owner = m_window };

        if (preSelectAColumn)
        {
            // The column is matched by display Name; when no column matches, or no feature is
            // selected, CurrentColumn becomes null.
            vm.CurrentColumn = vm.Columns.FirstOrDefault(x => x.Name == m_viewModel.SelectedFeature?.Name);
        }

        // SetupComplete is called after the optional preselection and before the dialog opens, so
        // the preselected column is part of the finished setup.
        vm.SetupComplete();
        if (dlg.ShowDialog() != true)
        {
            return;
        }
        // The name is captured before ApplyViewModel and Reload, so the selection can be looked up
        // again by name in the reloaded Features list.
        var selectedFeatureName = m_viewModel.SelectedFeature?.Name;
        factory.ApplyViewModel(vm);
        if (!factory.HasPipeline && m_document != null)
        {
            DocumentPipelines.GetInstance(m_document)?.SavePipelines();
        }
        m_dataController.Reload();

        // Restore previously selected feature if present, else fallback to first available
        m_viewModel.SelectedFeature =
            m_viewModel.Features.FirstOrDefault(f => f.Name == selectedFeatureName)
            ?? m_viewModel.Features.FirstOrDefault();
    }

    private void ExportToFile_Execute()
    {
        if (m_document == null)
        {
            return;
        }

        var dlg = new ExportAggregationDataDialog();
        // The dialog's settings are created from the current well-plate level and the document's
        // file path.
        var m = new ExportAggregationDataViewModel(ExportAggregationSettings.Create(ViewModel.SelectedWellPlateDescriptor.Level, m_document.FilePath));
        dlg.DataContext = m;
        dlg.Owner = m_window;
        if (dlg.ShowDialog() == true)
        {
            ExportAggregationSettings.Save(m);
            var data = m_dataController.AggregationData;
            // A Well-level export includes group rows, and a Field-level export includes item
            // rows; any other level, or no selected mode, sets both flags false. For example, at
            // Well level, IncludeGroups is true, IncludeItems is false, and the "Field" column is
            // excluded.
            var options = new AggregationDataExportOptions
            {
                IncludeGroups = (m.SelectedExportMode?.Level == WellPlateLevel.Well),
                IncludeItems = (m.SelectedExportMode?.Level == WellPlateLevel.Field),
                ExcludeColumns = GetColumnsToSkip(m.SelectedExportMode?.Level),
            };

            // The export job is scheduled only when both the data and a target file exist;
            // otherwise an error is logged, and if no logger factory is registered, nothing is
            // reported.
            if (data is not null && m.TargetFileInfo?.TargetFile is not null)
            {
                AggregationPALogging.LogExport(
                   ViewModel.SelectedAggregationRun?.AggregationRun,
                   m.SelectedExportMode?.Level,
                   m.SelectedExportFormat?.ExportFormat,
                   options.ExcludeColumns
                );
                var job = new ExportAggregationTableJob(data, m.TargetFileInfo.TargetFile, options, m.OpenAfterExport);
                Browser.JobManager.schedule(job);
            }
            else
            {
                var loggerFactory = Browser.GetApplicationService<ILoggerFactory>();
                if (loggerFactory == null)
                {
                    return;
                }
                loggerFactory.CreateLogger(typeof(AggregationWindowController)).LogError("Could not start export job, data or filename was null");
            }
        }
    }

    /// <summary>
    /// Collects the names of columns to leave out of an export: "Field" at Well level, plus every
    /// column marked hidden in the window settings. Column states at positions below
    /// AggregationWindow.FixedColumnCount are never excluded, even if they are hidden.
    /// </summary>
    private string[] GetColumnsToSkip(WellPlateLevel? selectedMode)
    {
        var list = new List<string>();

        if (selectedMode == WellPlateLevel.Well)
        {
            list.Add("Field");  // a well has no fields
        }
        var settings = m_window.GetSettings();
        if (settings.ColumnStates != null)
        {
            foreach (var item in settings.ColumnStates.Skip(AggregationWindow.FixedColumnCount))
            {
                if (item.IsHidden)
                {
                    list.Add(item.Name);
                }
            }
        }
        return list.ToArray();
    }

    private void ExportToHub_Execute()
    {
        // The run's Identifier is parsed with long.Parse and compared with each pipeline's
        // PipelineId, so it must hold a numeric id.
        if (m_document == null || m_viewModel?.SelectedAggregationRun == null)
        {
            return;
        }
        var documentPipelines = DocumentPipelines.GetInstance(m_document);
        var selectedAggregationPipeline =
            documentPipelines?.Pipelines.FirstOrDefault(pd => pd.PipelineId == long.Parse(m_viewModel.SelectedAggregationRun.AggregationRun.Identifier));
        // CheckLoaded is reached through ?., so it is skipped when no pipeline matched; the null
        // check that follows then ends the command.
        selectedAggregationPipeline?.CheckLoaded(m_document);
        if (selectedAggregationPipeline == null)
        {
            return;
        }
        PipelineActions.Export(m_window, m_document, selectedAggregationPipeline, null, true);
    }


    /// <summary>
    /// Features are matched by InternalName, not Name; the CanExecute check below keeps the command
    /// disabled for names without a matching feature.
    /// </summary>
    private void SelectColumn_Execute(string columnName)
    {
        var feature = m_viewModel.Features.FirstOrDefault(f => f.InternalName == columnName);
        m_viewModel.SelectedFeature = feature;
    }

    private bool SelectColumn_CanExecute(string obj)
    {
        return m_viewModel.Features.Any(f => f.InternalName == obj);
    }

    private void EditGradient_Execute()
    {
        EditConfigureAggregation(true);
    }

    /// <summary>
    /// Finds an aggregation item for the current selection and sets the viewer's scope to its
    /// image. At Field level with a selected row, the item is the row's RowData. Otherwise, the
    /// group is found by the selected well name and the item by the selected field name. If no
    /// image id results, the well-plate is searched by row, column and field parsed from those
    /// names.
    /// </summary>
    private void JumpToImage_Execute()
    {
        if (m_document == null || m_viewModel?.SelectedAggregationRun == null || m_viewModel?.SelectedFeature == null)
        {
            return;
        }
        var data = m_dataController.AggregationData;
        AggregationDataItem? item = null;
        AggregationDataGroup? group = null;
        // Well => select first entry of well
        if (m_viewModel.SelectedWellPlateDescriptor.Level == WellPlateLevel.Field && m_viewModel.SelectedRow != null)
        {
            // Field => select entry of field in groupcolumn.  Could be better to find group,item
            item = m_viewModel.SelectedRow["RowData"] as AggregationDataItem;
        }
        else if (data != null)
        {
            // Groups are matched by well name and items by field name, so either lookup yields
            // null when nothing is selected.
            group = data.Groups.FirstOrDefault(g => g.GroupName == m_viewModel.SelectedWell?.Name);
            item = group?.Items.FirstOrDefault(i => i.ItemName == m_viewModel.SelectedField?.Name);
        }

        // GetImageId is reached only through item?., so a missing item leaves imageId null and
        // leads to the well-plate fallback below.
        var imageId = item?.Region.GetImageId();
        if (imageId != null)
        {
            var image = m_document.ImageContainer.GetImage(imageId);
            if (image != null)
            {
                m_viewerContext.SetScope(image);
            }
        }
        else
        {
            // maybe the grouping column was used (eg WellName): try to find an imageId based on wellsize, the rest is not possible, so just treat 
            // file as conventional 5D image
            item = group?.Items?[0] ?? data?.Groups.Where(g => g.Items.Any())?.FirstOrDefault()?.Items?[0];   // take first entry of first group to use its projection etc for the selected well
            // The image type and projection are copied from a sample item's well position, so the
            // lookup below targets the same kind of image; they stay null when the sample has no
            // image id.
            string? imageType = null;
            string? projection = null;
            var wellPlate = m_document.ImageContainer.WellPlate;
            if (item != null)
            {
                imageId = item.Region.GetImageId();
                if (imageId != null)
                {
                    var wellDescriptor = wellPlate?.GetWell(imageId)?.Position;
                    imageType = wellDescriptor?.ImageType;
                    projection = wellDescriptor?.ProjectionType;
                }
            }
            // Both parses must succeed; a well name that does not convert to row and column, or a
            // field name that does not convert to an index, leaves the scope unchanged.
            if (WellUtils.WellNameToRowCol(m_viewModel.SelectedWell?.Name, out int row, out int col)
               && WellUtils.FieldNameToIndex(m_viewModel.SelectedField?.Name, out int field))
            {
                var wellDescriptor = wellPlate?.GetWell(new WellPos(row, col, field, imageType, projection));
                // A default descriptor or a missing ImageId means the well-plate has no image at
                // that position.
                if (wellDescriptor != default && wellDescriptor.ImageId != null)
                {
                    var image = m_document.ImageContainer.GetImage(wellDescriptor.ImageId);
                    if (image != null)
                    {
                        m_viewerContext.SetScope(image);
                    }
                }
            }
        }
    }

    #endregion Commands

    /// <summary>
    /// Per viewer, the document it showed and the Id of the run last selected in it. Entries are
    /// written when the viewer is left, removed when it is disposed, and read in SetDocument. The
    /// stored document ensures that a run is only restored if the viewer still shows that same
    /// document.
    /// </summary>
    private Dictionary<ViewerContext, (Document, long)> m_lastSelectedRuns = new Dictionary<ViewerContext, (Document, long)>();
    
    /// <summary>
    /// Both the view model and the data controller receive this controller. Commands are created
    /// here, but no events are subscribed until the window has loaded.
    /// </summary>
    public AggregationWindowController(AggregationWindow window)
    {
        m_window = window;
        m_viewModel = new AggregationViewModel(this);
        m_dataController = new AggregationDataController(m_viewModel, this, new Logger<AggregationDataController>(LogManager.GetLoggerFactory()));

        #region Command setup
        // Use https://docs.microsoft.com/en-us/answers/questions/53219/wpf-command-input-gesuture-does-not-work-when-the.html when adding keyboard shortcuts

        ConfigureFeaturesCommand = RelayCommand.Create(ConfigureFeatures_Execute);
        ExportToFileCommand = RelayCommand.Create(ExportToFile_Execute);
        ExportToHubCommand = RelayCommand.Create(ExportToHub_Execute);
        EditGradientCommand = RelayCommand.Create(EditGradient_Execute);
        JumpToImageCommand = RelayCommand.Create(JumpToImage_Execute);
        // SelectColumnCommand is the only command with a CanExecute check, which takes the column
        // name as its parameter.
        SelectColumnCommand = RelayCommand.Create<string>(SelectColumn_Execute, SelectColumn_CanExecute);
        #endregion Command setup
    }

    public AggregationViewModel ViewModel
    {
        get { return m_viewModel; }
    }

    /// <summary>
    /// The work runs through BrowserUI.RunUI and does nothing while a modal window is open. Only
    /// the first call creates the window and controller and wires up Loaded and Closed. Every call
    /// then activates the window, restores it if minimized and fits it on screen. Exceptions caught
    /// here are shown in a message box and logged.
    /// </summary>
    public static void ShowInstance()
    {
        try
        {
            BrowserUI.RunUI(() =>
            {
                #region Check if modal window is open
                //must not happen, because in windows we can not determine what's on top
                //maybe we will find a solution for this in the future
                if (BrowserUI.WindowManager.IsModalWindowOpen())
                {
                    return;
                }
                #endregion
                if (m_instance == null)
                {
                    var win = new AggregationWindow();
                    m_instance = new AggregationWindowController(win);

                    // Setup data context
                    win.DataContext = m_instance.ViewModel;

                    // Event subscriptions and the first data load happen in HandleWindowLoaded,
                    // once the window exists on screen.
                    win.Loaded += m_instance.HandleWindowLoaded;
                    win.Closed += m_instance.HandleWindowClosed;

                    // Open window
                    BrowserUI.WindowManager.OpenWindow(m_instance.m_window);
                }
                // Focus and restore window.
                m_instance.m_window.Activate();
                if (m_instance.m_window.WindowState == WindowState.Minimized)
                {
                    m_instance.m_window.WindowState = WindowState.Normal;
                }

                ScreenWpf.FitOnScreen(m_instance.m_window);
            });
        }
        catch (Exception e)
        {
            MessageBox.Show("Could not open aggregation window. See log file for details.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            LogManager.GetLogger<AggregationWindowController>().LogError(UiEventIds.AnalysisUi_AggregationWindowOpen, e, "Could not open aggregation window.");
        }
    }

    /// <summary>
    /// SetActiveViewer(null) runs before the geometry is stored. It records the current viewer's
    /// run in m_lastSelectedRuns and clears the document. Clearing m_instance makes the next
    /// ShowInstance call build a new window and controller.
    /// </summary>
    private void HandleWindowClosed(object? sender, System.EventArgs e)
    {
        try
        {
            #region Event Subscription

            BrowserUI.ViewerManager.ViewerContextActivated -= HandleViewerContextActivated;
            BrowserUI.ViewerManager.ViewerContextDisposing -= HandleViewerContextDisposing;

            WellPreferences.PropertyChanged -= WellPreferencesPropertyChanged;
            #endregion

            SetActiveViewer(null);


            m_instance = null;

            #region Store Window Settings

            if (m_window == null)
            {
                return;
            }

            // The same settings object that GetColumnsToSkip reads is updated with geometry and
            // then stored.
            var settings = m_window.GetSettings();
            settings.IsMaximized = m_window.WindowState == WindowState.Maximized;

            if (settings.IsMaximized)
            {
                // When Window is maximized, width/height/left/top refer to the restored size, so we store them
                settings.Width = m_window.RestoreBounds.Width;
                settings.Height = m_window.RestoreBounds.Height;
                settings.Left = m_window.RestoreBounds.Left;
                settings.Top = m_window.RestoreBounds.Top;
            }
            else
            {
                settings.Width = m_window.Width;
                settings.Height = m_window.Height;
                settings.Left = m_window.Left;
                settings.Top = m_window.Top;
            }

            settings.Store();
            #endregion
        }
        catch (Exception ex)
        {
            LogManager.GetLogger<AggregationWindowController>().LogError(UiEventIds.AnalysisUi_AggregationWindowClose, ex, "Error while closing aggregation window.");
        }
    }

    /// <summary>
    /// Left and Top are applied only when both were saved, while Width and Height are always
    /// applied. Maximizing comes after sizing, so the saved size becomes the restore size. The
    /// viewer events are subscribed here and removed in HandleWindowClosed.
    /// </summary>
    private void HandleWindowLoaded(object sender, RoutedEventArgs args)
    {
        if (m_window == null)
        {
            return;
        }

        #region Restore Window Settings
        var settings = AggregationWindowSettings.Load();

        if (settings.Left != null && settings.Top != null)
        {
            m_window.Left = (double)settings.Left;
            m_window.Top = (double)settings.Top;
        }

        m_window.Width = settings.Width;
        m_window.Height = settings.Height;

        if (settings.IsMaximized)
        {
            m_window.WindowState = WindowState.Maximized;
        }

        m_window.AdaptToSettings(settings);
        #endregion
        #region Event Setup

        BrowserUI.ViewerManager.ViewerContextActivated += HandleViewerContextActivated;
        BrowserUI.ViewerManager.ViewerContextDisposing += HandleViewerContextDisposing;

        WellPreferences.PropertyChanged += WellPreferencesPropertyChanged;

        #endregion

        // Initialize for current viewer
        // If initialized with a browser window then the initial ViewerContext is null so call ChangeViewerContext manually
        SetActiveViewer(BrowserUI.ViewerManager.getActiveViewerContext());
    }

    private void WellPreferencesPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only the HideEmptyWells preference is passed on to the view model; other preference
        // changes are ignored.
        if (e.PropertyName == nameof(WellPreferences.HideEmptyWells) && m_viewModel != null)
        {
            m_viewModel.HideEmptyRowsAndColumns = WellPreferences.HideEmptyWells;
        }
    }

    private void HandleViewerContextDisposing(ViewerContext viewerContext)
    {
        // Removing the entry keeps disposed viewers from remaining as keys in the map.
        m_lastSelectedRuns.Remove(viewerContext);
    }

    /// <summary>
    /// Errors from switching viewers are logged, so they do not propagate out of the viewer
    /// manager's event.
    /// </summary>
    private void HandleViewerContextActivated(ViewerContext viewerContext)
    {
        try
        {
            SetActiveViewer(viewerContext);
        }
        catch (Exception ex)
        {
            LogManager.GetLogger<AggregationWindowController>().LogError(UiEventIds.AnalysisUi_AggregationWindowViewerChanged, ex, "Error in aggregation window while switching viewers.");
        }
    }
    private void HandleDocumentChanged(ViewModel? sender, DocumentChangedEventArgs args)
    {
        SetDocument(args.NewDocument);
    }

    /// <summary>
    /// First detaches from the previous viewer, recording its document and run Id, or removing its
    /// record when nothing is selected. Then it subscribes to the new viewer, loads its document
    /// and makes the window visible. Passing null leaves no viewer attached.
    /// </summary>
    private void SetActiveViewer(ViewerContext? viewerContext)
    {
        if (m_viewerContext != null)
        {
            m_viewerContext.DocumentChanged -= HandleDocumentChanged;
            if (m_document != null && m_viewModel.SelectedAggregationRun != null)
            {
                m_lastSelectedRuns[m_viewerContext] = (m_document, m_viewModel.SelectedAggregationRun.AggregationRun.Id);
            }
            else
            {
                m_lastSelectedRuns.Remove(m_viewerContext);
            }
        }

        m_viewerContext = viewerContext;
        if (m_viewerContext != null)
        {
            m_viewerContext.DocumentChanged += HandleDocumentChanged;
            SetDocument(m_viewerContext.getDocument());
            m_window.Visibility = Visibility.Visible;
        }
        else
        {
            // With no viewer, the data controller and m_document are both cleared.
            m_document = null;
            // The document is cleared directly, bypassing SetDocument, so no run restore is
            // attempted.
            m_dataController.SetDocument(null);
        }
    }

    /// <summary>
    /// The same document reference returns early, which avoids a second data-controller load and
    /// restore. For example, if viewer A showed document D with run Id 7 selected, then after
    /// switching to B and back to A, the entry (D, 7) matches, and the run with Id 7 is selected
    /// again if AggregationRuns contains it.
    /// </summary>
    private void SetDocument(Document? document)
    {
        if (m_document == document)
        {
            return;
        }

        m_document = document;
        m_dataController.SetDocument(document);

        // Restore last selected aggregation run for this viewer context and document
        if (m_document != null && m_viewerContext != null &&
            m_lastSelectedRuns.TryGetValue(m_viewerContext, out var lastSelectedRun) &&
            lastSelectedRun.Item1 == m_document)
        {
            // The lookup runs after the data controller has received the document, against the
            // view model's AggregationRuns at that point.
            var matchingRun = m_viewModel.AggregationRuns.FirstOrDefault(run => run.AggregationRun.Id == lastSelectedRun.Item2);
            if (matchingRun != null)
            {
                m_viewModel.SelectedAggregationRun = matchingRun;
            }
        }
    }

    /// <summary>
    /// Dispatched work goes through BrowserUI.RunUI, the same path ShowInstance uses for its UI
    /// work.
    /// </summary>
    void IDispatcher.Invoke(Action action)
    {
        BrowserUI.RunUI(action);
    }
}
