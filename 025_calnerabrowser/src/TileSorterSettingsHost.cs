/*
 * Lets Windows Forms code show the WPF tile sorter settings control. It sets the view model as the
 * control's DataContext and wraps the control in an ElementHost.
 */
using System.Windows.Forms;

using Forms = System.Windows.Forms;

namespace calnera.browser
{
  public static class TileSorterSettingsHost
  {
    public static Control GetHostedSettings(TileSorterSettingsViewModel viewModel)
    {
      var control = new TileSorterSettingsControl();
      control.DataContext = viewModel;

      Forms.Integration.ElementHost host = new()
      {
        Child = control
      };

      return host;
    }
  }
}
