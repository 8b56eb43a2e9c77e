/*
 * Connected state, with a green tray icon, a fixed connected message, and both the close and the
 * settings button enabled.
 */
using Zenlelio.PA.App.UI.ViewModels.Utility;
using Zenlelio.PA.App.UI.ViewModels.Features.Notification;
using Zenlelio.PA.App.UI.ViewModels.Resources;

namespace Zenlelio.PA.App.UI.ViewModels.Features.Notification.States
{
    public class ConnectionStableState : InteractiveConnectionTextState
    {
        public override TrayIconState Icon => TrayIconState.Green;

        public ConnectionStableState() : base("Connected to ZENLELIO Predictive Service")
        {
            AllowsClosing = true;
            AllowsSettings = true;
        }

    }
}
