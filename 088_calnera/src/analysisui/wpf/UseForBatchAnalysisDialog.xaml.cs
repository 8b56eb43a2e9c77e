/*
 * Yes/no dialog whose answer goes into UseForBatchAnalysis; both buttons set DialogResult to true.
 */
using System.Windows;

namespace calnera.analysisui.wpf
{
  /// <summary>
  /// Interaction logic for UseForBatchAnalysisDialog.xaml
  /// </summary>
  public partial class UseForBatchAnalysisDialog : Window
  {
    public UseForBatchAnalysisDialog()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Stays null when the window is closed without Yes or No, which lets callers tell a dismissal
    /// from an answer.
    /// </summary>
    public bool? UseForBatchAnalysis { get; private set; }

    private void OnYes_Click(object sender, RoutedEventArgs e)
    {
      UseForBatchAnalysis = true;
      DialogResult = true;
      Close();
    }

    private void OnNo_Click(object sender, RoutedEventArgs e)
    {
      UseForBatchAnalysis = false;
      DialogResult = true;
      Close();
    }
  }
}
