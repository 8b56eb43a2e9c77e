/*
 * A dialog that closes with a true result when Export is clicked, and opens context help when the
 * help command runs.
 */
using calnera.browser.ui;
using System.Windows;
using System.Windows.Input;
using Vision.Wpf.Controls;

namespace calnera.analysisui.aggregation
{
    /// <summary>
    /// Interaction logic for ExportAggregationDataDialog.xaml
    /// </summary>
    public partial class ExportAggregationDataDialog : VisionWindow
    {
        public ExportAggregationDataDialog()
        {
            InitializeComponent();
        }

        private void ExportButtonClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult to true makes ShowDialog return true, which the controller
            // checks before saving the settings and exporting.
            DialogResult = true;
            Close();
        }
     
        private void CommandBinding_OpenHelp(object sender, ExecutedRoutedEventArgs e)
        {
            BrowserControls.ContextHelpProvider.ShowHelp(8031);
            e.Handled = true;
        }

    }
}
