/*
 * Adds an Objects > Surfaces command that passes the current stack view model to
 * GeometryExporter.ExportObjectsToObj. It requires a view model with a scope.
 */
using calnera.browser;
using calnera.eveviewer;
using calnera.eveviewer.geometry;
using System.Windows.Forms;
using Browser = calnera.Browser;

namespace calnera.eveviewer.actions
{
    internal class ExportMeshesAction : UIContributionInfo
    {
        public ExportMeshesAction()
        {
            id = "eveviewer.actions.ExportMeshes";
            label = "Export Surfaces...";
            sortLabel = "22";

            menubarPath = calnera.browser.menus.MenuEntryIds.Combine("Objects", "Surfaces");
        }

        public override void Run(ViewerContext viewerContext, object userData)
        {
            StackViewModel viewModel = viewerContext.getStackViewModel();
            // Unlike the copy and convert actions, no selection is needed; only the scope is
            // checked.
            if (viewModel == null || viewModel.getScope() == null) return;

            GeometryExporter.ExportObjectsToObj(viewModel);
        }
    }
}
