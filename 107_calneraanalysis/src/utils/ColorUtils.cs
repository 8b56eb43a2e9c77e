/*
 * Small RGB helpers for linear blending, cyan and gray tests based on channel differences, and
 * inversion; every color they build is opaque.
 */
using System;
using System.Drawing;

namespace calnera.analysis.utils
{
  public class ColorUtils
  {
    public static Color Blend(Color color1, Color color2, double amount)
    {
      if (amount <= 0.0)
      {
        return color1;
      }
      else if (amount >= 1.0)
      {
        return color2;
      }
      else
      {
        // Channels are weighted and then truncated: blending black to white at 0.5 gives 127.5,
        // which is stored as 127.
        byte r = (byte)(color2.R * amount + color1.R * (1.0 - amount));
        byte g = (byte)(color2.G * amount + color1.G * (1.0 - amount));
        byte b = (byte)(color2.B * amount + color1.B * (1.0 - amount));
        return Color.FromArgb(r, g, b);
      }
    }

    public static bool IsCyan(Color color)
    {
      int diffGB = Math.Abs(color.G - color.B);
      double avgGB = (color.G + color.B) * 0.5;
      // A color counts as cyan when G and B lie within 30 of each other and R is either zero or
      // below 30% of their mean. If G and B are both zero and R is nonzero, the ratio is infinite
      // and the test fails.
      return (diffGB < 30) && ((color.R == 0) || (((double)color.R / avgGB) < 0.3));
    }

    public static bool IsGrayScaleColor(Color color)
    {
      int differenceRG = Math.Abs(color.R - color.G);
      int differenceRB = Math.Abs(color.R - color.B);
      int differenceBG = Math.Abs(color.B - color.G);

      return Math.Max(differenceRB, Math.Max(differenceBG, differenceRG)) < 30;
    }

    public static Color GetInvertColor(Color color)
    {
      return Color.FromArgb(255 - color.R, 255 - color.G, 255 - color.B);
    }
  }
}
