/*
 * Window that closes with a true dialog result when its button is clicked, so ShowDialog returns
 * true to the caller.
 */
#nullable enable
using System.Windows;

namespace calnera.objectstoreui.wpf.dialogs
{
  public partial class CreateTagDialog : Window
  {
    public CreateTagDialog()
    {
      this.InitializeComponent();
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
      this.DialogResult = true;
      this.Close();
    }
  }
}
