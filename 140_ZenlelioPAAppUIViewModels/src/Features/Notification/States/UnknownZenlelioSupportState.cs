/*
 * Yellow notification state listing certificate, app key and file corruption as possible causes;
 * the base receives the support sentence, which FooterText repeats, while MessageText holds the
 * list.
 */
namespace Zenlelio.PA.App.UI.ViewModels.Features.Notification.States;

public class UnknownZenlelioSupportState : GenericIconWithTextState
{
    public UnknownZenlelioSupportState(TrayIconState connectionStatus)
        : base("In case of further questions please contact ZENLELIO Support", TrayIconState.Yellow, true, true)
    {
        MessageText =
            "Please check the following sources of errror: \n- SSL Certificate \n- Invalid AppKey\n- Corrupted files";
        FooterText = "In case of further questions please contact ZENLELIO Support";
    }
}
