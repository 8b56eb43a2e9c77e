/*
 * Code-behind for the preview and fine-tuning section that reports the start and end of threshold
 * and smoothing slider drags to the PCPanelViewModel set as its DataContext.
 */
namespace calnera.browser.MachineLearningPalette.usercontrols {
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using calnera.browser.MachineLearningPalette.viewmodels;

    /// <summary>
    /// Interaction logic for PreviewAndFinetunePart.xaml
    /// </summary>
    public partial class PreviewAndFinetunePart : UserControl  {
        public PreviewAndFinetunePart() {
            this.InitializeComponent();
        }

        /// <summary>
        /// Each Start call here is paired with an End call on DragCompleted, so the view model
        /// learns when a drag begins and ends apart from value changes.
        /// </summary>
        private void ThresholdSlider_DragStarted(object sender, DragStartedEventArgs e) {
            (this.DataContext as PCPanelViewModel)
                .StartDraggingThreshold();
        }

        private void ThresholdSlider_DragCompleted(object sender, DragCompletedEventArgs e) {
            (this.DataContext as PCPanelViewModel)
                .EndDraggingThreshold();
        }

        private void SmoothingSlider_DragStarted(object sender, DragStartedEventArgs e) {
            (this.DataContext as PCPanelViewModel)
                .StartDraggingSmoothing();
        }

        private void SmoothingSlider_DragCompleted(object sender, DragCompletedEventArgs e) {
            (this.DataContext as PCPanelViewModel)
                .EndDraggingSmoothing();
        }
    }
}
