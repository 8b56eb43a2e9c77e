/*
 * Slider whose track gradient start and stop colors are both set to white.
 */
using BrowserControls;
using System.Drawing;

namespace calnera.vision.ui.wpf.deprecated;

public class ComplexityRangeSlider : SliderControl
{
    public ComplexityRangeSlider()
    {
        TrackGradientStartColor = Color.White;
        TrackGradientStopColor = Color.White;
    }
}
