/*
 * Runs an advanced modification on the selected objects of the current scope and then selects the
 * objects it produced. Run takes the document, scope image, object settings and selection from the
 * viewer's stack model and hands them to InternalRun. InternalRun analyzes the selection, shows
 * the modification dialog, turns the dialog's view model into settings for an
 * AdvancedObjectModificationJob and schedules that job. The ids the job created come back to Run,
 * which makes them the view selection. A null result at any stage leaves the selection as it was.
 */
using System.Linq;
using System.Windows.Forms;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.commands.convert;
using calnera.objectstore.commands.jobs;
using calnera.objectstore.features;
using calnera.objectstore.regionmask;
using calnera.objectstoreui.ui;
using calnera.visionui;
using static calnera.BrowserUI;
using calnera.browser;
using calnera.browser.jobs;
using calnera.browser.menus;

namespace calnera.objectstoreui.actions
{
    ///<summary>Action that performs advance modifications on selected objects.</summary>
    class AdvancedObjectModificationAction : UIContributionInfo
    {
        //################################################

        /// <remarks/>
        public AdvancedObjectModificationAction()
        {
            id = "objectstoreui.actions.AdvanecObjectModification";
            label = "Advanced Object Modification...";
            sortLabel = "16";
            menubarPath =
                MenuEntryIds.Combine(new[] { "Objects", "Create" });
            tooltip = "Provides advanced modifications for the selected set of objects.";
        }

        //################################################
        //

        public override void Run(ViewerContext viewerContext, object userData)
        {
            // A missing viewer context or stack model ends the action silently, and so does a
            // missing document or scope on the following lines.
            var stackModel = viewerContext?.getStackViewModel();
            if (stackModel == null)
                return;

            var document = stackModel.getDocument();
            var image = stackModel.getScope();
            if (document == null || image == null) 
                return;

            ObjectViewSettings settings = stackModel.ObjectSettings;

            long[] objectIds = viewerContext.GetSelection(userData);

            // InternalRun returns null on missing input, on cancel or when no segment qualifies,
            // so only a finished job changes the selection.
            long[] resultIds = InternalRun(document, image, objectIds, settings); 
            if (resultIds != null)
            {
                stackModel.getViewSelection().SetRange(resultIds);
            }
        }
        //################################################

        /// <remarks>
        /// Internal method that can be used to run this tool. This method shows
        /// the dialog to prompt for more information.
        /// </remarks>
        public static long[] InternalRun(Document document, IImage5D image, long[] objectIds,
            ObjectViewSettings settings)
        {
            if (document == null || image == null) return null;
            if (objectIds == null || objectIds.Length == 0) return null;

            var analyzer = new ObjectModificationAnalyzer(1);

            // The analyzer reads the selected objects from the store that UseAnalysis picks. The
            // rest of this method relies only on its ValidObjectCount and ObjectsByFrame.
            analyzer.Analyze(document, settings.UseAnalysis, objectIds, new NullProgressMonitor());
            if (analyzer.ValidObjectCount == 0)
            {
                MessageBox.Show("You need to select at least one Segment.", "Advanced Object Modification");
                return null;
            }

            // Ensure that the selected list model is filtered to remove objects that weren't selected because of sizes
            objectIds = analyzer.ObjectsByFrame.SelectMany(entry => entry.Value).Select(obj => obj.Id).ToArray();
            // The view model comes from the dialog's DataContext and has to be initialized from
            // the analyzer before the dialog is shown.
            var dialog = new AdvancedModificationDialog();
            var model = (AdvancedModificationViewModel) dialog.DataContext;
            model.Initialize(analyzer);

            bool? dlgResult = BrowserUI.WindowManager.ShowDialog(dialog);
            // ShowDialog returns a nullable bool, so both false and null count as a cancel.
            if (dlgResult != true)
                return null;

            // One pixel count sets the steps on all three axes. The inclusion filter name picks
            // which bound is set. With "<=" and a size of 500, MaximumInclusionSize is 500 and
            // MinimumInclusionSize is null. ">=" does the reverse, and any other name leaves both
            // null.
            var settings1 = new AdvancedObjectModificationSettings
                {
                    Modification = model.SelectedModification.Value,
                    StepsX = model.PixelsAsInt,
                    StepsY = model.PixelsAsInt,
                    StepsZ = model.PixelsAsInt,
                    Shape = model.Shape,
                    MaximumInclusionSize = (model.SelectedInclusionFilter.Name == "<=") ? model.InclusionSizeAsLong : (long?)null,
                    MinimumInclusionSize = (model.SelectedInclusionFilter.Name == ">=") ? model.InclusionSizeAsLong : (long?)null,
                    SkeletonType = model.Skeleton,
                    PerformPlaneWise = model.PerformPlaneWise
                };
            AdvancedObjectModificationSettings modificationSettings = settings1;

            // The modifier works on the same store the analysis read, and its scope id is resolved
            // for the scope image through the document's factory. The job also gets the filtered
            // ids and whether the originals are removed.
            var job = new AdvancedObjectModificationJob(
                new AdvancedObjectModifier {
                    ModificationSettings = modificationSettings,
                    CreateGroups = model.CreateGroups,
                    MergeOverlappingObjects = model.MergeOverlappingObjects,
                    Document = document,
                    ScopeId = document.GetObjectStoreFactory (settings.UseAnalysis).GetScopeID(image),
                    UseAnalysisStore = settings.UseAnalysis
                },
                objectIds,
                model.RemoveOriginalObjects);
            Browser.JobManager.schedule (job, JobSchedulingFlags.ShowProgress | JobSchedulingFlags.Wait);

            // The job is scheduled to wait for its end, so CreatedIds is complete here.
            return job.CreatedIds;
        }
    }
}
