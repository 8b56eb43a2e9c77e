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
        private Document m_document;

        public ViewModel(ViewModelEventHandler viewModelEventHandler)
        {
            ViewModelEventHandler = viewModelEventHandler;
            m_document = viewModelEventHandler?.getDocument();
        }

        /// <summary>Whether the viewer of the view model is drawing.</summary>
        public enum RenderState
        {
            Idle,
            Rendering
        }

        public ViewModelEventHandler ViewModelEventHandler { get; }

        public Document getDocument()
        {
            return ViewModelEventHandler != null ? ViewModelEventHandler.getDocument() : m_document;
        }

        /// <summary>
        /// Tells the view model the document its viewer shows now; the viewer context calls it
        /// before it sets the scope of the new document.
        /// </summary>
        public virtual void setDocument(Document document)
        {
            if (ReferenceEquals(m_document, document))
            {
                return;
            }
            Document oldDocument = m_document;
            m_document = document;
            OnDocumentChanged(oldDocument, document);
        }

        /// <summary>The viewer shows another document (either may be null).</summary>
        protected virtual void OnDocumentChanged(Document oldDocument, Document newDocument)
        {
            m_viewSelection.Clear();
        }

        /// <summary>
        /// Takes over what another view model of the same viewer shows, e.g. when the viewer type
        /// changes.
        /// </summary>
        public virtual void copyState(ViewModel anotherViewModel)
        {
            if (anotherViewModel == null)
            {
                return;
            }
            m_viewSelection.SetRange(anotherViewModel.getViewSelection().ToArray());
        }

        public ViewSelection getViewSelection()
        {
            return m_viewSelection;
        }

        public virtual Rectangle getViewBounds()
        {
            return m_viewBounds;
        }

        public virtual void setViewBounds(Rectangle bounds)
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
