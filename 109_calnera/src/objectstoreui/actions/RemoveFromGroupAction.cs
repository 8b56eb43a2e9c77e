using System.Linq;

using System.Windows.Forms;

using Microsoft.Extensions.Logging;

using calnera.browser;
using calnera.browser.commands;
using calnera.browser.menus;

using calnera.ImageAbstraction;

using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.commands.jobs;
using calnera.visionui;

namespace calnera.objectstoreui.actions
{
    /// <summary>
    /// Remove the selected objects from one of their groups
    /// </summary>
    class RemoveFromGroupAction : UIContributionInfo
    {
        public RemoveFromGroupAction() {
            id          = "objectstoreui.RemoveFromGroup";
            label       = "Remove from Group...";
            sortLabel   = "24";
            menubarPath = MenuEntryIds.Combine("Objects", "Manage");
        }

        override public void Run(ViewerContext viewerContext, object? userData) {
            var model = viewerContext?.getStackViewModel();
            if (model == null) return;
            var document = model.getDocument();
            if (document == null) return;

            var selection = viewerContext!.GetSelection(userData);
            if ( (selection == null) || (selection.Length == 0) ) return;

            // find group parents
            var factory = DocumentObjectStore.GetStore(document, model.ObjectSettings.UseAnalysis);
            var currentScopeId = model.getScope().NumericId;
            GroupReference[] groupReferences;

            using(var objCmds = factory.CreateCommands()) {
                // Only groups that hold at least one selected object are offered. Objects outside
                // the chosen group are still passed along in the selection.
                var parentIds = objCmds.GetGroupParentIds(selection);
                groupReferences = objCmds.SelectName(parentIds, (long id, string name) => new GroupReference() { Id = id, Name = name }).ToArray();
            }

            if (groupReferences.Length == 0) {
                MessageBox.Show("None of the selected Objects is part of a Group.", "Remove Objects from Group");
                return;
            }
            var dialog = new RemoveFromGroupDialog(groupReferences);
            if (BrowserUI.WindowManager.showDialog(dialog) != DialogResult.OK)
                return;

            long groupId = dialog.GetGroupID();

            // remove objects from the selected group
            var command = new RemoveChildrenCommand(viewerContext!.getDocument()!, groupId, selection);
            // Must use the same store as the parent lookup above.
            command.UseAnalysisStore = model.ObjectSettings.UseAnalysis;
            Browser.ExecuteCommand(command);
        }
    }
}
