/*
 * Code-behind for a modal dialog that reports OK or Cancel through DialogResult and routes the
 * native help message to the shared help handler.
 */
using calnera.browser;
using BrowserControls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Vision.Wpf.Controls;

namespace calnera.objectstoreui.wpf.dialogs;

public partial class ApplyStyleRulesDialog : Window
{
    public ApplyStyleRulesDialog()
    {
        InitializeComponent();
    }

    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);

        // The native window handle exists only after the source is initialized, so the help hook
        // is attached here and not in the constructor.
        System.Windows.Interop.HwndSource source = System.Windows.Interop.HwndSource.FromHwnd(new System.Windows.Interop.WindowInteropHelper(this).Handle);
        source.AddHook(VisionWindow.HandleWmHelp);
    }
    private void OK_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
        Close();
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }

    private void Help_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        // The help topic is opened by its fixed numeric id.
        ContextHelpProvider.ShowHelp(5007);
    }
}
