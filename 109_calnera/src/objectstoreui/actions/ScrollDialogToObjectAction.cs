/*
 * Scrolls the open objects dialog to one object whose id arrives as userData; if the dialog is not
 * open nothing happens.
 */
using calnera.browser;
using System.Windows.Forms;

namespace calnera.objectstoreui.actions
{
    class ScrollDialogToObjectAction : UIContributionInfo
    {
        public ScrollDialogToObjectAction()
        {
            id = "objectstoreui.actions.ScrollDialogToObject";
            label = "Scroll to objects";
        }

        public override void Run(ViewerContext viewerContext, object userData)
        {
            if (viewerContext == null)
            {
                return;
            }
            // Only a boxed long matches here; a boxed int id fails the test and is ignored.
            if (userData is long)
            {
                var id = (long)userData;
                var diag = dialog.ObjectStoreDialog.FindInstance();
                if (diag != null)
                {
                    diag.Actions1.GoToObject(id);
                }
            }
        }
    }
}
