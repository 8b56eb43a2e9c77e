using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// Measures single-line texts of one typeface and size, keeping the widths of texts already
    /// measured.
    /// </summary>
    public class FastDrawText
    {
        private readonly Typeface typeface;
        private readonly double size;
        private readonly Dictionary<string, double> widths = new Dictionary<string, double>(StringComparer.Ordinal);

        public FastDrawText(Typeface typeface, double size)
        {
            this.typeface = typeface ?? throw new ArgumentNullException(nameof(typeface));
            this.size = size;
        }

        /// <summary>The width of the text in device-independent pixels.</summary>
        public double GetWidth(string text)
        {
            text ??= string.Empty;
            if (!widths.TryGetValue(text, out double width))
            {
                width = new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, size, Brushes.Black, 1.0).WidthIncludingTrailingWhitespace;
                widths[text] = width;
            }

            return width;
        }
    }
}
