using calnera.browser.drawing;

namespace calnera.browser
{
    public partial interface ViewerControl
    {
        /// <summary>The layers painted over the viewer's image, or null for a viewer without layers.</summary>
        LayeredPane getLayeredPane();
    }

    public partial class ViewerManager
    {
        /// <summary>The layers of the viewer showing the viewer context, or null when it has none.</summary>
        public LayeredPane getLayeredPane(ViewerContext viewerContext)
        {
            if (viewerContext == null)
                return null;
            return getViewer(viewerContext)?.getViewerControl()?.getLayeredPane();
        }
    }
}
