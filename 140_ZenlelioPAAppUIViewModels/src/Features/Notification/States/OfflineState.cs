/*
 * Offline state, with a grey tray icon, a fixed failure message, settings disabled and closing
 * allowed.
 */
using Zenlelio.PA.App.UI.ViewModels.Utility;
using Zenlelio.PA.App.UI.ViewModels.Features.Notification;
using Zenlelio.PA.App.UI.ViewModels.Resources;

namespace Zenlelio.PA.App.UI.ViewModels.Features.Notification.States
{
    public class OfflineState : GenericIconWithTextState
    {
        public OfflineState() : base("Unable to connect to ZENLELIO Predictive Service", TrayIconState.Grey, false, true)
        {
        }
    }
}
