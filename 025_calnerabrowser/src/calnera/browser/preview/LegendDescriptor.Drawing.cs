using System.Drawing;

namespace calnera.browser.legends
{
    public abstract partial class LegendDescriptor
    {
        /// <summary>The colours the legend is drawn in (chosen by the viewer for its background).</summary>
        public LegendTheme Theme { get; set; }

        /// <summary>The factor the legend's sizes are scaled by (the viewer's UI scaling).</summary>
        public float Scale { get; set; } = 1f;

        /// <summary>The legend drawn as an image with a transparent background; the caller disposes it.</summary>
        public abstract Bitmap CreateBitmap();
    }
}
