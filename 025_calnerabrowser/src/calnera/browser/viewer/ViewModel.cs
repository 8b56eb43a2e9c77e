using System.Drawing;

namespace calnera.browser
{
    /// <summary>
    /// What a viewer shows of its document: the view bounds and the selection.
    /// </summary>
    public class ViewModel
    {
        private readonly ViewSelection m_viewSelection = new ViewSelection();
        private Rectangle m_viewBounds;

        public ViewModel(ViewerContext viewerContext)
        {
            ViewerContext = viewerContext;
        }

        public ViewerContext ViewerContext { get; }

        public Document getDocument()
        {
            return ViewerContext.getDocument();
        }

        public ViewSelection getViewSelection()
        {
            return m_viewSelection;
        }

        public Rectangle getViewBounds()
        {
            return m_viewBounds;
        }

        public void setViewBounds(Rectangle bounds)
        {
            if (m_viewBounds == bounds)
            {
                return;
            }
            m_viewBounds = bounds;
            ViewerContext.fireViewPortChanged(new ViewPortChangedEventArgs(ViewPortChange.Bounds));
        }
    }
}
