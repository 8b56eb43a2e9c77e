using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.browser
{
    public delegate void ViewerContextEvent(ViewerContext viewerContext);
}

namespace calnera.browser.ui
{
    /// <summary>
    /// The open viewers of the program by their viewer contexts, the active one, and the view
    /// panels shown beside them.
    /// </summary>
    public class ViewerContextManager
    {
        private readonly List<ViewerContext> m_viewerContexts = new List<ViewerContext>();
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

        public IList<ViewerContext> getViewerContexts()
        {
            return m_viewerContexts.ToList();
        }

        /// <summary>Adds an opened viewer and makes it the active one.</summary>
        public void AddViewerContext(ViewerContext viewerContext)
        {
            if (!m_viewerContexts.Contains(viewerContext))
                m_viewerContexts.Add(viewerContext);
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
            if (!m_viewerContexts.Contains(viewerContext))
                return;
            if (m_viewPanels.TryGetValue(viewerContext, out Dictionary<string, IViewPanel> panels))
            {
                foreach (IViewPanel panel in panels.Values)
                    panel.Close(true);
                m_viewPanels.Remove(viewerContext);
            }
            ViewerContextDisposing?.Invoke(viewerContext);
            viewerContext.setDocument(null);
            m_viewerContexts.Remove(viewerContext);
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
