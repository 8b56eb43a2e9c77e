/*
 * Code-behind for the pipeline export window: its help command picks a context help page from the
 * bound export model, and its button closes the window with a true dialog result.
 */
using System.Windows;
using System.Windows.Input;

namespace calnera.analysisui.wpf
{
    /// <summary>
    /// Dialog to export the current pipeline as a new pipeline.
    /// </summary>
    public partial class PipelineExportDialog : Window
    {
        public PipelineExportDialog()
        {
            InitializeComponent();
        }

        private void Help_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var helpId = 1093;
            var model = DataContext as PipelineExporterViewModel;

            // If the data context is not an export model, the default help id stays.
            if (model is not null && model.IsVHubUploadRequested)
            {
                helpId = 1094;
            }

            BrowserControls.ContextHelpProvider.ShowHelp(helpId);
            e.Handled = true;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
