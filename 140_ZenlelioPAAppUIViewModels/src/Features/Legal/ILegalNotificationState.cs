using Zenlelio.PA.App.UI.ViewModels.Features.Notification;

namespace Zenlelio.PA.App.UI.ViewModels.Features.Legal
{
    /// <summary>
    /// A notification state that asks the user for a legal decision (service activation, consent
    /// to connect); LegalPermissionRequestStateFactory creates the one that applies.
    /// </summary>
    public interface ILegalNotificationState : IAgentConnectionState
    {
    }
}
