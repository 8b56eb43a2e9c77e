using System;
using calnera.analysis.core;
// using calnera.analysis.core.precisepixel; (not in this code base; nothing of it is used here)
// using CalneraStandard; (not in this code base; nothing of it is used here)
// using CalneraStandard.Geometry; (not in this code base; nothing of it is used here)
// using ImageExchange; (not in this code base; nothing of it is used here)
// using ImageExtensions; (not in this code base; nothing of it is used here)
// using ImageProvider; (not in this code base; nothing of it is used here)
// using OperationsCore; (not in this code base; nothing of it is used here)
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using calnera.objectstore;
// using calnera.objectstore.contracts; (not in this code base; nothing of it is used here)
using calnera.analysis.preview;
// using CalneraStandard.Servers.Provider.Interfaces.GuiInteraction; (not in this code base; nothing of it is used here)
// using OperationsCore.Interop; (not in this code base; nothing of it is used here)
using calnera.ImageAbstraction;
using System.Windows.Threading;
// using calnera.ImageCore; (not in this code base; nothing of it is used here)
using System.Windows.Forms;

namespace calnera.analysis.ui.preview
{
    // Extension methodes for getting the color range and scale of a preview
    public static class PreviewContextExtensions
    {
        public static ColorGradient BlackWhiteColorGradient = new ColorGradient { ControlPoints = new GradientPoint[] { new GradientPoint(System.Drawing.Color.Black, 0), new GradientPoint(System.Drawing.Color.White, 1.0f) } };
        public static bool GetColorScaleRange(this IPreviewContext context, InputId channel, out double minimum, out double maximum)
        {
            if (channel == null)
            {
                minimum = 0.0;
                maximum = 0.0;
                return false;
            }
            // A single channel is wrapped so both overloads share one merge.
            return GetColorScaleRange(context, new InputId[] { channel }, out minimum, out maximum);
        }
        /// <summary>
        /// Returns the union of the colour ranges of all channels that have colour settings; with
        /// channels [0,10] and [5,20] the result is 0 to 20.
        /// </summary>
        public static bool GetColorScaleRange(this IPreviewContext context, InputId[] channels, out double minimum, out double maximum)
        {
            // Infinite starting values let the first settings found replace them; if none are
            // found the minimum stays infinite and false is returned.
            minimum = double.PositiveInfinity;
            maximum = double.NegativeInfinity;
            if (context == null || channels == null)
            {
                return false;
            }
            foreach (var channel in channels)
            {
                var colorSettings = context.GetColorSettings(channel);
                if (colorSettings != null)
                {
                    minimum = System.Math.Min(minimum, colorSettings.RangeMin);
                    maximum = System.Math.Max(maximum, colorSettings.RangeMax);
                }
            }
            return !double.IsInfinity(minimum);
        }
        /// <summary>
        /// Falls back to black-to-white when the context, channel or its colour settings are
        /// missing.
        /// </summary>
        public static ColorGradient GetColorGradient(this IPreviewContext context, InputId channel, IPixelTypeComponent component = null)
        {
            if (context == null || channel == null)
            {
                return BlackWhiteColorGradient;
            }
            component ??= channel.Component;
            // Components that are not plain values supply their own gradient, so the channel's
            // colour settings are ignored.
            if (!component.IsValue())
            {
                return component.Gradient;
            }
            var colorSettings = context.GetColorSettings(channel);
            return (colorSettings == null) ? BlackWhiteColorGradient : colorSettings.Gradient;
        }
    }
}
