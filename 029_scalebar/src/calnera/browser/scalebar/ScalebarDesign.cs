/*
 * Enumerations for the scalebar's placement, whether its length follows zoom, and where its
 * caption sits. Description texts supply display names through GetDescription.
 */
using System.ComponentModel;

namespace calnera.browser.scalebar
{
    public enum ScalebarPosition
    {
        [Description("Bottom Left")]
        BOTTOM_LEFT,
        [Description("Bottom Center")]
        BOTTOM_CENTER,
        [Description("Bottom Right")]
        BOTTOM_RIGHT,
        [Description("Top Left")]
        TOP_LEFT,
        [Description("Top Center")]
        TOP_CENTER,
        [Description("Top Right")]
        TOP_RIGHT,
    }

    /// <summary>
    /// Has no Description attributes, so GetDescription shows the raw names.
    /// </summary>
    public enum ZoomBehaviour
    {
        FIXED,
        DYNAMIC
    }

    public enum CaptionPosition
    {
        [Description("Left")]
        LEFT,
        [Description("Top")]
        TOP,
        [Description("Right")]
        RIGHT,
        [Description("Bottom")]
        BOTTOM,
    }
}
