/*
 * Registers a menu entry under Analysis/MachineLearning that opens the AI training guidance
 * dialog. Running the action, or calling the static helper directly, builds the window and its
 * view model, hands the view model a callback that closes that window, and shows the window
 * through the browser window manager.
 */
using AITrainings;
using AITrainings.Properties;
using calnera.browser;

namespace AITrainings.actions
{
    internal class OpenAITrainingsAction : UIContributionInfo
    {
        public OpenAITrainingsAction() : base()
        {
            id = "aitrainings.actions.OpenAITrainingsGuide";
            label = "AI Training Guidance...";
            menubarPath = "Analysis/MachineLearning";
            sortLabel = "3";
            image = new BrowserControls.MultiresolutionImage(Properties.Resources.deep_learning_icon_16, Properties.Resources.deep_learning_icon_32);
        }

        public override void Run(ViewerContext viewerContext, object userData)
        {
            ShowAITrainingWindow(viewerContext);
        }

        public static void ShowAITrainingWindow(ViewerContext viewerContext)
        {
            AITrainingWindow window = new();
            // The close lambda captures the window created just above, so the view model can close
            // its own dialog without holding a window reference.
            AITrainingViewModel vm = new()
            {
                ViewerContext = viewerContext,
                CloseWindow = () => window.Close(),
                SourceID = "AITrainingWindow"
            };
            window.DataContext = vm;
            calnera.BrowserUI.WindowManager.ShowDialog(window);
        }
    }
}
