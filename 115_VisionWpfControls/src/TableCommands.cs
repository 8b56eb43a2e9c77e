/*
 * Declares three routed UI commands for table columns: sort ascending, sort descending and hide.
 * Views reference them through the static properties and supply the actual behavior with command
 * bindings.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;

namespace Vision.Wpf.Controls
{
    public static class TableCommands
    {
        /// <summary>
        /// Arguments are the display text, the command name and the owner type; each command is
        /// created once when the class is first used.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:Benennungsstile", Justification = "<Pending>")]
        public static RoutedUICommand SortColumnAscendingCommand { get; } = new RoutedUICommand(
            "Sort Column Ascending", nameof(SortColumnAscendingCommand), typeof(TableCommands));

        public static RoutedUICommand SortColumnDescendingCommand { get; } = new RoutedUICommand(
            "Sort Column Descending", nameof(SortColumnDescendingCommand), typeof(TableCommands));

        public static RoutedUICommand HideColumnCommand { get; } = new RoutedUICommand(
            "Hide Column", nameof(HideColumnCommand), typeof(TableCommands));

    }
}
