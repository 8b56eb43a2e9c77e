using System.Collections.Generic;
using System.Linq;

namespace calnera.browser
{
    public static partial class ViewPanelExtensions
    {
        /// <summary>The view panels shown beside the viewer.</summary>
        public static IEnumerable<IViewPanel> GetShownViewPanels(this ViewerManager manager, ViewerContext viewerContext)
        {
            if (viewerContext != null && PanelsOf(manager).TryGetValue(viewerContext, out Dictionary<string, IViewPanel> panels))
                return panels.Values.ToArray();
            return Enumerable.Empty<IViewPanel>();
        }
    }
}
