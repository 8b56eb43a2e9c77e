/*
 * Code-behind for a modal dialog. The OK and Cancel handlers set DialogResult to true or false and
 * then close the window, so a caller that opened it with ShowDialog can read which button was
 * used.
 */
using System.Windows;
using System.Windows.Controls;

namespace calnera.analysis.ui.generic.objects
{
    /// <summary>
    /// Interaction logic for EditFeaturesNameDialog.xaml
    /// </summary>
    public partial class EditFeaturesNameDialog : Window
    {
        public EditFeaturesNameDialog()
        {
            InitializeComponent();
        }

        void Button_OkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        void Button_CancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        internal void SetMinimumHeight(EditFeaturesNameModel model)
        {
            // MinHeight is a WPF property in device-independent units, so the window cannot be
            // resized below 130 of them.
            const int minViewHeight = 130;

            MinHeight = minViewHeight;
        }

    }
}
