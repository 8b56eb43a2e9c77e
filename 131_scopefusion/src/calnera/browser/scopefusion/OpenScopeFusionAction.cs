/*
 * Adds a "Volume Fusion..." entry under Data/Transform that opens the fusion dialog for the
 * current viewer, but only after checking that an image set is loaded and the document is not in
 * the middle of a change.
 */
using calnera.browser.columncontrol;
using BrowserControls;
using System.Windows.Forms;
using MessageBox = System.Windows.Forms.MessageBox;
using calnera.browser.scopefusion.Properties;
using Vision.ProductUsage;

namespace calnera.browser.scopefusion
{
    class OpenScopeFusionAction : UIContributionInfo
    {
        public OpenScopeFusionAction()
        {
            id = "calnera.vision.volumefusion.OpenVolumeFusionAction";
            label = "Volume Fusion...";
            menubarPath = "Data/Transform";
            image = Resources.fusion;
        }

        public override void Run(ViewerContext viewerContext, object userData)
        {
            // The chain is checked left to right, so a missing context, document, stack view model
            // or scope all end in the same error.
            if (viewerContext == null || !viewerContext.hasDocument() || viewerContext.getStackViewModel() == null || viewerContext.getStackViewModel().getScope() == null)
            {
                MessageBox.Show("Current image set is missing!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (viewerContext.getDocument().getCommandStack().isLocked())
            {
                MessageBox.Show("The document is currently being modified. " +
                    "Please wait for the modification to be completed before opening the Volume Fusion.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // Usage is logged only after both checks pass, just before the dialog is shown.
            ProductUsage.LogUseModule("volume_fusion", "action");
            ScopeFusionDialog.ShowInstance(viewerContext, userData);
        }
    }
}
