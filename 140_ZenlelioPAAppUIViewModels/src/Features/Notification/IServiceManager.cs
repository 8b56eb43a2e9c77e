/*
 * Declares three flags about the service's activation, plus cancel with a do-not-show-again
 * choice, activate, and shut down and deactivate. The last two report a bool.
 */
namespace Zenlelio.PA.App.UI.ViewModels.Features.Notification
{
    public interface IServiceManager
    {
        bool IsActivationConsentRequired { get; }
        bool IsActivated { get; }
        bool IsTermsAndConditionsChanged { get; }

        void Cancel(bool doNotShowAgain);
        bool Activate();
        bool ShutdownAndDeactivateService();
    }
}
