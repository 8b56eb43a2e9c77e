/*
 * Declares a factory for the legal notification state and for the service activation state.
 */
using Zenlelio.PA.App.UI.ViewModels.Features.Notification.States;

namespace Zenlelio.PA.App.UI.ViewModels.Features.Legal
{
    public interface ILegalPermissionRequestStateFactory
    {
        ILegalNotificationState Create();

        ServiceActivationState CreateActivation();
    }
}
