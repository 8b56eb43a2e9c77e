/*
 * Code-behind for the advanced modification dialog: it opens a fixed context help topic and marks
 * typed text that holds any non-digit as handled.
 */
using System.Windows;
using System.Windows.Input;
using BrowserControls;
using Vision.Wpf.Controls;

namespace calnera.objectstoreui.ui;

public partial class AdvancedModificationDialog : CalneraDialogWindow
{
	private static System.Text.RegularExpressions.Regex NoneDigitRegex = new System.Text.RegularExpressions.Regex("[^0-9]+");

	public AdvancedModificationDialog()
	{
		InitializeComponent();
	}

	private void Help_Executed(object sender, ExecutedRoutedEventArgs e)
	{
		e.Handled = true;
		ContextHelpProvider.ShowHelp(5012);
	}

	private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
	{
		// The pattern is unanchored, so input like '-' or '4a' is marked handled, while '42' is
		// not.
		e.Handled = NoneDigitRegex.IsMatch(e.Text);
	}
}
