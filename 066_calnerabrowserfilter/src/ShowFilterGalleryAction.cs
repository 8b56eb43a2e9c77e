/*
 * A menu and toolbar action that opens the Filter Gallery dialog for the current viewer, with its
 * label, paths and icon read from the assembly's FilterGalleryResources.
 */
using System.Resources;
using System.Reflection;

using System.Drawing;
using System.Windows.Forms;

using calnera.browser;
using static calnera.BrowserUI;
using BrowserControls;
using MessageBox = System.Windows.Forms.MessageBox;

namespace calnera.browser.filter
{
	class ShowFilterGalleryAction : UIContributionInfo
	{
		public ShowFilterGalleryAction()
		{
			ResourceManager resources = new ResourceManager("calnera.browser.filter.FilterGalleryResources", Assembly.GetExecutingAssembly());
			id = "filtermodule.showFilterGallery";
			label = resources.GetString("show_gallery_label");
			menubarPath = resources.GetString("show_gallery_menu_path");
			toolbarPath = resources.GetString("show_gallery_toolbar_path");
			image = (MultiresolutionImage)(resources.GetObject("filter_icon") as Image);
		}

		public override void Run(ViewerContext viewerContext, object userData)
		{
			StackViewModel stackModel = viewerContext.getStackViewModel();
			// Needs a stack view model that has a scope; otherwise the user gets an error box.
			if (stackModel != null && stackModel.getScope() != null)
			{
				Document doc = viewerContext.getDocument();
				// A locked command stack is treated as a modification in progress, so the dialog
				// is refused until it finishes.
				if (doc.getCommandStack().isLocked())
				{
					MessageBox.Show("The document is currently being modified. Please wait for the modification to be completed before opening the Filter Gallery.", "Error",
						MessageBoxButtons.OK, MessageBoxIcon.Hand);
					return;
				}
				// The dialog is disposed once showDialog returns.
				using (FilterGalleryDialog dialog = new FilterGalleryDialog(viewerContext))
				{
					WindowManager.showDialog(dialog);
				}
			}
			else
			{
				MessageBox.Show("Current image set is missing!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}
	}
}
