/*
 * Holds the fixed colour palette for the drawing tools. Each fill colour is derived from its
 * outline colour by darkening it by 20% and giving it a lower alpha.
 */
using System.Drawing;

namespace calnera.browser.MachineLearningPalette.tool
{
    internal class DrawToolColors
    {
        public static Color EditObjectColor = Color.FromArgb(255, 0, 127, 255);
        /// <summary>
        /// The alpha passed to FromArgb (70 here, 90 for brush and eraser) replaces the alpha that
        /// ChangeColorBrightness keeps.
        /// </summary>
        public static Color EditObjectFillColor = Color.FromArgb(70, ChangeColorBrightness(EditObjectColor, -0.2f));
        public static Color SelectionColor = Color.FromArgb(255, 109, 182, 255);
        public static Color SelectionFillColor = Color.FromArgb(70, ChangeColorBrightness(SelectionColor, -0.2f));
        public static Color ProposalColor = Color.FromArgb(255, 204, 204, 204);
        public static Color ProposalFillColor = Color.FromArgb(70, ChangeColorBrightness(ProposalColor, -0.2f));
        public static Color BrushColor = Color.FromArgb(255, 255, 204, 0);
        public static Color BrushFillColor = Color.FromArgb(90, ChangeColorBrightness(BrushColor, -0.2f));
        public static Color EraserColor = Color.FromArgb(255, 255, 124, 0);
        public static Color EraserFillColor = Color.FromArgb(90, ChangeColorBrightness(EraserColor, -0.2f));

        /// <summary>
        /// A negative factor scales each channel toward 0 by 1 + factor, and a positive factor
        /// moves each channel toward 255 by factor; alpha is kept. BrushColor (255,204,0) with -0.2
        /// gives 204, 163.2 and 0, truncated to (204,163,0). A factor of 0.5 on a red of 100 gives
        /// 155 * 0.5 + 100 = 177.5, stored as 177.
        /// </summary>
        public static Color ChangeColorBrightness(Color color, float correctionFactor)
        {
            float red = color.R;
            float green = color.G;
            float blue = color.B;

            if (correctionFactor < 0)
            {
                correctionFactor = 1 + correctionFactor;
                red *= correctionFactor;
                green *= correctionFactor;
                blue *= correctionFactor;
            }
            else
            {
                red = (255 - red) * correctionFactor + red;
                green = (255 - green) * correctionFactor + green;
                blue = (255 - blue) * correctionFactor + blue;
            }

            return Color.FromArgb(color.A, (int)red, (int)green, (int)blue);
        }
    }
}
