using calnera.browser.gradients;
using calnera.objectstore.styles;

namespace calnera.browser
{
    public partial class LegendsManager
    {
        /// <summary>
        /// Makes the viewer's active legend show the colouring of a style rule (its gradient and value range);
        /// a colouring without a gradient of the registry leaves the legend as it is.
        /// </summary>
        public void UpdateActiveLegend(ViewerContext viewerContext, DynamicColoringOptions coloring)
        {
            if (viewerContext == null || coloring == null)
                return;
            GradientDescriptor gradient = Browser.GradientRegistry.GetGradient(coloring.Gradient);
            if (gradient == null)
                return;
            ActivateLegend(viewerContext, new Legend { Gradient = gradient, Coloring = coloring });
        }

        public partial class Legend
        {
            /// <summary>The colouring the legend shows (mode, feature and range), or null for a plain gradient.</summary>
            public DynamicColoringOptions Coloring { get; set; }
        }
    }
}
