/*
 * Registers a Rename Objects entry under Objects, Edit. When run, it resolves the object ids
 * through GetSelection(userData) and passes them with the viewer context to InternalRun.
 */
using calnera.browser;
using calnera.browser.commands;
using calnera.objectstore.commands;
using System.Windows.Forms;

namespace calnera.objectstoreui.actions
{
    partial class RenameObjectsAction : UIContributionInfo
    {
        public RenameObjectsAction()
        {
            id = "objectstoreui.actions.RenameObjects";
            label = "Rename Objects...";
            sortLabel = "11";
            menubarPath = calnera.browser.menus.MenuEntryIds.Combine("Objects", "Edit");
        }

        public override void Run(ViewerContext viewerContext, object userData)
        {
            // Without a view model there is no viewer to act on, so nothing happens.
            if (viewerContext?.getViewModel() == null)
            {
                return;
            }
            var selection = viewerContext.GetSelection(userData);
            InternalRun(viewerContext, selection);
        }
    }    
}
