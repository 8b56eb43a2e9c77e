/*
 * Export dialog window whose code only loads its markup and, when Help runs, opens context help
 * topic 8000, the same topic the audit trail dialog uses.
 */
using System.Windows;
using System.Windows.Input;

namespace metadataviewer.dialogs
{
    /// <summary>
    /// Interaktionslogik für AuditTrailExportDialog.xaml
    /// </summary>
    public partial class AuditTrailExportDialog : Window
    {
        public AuditTrailExportDialog()
        {
            InitializeComponent();
        }

        void Help_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            BrowserControls.ContextHelpProvider.ShowHelp(8000);
        }
    }
}
