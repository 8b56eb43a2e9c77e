/*
 * Shows the success window after an upload; OK closes it with a true result and opens the dataset
 * link, if there is one, through the shell.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using BrowserControls;
using Microsoft.Extensions.Logging;
using Vision.Wpf.Controls;

namespace AITrainings
{
    public partial class UploadSucceededMessage : Window
    {
        public UploadSucceededMessage()
        {
            InitializeComponent();
        }

        private void OnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            NavigateToURI();
            Close();
        }

        private void NavigateToURI()
        {
            try
            {
                // An empty link, or a DataContext of another type, opens nothing.
                string uri = (DataContext as UploadSucceededMessageViewModel)?.DatasetURI;

                if (!string.IsNullOrEmpty(uri))
                {
                    // UseShellExecute lets the system open the link with its default handler.
                    Process.Start(new ProcessStartInfo()
                    {
                        FileName = uri,
                        UseShellExecute = true
                    });
                }
            }
            catch (Exception ex)
            {
                // A failure to start is only logged, and the window still closes.
                Log4NetCompatibility.Error(LogManager.GetLogger(typeof(UploadSucceededMessage)), "Process.Start failed", ex);
            }
        }

        private void CommandBinding_OpenHelp(object sender, ExecutedRoutedEventArgs e)
        {
            // Help is shown only when the window has its expected view model.
            if (DataContext is UploadSucceededMessageViewModel)
            {
                ContextHelpProvider.ShowHelp(8035);
            }
        }
    }

    internal class UploadSucceededMessageViewModel
    {
        public required string DatasetName { get; init; }
        public required string DatasetURI { get; init; }

        /// <summary>
        /// The dataset name is filled into the success text.
        /// </summary>
        public string Message => string.Format(Resources.ResourceStrings.AITrainingsUploadDialog_UploadSucceeded_Message, DatasetName);

    }
}
