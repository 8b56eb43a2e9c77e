using calnera.analysis.ui.wpf;
// using calnera.analysis.ui.wpf.controls; (no such namespace; nothing of it is used here)
using System.Windows.Forms;

namespace calnera.analysisui.multiRunPanel
{
    public enum NotificationType
    {
        Info,
        Warning,
        Error
    }

    /// <summary>
    /// The popup gets its view model through a method, so the source can build it when it is
    /// called.
    /// </summary>
    public interface INotificationViewModelSource
    {
        NotificationPopupViewModel GetViewModel();
    }
}
