/*
 * Adds an Objects > Surfaces menu command that converts the single selected surface into an
 * object. It does this by scheduling a MeshObjectingJob for immediate execution.
 */
using calnera.browser;
using calnera.browser.image;
using calnera.eveviewer;
using System;
using Browser = calnera.Browser;
using calnera.objectstore.meshing.Mesh_Objecting;

namespace calnera.eveviewer.actions
{
    internal class ConvertMeshAction : UIContributionInfo
    {
        public ConvertMeshAction()
        {
            id = "eveviewer.actions.ConvertMesh";
            label = "Convert Surface to Object";
            sortLabel = "13";

            menubarPath = calnera.browser.menus.MenuEntryIds.Combine("Objects", "Surfaces");
        }

        public override void Run(ViewerContext viewerContext, object userData)
        {
            StackViewModel viewModel = viewerContext.getStackViewModel();
            if (viewModel == null) return;
            long? id = viewModel.getViewSelection().GetSingle();
            // A selection that yields no single id stops here, so the job always gets exactly one
            // object id.
            if (id.HasValue == false) return;
            // Execute command
            var job = new MeshObjectingJob(viewModel.getDocument(), viewModel.ObjectSettings.UseAnalysis
                ? DocumentStorageType.Analysis : DocumentStorageType.Objects, id.Value);
            // The job gets the document, the storage type (Analysis when
            // ObjectSettings.UseAnalysis is set, Objects otherwise) and the selected id.
            Browser.JobManager.schedule(job, calnera.browser.jobs.JobSchedulingFlags.Immediately);
        }
    }
}
