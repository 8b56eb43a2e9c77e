/*
 * Offers a viewer action that hides the view panel registered as "machinelearning.viewpanel" when
 * a document is open; with no context or no document it does nothing.
 */
using calnera.browser;
using static calnera.BrowserUI;

namespace calnera.analysis.ui.classifier
{
    internal class CloseMLTrainer : UIContributionInfo
    {
        public CloseMLTrainer()
        {
            id = "analysisImageFilterUi.CloseMLTrainer";
            label = "Closes the Machine Learning Trainer";
        }
        
        public override void Run(ViewerContext context, object userData)
        {
            if (context == null || context.getDocument() == null)
                return;
            calnera.BrowserUI.ViewerManager.HideViewPanel(context, "machinelearning.viewpanel");
        }
    }
}
