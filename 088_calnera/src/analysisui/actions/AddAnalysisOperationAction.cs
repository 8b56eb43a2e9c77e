/*
 * Opens the analysis view panel for the current viewer and starts adding an operation. It acts
 * only when the document's experiment is shown in that same viewer.
 */
using calnera.analysis.ui;
using calnera.analysisui.viewpanel;
using calnera.browser;
using System.Windows.Forms;

namespace calnera.analysisui.actions;

class AddAnalysisOperationAction : UIContributionInfo
{
    public AddAnalysisOperationAction()
    {
        id = "analysisui.addOperation";
        label = "Add Operation";

        // Ctrl+Q triggers Run through the shortcut.
        ShortcutKeys = Keys.Q | Keys.Control;
    }


    public override void Run(ViewerContext context, object? userData)
    {
        if (context == null || context.getDocument() == null)
            return;
        var experimentAdapter = PipelineService.GetExperimentAdapter(context.getDocument());
        // If the experiment is bound to a different viewer context, the action does nothing here.
        if (experimentAdapter?.Experiment is null || experimentAdapter.ExperimentViewerContext != context)
            return;

        // show AnalysisUI if not already shown
        if (BrowserUI.ViewerManager.ShowViewPanel(context, AnalysisViewPanelDescriptor.VIEWPANEL_ID)
            is AnalysisViewPanel analysisPanel)
            analysisPanel.ShowAddOperation();
    }
}
