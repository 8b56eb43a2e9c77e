/*
 * Holds one shared routed command, NewStyle, for views to bind.
 */
using System.Windows.Input;

namespace calnera.objectstoreui.wpf.dialogs
{
	internal static class StyleEditorCommands
	{
		public static ICommand NewStyle = new RoutedCommand();
	}
}
