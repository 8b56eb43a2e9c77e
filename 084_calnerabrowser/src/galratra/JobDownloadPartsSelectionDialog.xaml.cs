/*
 * Modal dialog where the user picks which parts of a job to download and how to open them. It
 * binds to its own bool properties and reports the choice through DialogResult. DownloadImage
 * starts checked, and HasOpenDocument comes from the caller.
 */
using System.Windows;


namespace calnera.browser.galratra
{
    /// <summary>
    /// Interaction logic for JobDownloadPartsSelectionDialog.xaml
    /// </summary>
    public partial class JobDownloadPartsSelectionDialog : Window
    {
        public JobDownloadPartsSelectionDialog(bool hasOpenDocument)
        {

            HasOpenDocument = hasOpenDocument;
            DownloadImage = true;
            // Values are set before InitializeComponent because these auto-properties raise no
            // change notification, so bindings see only what is set before they first read.
            this.DataContext = this;
            InitializeComponent();
        }

        public bool DownloadImage { get; set; }
        public bool DownloadPipeline { get; set; }

        public bool HasOpenDocument { get; set; }

        public bool CreateNewImage { get; set; }
        public bool OpenInCurrentImage { get; set; }

        void Button_Cancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            // Cancel and Download differ only in the DialogResult they leave for the caller of
            // ShowDialog.
            Close();
        }

        void Button_Download(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
