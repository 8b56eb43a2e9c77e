/*
 * Declares two shared routed commands, one for editing and one for saving a metadata item.
 */
using System.Windows.Input;

namespace metadataviewer.controls
{
    public static class MetadataCommands
    {
        public static readonly RoutedCommand EditItem = new RoutedCommand();
        public static readonly RoutedCommand SaveItem = new RoutedCommand();
    }
}
