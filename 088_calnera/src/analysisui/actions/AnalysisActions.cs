/*
 * Holds the shared analysis action ids and the check that decides whether an analysis panel may
 * open in a viewer.
 */
using calnera.analysis.ui;
using calnera.analysisui.multiRunPanel;
using calnera.analysisui.Resources;
using calnera.browser;
using System.Windows.Forms;
using static calnera.Browser;

namespace calnera.analysisui.actions;

public static class AnalysisActions
{
    /// <summary>
    /// Returns false whenever the document already has an experiment adapter, even one bound to
    /// this same viewer, or has a multi-run config open in another viewer. The message box appears
    /// only when showWarning is set and another viewer holds the analysis. For example, an
    /// experiment adapter bound to this viewer yields false with no message.
    /// </summary>
    public static bool CanOpenAnalysisPanelInViewer(ViewerContext? viewerContext, bool showWarning)
    {
        bool canOpenPanel = true;
        bool hasOtherPanel = false;

        ///////////////////////////////////////////////////
        // check for Chaining mode experiment SourceDocument

        var document = viewerContext?.getDocument();
        var experimentAdapter = PipelineService.GetExperimentAdapter(document);
        if (experimentAdapter != null)
        {
            canOpenPanel = false;
            if (experimentAdapter.ExperimentViewerContext != viewerContext)
                hasOtherPanel = true;
        }

        ///////////////////////////////////////////////////
        // check for multi run experiment

        var multiRunConfig = MultiRunConfig.GetMultiRunConfig(document);
        // A multi-run config not yet open in any viewer does not block opening.
        if (multiRunConfig is not null
            && multiRunConfig.OpenInViewerContext is not null
            && multiRunConfig.OpenInViewerContext != viewerContext)
        {
            canOpenPanel = false;
            hasOtherPanel = true;
        }

        ///////////////////////////////////////////////////

        if (showWarning & hasOtherPanel)
        {
            MessageBox.Show(
                ResourceStrings.AnalysisPanel_OnlyOnePerDocument_ErrorMessage,
                Product.GetApplicationName());
        }

        return canOpenPanel;
    }

    /// <summary>
    /// Ids that the action classes assign as their own id.
    /// </summary>
    public static readonly string BatchAnalysis = "analysisui.batchAnalysis";
    public static readonly string ShowAnalysis = "analysisui.showAnalysisPanel";
    public static readonly string ShowAggregationWindow = "analysisui.aggregationWindow";
}
