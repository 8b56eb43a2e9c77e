/*
 * Code-behind for the window that runs a training. It blocks closing while the bound
 * RunTrainingViewModel reports CanClose as false, closes itself on Cancel, and opens a context
 * help topic chosen by the currently selected page.
 */
namespace DeepLearningTrainer.views
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Input;

    using Vision.Wpf.Controls;

    using BrowserControls;

    public partial class RunTrainingWindow : VisionWindow
    {
        internal RunTrainingWindow()
        {
            InitializeComponent();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            var runTrainingViewModel = DataContext as RunTrainingViewModel;
            // Only an explicit false from CanClose blocks closing. A null DataContext, or one of
            // another type, always lets the window close.
            if (runTrainingViewModel != null && runTrainingViewModel.CanClose == false)
            {
                e.Cancel = true;
                return;
            }
        }

        private void OnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void CommandBinding_OpenHelp(object sender, ExecutedRoutedEventArgs e)
        {
            // If the DataContext is not a RunTrainingViewModel, the help command does nothing.
            var runTrainingViewModel = DataContext as RunTrainingViewModel;
            if (runTrainingViewModel != null)
            {
                // Type patterns choose the topic: 7005 for the summary page, 7004 for the progress
                // page (the same topic ProgressControl opens), and 7006 for any other page. A null
                // page falls into default because type patterns do not match null.
                switch (runTrainingViewModel.SelectedPage)
                {
                    case TrainingStartSummaryViewModel _:
                        ContextHelpProvider.ShowHelp(7005);
                        break;
                    case ProgressViewModel _:
                        ContextHelpProvider.ShowHelp(7004);
                        break;
                    default:
                        ContextHelpProvider.ShowHelp(7006);
                        break;
                }
            }
        }
    }
}
