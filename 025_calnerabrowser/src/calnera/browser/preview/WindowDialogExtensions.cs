namespace calnera.browser
{
    /// <summary>
    /// Opening WPF dialogs from the program.
    /// </summary>
    public static partial class WindowDialogExtensions
    {
        /// <summary>
        /// Shows the window modally. With overMainWindow it is owned by the main window (through
        /// the window manager, which counts it as an open modal window); otherwise it has no owner.
        /// </summary>
        public static bool? ShowDialog(this System.Windows.Window window, bool overMainWindow)
        {
            return overMainWindow ? BrowserUI.WindowManager.ShowDialog(window) : window.ShowDialog();
        }
    }
}
