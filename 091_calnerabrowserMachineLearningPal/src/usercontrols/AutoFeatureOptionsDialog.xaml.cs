/*
 * Code-behind for an options dialog. Cancel, Apply and Apply-and-run each store their choice in
 * the view model's Result and then close the window, so the caller reads Result after the window
 * has closed. Every button assumes DataContext is an AutoFeatureOptionsViewModel. Text boxes
 * commit their binding when they lose focus, and the mouse wheel steps the slider.
 */
using calnera.browser.MachineLearningPalette.viewmodels;
using Vision.Wpf.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace calnera.browser.MachineLearningPalette.usercontrols
{
    /// <summary>
    /// Interaction logic for AutoFeatureOptionsDialog.xaml
    /// </summary>
    public partial class AutoFeatureOptionsDialog : VisionWindow
    {
        public AutoFeatureOptionsDialog()
        {
            InitializeComponent();
        }
        
        private void Button_CancelClick(object sender, RoutedEventArgs e)
        {
            (DataContext as AutoFeatureOptionsViewModel)!.Result = AutoFeatureOptionsResult.Cancel;
            Close();
        }
        
        private void Button_ApplyClick(object sender, RoutedEventArgs e)
        {
            (DataContext as AutoFeatureOptionsViewModel)!.Result = AutoFeatureOptionsResult.Apply;
            Close();
        }

        private void Button_ApplyAndRunClick(object sender, RoutedEventArgs e)
        {
            (DataContext as AutoFeatureOptionsViewModel)!.Result = AutoFeatureOptionsResult.ApplyAndReRun;
            Close();
        }

        private void TextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Pushes the typed text to the source, then reads the source back, so the box shows
            // the value the source actually kept.
            System.Windows.Data.BindingExpression be = ((sender as TextBox)!).GetBindingExpression(TextBox.TextProperty);
            be.UpdateSource();
            be.UpdateTarget();
        }

        private void SliderPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // A standard wheel notch has Delta 120, so each notch moves the slider by one
            // SmallChange. For example, Delta -240 lowers Value by 2 × SmallChange.
            FeautreSlider.Value += FeautreSlider.SmallChange * e.Delta / 120.0;
        }
    }
}
