using System.Windows;
using Vision.Wpf.Controls;

namespace calnera.analysisui.wpf
{
    /// <summary>
    /// Simple dialog to warn for loss of aggregation information.
    /// </summary>
    public partial class PipelineHasAggregationResultsDialog : CalneraDialogWindow
    {
        public enum DialogOptions { Save, SaveAs, Cancel }

        /// <summary>
        /// Gets the option selected by the user.
        /// </summary>
        public DialogOptions Option { get; private set; } = DialogOptions.Cancel;

        public PipelineHasAggregationResultsDialog()
        {
            InitializeComponent();
        }

        private void OnProceedClick(object sender, RoutedEventArgs e)
        {
            Option = DialogOptions.Save;
            DialogResult = true;
            Close();
        }

        private void SaveAsButton_Click(object sender, RoutedEventArgs e)
        {
            Option = DialogOptions.SaveAs;
            DialogResult = true;
            Close();
        }
    }
}
