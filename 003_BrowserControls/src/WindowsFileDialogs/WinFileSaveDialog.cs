using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace BrowserControls.WindowsFileDialogs
{
    /// <summary>
    /// Wraps either the shell's COM save dialog or the classic SaveFileDialog; exactly one of
    /// m_dialog and m_classicDialog is non-null.
    /// </summary>
    public class WinFileSaveDialog : WinFileDialog, System.IDisposable
    {
        bool m_disposed;
        IFileSaveDialog m_dialog;
        SaveFileDialog m_classicDialog;

        public WinFileSaveDialog()
		{
            // try to load the new File Save Dialog (Vista or above is needed for using it)
            if (SupportsNewDialogs)
                m_dialog = (IFileSaveDialog) new FileSaveDialogWrapper();
            else
                m_classicDialog = new SaveFileDialog();
        }

        // Destructor
        ~WinFileSaveDialog()
        {
            Dispose( false );
        }

        // Public implementation of Dispose pattern callable by consumers. 
        public void Dispose()
        {
            Dispose( true );
            GC.SuppressFinalize( this );
        }

        internal override IFileDialog Dialog
        {
            get { return m_dialog; }
        }

        protected internal override FileDialog ClassicDialog
        {
            get { return m_classicDialog; }
        }

        // Private implementation of Dispose pattern. 
        private void Dispose(bool disposing)
        {
            // Runs from both Dispose and the finalizer; the flag makes repeated calls do nothing.
            if (m_disposed)
                return;

            if (m_dialog != null)
                Marshal.FinalReleaseComObject(m_dialog);

            // The managed classic dialog is only disposed when called from Dispose, never from the
            // finalizer.
            if ((disposing == true) && (m_classicDialog != null))
                m_classicDialog.Dispose();

            m_disposed = true;
        }
    }
}
