/*
 * Code-behind for the Cellpose preferences view: it builds the view from markup and opens
 * hyperlink targets through the shell.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Diagnostics;

namespace calnera.analysisui.preferences
{
    /// <summary>
    /// Interaction logic for CellposePreferencesControl.xaml
    /// </summary>
    public partial class CellposePreferencesControl : UserControl
    {
        public CellposePreferencesControl()
        {
            InitializeComponent();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // UseShellExecute opens the URI with its default handler. Any exception is
                // swallowed, so a failed launch leaves the page unchanged.
                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            }
            catch { }
        }
    }
}
