/*
 * Opens the objects dialog from the menu or toolbar, reading optional opening settings from
 * userData.
 */
using calnera.browser;
using calnera.browser.commands;
using calnera.objectstoreui.dialog;

namespace calnera.objectstoreui.actions
{
    class ShowDialogAction : UIContributionInfo
    {
        public ShowDialogAction()
        {
            id = "objectstoreui.actions.ShowDialog";
            label = "Objects...";
            menubarPath = calnera.browser.menus.MenuEntryIds.Combine("Objects", "Start");
            toolbarPath = "Actions:Basic";
            image = new BrowserControls.MultiresolutionImage(Resources.objects_icon_svg, Resources.objects_icon_16, Resources.objects_icon_24, Resources.objects_icon_32, Resources.objects_icon_48);
            tooltip = "Objects";
            sortLabel = "B";
        }

        public override void Run(ViewerContext viewerContext, object userData)
        {
            var s = userData as string;
            // The exact string "NoActivate" opens the dialog without activating it and skips the
            // settings; any other string is tried as JSON for DialogOpeningSettings.
            bool noActivate = "NoActivate".Equals(s);

            // If s is serialized json, deserialize it, otherwise return null.
            DialogOpeningSettings doSettings = null;
            if (!noActivate && s != null)
            {
                // A string that is not valid JSON makes the deserializer throw. The exception is
                // swallowed and the dialog opens with null settings, as it does for null userData.
                try
                {
                    doSettings = Newtonsoft.Json.JsonConvert.DeserializeObject<DialogOpeningSettings>(s);
                }
                catch { }
            }
            ObjectStoreDialog.ShowInstance(noActivate, doSettings);
        }
    }
}
