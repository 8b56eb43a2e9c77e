namespace calnera.browser
{
    public static partial class WindowDialogExtensions
    {
        /// <summary>
        /// Shows the window modally over a WinForms owner (a dialog that opens a WPF dialog); with
        /// overMainWindow, or with no owner, as <see cref="ShowDialog(System.Windows.Window, bool)"/>.
        /// </summary>
        public static bool? ShowDialog(this System.Windows.Window window, System.Windows.Forms.IWin32Window owner, bool overMainWindow)
        {
            if (owner != null && !overMainWindow)
                new System.Windows.Interop.WindowInteropHelper(window).Owner = owner.Handle;
            return ShowDialog(window, overMainWindow);
        }
    }
}
