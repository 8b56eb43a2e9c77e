/*
 * Code-behind for the WPF preference view: it builds the view from XAML, opens hyperlinks in the
 * shell's default handler, and answers the help command with the page's manual topic. Errors from
 * opening a link are logged, not shown.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;
using BrowserControls;
using Microsoft.Extensions.Logging;

namespace DeepLearningTrainer.preferences
{
    /// <summary>
    /// Interaction logic for DLPreferencesPage.xaml
    /// </summary>
    public partial class DLPreferencesPage
    {
        public DLPreferencesPage()
        {
            InitializeComponent();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // With UseShellExecute set, the URI is opened by whatever the shell associates
                // with it rather than started as a program. Any exception is caught and logged.
                Process.Start(new ProcessStartInfo { FileName = e.Uri.ToString(), UseShellExecute = true });
            }
            catch (System.Exception ex)
            {
                var logger = Microsoft.Extensions.Logging.LogManager.GetLogger(typeof(DLPreferencesModel));
                logger.Error("Process.Start failed", ex);
            }
        }

        private void CommandBinding_OpenHelp(object sender, ExecutedRoutedEventArgs e)
        {
            // The help command is handled only when the view is bound to a DLPreferencesModel;
            // otherwise it is left unhandled. It uses the same help topic as the host's F1
            // handler.
            if (DataContext is DLPreferencesModel)
            {
                ContextHelpProvider.ShowHelp(4008);
                e.Handled = true;
            }
        }
    }
}
