/*
 * Provides a Ctrl+Shift+Q command that serializes the active EveViewer's storyboard key frames to
 * JSON through CameraInterpolation. It then places the text on the clipboard. A clipboard failure
 * is reported in an error message box titled with the application name.
 */
using com.calnera.cs.utilities;
using calnera.browser;
using calnera.eveviewer.storyboard;
using calnera.eveviewer.viewer;
using System.Windows.Forms;
using System;

namespace calnera.eveviewer.actions
{

    #region Storyboard Quaternion/Interpolation Methods
    internal class CopyStoryboardQuaternionsAction : UIContributionInfo
    {
        public CopyStoryboardQuaternionsAction()
        {
            id = "eveviewer.copyStoryboardQuaternionsAction";
            label = "Copy Storyboard Quaternions";
            ShortcutKeys = System.Windows.Forms.Keys.Q | System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift;
        }

        public override void Run(ViewerContext viewerContext, object userData)
        {
            // Get viewer
            object viewer = BrowserUI.ViewerManager.getViewer(viewerContext)?.getViewerControl();
            EveViewer viewControl = viewer as EveViewer;
            if (viewControl == null) return;

            string text = CameraInterpolation.SaveQuaternionsAsJson(viewControl.Storyboard.KeyFrames);

            // Writing to the clipboard can throw, for instance when another process holds it open.
            // Every exception is caught, so the command ends with the message box instead of
            // propagating the error.
            try
            {
                Clipboard.SetText(text);
            }
            catch (Exception)
            {
                MessageBox.Show("An unknown error occurred trying to write data to the clipboard.", Browser.Product.GetApplicationName(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }
    }
    #endregion
}
