/*
 * A hint dialog where the button closes it and opens a web page in the default browser, the
 * hyperlink closes it and opens the preferences dialog at a named page, and the Help command shows
 * a context help topic.
 */
using System.Windows;
using Vision.Wpf.Controls;
using static calnera.BrowserUI;

namespace calnera.browser.galratra
{
    public partial class WhatsGalraTraDialog : HintDialog
    {
        public WhatsGalraTraDialog()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
            // Any failure to launch the shell handler is swallowed, so the dialog still closes
            // quietly.
            try
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://www.calnera.com/galratra") { UseShellExecute = true });
            }
            catch
            {
            }
            e.Handled = true;
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Close();
            PreferencePageRegistry.ShowPreferencesDialog("calnera Hub");
        }

        private void Help_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            BrowserControls.ContextHelpProvider.ShowHelp(8024);
            e.Handled = true;
        }
    }
}
