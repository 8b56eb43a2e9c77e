/*
 * Wraps either the COM common item dialog or the classic WinForms OpenFileDialog, choosing one in
 * the constructor by SupportsNewDialogs; every member checks which of the two exists. Read-only
 * opening is the classic dialog's checkbox, or, on the COM dialog, a drop-down on the Open button
 * whose selected item is read back. File names come from the classic dialog or from the COM
 * dialog's result shell items as file-system paths. Disposal releases the COM object and, when
 * called explicitly, disposes the classic dialog.
 */
namespace BrowserControls.WindowsFileDialogs
{
    using System;
    using System.Windows.Forms;
    using System.Runtime.InteropServices;
    using System.ComponentModel;

    public class WinFileOpenDialog	: WinFileDialog, System.IDisposable
    {
        // 0: open
        // 1: open as readonly
        static private int OPENCHOICES = 0;
        /// <summary>
        /// These are the item ids within the OPENCHOICES drop-down control; ReadOnlyChecked
        /// compares the selected id against OPEN_AS_READONLY.
        /// </summary>
        static private int OPEN			= 0;
        static private int OPEN_AS_READONLY = 1;

        bool m_disposed;

        public WinFileOpenDialog()
		{
            // try to load the new File Open Dialog (Vista or above is needed for using it)
            if (SupportsNewDialogs)
                m_dialog = (IFileOpenDialog) new FileOpenDialogWrapper();
            else
                m_classicDialog = new OpenFileDialog();
        }

        // Destructor
        ~WinFileOpenDialog()
        {
            // The finalizer passes false, so only the COM object is released and the managed
            // dialog is left alone.
            Dispose( false );
        }

        // Public implementation of Dispose pattern callable by consumers. 
        public void Dispose()
        {
            Dispose( true );
            GC.SuppressFinalize( this );
        }

        [Description("Specifies, whether or not the open dialog has capabilites to open a file as read-only.")]
        [Category("Appearance")]
        public bool ShowReadOnly
        {
            get
            {
                return m_showReadOnly;
            }
            set
            {
                // On the COM dialog, setting true adds the drop-down with two items labelled from
                // ComDlgResources; setting false changes nothing.
                if (m_classicDialog != null)
                    m_classicDialog.ShowReadOnly = value;
                else
                {
                    if (value == true)
                    {
                        IFileDialogCustomize cust = (IFileDialogCustomize) m_dialog;
                        cust.EnableOpenDropDown(OPENCHOICES);
                        cust.AddControlItem(OPENCHOICES, OPEN, ComDlgResources.LoadString(ComDlgResourceId.OpenButton));
                        cust.AddControlItem(OPENCHOICES, OPEN_AS_READONLY, ComDlgResources.LoadString(ComDlgResourceId.ReadOnly));

                        m_showReadOnly = true;
                    }
                }
            }
        }

        [Description("Specifies, whether or not to open a file read-only.")]
        [Category("Behavior")]
        public bool ReadOnlyChecked
        {
            get
            {
                // On the COM dialog, the value is the drop-down's selected item, and it is false
                // when the drop-down was never added.
                if (m_classicDialog != null)
                    return m_classicDialog.ReadOnlyChecked;
                else
                {
                    if (this.ShowReadOnly)
                    {
                        int selected;
                        ((IFileDialogCustomize) m_dialog).GetSelectedControlItem(OPENCHOICES, out selected);
                        return (selected == OPEN_AS_READONLY);
                    }
                    else
                        return false;
                }
            }
            set
            {
                // Only the classic dialog accepts a value; on the COM dialog the user's drop-down
                // choice decides.
                if (m_classicDialog != null)
                    m_classicDialog.ReadOnlyChecked = value;
            }
        }

        public override string[] FileNames
        {
            get
            {
                if (m_classicDialog != null)
                    return m_classicDialog.FileNames;
                else
                {
                    // The result array is read from the COM dialog after it has been shown; each
                    // item is converted to its file-system path.
                    IShellItemArray array;
                    m_dialog.GetResults(out array);

                    uint count;
                    array.GetCount(out count);

                    string[] result = new string[(int) count];
                    for (uint u = 0; u < count; u++)
                    {
                        IShellItem item;
                        array.GetItemAt(u, out item);
                        item.GetDisplayName(SIGDN.FILESYSPATH, out result[u]);
                    }

                    return result;
                }
            }
        }

        internal override IFileDialog Dialog
        {
            get { return m_dialog; }
        }

        protected internal override FileDialog ClassicDialog
        {
            get { return m_classicDialog; }
        }

        private void Dispose(bool disposing)
        {
            if (m_disposed)
                return;

            // The COM object is released even from the finalizer, since its lifetime is not
            // managed by the garbage collector.
            if (m_dialog != null)
                Marshal.FinalReleaseComObject(m_dialog);

            // The managed dialog is disposed only on an explicit Dispose, because during
            // finalization it may already have been finalized.
            if ((disposing == true) && (m_classicDialog != null))
                m_classicDialog.Dispose();

            m_disposed = true;
        }

        IFileOpenDialog m_dialog;
        OpenFileDialog m_classicDialog;

        bool m_showReadOnly;
    }
}
