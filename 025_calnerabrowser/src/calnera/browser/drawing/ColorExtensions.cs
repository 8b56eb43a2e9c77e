using System.Drawing;

namespace calnera.browser.util
{
    /// <summary>Colour helpers of the viewer figures and tools.</summary>
    public static partial class ColorExtensions
    {
        /// <summary>
        /// A darker (factor below 0, each channel scaled toward 0) or lighter (factor above 0, each
        /// channel moved toward 255) colour with the same alpha: -0.2 turns 255 into 204.
        /// </summary>
        public static Color ChangeColorBrightness(this Color color, float correctionFactor)
        {
            float red = color.R, green = color.G, blue = color.B;
            if (correctionFactor < 0)
            {
                float factor = 1 + correctionFactor;
                red *= factor;
                green *= factor;
                blue *= factor;
            }
            else
            {
                red += (255 - red) * correctionFactor;
                green += (255 - green) * correctionFactor;
                blue += (255 - blue) * correctionFactor;
            }
            return Color.FromArgb(color.A, (int)red, (int)green, (int)blue);
        }
    }
}
