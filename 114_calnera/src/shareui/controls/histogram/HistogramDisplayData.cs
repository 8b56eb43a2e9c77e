/*
 * Declares the histogram scaling modes, linear or logarithmic, each with a Full variant, and the
 * two drawing styles, lines or bars.
 */
using calnera.browser;

using calnera.ImageAbstraction;
using Microsoft.Extensions.Logging.Abstractions;

namespace calnera.shareui.controls.histogram
{
    public enum HistogramScalingMode
    {
        Linear,
        Logarithmic,
        LinearFull,
        LogarithmicFull
    }

    public enum HistogramStyles
    {
        Lines, Bars
    }

}
