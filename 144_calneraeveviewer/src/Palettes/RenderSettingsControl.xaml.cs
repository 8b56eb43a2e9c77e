/*
 * Code-behind for the render settings panel that forwards slider drag start and end to its
 * RenderSettingsViewModel data context.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using calnera.browser.commands;

namespace calnera.eveviewer.Palettes
{
	public partial class RenderSettingsControl : UserControl
	{
		public RenderSettingsControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Regular sliders bracket each drag with StartDragging and EndDragging, while the combined
		/// smoothing slider instead toggles a flag on the view model.
		/// </summary>
		private void Slider_DragStarted(object sender, DragStartedEventArgs e)
		{
			(DataContext as RenderSettingsViewModel).StartDragging();
		}

		private void Slider_DragCompleted(object sender, DragCompletedEventArgs e)
		{
			(DataContext as RenderSettingsViewModel).EndDragging();
		}

		private void CombinedSmoothingSlider_DragStarted(object sender, DragStartedEventArgs e)
		{
			(DataContext as RenderSettingsViewModel).IsCombinedSmoothingSliderDragging = true;
		}

		private void CombinedSmoothingSlider_DragCompleted(object sender, DragCompletedEventArgs e)
		{
			(DataContext as RenderSettingsViewModel).IsCombinedSmoothingSliderDragging = false;
		}
	}
}
