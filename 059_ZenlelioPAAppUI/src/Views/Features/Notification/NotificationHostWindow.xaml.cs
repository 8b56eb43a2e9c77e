using System.Windows;

namespace Zenlelio.PA.App.UI.Views.Features.Notification
{
    /// <summary>
    /// The window of the notification host: it shows the current agent connection state
    /// (NotificationHostViewModel.NotificationPanel) through the state's view.
    /// </summary>
    public partial class NotificationHostWindow : Window
    {
        public NotificationHostWindow()
        {
            InitializeComponent();
        }
    }
}
