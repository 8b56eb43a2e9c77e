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
using calnera.objectstore.features;
using calnera.visionui;

namespace calnera.objectstoreui.actions
{
    /// <summary>
    /// Add the selected objects to an existing group
    /// </summary>
    class AddToGroupAction : UIContributionInfo
    {
        public AddToGroupAction() {
            id          = "objectstoreui.AddToGroup";
            label       = "Add to Group...";
            sortLabel   = "23";
            menubarPath = MenuEntryIds.Combine("Objects", "Manage");
        }

        override public void Run(ViewerContext viewerContext, object? userData) {
            var model = viewerContext?.getStackViewModel();
            if (model == null) return;
            var document = model.getDocument();
            if (document == null) return;

            var selection = viewerContext!.GetSelection(userData);
            if ( (selection == null) || (selection.Length == 0) ) return;

            GroupReference[] groupReferences;
            // The store is disposed once the group list is read, before the modal dialog opens.
            using (var objectStore = DocumentObjectStore.GetStore(document, model.ObjectSettings.UseAnalysis).CreateStore()) {
                var scopeId = objectStore.GetScopeID(model.getScope());
                var objectFilter = new Selection();
                objectFilter.SetScope(scopeId);
                // Lists only group objects and their core data, which is enough for an id and a
                // name.
                objectFilter.ObjectTypes = new[] { ObjectTypes.Group };   // select only groups
                objectFilter.SetParts(ObjectParts.CORE);                 // select only core data
                groupReferences = ObjectStoreHelper.LoadObjects(objectStore, objectFilter).
                    Select(group => new GroupReference() { Id = group.Id, Name = group.Name }).ToArray();
            }

            if (groupReferences.Length == 0) {
                MessageBox.Show("You need at least one Group.", "Add Objects to Group");
                return;
            }
            var dialog = new AddToGroupDialog(groupReferences);
            if (BrowserUI.WindowManager.showDialog(dialog) != DialogResult.OK)
                return;

            // The dialog enables Finish only once a group is chosen; GetGroupID returns 0 when
            // nothing is selected.
            long groupId = dialog.GetGroupID();

            // add objects to the selected group
            var command = new AddChildrenCommand(viewerContext!.getDocument()!, groupId, selection);
            command.UseAnalysisStore = model.ObjectSettings.UseAnalysis;
            Browser.ExecuteCommand(command);
        }
    }
}
