/*
 * Objects > Surfaces entry that opens the surface transformation dialog for the context's stack
 * view model and does nothing when there is no model; the dialog is reached through its static
 * ShowInstance.
 */
using calnera.browser;
using calnera.browser.menus;
using calnera.eveviewer.geometry;

namespace calnera.eveviewer.actions
{
	class TransformMeshAction : UIContributionInfo
	{
		public TransformMeshAction()
		{
			id = "eveviewer.actions.TransformMesh";
			label = "Transform Surface...";
			sortLabel = "11";
			menubarPath = MenuEntryIds.Combine("Objects", "Surfaces");
		}

		public override void Run(ViewerContext viewerContext, object userData) {
			var model = viewerContext.getStackViewModel();
			if (model == null) return;
			SurfaceTransformationDialog.ShowInstance(model);
		}
	}
}
