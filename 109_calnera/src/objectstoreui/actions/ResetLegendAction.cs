/*
 * Offers a View, Options command that switches the viewer back to the track legend. Its enabler
 * disables the command when no document and image are loaded or when the track legend is already
 * active. Both classes read the document and scope the same way, and isActive always reports
 * false.
 */
using calnera.browser;
using static calnera.BrowserUI;

namespace calnera.objectstoreui.actions
{
    public class ResetLegendAction : UIContributionInfo
    {
        public ResetLegendAction() : base()
        {
            this.id = "objectstoreui.actions.ResetLegend";
            this.label = "Restore Time Legend";
            this.menubarPath = calnera.browser.menus.MenuEntryIds.Combine("View", "Options");
        }

        public override void Run(ViewerContext viewerContext, object data)
        {
            var svm = viewerContext?.getStackViewModel();
            var document = svm?.getDocument();
            if (document == null)
            {
                return;
            }
            var scope = svm.getScope();
            if (scope == null)
            {
                return;
            }

            BrowserUI.LegendsManager.ActivateLegend(viewerContext, BrowserUI.LegendsManager.TrackLegend);
        }
    }

    public class ResetLegendActionEnabler : UIContributionEnabler
    {
        public override bool isActive(ViewerContext viewerContext)
        {
            return false;
        }

        public override bool isEnabled(ViewerContext viewerContext)
        {
            var svm = viewerContext?.getStackViewModel();
            var document = svm?.getDocument();
            if (document == null)
            {
                return false;
            }
            var scope = svm.getScope();
            if (scope == null)
            {
                return false;
            }

            // This is a reference comparison: the command is enabled only while a different legend
            // object is active.
            return !ReferenceEquals(BrowserUI.LegendsManager.GetActiveLegend(viewerContext), BrowserUI.LegendsManager.TrackLegend);
        }
    }
}
