/*
 * Declares a closable window view model that accepts pushed connection states and exposes one of
 * them as NotificationPanel.
 */
using Zenlelio.PA.App.UI.ViewModels.Shared;
using Zenlelio.PA.App.UI.ViewModels.Shared.Navigation;

namespace Zenlelio.PA.App.UI.ViewModels.Features.Notification
{
    public interface INotificationHost : IWindowViewModel, IClosable
    {
        void PushState(IAgentConnectionState state);

        IAgentConnectionState NotificationPanel { get; }
    }
}
