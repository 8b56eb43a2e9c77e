/*
 * Code-behind for a dialog whose one handled button accepts it: DialogResult becomes true and the
 * window closes.
 */
using System.Windows;

namespace calnera.objectstoreui.wpf.dialogs;

/// <summary>
/// Interaction logic for CreateStyleRuleDialog.xaml
/// </summary>
public partial class CreateStyleRuleDialog : Window
{
    public CreateStyleRuleDialog()
    {
        InitializeComponent();
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
        Close();
    }
}
