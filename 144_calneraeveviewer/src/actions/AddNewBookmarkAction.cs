/*
 * Adds a command, with shortcut Ctrl+Shift+D, that asks the active EveViewer's bookmark panel to
 * add a new bookmark. It only acts when the context resolves to an EveViewer whose view model has
 * a scope.
 */
using calnera.browser;
using calnera.eveviewer;
using calnera.eveviewer.viewer;
using calnera.eveviewer.bookmarks;
using calnera.objectstore;
using calnera.visionui.control.CompositRenderElements;
using System.Windows.Forms;
using calnera.eve;

namespace calnera.eveviewer.actions
{
    internal class AddNewBookmarkAction : UIContributionInfo
    {
        public AddNewBookmarkAction()
        {
            id = "eveviewer.createbookmark";
            sortLabel = "CreateBookmark";
            label = "Create New Boomark";
            ShortcutKeys = Keys.D | Keys.Control | Keys.Shift;
        }

        public override void Run(ViewerContext viewerContext, object userData)
        {
            // Get viewer
            object viewer = BrowserUI.ViewerManager.getViewer(viewerContext)?.getViewerControl();
            EveViewer viewControl = viewer as EveViewer;
            // If no viewer exists, the null-conditional lookup leaves viewer null. The as cast
            // gives null for any other viewer type. Both cases end here, as does a missing scope.
            if (viewControl == null || viewControl.ViewModel.getScope() == null)
                return;

            viewControl.BookmarkPanel.AddNewBookmark();
        }
    }
}
