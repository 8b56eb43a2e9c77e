/*
 * Holds one shared routed command, OpenLink, for views to bind.
 */
using System.Windows.Input;

namespace calnera.analysisui.wpf
{
  internal static class HomeScreenCommands
  {
    public static ICommand OpenLink = new RoutedCommand();
  }
}
