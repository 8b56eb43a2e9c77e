/*
 * Hosts the structure editor in a window. SetViewerContext hands the viewer context to both the
 * window and m_editor, and a close that is not cancelled clears both again. Undo and redo
 * shortcuts pressed in the window go to the browser's action manager.
 */
using calnera;
using calnera.browser;
using static calnera.BrowserUI;
using System;
using System.Windows;
using System.Windows.Input;
using BrowserControls;
using System.Windows.Forms;


namespace metadataviewer.dialogs
{
  /// <summary>
  /// Interaction logic for EditStructureDialog.xaml
  /// </summary>
  internal partial class EditStructureDialog : Window
  {
    private ViewerContext m_viewerContext;

    public EditStructureDialog()
    {
      InitializeComponent();
    }

    protected override void OnSourceInitialized(EventArgs e)
    {
      base.OnSourceInitialized(e);
      // The native window handle exists only from OnSourceInitialized on, so the
      // VisionWindow.HandleWmHelp hook is added here and not in the constructor.
      System.Windows.Interop.HwndSource.FromHwnd(new System.Windows.Interop.WindowInteropHelper(this).Handle).AddHook(Vision.Wpf.Controls.VisionWindow.HandleWmHelp);
    }

    protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
    {
      base.OnClosing(e);

      // The context is cleared only when no handler cancelled the close, so a dialog that stays
      // open keeps working.
      if (!e.Cancel)
      {
        m_viewerContext = null;
        m_editor.SetViewerContext(null);
      }
    }

    protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
    {
      base.OnKeyDown(e);

      if (e.Handled)
      {
        return;
      }


      // The WPF key becomes a WinForms Keys value combined with the currently held modifiers, for
      // example Z with Ctrl held gives Keys.Z | Keys.Control, which is the form passed to the
      // binding service.
      var key = (Keys)KeyInterop.VirtualKeyFromKey(e.Key) | Control.ModifierKeys;

      var binding = BrowserUI.BindingService.getBinding(key);
      var action = binding?.ActionId;
      // Only the undo and redo bindings run here; other shortcuts are ignored by this window.
      if (action == "calnera.vision.edit.undo" ||
          action == "calnera.vision.edit.redo")
      {
        BrowserUI.ActionManager.runActionWithLogging(binding.ActionId, m_viewerContext, null, "shortcut");
      }
    }
    public void SetViewerContext(ViewerContext viewerContext)
    {
      m_viewerContext = viewerContext;
      m_editor.SetViewerContext(viewerContext);
    }
    private void Button_Click(object sender, RoutedEventArgs e)
    {
      Close();
    }
    private void Help_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      ContextHelpProvider.ShowHelp(8007);
    }
  }
}
