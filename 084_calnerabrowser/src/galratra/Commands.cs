/*
 * Declares one shared WPF routed UI command, CheckConnection, owned by the Commands class.
 */
using System.Windows.Input;

namespace calnera.browser.galratra;

public static class Commands
{
    public static RoutedUICommand CheckConnection = new("CheckConnection", "CheckConnectionCommand", typeof(Commands));
}
