namespace calnera.browser.ui
{
    public partial interface IBrowserWindow
    {
        /// <summary>The window's active viewer; null when it shows none.</summary>
        Viewer GetActiveViewer();

        /// <summary>The view panel shown beside the window's active viewer; null when none is shown.</summary>
        IViewPanel GetViewPanel();
    }
}
