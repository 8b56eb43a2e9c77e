/*
 * Makes the edit-styles dialog select a style for the tag name passed as userData. A style is
 * created when no item has that effective tag name. This runs when the model is first built and
 * again on each later run while the window is open.
 */
using calnera.objectstoreui.wpf.dialogs;
using calnera.browser;
using System.Linq;

namespace calnera.objectstoreui.wpf.actions
{
	internal class CreateTagStyleAction : AbstractEditStyleAction
	{
		public CreateTagStyleAction()
		{
			id = "calnera.objectstoreui.wpf.actions.CreateTagStyle";
			label = "Set Object Style...";
		}

		protected override void InitializeModelOverride(StyleDialogModel viewModel, ViewerContext viewerContext, object userData)
		{
			CreateTagStyle(viewModel, viewerContext, userData);
		}

		protected override void UpdateModelOverride(EditStylesDialog dialog, StyleDialogModel viewModel, ViewerContext viewerContext, object userData)
		{
			CreateTagStyle(viewModel, viewerContext, userData);
		}

		private void CreateTagStyle(StyleDialogModel viewModel, ViewerContext viewerContext, object userData)
		{
			// A non-string userData gives null, and null is then matched against items and used as
			// the tag name as it is.
			string tagName = userData as string;
			ObjectStyleModel objectStyleModel = viewModel.Items.FirstOrDefault((ObjectStyleModel x) => x.TagModel.EffectiveTagName == tagName);
			if (objectStyleModel == null)
			{
				objectStyleModel = ObjectStyleModelFactory.CreateTagStyle(viewModel.Site, tagName);
				viewModel.Items.Add(objectStyleModel);
			}
			viewModel.CurrentItem = objectStyleModel;
		}
	}
}
