using System.Windows;
using System.Windows.Media;
using calnera.ImageAbstraction;

namespace calnera.browser
{
    /// <summary>The colour gradient of a channel as a WPF brush (for channel swatches and curves).</summary>
    public static class ColorGradientBrush
    {
        /// <summary>
        /// A linear gradient brush sampled at the given number of steps, left to right when
        /// horizontal, else bottom to top; frozen, so it can be used on any thread.
        /// </summary>
        public static Brush CreateBrush(this ColorGradient gradient, bool horizontal, int steps = 32)
        {
            steps = System.Math.Max(2, steps);
            var stops = new GradientStopCollection(steps);
            for (int i = 0; i < steps; i++)
            {
                float position = i / (float)(steps - 1);
                System.Drawing.Color c = gradient.GetRgbValue(position);
                stops.Add(new GradientStop(Color.FromArgb(c.A, c.R, c.G, c.B), position));
            }
            var brush = horizontal
                ? new LinearGradientBrush(stops, new Point(0, 0.5), new Point(1, 0.5))
                : new LinearGradientBrush(stops, new Point(0.5, 1), new Point(0.5, 0));
            brush.Freeze();
            return brush;
        }
    }
}
