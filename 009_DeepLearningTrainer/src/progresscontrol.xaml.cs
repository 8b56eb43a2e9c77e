/*
 * Code-behind for the progress view. It opens help topic 7004 on a left click, but only while the
 * control is bound to a ProgressViewModel.
 */
namespace DeepLearningTrainer
{
    using System.Windows.Controls;
    using System.Windows.Input;

    using Microsoft.Win32;

    using BrowserControls;

    public partial class ProgressControl : UserControl
    {
        public ProgressControl()
        {
            this.InitializeComponent();
        }

        private void ContentControl_MouseLeftClick(object sender, MouseButtonEventArgs e)
        {
            if (this.DataContext is ProgressViewModel)
            {
                ContextHelpProvider.ShowHelp(7004);
                // Marking the event handled keeps the click from bubbling on to parent elements.
                e.Handled = true;
            }
        }
    }
}
