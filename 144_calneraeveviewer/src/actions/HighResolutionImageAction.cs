/*
 * Registers the menu and toolbar action that renders a high-resolution image of the current view
 * and opens the bitmap in a result window, together with the document and the data resolution that
 * was used.
 */
using calnera.browser;
using calnera.browser.jobs;
using calnera.eveviewer.highres;
using calnera.eveviewer.Properties;
using BrowserControls;
using System.Drawing;

namespace calnera.eveviewer.actions;

class HighResolutionImageAction : AbstractHighResolutionAction
{
	public HighResolutionImageAction()
	{
		id = "eveviewer.highresimage";

		label = "Create High Resolution Image...";
		tooltip = "Create a high resolution image for the current view.";

		menubarPath = Resources.storyboard_panel_menu_path;
		toolbarPath = Resources.storyboard_panel_toolbar_path;

		image = new MultiresolutionImage(Resources.highres_render_icon_svg,
										 Resources.highres_render_icon_16,
										 Resources.highres_render_icon_24,
										 Resources.highres_render_icon_32,
										 Resources.highres_render_icon_48);
	}

	/// <summary>
	/// The scalebar's zoom behaviour is reset whatever the outcome; the window opens only for a
	/// successful job whose released bitmap is not null.
	/// </summary>
	protected override void OnJobFinished(EveViewerModel viewmodel, HighResJob job)
	{
		scalebar.ResetZoomBehaviour();
		if (job.Result == JobResult.Success)
		{
			var image = job.ReleaseBitmap();
			if (image != null)
			{
				HighResolutionResult result = new HighResolutionResult();
				result.SetRenderResult(viewmodel?.getDocument(), job.Settings.DataResolution, image);
				BrowserUI.WindowManager.openWindow(result);
			}
		}
	}

}
