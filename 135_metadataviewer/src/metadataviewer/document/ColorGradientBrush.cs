using System.Windows;
using System.Windows.Media;
using calnera.ImageAbstraction;

namespace metadataviewer.document
{
    /// <summary>The colour gradient of a channel as a WPF brush (the channel swatches of the info viewer).</summary>
    internal static class ColorGradientBrush
    {
        /// <summary>
        /// A linear gradient brush sampled at the given number of stops, top (gradient start) to
        /// bottom when vertical, else left to right; frozen, so it can be used on any thread.
        /// </summary>
        public static Brush CreateBrush(this ColorGradient gradient, bool vertical, int stops = 32)
        {
            stops = System.Math.Max(2, stops);
            var collection = new GradientStopCollection(stops);
            for (int i = 0; i < stops; i++)
            {
                float position = i / (float)(stops - 1);
                System.Drawing.Color c = gradient.GetRgbValue(position);
                collection.Add(new GradientStop(Color.FromArgb(c.A, c.R, c.G, c.B), position));
            }
            var brush = vertical
                ? new LinearGradientBrush(collection, new Point(0.5, 0), new Point(0.5, 1))
                : new LinearGradientBrush(collection, new Point(0, 0.5), new Point(1, 0.5));
            brush.Freeze();
            return brush;
        }
    }
}
