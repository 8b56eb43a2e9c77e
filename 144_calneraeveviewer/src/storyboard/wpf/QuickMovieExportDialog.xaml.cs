using System.Windows;

namespace calnera.eveviewer.storyboard.wpf
{
    /// <summary>Asks where the quick movie export writes its movie (its data context: <see cref="QuickMovieExportDialogViewmodel"/>).</summary>
    public partial class QuickMovieExportDialog : Window
    {
        public QuickMovieExportDialog()
        {
            InitializeComponent();
        }

        private void ExportButtonClick(object sender, RoutedEventArgs e)
        {
            // Only a valid target (a folder and a file name) closes the dialog.
            if ((DataContext as QuickMovieExportDialogViewmodel)?.SaveFileInfo.IsValid != true)
                return;
            DialogResult = true;
        }
    }
}
