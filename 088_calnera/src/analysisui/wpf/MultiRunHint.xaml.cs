/*
 * Code-behind for a user control whose hyperlink click opens context help topic 1092 through
 * ContextHelpProvider.
 */
using System.Windows;
using System.Windows.Controls;
using BrowserControls;

namespace calnera.analysisui.wpf;

public partial class MultiRunHint : UserControl
{
    public MultiRunHint()
    {
        InitializeComponent();
    }

    private void Hyperlink_Click(object sender, RoutedEventArgs e)
    {
        ContextHelpProvider.ShowHelp(1092);
    }
}
