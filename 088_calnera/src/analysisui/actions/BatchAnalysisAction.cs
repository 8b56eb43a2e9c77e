using calnera.analysis.core;
using calnera.analysis.ui;
using calnera.analysis.ui.dialogs;
using calnera.analysisui.documents;
using calnera.analysisui.Resources;
using calnera.analysisui.wpf;
using calnera.browser;
using calnera.browser.menus;
// using BrowserControls.Util; (no such namespace; nothing of it is used here)
using System.Windows.Forms;
using System.Windows.Interop;

namespace calnera.analysisui.actions;

/// <summary>
/// Lets the user pick a pipeline and scope, then runs them in a progress dialog.
/// </summary>
abstract class BatchAnalysisAction : UIContributionInfo
{
    public BatchAnalysisAction()
    {
        id = AnalysisActions.BatchAnalysis;
        label = ResourceStrings.BatchAnalysisAction_Label;
        menubarPath = MenuEntryIds.Combine("Analysis", "_start");
        tooltip = ResourceStrings.BatchAnalysisAction_Tooltip;
    }

    public override void Run(ViewerContext viewerContext, object? userData)
    {
        if (viewerContext == null)
            return;

        Document? document = null;
        PipelineDescriptor? pipeline = null;
        string? scope = null;

        var experimentAdapter = PipelineService.GetExperimentAdapter(viewerContext.getDocument());
        // This prompt only appears in the viewer that owns the open experiment.
        if (experimentAdapter?.Experiment is not null && experimentAdapter.ExperimentViewerContext == viewerContext)
        {
            if (!AskUseForBatchAnalysis(experimentAdapter, ref document, ref pipeline, ref scope))
                return;
        }

        BatchAnalysisSettings? settings = null;
        using (var dialog = new BatchAnalysisDialog())
        {
            // When the prompt was declined or skipped, document, pipeline and scope stay null.
            dialog.SelectPipeline(document, pipeline);
            dialog.AddScope(document, scope);

            var result = BrowserUI.WindowManager.showDialog(dialog);
            if (result != DialogResult.OK)
                return;

            settings = dialog.GetSettings();
        }

        using (var dialog = new BatchProgressDialog())
        {
            dialog.Settings = settings;
            BrowserUI.WindowManager.showDialog(dialog);
        }
    }

    /// <summary>
    /// The WPF prompt of the open experiment; kept out of Run so that Run compiles where WPF is
    /// missing. Returns false when the batch run is cancelled.
    /// </summary>
    static bool AskUseForBatchAnalysis(IExperimentAdapter experimentAdapter, ref Document? document, ref PipelineDescriptor? pipeline, ref string? scope)
    {
        // current document uses AnalysisUI in tab view,
        // ask user if current document should be used for batch analysis

        var dialog = new UseForBatchAnalysisDialog();

        // set owner of wpf dialog
        var interopHelper = new WindowInteropHelper(dialog);
        // Sets the native owner handle so the WPF dialog stays modal above the WinForms main
        // window.
        var mainWindow = (Form)((calnera.browser.ui.IBrowserWindow)BrowserUI.WindowManager.GetActiveBrowserWindow()).GetForm();
        interopHelper.Owner = mainWindow.Handle;

        var result = dialog.ShowDialog();
        // see https://learn.microsoft.com/en-us/dotnet/api/system.windows.window.showdialog?view=net-8.0
        // last comment: value == default when closed with 'X'
        if (result is null or false)
            return false;

        if (dialog.UseForBatchAnalysis is true)
        {
            // store pipeline and scope info and close
            var doc = experimentAdapter.Experiment.SourceDocument;
            string? scopeId = experimentAdapter.Experiment.SourceScopeId;
            var pipl = experimentAdapter.Experiment.PipelineDescriptor;

            // If closing is refused, the whole batch run is cancelled.
            if (!experimentAdapter.CloseAnalysisUI(AnalysisCloseReason.AnalysisUI))
                return false;

            document = doc;
            scope = scopeId;
            pipeline = pipl;
        }
        return true;
    }
}

/// <summary>
/// Saves the pipeline of every open experiment first, so the batch sees the current saved state.
/// </summary>
class BatchAnalysisActionEx : BatchAnalysisAction
{
    public override void Run(ViewerContext viewerContext, object? userData)
    {
        // save all experiments
        foreach (var doc in Browser.DocumentHandler.getOpenDocuments())
        {
            if (PipelineService.GetExperimentAdapter(doc) is { Experiment: not null } adapter)
                adapter.Experiment.SavePipeline();
        }

        base.Run(viewerContext, userData);
    }
}
