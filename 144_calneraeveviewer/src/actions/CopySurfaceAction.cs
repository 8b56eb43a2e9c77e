/*
 * Adds an Objects > Surfaces menu command that copies the single selected surface to the clipboard
 * via Utilities.CopySurfaceToClipboard.
 */
using calnera.browser;
using calnera.eveviewer;
using Browser = calnera.Browser;

namespace calnera.eveviewer.actions
{
    internal class CopySurfaceAction : UIContributionInfo
    {
        public CopySurfaceAction()
        {
            id = "eveviewer.actions.CopySurface";
            label = "Copy Surface to Clipboard";
            sortLabel = "31";

            menubarPath = calnera.browser.menus.MenuEntryIds.Combine("Objects", "Surfaces");
        }

        public override void Run(ViewerContext viewerContext, object userData)
        {
            // A null context ends here. So does any stack view model that is not an
            // EveViewerModel, since the as cast returns null for it.
            var viewModel = viewerContext?.getStackViewModel() as EveViewerModel;
            if (viewModel == null) return;
            long? id = viewModel.getViewSelection().GetSingle();
            if (id.HasValue == false)    return;
            Utilities.CopySurfaceToClipboard(viewModel, id.Value);
        }
    }
}
