using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.browser
{
    public delegate void ViewerContextEvent(ViewerContext viewerContext);

    /// <summary>
    /// An open viewer: its context and the control its viewer type made for it (none while the
    /// context has no viewer type). A change of the viewer type makes a new control.
    /// </summary>
    public class Viewer : IDisposable
    {
        private readonly ViewerContext m_viewerContext;
        private ViewerFactory m_factory;
        private ViewerControl m_control;

        public Viewer(ViewerContext viewerContext)
        {
            m_viewerContext = viewerContext;
            m_viewerContext.ViewerTypeChanged += OnViewerTypeChanged;
            CreateControl();
        }

        public ViewerContext getViewerContext()
        {
            return m_viewerContext;
        }

        public ViewerFactory getViewerFactory()
        {
            return m_viewerContext.getViewerFactory();
        }

        public ViewerControl getViewerControl()
        {
            return m_control;
        }

        private void CreateControl()
        {
            m_factory = m_viewerContext.getViewerFactory();
            m_control = m_factory?.createViewerControl(m_viewerContext);
        }

        private void DisposeControl()
        {
            if (m_control != null)
                m_factory.disposeViewerControl(m_control);
            m_control = null;
        }

        private void OnViewerTypeChanged(object sender, EventArgs e)
        {
            DisposeControl();
            CreateControl();
        }

        public void Dispose()
        {
            m_viewerContext.ViewerTypeChanged -= OnViewerTypeChanged;
            DisposeControl();
        }
    }
}

namespace calnera.browser.ui
{
    /// <summary>
    /// The open viewers of the program by their viewer contexts, the active one, and the view
    /// panels shown beside them.
    /// </summary>
    public class ViewerContextManager
    {
        private readonly List<Viewer> m_viewers = new List<Viewer>();
        private readonly Dictionary<ViewerContext, Dictionary<string, IViewPanel>> m_viewPanels = new Dictionary<ViewerContext, Dictionary<string, IViewPanel>>();
        private ViewerContext m_active;

        public event ViewerContextEvent ViewerContextActivated;
        public event ViewerContextEvent ViewerContextDeactivated;
        public event ViewerContextEvent ViewerContextDisposing;

        /// <summary>The viewer the user works in; null when none is open.</summary>
        public ViewerContext getActiveViewerContext()
        {
            return m_active;
        }

        private IEnumerable<ViewerContext> m_viewerContexts => m_viewers.Select(v => v.getViewerContext());

        public IList<ViewerContext> getViewerContexts()
        {
            return m_viewerContexts.ToList();
        }

        /// <summary>The open viewers.</summary>
        public Viewer[] getViewers()
        {
            return m_viewers.ToArray();
        }

        /// <summary>The viewer of the context; null when it is no open viewer.</summary>
        public Viewer getViewer(ViewerContext viewerContext)
        {
            return m_viewers.FirstOrDefault(v => ReferenceEquals(v.getViewerContext(), viewerContext));
        }

        /// <summary>The viewer the user works in; null when none is open.</summary>
        public Viewer getActiveViewer()
        {
            return getViewer(m_active);
        }

        /// <summary>Adds an opened viewer and makes it the active one.</summary>
        public void AddViewerContext(ViewerContext viewerContext)
        {
            if (getViewer(viewerContext) == null)
                m_viewers.Add(new Viewer(viewerContext));
            ActivateViewerContext(viewerContext);
        }

        /// <summary>Makes the viewer the active one (null: none); the listeners hear of both.</summary>
        public void ActivateViewerContext(ViewerContext viewerContext)
        {
            if (ReferenceEquals(viewerContext, m_active))
                return;
            ViewerContext old = m_active;
            m_active = viewerContext;
            if (old != null)
                ViewerContextDeactivated?.Invoke(old);
            if (viewerContext != null)
                ViewerContextActivated?.Invoke(viewerContext);
        }

        /// <summary>
        /// Closes the viewer: its view panels are closed, the listeners hear it is going, it lets
        /// go of its document. The first other viewer becomes active.
        /// </summary>
        public void DisposeViewerContext(ViewerContext viewerContext)
        {
            Viewer viewer = getViewer(viewerContext);
            if (viewer == null)
                return;
            if (m_viewPanels.TryGetValue(viewerContext, out Dictionary<string, IViewPanel> panels))
            {
                foreach (IViewPanel panel in panels.Values)
                    panel.Close(true);
                m_viewPanels.Remove(viewerContext);
            }
            ViewerContextDisposing?.Invoke(viewerContext);
            viewerContext.setDocument(null);
            viewer.Dispose();
            m_viewers.Remove(viewer);
            if (ReferenceEquals(m_active, viewerContext))
                ActivateViewerContext(m_viewerContexts.FirstOrDefault());
        }

        /// <summary>
        /// Lets every viewer of the document go of it; false when one of them refuses (its
        /// listeners cancel the closing).
        /// </summary>
        public bool CloseAllViewersForDocument(Document document)
        {
            bool closed = true;
            foreach (ViewerContext viewerContext in m_viewerContexts.Where(v => v.getDocument() == document).ToList())
                closed &= viewerContext.closeDocument();
            return closed;
        }

        /// <summary>
        /// Shows the registered view panel with the id beside the viewer; a panel shown already is
        /// returned as it is. Null when no such panel is registered.
        /// </summary>
        public IViewPanel ShowViewPanel(ViewerContext viewerContext, string viewPanelId)
        {
            if (viewerContext == null)
                return null;
            if (!m_viewPanels.TryGetValue(viewerContext, out Dictionary<string, IViewPanel> panels))
            {
                panels = new Dictionary<string, IViewPanel>();
                m_viewPanels[viewerContext] = panels;
            }
            if (panels.TryGetValue(viewPanelId, out IViewPanel shown))
                return shown;
            ViewPanelDescriptor descriptor = BrowserUI.ViewPanelRegistry.getPanel(viewPanelId);
            IViewPanel panel = descriptor?.CreateViewPanel(viewerContext);
            if (panel != null)
                panels[viewPanelId] = panel;
            return panel;
        }

        /// <summary>The view panel with the id shown beside the viewer; null when it is not shown.</summary>
        public IViewPanel GetViewPanel(ViewerContext viewerContext, string viewPanelId)
        {
            if (viewerContext != null && m_viewPanels.TryGetValue(viewerContext, out Dictionary<string, IViewPanel> panels) && panels.TryGetValue(viewPanelId, out IViewPanel panel))
                return panel;
            return null;
        }

        /// <summary>Closes the view panel with the id beside the viewer; false when it refuses.</summary>
        public bool HideViewPanel(ViewerContext viewerContext, string viewPanelId)
        {
            IViewPanel panel = GetViewPanel(viewerContext, viewPanelId);
            if (panel == null)
                return true;
            if (!panel.Close(false))
                return false;
            m_viewPanels[viewerContext].Remove(viewPanelId);
            return true;
        }
    }
}
