/*
 * Code-behind for the .zpipeline import dialog, working on a ZPipelineImportViewModel held in
 * DataContext; the confirm button closes the dialog with DialogResult true.
 */
using System.IO;
using System.Windows;
using System.Windows.Input;
using BrowserControls;
using Ookii.Dialogs.Wpf;

namespace calnera.analysisui.wpf
{
  /// <summary>
  /// Interaction logic for ZPipelineImportDialog.xaml
  /// </summary>
  public partial class ZPipelineImportDialog : Window
  {
    public ZPipelineImportDialog()
    {
      InitializeComponent();
    }

    private void Help_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      ContextHelpProvider.ShowHelp(1023);
      // Marked handled so the help command is not processed any further.
      e.Handled = true;
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
      DialogResult = true;
      Close();
    }

    private void OnBrowseButton_Click(object sender, RoutedEventArgs e)
    {
      if(DataContext is ZPipelineImportViewModel model)
      {
        var dialog = new VistaFolderBrowserDialog();
        if (dialog.ShowDialog() == true)
        {
          var name = model.PipelineName;
          // The target is the chosen folder plus the pipeline name; for example, D:\Work and
          // Pipeline give D:\Work\Pipeline.
          model.TargetFolder = Path.Combine(dialog.SelectedPath, name);
        }
      }
    }
  }
}
