namespace calnera.browser.ui
{
    public partial interface IBrowserWindow
    {
        /// <summary>The workspace the window shows; setting one lays out its grid of viewers.</summary>
        Workspace Workspace { get; set; }

        /// <summary>The viewer in the cell of the window's grid; null when the cell holds none.</summary>
        Viewer GetViewer(int column, int row);
    }
}
