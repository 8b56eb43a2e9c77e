/*
 * Yellow notification state saying the service cannot be reached and asking for the proxy
 * password, with a footer pointing to local IT.
 */
namespace Zenlelio.PA.App.UI.ViewModels.Features.Notification.States;

public class WrongProxyState : GenericIconWithTextState
{
    public WrongProxyState(TrayIconState connectionStatus)
        : base("Unable to connect to ZENLELIO Predictive Service\nPlease enter your proxy password here:",
            TrayIconState.Yellow, true, true)
    {
        FooterText = "In case of further questions please contact your local IT department";
    }
}
