/*
 * Forwards to the action registered under the analysis UI id, passing the viewer context and user
 * data unchanged. If no such action is registered, it shows a message and does nothing else.
 */
using System.Windows.Forms;
using calnera.browser;

namespace calnera.objectstoreui.actions
{
    internal class GroupByFeatureAction : UIContributionInfo
    {
        public GroupByFeatureAction()
        {
            id = "objectstoreui.actions.GroupByFeature";
            label = "Group by feature...";
            sortLabel = "22";
        }

        public override void Run(ViewerContext viewerContext, object userData)
        {
            var action = BrowserUI.ActionManager.getAction("analysisuics.actions.GroupByFeature");

            if (action == null)
            {
                MessageBox.Show("This operation does not work. Most likely the AnalysisOperationsUICS module is not available.");
                return;
            }

            // The forwarded action receives the original arguments, so it sees the same selection
            // this menu entry was invoked with.
            action.Run(viewerContext, userData);
        }
    }
}
