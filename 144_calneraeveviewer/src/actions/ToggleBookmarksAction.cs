/*
 * Action bound to Ctrl+Shift+B that flips whether the bookmarks panel of an EveViewer is shown.
 * The constructor fills in the contribution's id, labels, menu and toolbar paths and icon, and Run
 * finds the viewer for the given context and negates its BookmarksVisible flag.
 */
using System.Drawing;
using calnera.browser;
using calnera.eveviewer.Properties;
using calnera.eveviewer.viewer;

namespace calnera.eveviewer.actions
{
	class ToggleBookmarksAction : UIContributionInfo
	{
		public ToggleBookmarksAction() {
			id = "eveviewer.togglebookmarks";
			sortLabel = "ToggleBookmarks";
			label = "Toggle Bookmarks";
			ShortcutKeys = System.Windows.Forms.Keys.Shift | System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.B;
			menubarPath = Resources.bookmark_panel_menu_path;
			toolbarPath = Resources.bookmark_panel_toolbar_path;
			// The icon pairs an SVG resource with raster images at four sizes: 16, 24, 32 and 48.
			image = new BrowserControls.MultiresolutionImage(Resources.bookmarks_icon_svg, new Image[]
			{
				Resources.bookmarks_icon_16,
				Resources.bookmarks_icon_24,
				Resources.bookmarks_icon_32,
				Resources.bookmarks_icon_48
			});
		}

		public override void Run(ViewerContext viewerContext, object userData) {
			// Both a missing viewer and a viewer control of another type end as null here, so in
			// either case the action does nothing.
			var viewer = BrowserUI.ViewerManager.getViewer(viewerContext)?.getViewerControl() as EveViewer;
			if (viewer == null) return;
			viewer.BookmarksVisible = !viewer.BookmarksVisible;
		}
	}
}
