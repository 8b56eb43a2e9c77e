/*
 * Keeps the toggle action always enabled and shows it as active while slice handle interaction is
 * on, treating a missing view model or render settings adapter as active.
 */
using calnera.browser;
using calnera.eveviewer.viewer;

namespace calnera.eveviewer.actions
{
	public class ToggleClippingHandlesActionEnabler : UIContributionEnabler
	{
		public override bool isActive(ViewerContext viewerContext)
		{
			var viewModel = viewerContext?.getStackViewModel();
			if (viewModel == null)
			{
				return true;
			}

			var renderSettings = viewModel.GetAdapter<RenderSettingsModel>();
			if (renderSettings == null)
			{
				return true;
			}
			return renderSettings.IsSliceHandleInteractionEnabled;
		}

		public override bool isEnabled(ViewerContext viewerContext)
		{
			return true;
		}
	}
}
