using System;
using System.Windows;
using System.Windows.Media;
using calnera.ImageAbstraction;

namespace calnera.shareui.controls
{
    /// <summary>
    /// WPF brushes of colour gradients and of a channel's display colours.
    /// </summary>
    public static class GradientBrushes
    {
        /// <summary>
        /// A linear brush of the gradient sampled at the given number of stops; vertical runs from
        /// the top (gradient start) to the bottom, else from left to right.
        /// </summary>
        public static Brush CreateBrush(this ColorGradient gradient, bool vertical, int stops)
        {
            return CreateBrush(gradient, vertical, stops, position => position);
        }

        /// <summary>
        /// A linear brush that shows the channel's display colour of each value from min to max:
        /// values below the channel's range are its first colour, above it its last.
        /// </summary>
        public static Brush CreateBrush(this ChannelSettings settings, double min, double max, bool vertical)
        {
            double span = settings.RangeMax - settings.RangeMin;
            return CreateBrush(settings.Gradient, vertical, 101, position =>
            {
                double value = min + position * (max - min);
                return span <= 0 ? (value < settings.RangeMin ? 0f : 1f) : (float)((value - settings.RangeMin) / span);
            });
        }

        private static Brush CreateBrush(ColorGradient gradient, bool vertical, int stops, Func<float, float> position)
        {
            stops = Math.Max(2, stops);
            var collection = new GradientStopCollection(stops);
            for (int i = 0; i < stops; i++)
            {
                float offset = i / (float)(stops - 1);
                float at = Math.Min(1f, Math.Max(0f, position(offset)));
                System.Drawing.Color color = gradient == null ? System.Drawing.Color.Black : gradient.GetRgbValue(at);
                collection.Add(new GradientStop(Color.FromArgb(color.A, color.R, color.G, color.B), offset));
            }
            var brush = new LinearGradientBrush(collection, new Point(0, 0), vertical ? new Point(0, 1) : new Point(1, 0));
            brush.Freeze();
            return brush;
        }
    }
}
