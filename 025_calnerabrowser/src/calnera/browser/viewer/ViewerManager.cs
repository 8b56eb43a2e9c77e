using System.Collections.Generic;
using System.Linq;

namespace calnera.browser
{
    public delegate void ViewerContextEvent(ViewerContext viewerContext);

    /// <summary>
    /// One open viewer: its context and the control its viewer type made for it.
    /// </summary>
    public partial class Viewer
    {
        private readonly ViewerContext m_viewerContext;
        private ViewerControl m_viewerControl;

        public Viewer(ViewerContext viewerContext)
        {
            m_viewerContext = viewerContext;
        }

        public ViewerContext getViewerContext()
        {
            return m_viewerContext;
        }

        public ViewerFactory getViewerFactory()
        {
            return m_viewerContext.getViewerFactory();
        }

        /// <summary>The control of the viewer type, made on first use; null without a viewer type.</summary>
        public ViewerControl getViewerControl()
        {
            if (m_viewerControl == null && m_viewerContext.getViewerFactory() != null)
            {
                m_viewerControl = m_viewerContext.getViewerFactory().createViewerControl(m_viewerContext);
            }
            return m_viewerControl;
        }

        internal void Close()
        {
            if (m_viewerControl != null)
            {
                m_viewerContext.getViewerFactory()?.disposeViewerControl(m_viewerControl);
                m_viewerControl = null;
            }
        }
    }

    /// <summary>
    /// The open viewers of the program and the active one. A document opened from the File menu
    /// or by a command is shown in a viewer of its own, which becomes the active viewer.
    /// </summary>
    public partial class ViewerManager
    {
        private readonly object m_sync = new object();
        private readonly List<Viewer> m_viewers = new List<Viewer>();
        private Viewer m_activeViewer;

        public event ViewerContextEvent ViewerContextActivated;
        public event ViewerContextEvent ViewerContextDeactivated;
        public event ViewerContextEvent ViewerContextDisposing;

        /// <summary>The extension point of the plug-ins' viewer types (IViewerProvider).</summary>
        public const string ViewersExtensionPoint = "calnera.browser.viewers";

        /// <summary>The viewer type a document opens in: the 2D stack viewer.</summary>
        public const string DefaultViewerId = "stackviewmodule.viewer.2D";

        private readonly ViewerFactoryRegistry m_viewerFactoryRegistry = new ViewerFactoryRegistry();
        private object m_loadedFrom;

        public ViewerManager()
        {
            // The host's own viewer type, beside those of the plug-ins.
            m_viewerFactoryRegistry.registerViewerFactory(new StackViewerFactory());
        }

        /// <summary>
        /// The viewer types the plug-ins contribute, asked from them once the plug-in runtime has
        /// started (and again after it started anew).
        /// </summary>
        public ViewerFactoryRegistry ViewerFactoryRegistry
        {
            get
            {
                object extensions = Browser.ExtensionRegistry;
                if (extensions != null && !ReferenceEquals(extensions, m_loadedFrom))
                {
                    m_loadedFrom = extensions;
                    calnera.browser.runtime.ExtensionHelper.InitExtensions<IViewerProvider>(ViewersExtensionPoint, p => p.registerViewerFactories(m_viewerFactoryRegistry));
                }
                return m_viewerFactoryRegistry;
            }
        }

        public Viewer[] getViewers()
        {
            lock (m_sync)
            {
                return m_viewers.ToArray();
            }
        }

        public Viewer getViewer(ViewerContext viewerContext)
        {
            lock (m_sync)
            {
                return m_viewers.FirstOrDefault(v => v.getViewerContext() == viewerContext);
            }
        }

        public Viewer getActiveViewer()
        {
            return m_activeViewer;
        }

        public ViewerContext getActiveViewerContext()
        {
            return m_activeViewer?.getViewerContext();
        }

        /// <summary>
        /// Opens a new viewer on the document, of the default viewer type when one is registered,
        /// and makes it the active viewer.
        /// </summary>
        public ViewerContext openViewer(Document document)
        {
            ViewerContext viewerContext = new ViewerContext();
            ViewerFactory factory = ViewerFactoryRegistry.getViewerFactory(DefaultViewerId);
            if (factory != null)
            {
                viewerContext.setViewerFactory(factory);
            }
            viewerContext.setDocument(document);
            Viewer viewer = new Viewer(viewerContext);
            lock (m_sync)
            {
                m_viewers.Add(viewer);
            }
            activateViewer(viewer);
            return viewerContext;
        }

        public void activateViewer(Viewer viewer)
        {
            Viewer old = m_activeViewer;
            if (ReferenceEquals(old, viewer))
            {
                return;
            }
            if (old != null)
            {
                ViewerContextDeactivated?.Invoke(old.getViewerContext());
            }
            m_activeViewer = viewer;
            if (viewer != null)
            {
                ViewerContextActivated?.Invoke(viewer.getViewerContext());
            }
        }

        /// <summary>
        /// Closes the viewer: it lets go of its document (which may then close) and the next open
        /// viewer becomes active. Returns false when a part working on the viewer keeps the
        /// document.
        /// </summary>
        public bool closeViewer(Viewer viewer)
        {
            ViewerContext viewerContext = viewer.getViewerContext();
            if (!viewerContext.OnViewerContextClosing() || !viewerContext.closeDocument())
            {
                return false;
            }
            ViewerContextDisposing?.Invoke(viewerContext);
            viewer.Close();
            lock (m_sync)
            {
                m_viewers.Remove(viewer);
            }
            if (ReferenceEquals(m_activeViewer, viewer))
            {
                m_activeViewer = null;
                ViewerContextDeactivated?.Invoke(viewerContext);
                activateViewer(getViewers().LastOrDefault());
            }
            return true;
        }

        /// <summary>Closes every viewer that shows the document.</summary>
        public bool CloseAllViewersForDocument(Document document)
        {
            bool closed = true;
            foreach (Viewer viewer in getViewers().Where(v => v.getViewerContext().getDocument() == document))
            {
                closed &= closeViewer(viewer);
            }
            return closed;
        }
    }
}
