/*
 * Groups the selected objects into a new group. Run resolves the selection and stops if it is
 * empty. InternalRun checks the view, document and scope. It asks GroupObjectsDialog for a name
 * and tag options, then executes a CreateGroupCommand on the scope id taken from the store the
 * view uses.
 */
using System.Windows.Forms;
using calnera.browser;
using calnera.browser.commands;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.features;

namespace calnera.objectstoreui.actions
{
    internal class GroupObjectsAction : UIContributionInfo
    {
        public GroupObjectsAction()
        {
            id = "objectstoreui.actions.GroupObjects";
            label = "Group Objects...";
            sortLabel = "21";
            menubarPath = calnera.browser.menus.MenuEntryIds.Combine("Objects", "Manage");
        }

        public override void Run(ViewerContext viewerContext, object userData)
        {
            var selection = viewerContext.GetSelection(userData);
            if (selection == null || selection.Length == 0)
            {
                return;
            }
            InternalRun(viewerContext, selection);
        }

        static bool InternalRun(ViewerContext viewerContext, long[] objectIds)
        {
            var track = viewerContext?.getStackViewModel();
            if (track == null)
            {
                return false;
            }
            var document = track.getDocument();
            if (document == null)
            {
                return false;
            }
            var image = track.getScope();
            if (image == null)
            {
                return false;
            }
            if (objectIds == null || objectIds.Length == 0)
            {
                // Run already stops on an empty selection, so this branch returns true only when
                // InternalRun is called with no ids some other way.
                return true;
            }
            var viewState = track.ObjectSettings;
            // Primary may be unset, in which case there are no tags.
            var tags = viewState.Primary?.Tags;
            // Both flags come from the same check: when the primary filter has tags, the option is
            // offered and turned on by default.
            GroupObjectsDialog dialog = new()
            {
                HasActiveTags = tags != null && tags.Length > 0,
                AddActiveTags = (tags != null && tags.Length > 0)
            };
            var result = BrowserUI.WindowManager.showDialog(dialog);
            if (result == DialogResult.OK)
            {
                bool useAnalysis = viewState.UseAnalysis;
                ScopeID scopeId = document.GetObjectStoreFactory(useAnalysis).GetScopeID(image);
                CreateGroupCommand command = new(document, scopeId, objectIds);
                command.GroupName = dialog.ObjectName;
                command.UseAnalysisStore = useAnalysis;
                if (dialog.AddActiveTags)
                {
                    // The primary filter's tags are attached only if the user kept the option
                    // checked. Otherwise FilterTags is left unset.
                    command.FilterTags = tags;
                }
                command.AddChildTags = dialog.AddChildTags;
                return Browser.ExecuteCommand(command);
            }
            // Cancelling the dialog returns false without creating a group.
            return false;
        }
    }
}
