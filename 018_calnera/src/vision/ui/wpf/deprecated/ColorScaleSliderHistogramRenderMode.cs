/*
 * Two histogram render modes: Normal is set to 0 explicitly, so TwoTone takes the next value, 1.
 */
namespace calnera.vision.ui.wpf.deprecated
{
    internal enum ColorScaleSliderHistogramRenderMode
    {
        Normal = 0,
        TwoTone
    }
}
