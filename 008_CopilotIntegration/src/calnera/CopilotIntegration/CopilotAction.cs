/*
 * Adds one action, with id copilot.open, to the Help menu and the Copilot:Basic toolbar. Running
 * it opens the single Copilot window, or shows it again, through AProCopilotWindow.ShowInstance.
 */
using calnera.browser;
using BrowserControls;

namespace calnera.CopilotIntegration
{
    internal class CopilotAction : UIContributionInfo
    {
        internal CopilotAction()
        {
            this.id = "copilot.open";
            this.label = "Microscopy Copilot...";
            this.tooltip = "Open the Microscopy Copilot dialog";
            this.toolbarPath = "Copilot:Basic";
            this.menubarPath = "Help";
            this.image = new MultiresolutionImage(calnera.CopilotIntegration.Images.copilot);
        }

        public override void Run(ViewerContext viewerContext, object userData)
        {
            AProCopilotWindow.ShowInstance();
        }
    }
}
