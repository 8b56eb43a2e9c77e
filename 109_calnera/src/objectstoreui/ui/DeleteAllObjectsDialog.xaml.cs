/*
 * Code-behind for a confirmation dialog: OK sets a true result, which also closes a window shown
 * with ShowDialog, Cancel sets false and closes, and help opens a fixed topic.
 */
using System.Windows;
using System.Windows.Input;
using BrowserControls;
using Vision.Wpf.Controls;

namespace calnera.objectstoreui.ui;

internal partial class DeleteAllObjectsDialog : VisionWindow
{
	public DeleteAllObjectsDialog()
	{
		InitializeComponent();
	}

	private void OnOk(object sender, RoutedEventArgs e)
	{
		DialogResult = true;
	}

	private void OnCancel(object sender, RoutedEventArgs e)
	{
		DialogResult = false;
		Close();
	}

	private void Help_Executed(object sender, ExecutedRoutedEventArgs e)
	{
		ContextHelpProvider.ShowHelp(5027);
		e.Handled = true;
	}
}
