/*
 * Renders the current view at a higher data resolution, with the dialog's image size fixed to the
 * live render size, and passes the finished bitmap to the view model's SetHighResImage.
 */
using calnera.browser;
using calnera.eveviewer.highres;
using System.Drawing;
using calnera.eveviewer.Properties;

namespace calnera.eveviewer.actions;

class HighResolutionViewAction : AbstractHighResolutionAction
{
	public HighResolutionViewAction()
	{
		id = "eveviewer.highresview";

		label = "High Resolution View";
		sortLabel = "1 HRR";
		tooltip = "Render current view in high data resolution.";

		menubarPath = Resources.storyboard_panel_menu_path;
		toolbarPath = Resources.storyboard_panel_toolbar_path;

		image = Resources.action_highres_view;
	}

	protected override void InitDialog(EveViewerModel viewmodel, HighResolutionDialog dialog)
	{
		base.InitDialog(viewmodel, dialog);
		var settings = viewmodel.InternalModel.RenderSettings;
		dialog.SetFixedImageSize(settings.RenderWidth, settings.RenderHeight);
	}

	protected override void OnJobFinished(EveViewerModel viewmodel, HighResJob job)
	{
		// The job's bitmap is disposed as soon as SetHighResImage returns.
		using (Bitmap result = job.ReleaseBitmap())
		{
			if(result != null)
				viewmodel.SetHighResImage(result);
		}
	}
}
