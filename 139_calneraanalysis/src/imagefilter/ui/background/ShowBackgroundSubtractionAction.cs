/*
 * Adds a Data/Transform menu entry that opens the background correction dialog for the current
 * image set and, once the user confirms with OK, runs the resulting settings as a
 * BackgroundCorrectionCommand.
 */
using System.Windows.Forms;
using static calnera.BrowserUI;
using calnera.browser;
using calnera.browser.commands;
// using calnera.Common.ViewBase; (no such namespace; nothing of it is used here)
using calnera.ImageAbstraction;
using calnera.browser.labelprovider;
using calnera.units;
using calnera.processing.settings;
// using calnera.browser.desktop; (no such namespace; nothing of it is used here)
using calnera.analysis.binaryImageToImage.operations;

namespace calnera.analysis.imagefilter.ui.background
{
	internal class ShowBackgroundSubtractionAction : UIContributionInfo
	{
		public ShowBackgroundSubtractionAction()
		{
			id = "AnalysisImageFilterUI.ShowBackgroundCorrection";
            label = "Background Correction...";
            menubarPath = "Data/Transform";
		}

        public override void Run(ViewerContext viewerContext, object userData)
        {
            // Each getter in the chain is checked in turn, so a missing document, view model or
            // scope shows an error instead of opening a dialog with nothing to work on.
            if (viewerContext == null || !viewerContext.hasDocument() || viewerContext.getStackViewModel() == null || viewerContext.getStackViewModel().getScope() == null)
            {
                MessageBox.Show("Current image set is missing!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // A locked command stack means another change is still being applied; the dialog is
            // refused rather than built on a document that is still changing.
            if(viewerContext.getDocument().getCommandStack().isLocked())
            {
                MessageBox.Show("The document is currently being modified. " +
                                "Please wait for the modification to be completed before opening the Background Correction.",
                                "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            var channels = viewerContext.getStackViewModel().getVisibleChannels();
            var document = viewerContext.getDocument();
            var scope = viewerContext.getStackViewModel().getScope();

            // The model takes only the visible channels and outlives the dialog, which the using
            // block disposes before the settings are read from the model.
            var model = new BackgroundSubtractionModel(document, scope, channels);

            using (var req = new BackgroundSubtractionDialog(model))
                if (BrowserUI.WindowManager.showDialog(req) != DialogResult.OK) return;

            // A null result from CreateDialogSettings means nothing is executed, even after OK.
            var settings = model.CreateDialogSettings();
            if (settings != null)
            {
                var cmd = new BackgroundCorrectionCommand(settings);
                Browser.ExecuteCommand(cmd);
            }
        }
    }
}
