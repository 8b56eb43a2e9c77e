/*
 * Adds an Objects > Manage menu entry that groups the selected objects by a feature. Run takes the
 * selection from the stack view model and asks for settings in a dialog. It then picks store
 * factories by the view's UseAnalysis flag and builds the grouping job. It registers an async
 * command that receives the created group ids when the job finishes, executes the command and
 * schedules the job. Any exception is logged and shown as a generic message box.
 */
using System;
using System.Windows.Forms;
using analysis.operations.ui.grouping;
using calnera.analysisoperations.grouping;
using calnera.browser;
using calnera.browser.jobs;
using calnera.objectstore.features;
using calnera.visionui;
using Microsoft.Extensions.Logging;

namespace calnera.objectstoreui.actions
{
    class GroupByFeatureAction : UIContributionInfo
    {
        public GroupByFeatureAction() : base()
        {
            this.id = "analysisuics.actions.GroupByFeature";
            this.label = "Group by feature...";
            this.sortLabel = "21";
            this.menubarPath = calnera.browser.menus.MenuEntryIds.Combine(new string[] { "Objects", "Manage" });
        }

        public override void Run(ViewerContext viewerContext, object userData)
        {
            try
            {
                var viewModel = viewerContext?.getStackViewModel();
                if (viewModel == null)
                    return;

                var selectedObjectIds = viewModel.getViewSelection().ToArray();
                // Without a view model or a selection the action does nothing, so the dialog never
                // opens for an empty selection.
                if (selectedObjectIds == null || selectedObjectIds.Length == 0)
                    return;

                var groupByFeatureForm = new GroupByFeatureForm
                {
                    ViewerContext = viewerContext
                };
                // Any result other than OK aborts before any store factory, command or job is
                // created.
                var result = groupByFeatureForm.ShowDialog(Form.ActiveForm);
                if (result != DialogResult.OK)
                    return;

                var document = viewModel.getDocument();
                var viewSettings = viewModel.ObjectSettings;
                var settings = groupByFeatureForm.Settings;
                var command = new AsyncGroupByFeatureCommand(document)
                {
                    UseAnalysisStore = viewSettings.UseAnalysis
                };

                // One UseAnalysis flag selects the object store, the feature store and the
                // command's store, so all three refer to the same store.
                var objectStoreFactory = document.GetObjectStoreFactory(viewSettings.UseAnalysis);
                var featureStorageProvider = FeatureRegistry.Instance.StorageProvider;
                var featureStoreFactory = featureStorageProvider.GetFeatureStoreFactory(document, viewSettings.UseAnalysis);

                var scopeId = objectStoreFactory.GetScopeID(viewModel.getScope());

                var groupByFeatureJob = new GroupByFeatureJob(document, scopeId, objectStoreFactory, featureStoreFactory, selectedObjectIds, settings);

                if (groupByFeatureForm.AddActiveFilterTags)
                    groupByFeatureJob.Runner.Tags = viewSettings.Primary?.Tags;

                // The handler is attached before the job is scheduled, and CreatedGroupIds is read
                // only when the job finishes, not when the handler is registered.
                groupByFeatureJob.JobFinished += job => { command.NotifyFinsihed(groupByFeatureJob.Runner.CreatedGroupIds); };

                // execute command
                Browser.ExecuteCommand(command);

                // schedule the job
                Browser.JobManager.schedule(groupByFeatureJob);
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(typeof(GroupByFeatureAction)).Error("Error while executing GroupByFeatureAction.", ex);
                MessageBox.Show("Error. See log file for details.");
            }
        }
    }
}
