/*
 * View > Options entry that shows or hides the legend of an EveViewerModel through its
 * RenderSettingsModel adapter. It comes with an enabler whose active state follows the legend's
 * current visibility, so the entry's state matches what the model holds.
 */
using calnera.browser;
using calnera.browser.menus;
using calnera.eveviewer.viewer;

namespace calnera.eveviewer.actions
{
	public class ToggleLegendAction : UIContributionInfo
	{
		#region Constructor
		public ToggleLegendAction() {
			id = "eveviewer.actions.ToggleLegend";
			label = "Toggle Legend";
			menubarPath = MenuEntryIds.Combine("View", "Options");
		}
		#endregion

		#region Overrides of UIContributionInfo
		public override void Run(ViewerContext viewerContext, object userData)
		{
			// A null context or any other stack view model type yields null and ends the action.
			var model = viewerContext?.getStackViewModel() as EveViewerModel;
			if (model == null) return;
			var settings = model.GetAdapter<RenderSettingsModel>();
			// The new state is the negation of IsLegendVisible, read just before the call.
			settings.SetLegendVisibility(!settings.IsLegendVisible, false);
		}
		#endregion
	}

	/// <summary>
	/// The entry is always enabled; it is reported active only when the stack view model is an
	/// EveViewerModel whose legend is visible, and a null context makes it inactive.
	/// </summary>
	public class ToggleLegendActionEnabler : UIContributionEnabler
	{
		public override bool isActive(ViewerContext viewerContext)
		{
			var model = viewerContext?.getStackViewModel() as EveViewerModel;
			return model != null && model.GetAdapter<RenderSettingsModel>().IsLegendVisible;
		}

		public override bool isEnabled(ViewerContext viewerContext)
		{
			return true;
		}
	}
}
