/*
 * Menu action under Objects > Surfaces that creates a new ObjectImporter on each run to import
 * surface files into the current stack view model.
 */
using calnera.browser;
using calnera.browser.menus;
using calnera.eveviewer;
using calnera.eveviewer.actions;
using System.Windows.Forms;

namespace calnera.eveviewer.actions
{
    class ImportMeshesAction : UIContributionInfo
    {
        public ImportMeshesAction()
        {
            id = "eveviewer.actions.ImportMeshes";
            label = "Import Surfaces...";
			sortLabel = "21";

            menubarPath = MenuEntryIds.Combine("Objects", "Surfaces");
        }

        public override void Run(ViewerContext viewerContext, object userData)
        {
			StackViewModel viewModel = viewerContext.getStackViewModel();
			if (viewModel == null) return;

			ObjectImporter importer = new ObjectImporter(viewModel);
			importer.RunImport();
		}
    }
}
