/*
 * Confirmation dialog that closes with a true result on OK and false on Cancel, with a help
 * command that opens a context-help topic.
 */
#nullable enable
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using BrowserControls;
using Vision.Wpf.Controls;

namespace calnera.objectstoreui.wpf.dialogs
{
  public partial class ResetStyleRulesDialog : Window
  {
    public ResetStyleRulesDialog()
    {
      this.InitializeComponent();
    }

    protected override void OnSourceInitialized(EventArgs e)
    {
      base.OnSourceInitialized(e);

      // The window handle exists by the time OnSourceInitialized runs, so the help-message hook
      // from VisionWindow is attached here.
      HwndSource source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
      source!.AddHook(VisionWindow.HandleWmHelp);
    }

    private void OK_Click(object sender, RoutedEventArgs e)
    {
      this.DialogResult = true;
      this.Close();
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
      this.DialogResult = false;
      this.Close();
    }

    private void Help_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      ContextHelpProvider.ShowHelp(5007);
    }
  }
}
