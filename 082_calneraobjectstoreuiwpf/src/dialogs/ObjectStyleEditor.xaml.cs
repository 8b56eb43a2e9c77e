/*
 * When a text box loses keyboard focus, pushes its text to the bound source and then reads the
 * source back, so any value the source normalizes or clamps is shown.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace calnera.objectstoreui.wpf.dialogs
{
  /// <summary>
  /// Interaction logic for ObjectStyleEditor.xaml
  /// </summary>
  public partial class ObjectStyleEditor : UserControl
  {
    public ObjectStyleEditor()
    {
      this.InitializeComponent();
    }

    private void TextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
      var expr = (sender as TextBox).GetBindingExpression(TextBox.TextProperty);
      expr.UpdateSource();
      expr.UpdateTarget();
    }
  }
}
