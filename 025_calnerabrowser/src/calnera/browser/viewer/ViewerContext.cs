using System;
using System.Drawing;
using calnera.ImageAbstraction;
using Microsoft.Extensions.Logging;

namespace calnera.browser
{
    /// <summary>
    /// The state a viewer shares with the tools, palettes and actions working on it: the shown
    /// document and its stack view model, and the events of changes to them. A viewer holds a
    /// lock on the document it shows.
    /// </summary>
    public partial class ViewerContext : StackViewModelEventHandler, IContext
    {
        private ViewModel m_viewModel;
        private ViewerFactory m_viewerFactory;
        private Document m_document;
        private ViewerDocumentLock m_documentLock;
        private Rectangle m_viewerBounds;

        /// <summary>
        /// A viewer context showing no document, with a plain stack view model until a viewer
        /// type is set.
        /// </summary>
        public ViewerContext()
        {
            m_viewModel = new StackViewModel(this);
        }

        public UserDataStore UserData { get; } = new UserDataStore();

        public event DocumentChangedEventHandler DocumentChanged;
        public event DocumentClosingEventHandler DocumentClosing;
        public event ScopeEventHandler ScopeChanged;
        public event FramePlaneEventHandler FrameChanged;
        public event FramePlaneEventHandler PlaneChanged;
        public event ViewPortChangedEventHandler ViewPortChanged;
        public event ChannelVisibilityChangedEventHandler ChannelVisibilityChanged;
        public event EventHandler ViewerTypeChanging;
        public event EventHandler ViewerTypeChanged;
        /// <summary>Raised when the viewer of a new type has made its view model (with its layers).</summary>
        public event EventHandler ViewerInitialized;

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
            return m_viewModel;
        }

        /// <summary>The view model when the viewer shows a stack, else null.</summary>
        public StackViewModel getStackViewModel()
        {
            return m_viewModel as StackViewModel;
        }

        public ViewerFactory getViewerFactory()
        {
            return m_viewerFactory;
        }

        public string getViewerFactoryId()
        {
            return m_viewerFactory?.Id;
        }

        /// <summary>
        /// Switches the viewer type: the old type's view model is disposed, the new type makes a
        /// view model that shows the scope, time point and plane the old one showed (else the
        /// current document's default scope).
        /// </summary>
        public void setViewerFactory(ViewerFactory factory)
        {
            if (ReferenceEquals(factory, m_viewerFactory))
            {
                return;
            }
            // A viewer type that can't make its view model (e.g. refused by its licence) leaves the viewer as it was.
            ViewModel created = factory != null ? factory.createViewModel(this) : new StackViewModel(this);
            ViewerTypeChanging?.Invoke(this, EventArgs.Empty);
            ViewModel old = m_viewModel;
            StackViewModel shown = old as StackViewModel;
            IImage5D scope = shown?.getScope();
            uint tick = shown?.getTick() ?? 0, plane = shown?.getPlane() ?? 0;
            try
            {
                if (m_viewerFactory != null)
                {
                    m_viewerFactory.disposeViewModel(old);
                }
                else
                {
                    old.Free();
                }
            }
            catch (Exception ex)
            {
                // The model of a viewer whose control failed half-made may fail to let go; the switch goes on.
                LogManager.GetLogger(typeof(ViewerContext)).Error("Could not free the view model of " + getViewerFactoryId(), ex);
            }
            m_viewerFactory = factory;
            m_viewModel = created;
            StackViewModel stack = getStackViewModel();
            stack?.setScope(scope ?? m_document?.ImageContainer?.DefaultImage);
            // The new type goes on at the scope, time point and plane the old one showed.
            if (stack != null && scope != null && tick < stack.getTickCount())
            {
                stack.setTick(tick);
                if (plane < stack.getPlaneCount())
                    stack.setPlane(plane);
            }
            ViewerTypeChanged?.Invoke(this, EventArgs.Empty);
            ViewerInitialized?.Invoke(this, EventArgs.Empty);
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
            m_viewModel.setDocument(document);
            getStackViewModel()?.setScope(document?.ImageContainer?.DefaultImage);
            DocumentChanged?.Invoke(m_viewModel, new DocumentChangedEventArgs(oldDocument, document));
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
            FrameChanged?.Invoke(this, new FramePlaneEventArgs((int)frame, (int)(getStackViewModel()?.getPlane() ?? 0)));
        }

        public void firePlaneChanged(uint plane)
        {
            PlaneChanged?.Invoke(this, new FramePlaneEventArgs((int)(getStackViewModel()?.getTick() ?? 0), (int)plane));
        }

        public void fireViewPortChanged(ViewPortChangedEventArgs args)
        {
            ViewPortChanged?.Invoke(this, args);
        }

        public void fireChannelVisibilityChanged(uint[] visibleChannels)
        {
            ChannelVisibilityChanged?.Invoke(getStackViewModel(), new ChannelVisibilityChangedEventArgs(getStackViewModel()?.getScope(), visibleChannels));
        }

        private void OnScopeRemoved(object sender, ScopeEventArgs e)
        {
            StackViewModel stackViewModel = getStackViewModel();
            if (stackViewModel != null && ReferenceEquals(e.Image, stackViewModel.getScope()))
            {
                stackViewModel.setScope(m_document?.ImageContainer?.DefaultImage);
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
