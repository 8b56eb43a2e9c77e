/*
 * An empty WPF user control with no content or behaviour of its own.
 */
using System.Windows.Controls;

namespace calnera.browser
{
  public class ViewerSettings : UserControl
  {
    public ViewerSettings()
    {
    }
  }
}
