/*
 * User control whose code only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace calnera.objectstoreui.wpf.dialogs
{
  /// <summary>
  /// Interaction logic for ObjectStyleTagEditor.xaml
  /// </summary>
  public partial class ObjectStyleTagEditor : UserControl
  {
    public ObjectStyleTagEditor()
    {
      this.InitializeComponent();
    }
  }
}
