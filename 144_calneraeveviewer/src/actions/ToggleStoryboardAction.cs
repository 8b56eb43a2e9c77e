/*
 * Action bound to Ctrl+Shift+S that flips whether the storyboard panel of an EveViewer is shown.
 * The constructor fills in the contribution's id, labels, menu and toolbar paths and icon, and Run
 * finds the viewer for the given context and negates its StoryboardVisible flag.
 */
using System.Drawing;
using calnera.browser;
using calnera.eveviewer.Properties;
using calnera.eveviewer.viewer;

namespace calnera.eveviewer.actions
{
	class ToggleStoryboardAction : UIContributionInfo
	{
		public ToggleStoryboardAction() {
			id = "eveviewer.togglestoryboard";
			label = "Toggle Storyboard";
			sortLabel = "ToggleStoryboard";
			ShortcutKeys = System.Windows.Forms.Keys.Shift | System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S;
			menubarPath = Resources.storyboard_panel_menu_path;
			toolbarPath = Resources.storyboard_panel_toolbar_path;
			// The icon pairs an SVG resource with raster images at four sizes: 16, 24, 32 and 48.
			image = new BrowserControls.MultiresolutionImage(Resources.storyboard_icon_svg, new Image[]
			{
				Resources.storyboard_icon_16,
				Resources.storyboard_icon_24,
				Resources.storyboard_icon_32,
				Resources.storyboard_icon_48
			});
		}

		public override void Run(ViewerContext viewerContext, object userData) {
			// Both a missing viewer and a viewer control of another type end as null here, so in
			// either case the action does nothing.
			var viewer = BrowserUI.ViewerManager.getViewer(viewerContext)?.getViewerControl() as EveViewer;
			if (viewer == null) return;
			viewer.StoryboardVisible = !viewer.StoryboardVisible;
		}
	}
}
