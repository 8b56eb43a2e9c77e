/*
 * Copies the rendered scene to the clipboard as an image for scripting callers, after waiting for
 * object jobs and data loading so the capture reflects finished content.
 */
using calnera.browser;
using calnera.eveviewer.viewer;
using System.Windows.Forms;

namespace calnera.eveviewer.actions
{
    class ScreenshotScriptingAction : UIContributionInfo
    {
        #region public properties

        /// <summary>
        /// Returns the same string as the id set in the constructor, so callers can name the action
        /// without an instance.
        /// </summary>
        public static string Id
        {
            get { return "basemodule.copyscreenshot.scripting"; }
        }

        #endregion

        #region Constructors

        public ScreenshotScriptingAction()
        {
            id = "basemodule.copyscreenshot.scripting";
            label = "Copy Viewer Content for Scripting";
        }
        #endregion

        #region Execution

        public override void Run(ViewerContext context, object userData)
        {
            if (context == null) return;
            Viewer viewer = BrowserUI.ViewerManager.getViewer(context);
            if (viewer == null) return;
            EveViewer control = viewer.getViewerControl() as EveViewer;

            if (control != null)
            {
                WaitFor.ObjectJobs(control.ViewModel);
                WaitFor.DataLoading(control.ViewModel);
                var sceneBitmap = control.ViewModel.Controller.GetSceneBitmap(false);
                var image = Utilities.SceneBufferToBitmap(sceneBitmap.SceneBuffer);
                if (image != null)
                {
                    // Clipboard failures are swallowed, so a failed copy reports nothing.
                    try
                    {
                        Clipboard.Clear();
                        Clipboard.SetImage(image);
                    }
                    catch { }
                }
            }
        }

        #endregion
    }
}
