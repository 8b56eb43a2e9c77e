/*
 * Edits the bounds of one region object. Run reads the first selected object from the object
 * store. It stops with a message unless that object is a RegionObject with bounds. It shows
 * EditRegionBoundsDialog initialised with the scope image and the old bounds. On OK, it executes
 * an EditRegionCommand with the new bounds against the same store.
 */
using System.Windows.Forms;
using calnera.browser;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstoreui.dialog;

namespace calnera.objectstoreui.actions
{
    internal class EditRegionAction : UIContributionInfo
    {
        public EditRegionAction()
        {
            id = "objectstoreui.EditRegion";
            label = "Edit Region...";
            sortLabel = "22";
            menubarPath = calnera.browser.menus.MenuEntryIds.Combine("Objects", "Edit");
        }

        public override void Run(ViewerContext viewerContext, object userData)
        {
            var track = viewerContext?.getStackViewModel();
            if (track == null)
            {
                return;
            }
            var selection = viewerContext.GetSelection(userData);
            if (selection == null || selection.Length == 0)
            {
                return;
            }
            // Only the first selected id is edited. Any further selected objects are ignored.
            var objectId = selection[0];
            var document = track.getDocument();
            ObjectBounds oldBounds;
            // The store commands are disposed right after reading the bounds, so they are not held
            // open while the modal dialog is shown.
            using (var objectStore = DocumentObjectStore.GetStore(document, track.ObjectSettings.UseAnalysis).CreateCommands())
            {
                // Objects that are not RegionObjects become null here and end up in the message
                // branch below.
                var storageObject = objectStore.GetObject(objectId) as RegionObject;
                oldBounds = storageObject?.Bounds;
            }

            if (oldBounds == null)
            {
                MessageBox.Show("You need to select a single Region Object.", "Edit Region Object");
                return;
            }

            var dlg = new EditRegionBoundsDialog();
            dlg.Init(track.getScope(), oldBounds);
            // Any result other than OK abandons the edit without running a command.
            if (BrowserUI.WindowManager.showDialog(dlg) != DialogResult.OK)
            {
                return;
            }

            var newBounds = dlg.GetObjectBounds();

            var command = new EditRegionCommand(viewerContext.getDocument(), objectId, newBounds);
            // The command must use the same store setting as the read above, so the edit lands on
            // the object that was read.
            command.UseAnalysisStore = track.ObjectSettings.UseAnalysis;
            Browser.ExecuteCommand(command);
        }
    }
}
