using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace calnera.browser
{
    /// <summary>
    /// The view panels shown beside the viewers of the viewer manager: shown on request from the
    /// registered view panels, closed when they are hidden or their viewer closes.
    /// </summary>
    public static partial class ViewPanelExtensions
    {
        private static readonly ConditionalWeakTable<ViewerManager, Dictionary<ViewerContext, Dictionary<string, IViewPanel>>> s_panels =
            new ConditionalWeakTable<ViewerManager, Dictionary<ViewerContext, Dictionary<string, IViewPanel>>>();

        private static Dictionary<ViewerContext, Dictionary<string, IViewPanel>> PanelsOf(ViewerManager manager)
        {
            return s_panels.GetValue(manager, m =>
            {
                var panels = new Dictionary<ViewerContext, Dictionary<string, IViewPanel>>();
                m.ViewerContextDisposing += viewerContext =>
                {
                    if (panels.TryGetValue(viewerContext, out Dictionary<string, IViewPanel> shown))
                    {
                        foreach (IViewPanel panel in shown.Values)
                            panel.Close(true);
                        panels.Remove(viewerContext);
                    }
                };
                return panels;
            });
        }

        /// <summary>
        /// Shows the registered view panel with the id beside the viewer; a panel shown already is
        /// returned as it is. Null when no such panel is registered.
        /// </summary>
        public static IViewPanel ShowViewPanel(this ViewerManager manager, ViewerContext viewerContext, string viewPanelId)
        {
            if (viewerContext == null)
                return null;
            Dictionary<ViewerContext, Dictionary<string, IViewPanel>> all = PanelsOf(manager);
            if (!all.TryGetValue(viewerContext, out Dictionary<string, IViewPanel> panels))
            {
                panels = new Dictionary<string, IViewPanel>();
                all[viewerContext] = panels;
            }
            if (panels.TryGetValue(viewPanelId, out IViewPanel shown))
                return shown;
            IViewPanel panel = BrowserUI.ViewPanelRegistry.getPanel(viewPanelId)?.CreateViewPanel(viewerContext);
            if (panel != null)
                panels[viewPanelId] = panel;
            return panel;
        }

        /// <summary>The view panel with the id shown beside the viewer; null when it is not shown.</summary>
        public static IViewPanel GetViewPanel(this ViewerManager manager, ViewerContext viewerContext, string viewPanelId)
        {
            if (viewerContext != null && PanelsOf(manager).TryGetValue(viewerContext, out Dictionary<string, IViewPanel> panels) && panels.TryGetValue(viewPanelId, out IViewPanel panel))
                return panel;
            return null;
        }

        /// <summary>Closes the view panel with the id beside the viewer; false when it refuses.</summary>
        public static bool HideViewPanel(this ViewerManager manager, ViewerContext viewerContext, string viewPanelId)
        {
            IViewPanel panel = GetViewPanel(manager, viewerContext, viewPanelId);
            if (panel == null)
                return true;
            if (!panel.Close(false))
                return false;
            PanelsOf(manager)[viewerContext].Remove(viewPanelId);
            return true;
        }
    }
}
