using System;

using calnera.ImageAbstraction;
using calnera.browser;
// using calnera.browser.logic.pane; (not in this code base; nothing of it is used here)
using calnera.data.transformation.control;
using BrowserControls;
// using calnera.browser.overlay; (not in this code base; nothing of it is used here)
// using calnera.browser.rendering; (not in this code base; nothing of it is used here)
// using calnera.browser.spotting; (not in this code base; nothing of it is used here)
// using ObjectStore; (not in this code base; nothing of it is used here)
using static calnera.BrowserUI;
using Microsoft.Extensions.Logging;
using calnera.data.transformation.resources;

namespace calnera.data.transformation.action
{
    /// <summary>
    /// Menu action that opens the transformation gallery for the current image set.
    /// </summary>
    internal class ShowDataTransformationGalleryAction : UIContributionInfo
    {
		public ShowDataTransformationGalleryAction() : base()
		{
			id = "datatransformationui.showdialog";
			label = "Transformation Gallery...";
			menubarPath = "Data/Transform";
			image = DataTransformationRessources.data_transformation_gallery;
		}

		public override void Run(ViewerContext viewerContext, object userData)
		{
			if (viewerContext == null || !viewerContext.hasDocument() || viewerContext.getStackViewModel() == null || viewerContext.getStackViewModel().getScope() == null)
			{
				System.Windows.Forms.MessageBox.Show("Current image set is missing!", "Error",
					System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
				return;
			}

			// The gallery works on the open document, so it is refused while another change is in
			// progress.
			if (viewerContext.getDocument().getCommandStack().isLocked())
			{
				System.Windows.Forms.MessageBox.Show("The document is currently being modified. Please wait for the modification to be completed before opening the Data Transformation Gallery.", "Error",
					System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
				return;
			}

			try
			{
				// userData is handed to the gallery unchanged; the gallery is disposed once the
				// modal dialog closes.
				using (var gallery = new calnera.data.transformation.control.DataTransformationGallery(viewerContext, userData))
				{
                    WindowManager.showDialog(gallery);
				}
			}
			catch (Exception e)
			{
				// Exceptions are logged and swallowed so a failed transformation does not take
				// down the viewer.
				Microsoft.Extensions.Logging.Log4NetCompatibility.Error(LogManager.GetLogger(GetType()), "Data Transformation Failed", e);
			}
		}
    }
}
