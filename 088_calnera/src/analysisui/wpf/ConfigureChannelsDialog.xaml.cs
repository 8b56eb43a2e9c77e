/*
 * Code-behind for the channel-renaming dialog, whose DataContext is the ConfigureChannelsModel.
 * Its handlers reset a row to its default name, accept with a true DialogResult, or open context
 * help.
 */
using System.Windows;
using System.Windows.Input;

namespace calnera.analysisui.wpf
{
  internal partial class ConfigureChannelsDialog : Window
  {
    public ConfigureChannelsDialog()
    {
      InitializeComponent();
    }

    public ConfigureChannelsModel Model
    {
      get { return DataContext as ConfigureChannelsModel; }
      set { DataContext = value; }
    }

    private void ResetCommand_Executed( object sender, ExecutedRoutedEventArgs e )
    {
      var item = e.Parameter as ConfigureChannelItem;

      // Clearing the override makes TargetName fall back to DefaultTargetName.
      if ( item != null ) item.TargetName = null;
    }

    private void OkButton_Click( object sender, RoutedEventArgs e )
    {
      DialogResult = true;
      Close();
    }

    private void Help_Executed( object sender, ExecutedRoutedEventArgs e )
    {
      BrowserControls.ContextHelpProvider.ShowHelp( 1027 );
      e.Handled = true;
    }
  }
}
