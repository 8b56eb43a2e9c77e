/*
 * Code-behind for a hint dialog with three exits. A button closes it and opens a web page in the
 * default browser, a hyperlink closes it and opens a named preferences page, and the help command
 * shows a context help topic.
 */
using Vision.Wpf.Controls;
using System.Windows;

using System.IO.MemoryMappedFiles;
using System.Xml.Serialization;
using System.Diagnostics;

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
            // Any failure to start the shell handler is swallowed, so the already closed dialog
            // raises no error.
            try
            {
                Process.Start(new ProcessStartInfo("https://www.calnera.example/galratra") { UseShellExecute = true });
            }
            catch { }
            e.Handled = true;
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Close();
            calnera.BrowserUI.PreferencePageRegistry.ShowPreferencesDialog("calnera Hub");
        }

        void Help_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            BrowserControls.ContextHelpProvider.ShowHelp(8024);
            e.Handled = true;
        }
    }
}
