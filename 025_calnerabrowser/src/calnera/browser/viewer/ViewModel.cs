using System.Drawing;

namespace calnera.browser
{
    /// <summary>
    /// What a viewer shows of its document: the view bounds and the selection. A viewer factory
    /// makes it for a viewer context, which receives its events.
    /// </summary>
    public partial class ViewModel
    {
        private readonly ViewSelection m_viewSelection = new ViewSelection();
        private Rectangle m_viewBounds;

        public ViewModel(ViewModelEventHandler viewModelEventHandler)
        {
            ViewModelEventHandler = viewModelEventHandler;
        }

        public ViewModelEventHandler ViewModelEventHandler { get; }

        public Document getDocument()
        {
            return ViewModelEventHandler != null ? ViewModelEventHandler.getDocument() : m_document;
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
            ViewModelEventHandler.fireViewPortChanged(new ViewPortChangedEventArgs(ViewPortChange.Bounds));
        }

        /// <summary>
        /// Lets go of what the view model holds; called when its viewer goes away.
        /// </summary>
        public virtual void Free()
        {
            m_viewSelection.Clear();
        }
    }
}
