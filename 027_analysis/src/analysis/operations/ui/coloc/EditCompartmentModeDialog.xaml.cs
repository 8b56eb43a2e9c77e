/*
 * Code-behind for the WPF dialog that edits a compartment input's modes, overlap and distance. OK
 * and Cancel set DialogResult before closing, and the help command opens a fixed context help id.
 */
using System.Windows;
using System.Windows.Input;
using Vision.Wpf.Controls;

namespace analysis.operations.ui.coloc
{
	/// <summary>
	/// Interaction logic for EditCompartmentModeDialog.xaml
	/// </summary>
	public partial class EditCompartmentModeDialog : VisionWindow
	{
		public EditCompartmentModeDialog()
		{
			InitializeComponent();
		}

		private void TextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			// Pushing the text to the source and then reading it back makes the box show the value
			// as the source accepted it once focus leaves.
			var txtBox = sender as System.Windows.Controls.TextBox;
			var binding = txtBox.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty);
			binding.UpdateSource();
			binding.UpdateTarget();
		}

		private void Button_OkClick(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
			Close();
		}

		private void Button_CancelClick(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
			Close();
		}

		private void Help_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			BrowserControls.ContextHelpProvider.ShowHelp(1056);
			e.Handled = true;
		}
	}
}
