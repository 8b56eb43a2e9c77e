/*
 * Menu action under View > Options that flips the slice handle interaction flag in the current
 * view's render settings adapter; a missing view model or adapter leaves the flag unchanged.
 */
using calnera.browser;
using calnera.browser.actions;
using calnera.eveviewer.viewer;

namespace calnera.eveviewer.actions
{
    /// <summary>
    /// Toggles clipping plane visibility and interaction.
    /// </summary>
    public class ToggleClippingHandlesAction : UIContributionInfo
    {
        #region Constructors

        public ToggleClippingHandlesAction() : base()
        {
            id = "eveviewer.actions.ToggleClippingHandles";
            label = "Toggle Clipping Plane Handles";

			menubarPath = browser.menus.MenuEntryIds.Combine("View", "Options");
		}

        #endregion

        #region Methods

        public override void Run(ViewerContext viewerContext, object userData)
        {
			var viewModel = viewerContext?.getStackViewModel();
			if (viewModel == null)
			{
				return;
			}

			var renderSettings = viewModel.GetAdapter<RenderSettingsModel>();
			if (renderSettings == null)
			{
				return;
			}

			// The matching enabler reports this same flag as the action's active state.
			renderSettings.IsSliceHandleInteractionEnabled = !renderSettings.IsSliceHandleInteractionEnabled;
		}

		#endregion
	}
}
