/*
 * Menu action under Objects > Surfaces that loads a surface from the clipboard into the current
 * view, and does nothing unless the view model is an EveViewerModel.
 */
using calnera.browser;
using calnera.browser.menus;
using calnera.eveviewer;

namespace calnera.eveviewer.actions
{
    class PasteSurfaceAction : UIContributionInfo
    {
        public PasteSurfaceAction()
        {
            id = "eveviewer.actions.PasteSurface";
            label = "Paste Surface from Clipboard";
						sortLabel = "32";

            menubarPath = MenuEntryIds.Combine("Objects", "Surfaces");
        }

        public override void Run(ViewerContext viewerContext, object userData)
        {
			EveViewerModel viewModel = viewerContext.getStackViewModel() as EveViewerModel;
			if (viewModel == null) return;

			Utilities.LoadSurfaceFromClipboard(viewModel);
		}
    }
}
