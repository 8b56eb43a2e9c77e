/*
 * Lightens or darkens a color and keeps its alpha. A negative factor scales each channel toward 0,
 * and a non-negative factor moves it toward 255.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace calnera.objectstore.figures
{
	public static class ColorUtils
	{
		public static Color ChangeColorBrightness(Color color, float correctionFactor)
		{
			float red = (float)color.R;
			float green = (float)color.G;
			float blue = (float)color.B;

			if (correctionFactor < 0)
			{
				// A factor of -0.2 becomes 0.8, so 200 turns into 160.
				correctionFactor = 1 + correctionFactor;
				red *= correctionFactor;
				green *= correctionFactor;
				blue *= correctionFactor;
			}
			else
			{
				// A factor of 0.5 moves 100 to 177, since (155 * 0.5 + 100) is truncated.
				red = (255 - red) * correctionFactor + red;
				green = (255 - green) * correctionFactor + green;
				blue = (255 - blue) * correctionFactor + blue;
			}

			return Color.FromArgb((int)color.A, (int)red, (int)green, (int)blue);
		}
	}
}
