using System.Linq;

using System.Windows.Forms;

using Microsoft.Extensions.Logging;

using calnera.browser;
using calnera.browser.commands;
using calnera.browser.jobs;
using calnera.browser.menus;

using calnera.ImageAbstraction;

using calnera.visionui;
using calnera.visionui.util;

using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.commands.jobs;


namespace calnera.objectstoreui.actions
{
    class AddObjectTagAction : UIContributionInfo
    {
        public AddObjectTagAction() {
            id          = "objectstoreui.AddObjectTag";
            label       = "Add Tags...";
            sortLabel   = "11";
            menubarPath = MenuEntryIds.Combine("Objects", "Manage");
        }

        override public void Run(ViewerContext viewerContext, object? userData) {
            var model = viewerContext?.getStackViewModel();
            if (model == null) return;

            var selection = viewerContext!.GetSelection(userData);
            if ( (selection == null) || (selection.Length == 0) ) return;

            var dialog = new AddObjectTagDialog(viewerContext);
            if (BrowserUI.WindowManager.showDialog(dialog) != DialogResult.OK)
                return;

            var tags = dialog.GetTags();
            // A tag text made only of commas or spaces gives no tags, and nothing is scheduled.
            if (tags.Length == 0)
                return;

            var addTagsJob = new AddTagsToObjectsJob(viewerContext.getDocument()!, model.ObjectSettings.UseAnalysis, tags.ToList(), selection);
            // Tags are added through a background job, not a command.
            Browser.JobManager.schedule(addTagsJob, JobSchedulingFlags.MAIN_QUEUE);          // on the right main job queue
        }
    }

    class RemoveObjectTagAction : UIContributionInfo
    {
        public RemoveObjectTagAction() {
            id          = "objectstoreui.RemoveObjectTag";
            label       = "Remove Tags...";
            sortLabel   = "12";
            menubarPath = MenuEntryIds.Combine("Objects", "Manage");
        }

        override public void Run(ViewerContext viewerContext, object? userData) {
            var model = viewerContext?.getStackViewModel();
            if (model == null) return;

            var selection = viewerContext!.GetSelection(userData);
            if ( (selection == null) || (selection.Length == 0) ) return;

            var dialog = new calnera.objectstoreui.dialog.RemoveTagsDialog(viewerContext, selection);
            if (BrowserUI.WindowManager.showDialog(dialog) != DialogResult.OK)
                return;

            var tags = dialog.GetSelectedTags();
            // Nothing checked: nothing is scheduled.
            if (tags.Length == 0)
                return;

            var removeTagsJob = new RemoveTagsFromObjectsJob(viewerContext.getDocument()!, model.ObjectSettings.UseAnalysis, tags, selection);
            Browser.JobManager.schedule(removeTagsJob, JobSchedulingFlags.MAIN_QUEUE);
        }
    }
}
