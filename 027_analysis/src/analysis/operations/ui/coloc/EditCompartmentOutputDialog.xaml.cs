/*
 * Code-behind for the dialog that edits a compartment node's outputs. OK and Cancel set
 * DialogResult before closing. SetMinimumHeight must be called with the dialog's model before
 * showing it, so the window is tall enough for the optional feature rows and the item list.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Vision.Wpf.Controls;

namespace analysis.operations.ui.coloc
{
	/// <summary>
	/// Interaction logic for EditCompartmentOutputDialog.xaml
	/// </summary>
	public partial class EditCompartmentOutputDialog : VisionWindow
	{
		public EditCompartmentOutputDialog()
		{
			InitializeComponent();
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

		internal void SetMinimumHeight(EditCompartmentOutputModel model)
		{
			// The base is 130, plus 25 per visible option, plus 30 per item capped at 120. For
			// example, with overlap and distance shown and 5 items, the result is 130 + 50 + 120 =
			// 300.
			int minHeight = 130;
			if (model.ShowOverlapFeature)
			{
				minHeight += 25;
			}
			if (model.ShowDistanceFeature)
			{
				minHeight += 25;
			}
			if (model.ShowProvideModeTags)
			{
				minHeight += 25;
			}

			if (model.Items != null && model.Items.Count > 0)
			{
				minHeight += Math.Min(30 * model.Items.Count, 120);
			}

			MinHeight = minHeight;
		}

		private void Help_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			BrowserControls.ContextHelpProvider.ShowHelp(1057);
			e.Handled = true;
		}
	}
}
