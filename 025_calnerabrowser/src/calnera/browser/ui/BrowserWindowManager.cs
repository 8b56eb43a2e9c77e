using System.Linq;
using System.Windows.Forms;
using System.Windows.Interop;

namespace calnera.browser.ui
{
    /// <summary>
    /// Opens the program's dialogs and windows over the main window and keeps the tool windows
    /// owned by it.
    /// </summary>
    public partial class BrowserWindowManager
    {
        private int m_openModalWindows;

        /// <summary>Shows the dialog modally over the owner (default: the main window).</summary>
        public DialogResult showDialog(Form dialog, System.Windows.Forms.IWin32Window owner = null)
        {
            m_openModalWindows++;
            try
            {
                return dialog.ShowDialog(owner ?? BrowserUI.MainWindow);
            }
            finally
            {
                m_openModalWindows--;
            }
        }

        /// <summary>Shows the WPF window modally over the main window.</summary>
        public bool? ShowDialog(System.Windows.Window window)
        {
            SetOwner(window);
            m_openModalWindows++;
            try
            {
                return window.ShowDialog();
            }
            finally
            {
                m_openModalWindows--;
            }
        }

        /// <summary>Whether a dialog opened here or another modal form is open.</summary>
        public bool IsModalWindowOpen()
        {
            return m_openModalWindows > 0 || Application.OpenForms.Cast<Form>().Any(f => f.Modal);
        }

        /// <summary>Shows the form as a tool window of the main window.</summary>
        public void openToolWindow(Form form)
        {
            MakeToolWindow(form);
            form.Show();
        }

        public void openToolWindow(System.Windows.Window window)
        {
            SetOwner(window);
            window.Show();
        }

        public void OpenToolWindow(System.Windows.Window window)
        {
            openToolWindow(window);
        }

        /// <summary>
        /// Shows the WPF window as a tool window of the main window; forceClose is its close path,
        /// called when the main window closes.
        /// </summary>
        public void OpenToolWindow(System.Windows.Window window, System.Action forceClose)
        {
            Form main = BrowserUI.MainWindow;
            if (main != null && forceClose != null)
            {
                FormClosedEventHandler onMainClosed = null;
                onMainClosed = (s, e) =>
                {
                    main.FormClosed -= onMainClosed;
                    forceClose();
                };
                main.FormClosed += onMainClosed;
                window.Closed += (s, e) => main.FormClosed -= onMainClosed;
            }
            openToolWindow(window);
        }

        public void openWindow(Form form)
        {
            form.Show();
        }

        public void OpenWindow(System.Windows.Window window)
        {
            SetOwner(window);
            window.Show();
        }

        /// <summary>Makes the form owned by the main window, so it stays above it.</summary>
        public void MakeToolWindow(Form form)
        {
            Form main = BrowserUI.MainWindow;
            if (main != null && main != form)
                form.Owner = main;
        }

        public void RemoveToolWindow(Form form)
        {
            if (form.Owner == BrowserUI.MainWindow)
                form.Owner = null;
        }

        /// <summary>The window showing the viewer context: the main window.</summary>
        public IBrowserWindow GetBrowserWindow(ViewerContext viewerContext)
        {
            return BrowserUI.MainWindow as IBrowserWindow;
        }

        public IBrowserWindow GetActiveBrowserWindow()
        {
            return BrowserUI.MainWindow as IBrowserWindow;
        }

        private static void SetOwner(System.Windows.Window window)
        {
            Form main = BrowserUI.MainWindow;
            if (main != null && main.IsHandleCreated)
                new WindowInteropHelper(window).Owner = main.Handle;
        }
    }
}
