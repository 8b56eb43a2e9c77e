/*
 * Adds an Analysis menu entry that opens the AI model store window. If an AiStore instance already
 * exists, the action brings it to the front instead of opening a second window.
 */
using System.Drawing;
using System.Windows.Forms;
using BrowserControls;
using calnera.analysisui.dialogs;
using calnera.browser;

namespace calnera.analysisui.actions
{
    class OpenDockerManagerAction : UIContributionInfo
    {
        public OpenDockerManagerAction()
        {
            id = "analysisui.OpenDockerManager";
            label = "calnera Cloud AI Model Store...";
            menubarPath = "Analysis";
            image = (MultiresolutionImage)(Image)Resources.OperationPartResources.calnera_cloud_16;
        }
        
        public override void Run(ViewerContext viewerContext, object userData)
        {
            // Check if dialog is already open
            if (AiStore.Instance != null)
            {
                AiStore.Instance.Activate(); // Activate it instead of opening a new one
                return;
            }
            // Each new window gets its own controller, and the controller's StoreModel becomes the
            // window's data context.
            var dialog = new AiStore();
            var controller = new AiStoreController();
            dialog.DataContext = controller.StoreModel;
            // Disposing the controller when the window closes ties the controller's lifetime to
            // that window.
            dialog.Closed += (obj, args) =>
            {
                controller.Dispose();
            };
            BrowserUI.WindowManager.OpenWindow(dialog);
        }
    }
}
