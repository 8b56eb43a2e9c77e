/*
 * Registers the general style-editing action on the Objects > Edit menu and on the basic actions
 * toolbar, with a color wheel icon at four sizes.
 */
using calnera.objectstoreui.wpf.dialogs;
using BrowserControls;
using TeltaTec.Resources;

namespace calnera.objectstoreui.wpf.actions
{
	internal class EditObjectStylesAction : AbstractEditStyleAction
	{
		internal const string ID = "calnera.objectstoreui.wpf.actions.EditObjectStyle";

		public EditObjectStylesAction()
		{
			id = ID;
			label = "Edit Object Styles...";
			sortLabel = "D";
			menubarPath = calnera.browser.menus.MenuEntryIds.Combine(new string[2] { "Objects", "Edit" });
			toolbarPath = "Actions:Basic";
			image = new MultiresolutionImage(Images.color_wheel_svg, new System.Drawing.Image[4]
			{
				Images.color_wheel_16,
				Images.color_wheel_24,
				Images.color_wheel_32,
				Images.color_wheel_48
			});
		}

		/// <summary>
		/// Leaves the model as it was loaded from the site's rules, so the dialog opens on its
		/// default current item.
		/// </summary>
		protected override void InitializeModelOverride(StyleDialogModel viewModel, calnera.browser.ViewerContext viewerContext, object userData)
		{
		}
	}
}
