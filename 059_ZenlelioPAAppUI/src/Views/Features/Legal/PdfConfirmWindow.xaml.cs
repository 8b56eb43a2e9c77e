 using System.IO;
using System.Windows;
using Zenlelio.PA.App.UI.ViewModels.Features.Legal;

namespace Zenlelio.PA.App.UI.Views.Features.Legal
{
    using NLog;

    /// <summary>
    /// Interaction logic for PdfConfirmWindow.xaml
    /// </summary>
    public partial class PdfConfirmWindow
    {
        #region Static Fields

        /// <summary>
        /// One shared logger under a fixed name, so every window instance writes to the same log
        /// source.
        /// </summary>
        private static readonly ILogger Log = LogManager.GetLogger("PdfConfirmWindow");

        #endregion

        #region Construcors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfConfirmWindow"/> class.
        /// </summary>
        public PdfConfirmWindow()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Methods, private

        /// <summary>
        /// Wired to Loaded in the markup; the content is pushed here rather than in the constructor
        /// because the DataContext is usually assigned after construction.
        /// </summary>
        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            this.UpdateBrowserContent();
        }

        private void UpdateBrowserContent()
        {
            // The view model is read once at load; a DataContext swapped later does not refresh
            // the shown PDF.
            if (this.DataContext is PdfConfirmWindowViewModel model)
            {
                // LocalPath takes the unescaped path part of the Uri; the file name shown as the
                // title is taken from the same path.
                this.PdfView.SourcePath = model.CurrentPdfPath.LocalPath;
                this.PdfView.PdfTitle = Path.GetFileName(model.CurrentPdfPath.LocalPath);
            }
            else
            {
                // With the wrong DataContext the viewer stays empty and only this log entry
                // records it.
                Log.Error("DataContext should be of type {Type} but isn't.", typeof(PdfConfirmWindowViewModel));
            }
        }

        #endregion
    }
}
