/*
 * Data/Tools menu action that opens the edit structure window as a modal dialog, handing it the
 * viewer context before the window is shown.
 */
using calnera.browser;
using static calnera.BrowserUI;
using metadataviewer.dialogs;

namespace metadataviewer.actions
{
    class ShowEditStructureDialogAction : UIContributionInfo
    {
        public ShowEditStructureDialogAction()
        {
            id = "infoview.dialogs.editstructure";
            label = "Edit Structure...";
            menubarPath = "Data/Tools";
        }

        public override void Run(ViewerContext viewerContext, object userData)
        {
            var wnd = new EditStructureDialog();
            // The context is passed in before ShowDialog, which blocks until the window closes.
            wnd.SetViewerContext(viewerContext);
            WindowManager.ShowDialog(wnd);
        }
    }
}
