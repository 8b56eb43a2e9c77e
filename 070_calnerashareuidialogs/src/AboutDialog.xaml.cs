/*
 * Builds the product's About window. The constructor attaches an AboutDialogModel as the data
 * context and titles the window with the application name. The two hyperlink handlers read the
 * product URL and support email back from that model and hand them to the shell. The close button
 * simply closes the window.
 */
using calnera.browser.runtime;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using System.Windows;
using System.Windows.Navigation;
using System.Diagnostics;

namespace calnera.shareui.dialogs
{
    /// <summary>
    /// Interaction logic for AboutDialog.xaml
    /// </summary>
    public partial class AboutDialog : Window
    {
        #region Construction

        public AboutDialog()
        {
            InitializeComponent();

            // The handlers below read the URL and email through this DataContext, so it must hold
            // an AboutDialogModel for them to find any value.
            this.DataContext = new AboutDialogModel();
            this.Title = "About - " + Browser.Product.GetApplicationName();
        }

        #endregion

        #region AboutDialog Functions

        private void NavigateProductUrl(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                var url = (DataContext as AboutDialogModel)?.ApplicationUrl;
                // UseShellExecute lets the operating system open the address with its registered
                // handler. Any exception is caught and logged so it does not escape the event
                // handler.
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                var log = LogManager.GetLogger(typeof(AboutDialog));
                log.Error("Process.Start failed", ex);
            }
        }

        private void NavigateSupportMail(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // If the model or SupportEmail is null, string concatenation still yields
                // "mailto:" with nothing after it.
                var url = "mailto:" + (DataContext as AboutDialogModel)?.SupportEmail;
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                var log = LogManager.GetLogger(typeof(AboutDialog));
                log.Error("Process.Start failed", ex);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #endregion

    }
}
