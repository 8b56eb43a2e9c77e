/*
 * Code-behind for the ROI clipping window: slider drags switch the view model's InteractiveMode,
 * and the OK button marks the edit to be applied when the window closes.
 */
using System.Windows;
using BrowserControls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Vision.Wpf.Controls;

namespace calnera.eveviewer.Palettes.ClippingPalette {
    /// <summary>
    /// Interaction logic for RoiClippingDialog.xaml
    /// </summary>
    public partial class RoiClippingDialog : VisionWindow {

        internal RoiClippingDialog() {
            this.InitializeComponent();
        }

        /// <summary>
        /// Drag start and drag end bracket an interactive operation in the controller.
        /// </summary>
        private void RangeSlider_ThumbDragStarted(object sender, DragStartedEventArgs e) {
            if (DataContext is RoiClippingViewModel context)
                context.InteractiveMode = true;
        }

        private void RangeSlider_ThumbDragCompleted(object sender, DragCompletedEventArgs e) {
            if (DataContext is RoiClippingViewModel context)
                context.InteractiveMode = false;
        }

        private void Help_Executed(object sender, ExecutedRoutedEventArgs e) {
            ContextHelpProvider.ShowHelp(2009);
            e.Handled = true;
        }

        /// <summary>
        /// ApplyOnClose must be set before Close, because the controller reads it in the Closed
        /// handler. Cancel leaves it unset, so nothing is applied.
        /// </summary>
        private void OnOKButton_Click(object sender, RoutedEventArgs e) {
            if (DataContext is RoiClippingViewModel context)
                context.ApplyOnClose = true;
            Close();
        }

        private void OnCancelButton_Click(object sender, RoutedEventArgs e) {
            Close();
        }
    }
}
