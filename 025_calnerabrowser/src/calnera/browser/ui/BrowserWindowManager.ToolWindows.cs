namespace calnera.browser.ui
{
    public partial class BrowserWindowManager
    {
        /// <summary>Makes the WPF window a tool window of the main window (owned by it, so it stays above it).</summary>
        public void AddAsToolWindow(System.Windows.Window window)
        {
            SetOwner(window);
        }

        /// <summary>Releases the WPF window from the main window again.</summary>
        public void RemoveAsToolWindow(System.Windows.Window window)
        {
            new System.Windows.Interop.WindowInteropHelper(window).Owner = System.IntPtr.Zero;
        }
    }
}
