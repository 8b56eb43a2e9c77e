/*
 * Objects > Surfaces entry that opens the group transformation dialog for the context's stack view
 * model and does nothing when there is no model; the dialog is reached through its static
 * ShowInstance.
 */
using calnera.browser;
using calnera.browser.menus;
using calnera.eveviewer.geometry;

namespace calnera.eveviewer.actions
{
	class TransformGroupAction : UIContributionInfo
	{
		public TransformGroupAction()
		{
			id = "eveviewer.actions.TransformGroup";
			label = "Transform Group...";
			sortLabel = "12";
			menubarPath = MenuEntryIds.Combine("Objects", "Surfaces");
		}

		public override void Run(ViewerContext viewerContext, object userData) {
			var model = viewerContext.getStackViewModel();
			if (model == null) return;
			GroupTransformationDialog.ShowInstance(model);
		}
	}
}
