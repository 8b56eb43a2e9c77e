/*
 * Declares a connection state: its tray icon, an equivalence test against another state, and a
 * callback for when it is pushed.
 */
namespace Zenlelio.PA.App.UI.ViewModels.Features.Notification
{
    public interface IAgentConnectionState
    {
        TrayIconState Icon { get; }

        bool IsEquivalent(IAgentConnectionState state);

        void OnStatePushed();
    }
}
