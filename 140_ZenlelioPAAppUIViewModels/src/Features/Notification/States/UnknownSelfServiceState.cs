/*
 * Yellow notification state naming a missing internet connection or wrong proxy settings as likely
 * causes, with a footer that refers the user to the local IT department.
 */
namespace Zenlelio.PA.App.UI.ViewModels.Features.Notification.States;

public class UnknownSelfServiceState : GenericIconWithTextState
{
    public UnknownSelfServiceState(TrayIconState connectionStatus) : base(
        "Please check the following sources of error: \n- Missing Internet connection \n- Invalid Proxy Settings",
        TrayIconState.Yellow, true, true)

    {
        MessageText = "Please check the following sources of error: \n- Missing Internet connection \n- Invalid Proxy Settings";
        FooterText = "In case of further questions please contact your local IT department";
    }
}
