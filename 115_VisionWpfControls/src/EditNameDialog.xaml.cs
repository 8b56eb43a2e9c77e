/*
 * Code-behind for a name-editing dialog: OK closes it with a true result, and the help command
 * opens the topic whose id the bound EditNameModel supplies.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace Vision.Wpf.Controls;

public partial class EditNameDialog : VisionWindow
{
	public EditNameDialog()
	{
		InitializeComponent();
	}

	private void OnOK_Click(object sender, RoutedEventArgs e)
	{
		DialogResult = true;
		Close();
	}

	private void Help_Executed(object sender, ExecutedRoutedEventArgs e)
	{
		// Shows nothing when the DataContext isn't an EditNameModel or its HelpId is null.
		var helpId = (DataContext as EditNameModel)?.HelpId;
		if (helpId.HasValue)
		{
			HelpProvider.Show(helpId.Value);
		}
	}
}
