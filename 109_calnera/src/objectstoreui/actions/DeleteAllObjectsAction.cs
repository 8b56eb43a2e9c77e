/*
 * Lists every scope descriptor of the document in a dialog as checkable image sets. After the user
 * confirms, it schedules a DeleteAllObjectsJob for the ids of the checked sets.
 */
using System.Linq;
using calnera.browser;
using calnera.browser.jobs;
using calnera.browser.labelprovider;
using calnera.browser.menus;
using calnera.objectstore.commands.jobs;
using calnera.objectstoreui.ui;

namespace calnera.objectstoreui.actions
{
    public class DeleteAllObjectsAction : UIContributionInfo
    {
        public DeleteAllObjectsAction()
        {
            id = "analysisuics.actions.DeleteAllObjects";  //yes, somewhat misleading...
            label = "Delete All Objects...";
            sortLabel = "14";
            menubarPath = MenuEntryIds.Combine("Objects", "Edit");
        }

        public override void Run(ViewerContext viewerContext, object userData)
        {
            Document doc = viewerContext.getDocument();
            calnera.browser.labelprovider.ScopeDescriptor[] scopeDescriptors = ScopeLabelProvider.GetAllScopeDescriptors(doc, true);
            DeleteAllObjectsViewModel vm = new()
            {
                ImageSets = scopeDescriptors.Select(sd => new ImageSetItem
                {
                    Id = sd.ScopeId,
                    Name = sd.ScopeName
                }).ToList()
            };
            DeleteAllObjectsDialog d = new() { DataContext = vm };

            // ShowDialog returns a nullable bool. Only an explicit true proceeds, and false or
            // null cancels without scheduling anything.
            if (BrowserUI.WindowManager.ShowDialog(d) == true)
            {
                // Only checked entries are collected. If none are checked, the job is still
                // scheduled with an empty id array.
                string[] objectScopeIds = vm.ImageSets.Where(x => x.IsChecked).Select(x => x.Id).ToArray();
                DeleteAllObjectsJob job = new(doc, objectScopeIds);
                // The deletion runs as a job through the job manager with the IMMEDIATE flag, not
                // synchronously inside this method.
                Browser.JobManager.schedule(job, JobSchedulingFlags.IMMEDIATE);
            }
            return;
        }
    }
}
