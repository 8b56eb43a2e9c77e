/*
 * Code-behind for a modal dialog whose OK and Cancel buttons set DialogResult to true or false and
 * close it, so ShowDialog returns that value.
 */
using System.Windows;
using Vision.Wpf.Controls;

namespace calnera.analysisui.wpf
{
  /// <summary>
  /// Interaction logic for BehaviorDialog.xaml
  /// </summary>
  public partial class BehaviorDialog : CalneraDialogWindow
  {
    public BehaviorDialog()
    {
      InitializeComponent();
    }

    private void OnOk_Click(object sender, RoutedEventArgs e)
    {
      DialogResult = true;
      Close();
    }

    private void OnCancel_Click(object sender, RoutedEventArgs e)
    {
      DialogResult = false;
      Close();
    }
  }
}
