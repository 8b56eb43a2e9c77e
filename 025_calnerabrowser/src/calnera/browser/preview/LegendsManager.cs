using System.Collections.Generic;
using System.Runtime.CompilerServices;
using calnera.objectstore.styles;

namespace calnera.browser
{
    /// <summary>
    /// The colour legends of the viewers. A viewer shows at most one preview legend, for the
    /// dynamic colouring of the objects an operation preview draws.
    /// </summary>
    public partial class LegendsManager
    {
        private static readonly ObjectColoringMode[] LegendColorModes =
        {
            ObjectColoringMode.Feature,
            ObjectColoringMode.Time,
            ObjectColoringMode.TraceLevel,
            ObjectColoringMode.TraceDepth,
            ObjectColoringMode.TrackDivisionLevel,
            ObjectColoringMode.TrackLength,
            ObjectColoringMode.TraceLength
        };

        private readonly ConditionalWeakTable<ViewerContext, DynamicColoringOptions> m_previewLegends = new ConditionalWeakTable<ViewerContext, DynamicColoringOptions>();

        /// <summary>The colouring modes whose colours a legend can show: those of a gradient.</summary>
        public IReadOnlyList<ObjectColoringMode> GetLegendColorModes()
        {
            return LegendColorModes;
        }

        /// <summary>Shows the preview legend for the colouring in the viewer, replacing the one shown.</summary>
        public void ShowPreviewLegend(ViewerContext viewerContext, DynamicColoringOptions coloring)
        {
            if (viewerContext == null || coloring == null)
                return;
            m_previewLegends.Remove(viewerContext);
            m_previewLegends.Add(viewerContext, coloring);
        }

        /// <summary>Hides the preview legend of the viewer; a viewer without one is left as it is.</summary>
        public void HidePreviewLegend(ViewerContext viewerContext)
        {
            if (viewerContext != null)
                m_previewLegends.Remove(viewerContext);
        }

        /// <summary>The colouring of the preview legend the viewer shows, or null.</summary>
        public DynamicColoringOptions GetPreviewLegend(ViewerContext viewerContext)
        {
            return viewerContext != null && m_previewLegends.TryGetValue(viewerContext, out DynamicColoringOptions coloring) ? coloring : null;
        }
    }
}
