using System;
using System.Drawing;
using calnera.ImageAbstraction;

namespace calnera.browser
{
    /// <summary>
    /// The state a viewer shares with the tools, palettes and actions working on it: the shown
    /// document and its stack view model, and the events of changes to them. A viewer holds a
    /// lock on the document it shows.
    /// </summary>
    public class ViewerContext
    {
        private readonly StackViewModel m_stackViewModel;
        private readonly string m_viewerFactoryId;
        private Document m_document;
        private ViewerDocumentLock m_documentLock;
        private Rectangle m_viewerBounds;

        public ViewerContext(string viewerFactoryId = null)
        {
            m_viewerFactoryId = viewerFactoryId;
            m_stackViewModel = new StackViewModel(this);
        }

        public UserDataStore UserData { get; } = new UserDataStore();

        public event DocumentChangedEventHandler DocumentChanged;
        public event DocumentClosingEventHandler DocumentClosing;
        public event ScopeEventHandler ScopeChanged;
        public event FramePlaneEventHandler FrameChanged;
        public event FramePlaneEventHandler PlaneChanged;
        public event ViewPortChangedEventHandler ViewPortChanged;
        public event ChannelVisibilityChangedEventHandler ChannelVisibilityChanged;

        public Document getDocument()
        {
            return m_document;
        }

        public bool hasDocument()
        {
            return m_document != null;
        }

        public ViewModel getViewModel()
        {
            return m_stackViewModel;
        }

        public StackViewModel getStackViewModel()
        {
            return m_stackViewModel;
        }

        public string getViewerFactoryId()
        {
            return m_viewerFactoryId;
        }

        public Rectangle getViewerBounds()
        {
            return m_viewerBounds;
        }

        public void setViewerBounds(Rectangle bounds)
        {
            m_viewerBounds = bounds;
        }

        /// <summary>
        /// Shows the document (null shows none) with its default scope; the viewer's lock moves
        /// from the old document to the new one.
        /// </summary>
        public void setDocument(Document document)
        {
            Document oldDocument = m_document;
            if (ReferenceEquals(oldDocument, document))
            {
                return;
            }
            if (oldDocument != null)
            {
                oldDocument.ScopeRemoved -= OnScopeRemoved;
                Browser.DocumentHandler.DocumentAboutToClose -= OnDocumentAboutToClose;
                m_documentLock?.Release();
                m_documentLock = null;
            }
            m_document = document;
            if (document != null)
            {
                m_documentLock = new ViewerDocumentLock(this);
                m_documentLock.Acquire();
                document.ScopeRemoved += OnScopeRemoved;
                Browser.DocumentHandler.DocumentAboutToClose += OnDocumentAboutToClose;
            }
            m_stackViewModel.getViewSelection().Clear();
            m_stackViewModel.setScope(document?.ImageContainer?.DefaultImage);
            DocumentChanged?.Invoke(this, new DocumentChangedEventArgs(oldDocument, document));
        }

        /// <summary>
        /// Asks the parts working on this viewer whether its document may close; when none
        /// cancels, the viewer lets go of the document. Returns whether it did.
        /// </summary>
        public bool closeDocument()
        {
            if (m_document == null)
            {
                return true;
            }
            var args = new DocumentClosingEventArgs(m_document, this);
            DocumentClosing?.Invoke(this, args);
            if (args.Cancel)
            {
                return false;
            }
            setDocument(null);
            return true;
        }

        public void fireScopeChanged(IImage5D scope)
        {
            ScopeChanged?.Invoke(this, new ScopeEventArgs(scope));
        }

        public void fireFrameChanged(uint frame)
        {
            FrameChanged?.Invoke(this, new FramePlaneEventArgs((int)frame, (int)m_stackViewModel.getPlane()));
        }

        public void firePlaneChanged(uint plane)
        {
            PlaneChanged?.Invoke(this, new FramePlaneEventArgs((int)m_stackViewModel.getTick(), (int)plane));
        }

        public void fireViewPortChanged(ViewPortChangedEventArgs args)
        {
            ViewPortChanged?.Invoke(this, args);
        }

        public void fireChannelVisibilityChanged(IImage5D scope, int[] visibleChannels)
        {
            ChannelVisibilityChanged?.Invoke(this, new ChannelVisibilityChangedEventArgs(scope, visibleChannels));
        }

        private void OnScopeRemoved(object sender, ScopeEventArgs e)
        {
            if (ReferenceEquals(e.Image, m_stackViewModel.getScope()))
            {
                m_stackViewModel.setScope(m_document?.ImageContainer?.DefaultImage);
            }
        }

        private void OnDocumentAboutToClose(object sender, DocumentClosingEventArgs e)
        {
            if (ReferenceEquals(e.Document, m_document) && !closeDocument())
            {
                e.Cancel = true;
            }
        }
    }
}
