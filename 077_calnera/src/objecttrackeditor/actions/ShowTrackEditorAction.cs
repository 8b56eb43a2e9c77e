/*
 * Registers a Track Editor action under the Objects/Start menu path and the basic actions toolbar,
 * with its icon supplied at several resolutions. Running the action logs module use and shows the
 * editor dialog.
 */
using calnera.browser;
using calnera.objecttrackeditor.dialog;
using calnera.objecttrackeditor.Properties;
using led = BrowserControls;
using Vision.ProductUsage;

namespace calnera.objecttrackeditor.actions {
    internal class ShowTrackEditorAction : UIContributionInfo {
        public ShowTrackEditorAction() {
            id = "objecttrackeditor.actions.ShowTrackEditor";
            menubarPath = browser.menus.MenuEntryIds.Combine("Objects", "Start");
            toolbarPath = "Actions:Basic";
            label = "Track Editor...";
            tooltip = "Track Editor";
            image = new led.MultiresolutionImage(Resources.trackeditor_icon_svg,
                Resources.trackeditor_icon_16,
                Resources.trackeditor_icon_24,
                Resources.trackeditor_icon_32,
                Resources.trackeditor_icon_48);
            sortLabel = "C";
        }

        public override void Run(ViewerContext viewerContext, object userData) {
            ProductUsage.LogUseModule("tracking", "action");

            // The dialog opens without activation only when userData is the string "NoActivate";
            // any other value, null included, passes false.
            ObjectTrackEditorDialog.ShowInstance("NoActivate".Equals(userData));
        }
    }
}
