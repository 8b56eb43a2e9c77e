/*
 * Context menu entry that offers a custom import item for the viewer's selected objects. It
 * appears only when the viewer does not already use analysis object settings, an experiment with a
 * pipeline exists, the selection is non-empty and the ImportDocumentObjects operation is
 * registered.
 */
using System.Windows.Forms;

using static calnera.analysis.AnalysisCore;
using calnera.analysis.ui;
using calnera.browser;
using calnera.browser.menus;

namespace calnera.analysisui.actions
{
    public class CustomImportMenuEntry : IMenuToolbarEntry
    {
        public string Id { get { return "analysis.menu.annotationdialog"; } }

        public void FillMenubar(IMenuToolBar menubar, ToolStripItemCollection itemCollection)
        {
            var streamViewModel = menubar.ViewerContext?.getStackViewModel();
            if (streamViewModel is null)
                return;

            // Viewers whose object settings already use analysis get no import entry.
            if (streamViewModel.ObjectSettings.UseAnalysis)
                return;

            // check if there is an Experiment, there must be a Pipeline
            var experimentAdapter = PipelineService.GetExperimentAdapter(menubar.ViewerContext!.getDocument());
            if (experimentAdapter is null || experimentAdapter.Experiment is null || experimentAdapter.Experiment.Pipeline is null)
                return;

            // Copied to an array so the item holds the ids selected when the menu was filled.
            long[]? selection = streamViewModel.getViewSelection().ToArray();
            if (selection == null || selection.Length == 0)
                return;

            var operation = AnalysisExtensionRegistry.GetOperationDescriptor("calnera.analysis.import.ImportDocumentObjects");
            if (operation is null)
                return;

            // The item receives the operation, the viewer and the selected object ids.
            itemCollection.Add(new CustomImportToolStripItem() { Operation = operation, ViewerContext = menubar.ViewerContext, Selection = selection });
        }
    }
}
