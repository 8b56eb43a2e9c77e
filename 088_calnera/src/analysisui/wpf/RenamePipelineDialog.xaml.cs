/*
 * Code-behind for a rename dialog: OK sets DialogResult to true and closes, so ShowDialog returns
 * true; closing any other way makes it return false.
 */
using System.Windows;
using System.Windows.Controls;
using Vision.Wpf.Controls;

namespace calnera.analysisui.wpf
{
  /// <summary>
  /// Interaction logic for RenamePipelineDialog.xaml
  /// </summary>
  public partial class RenamePipelineDialog : VisionWindow
  {
    public RenamePipelineDialog()
    {
      InitializeComponent();
    }

    private void OnOK_Click(object sender, RoutedEventArgs e)
    {
      DialogResult = true;
      Close();
    }
  }
}
