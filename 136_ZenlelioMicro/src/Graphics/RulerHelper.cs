/*
 * Computes ruler tick spacing and the range of tick indices to draw for a zoomable view.
 * SetScaleBarDistance runs first. It rounds the unit step to 1, 2 or 5 times a power of ten and
 * estimates label width from digit count and font size. It then grows the large-tick spacing until
 * labels fit. SetDrawingRange uses the resulting unitDistance to turn the visible viewport into
 * first and last tick indices.
 */
using System;
using System.Globalization;

namespace Zenlelio.Micro.Graphics;

public class RulerHelper
{
  private static CultureInfo invariantCulture = CultureInfo.InvariantCulture;

  public static void SetScaleBarDistance(double viewportSize, double maxPixelScale, double scaleUnitValue, double zoom, double fontSize,
                                         ref double unitDistance, ref int largeScaleBarDistance, ref int middleScaleBarDistance, ref int smallScaleBarDistance)
  {
    // A zero or negative zoom returns at once and leaves every ref value unchanged.
    if (zoom <= 0)
      return;

    unitDistance = GetUnitScale(scaleUnitValue / zoom);
    double deltaC = unitDistance * zoom;
    int maxScaleTextLength = GetMaxScaleTextLength(maxPixelScale, unitDistance, scaleUnitValue, fontSize);
    CalculateScaleBarDistance(viewportSize, maxPixelScale, zoom, maxScaleTextLength, unitDistance, deltaC, scaleUnitValue,
                              out largeScaleBarDistance, out middleScaleBarDistance, out smallScaleBarDistance);
  }

  public static void SetDrawingRange(ChangeDirection changeDirection,
                                     double maxPixelScale,
                                     double scaleUnitValue,
                                     double pixelScaleOrigin,
                                     double viewportOffset,
                                     double viewportSize,
                                     double unitDistance,
                                     out long start,
                                     out long end)
  {
    start = 0;
    end = 0;
    // start and end count unitDistance steps from the scaled origin. Rounding and then stepping
    // inward makes start a ceiling and end a floor. Example: 2.3 rounds to 2, which is below it,
    // so start becomes 3; 7.6 rounds to 8, which is above it, so end becomes 7.
    double min = pixelScaleOrigin * scaleUnitValue;
    if (changeDirection == ChangeDirection.Horizontal)
    {
      double max = (viewportOffset + viewportSize) * scaleUnitValue;
      double minimum = (viewportOffset * scaleUnitValue - min) / unitDistance;
      start = (long)Math.Round(minimum);
      if (start < minimum)
        start += 1;
      double maximum = (max - min) / unitDistance;
      end = (long)Math.Round(maximum);
      if (end > maximum)
        end -= 1;
    }
    else
    {
      // The vertical axis is measured back from maxPixelScale, with its lower bound clamped at
      // zero.
      double minScale = (maxPixelScale - viewportOffset - viewportSize) * scaleUnitValue;
      minScale = (minScale > 0) ? minScale : 0;
      double maxScale = (maxPixelScale - viewportOffset) * scaleUnitValue;
      double minimum = (minScale - min) / unitDistance;
      start = (long)Math.Round(minimum);
      if (start < minimum)
        start += 1;
      double maximum = (maxScale - min) / unitDistance;
      end = (long)Math.Round(maximum);
      if (end > maximum)
        end -= 1;
    }
  }

  /// <summary>
  /// Snaps a positive value to 1, 2, 5 or 10 times a power of ten; values within 1e-14 of zero give
  /// 1. Example: 250 divides to 0.25 with count 3, steps back to leading digit 2 with count 2, and
  /// returns 200.
  /// </summary>
  private static double GetUnitScale(double scaleUnitValue)
  {
    if (Math.Abs(scaleUnitValue) < 1e-14)
      return 1;
    int decimalDigits = 0;
    double ss = scaleUnitValue;
    while (ss < 1)
    {
      ss *= 10;
      decimalDigits++;
    }
    long i = (long)ss;
    int count = 0;
    double j = i;
    while (j > 1)
    {
      j = j / 10;
      count++;
    }
    if (j < 1)
    {
      i = (long)(j * 10);
      count--;
    }
    else
    {
      i = (long)j;
    }
    double det1 = Math.Abs(1 - i);
    double det2 = Math.Abs(2 - i);
    double det5 = Math.Abs(5 - i);
    double det10 = Math.Abs(10 - i);
    double minDet = Math.Min(det1, det5);
    minDet = Math.Min(minDet, det10);
    minDet = Math.Min(minDet, det2);
    // Ties resolve in the order 1, 2, 5, 10; for example 7 snaps to 5 and 8 snaps to 10.
    if (det1 - minDet == 0)
      i = 1;
    else if (det2 - minDet == 0)
      i = 2;
    else if (det5 - minDet == 0)
      i = 5;
    else if (det10 - minDet == 0)
      i = 10;
    double unitScale = i * Math.Pow(10, count) / Math.Pow(10, decimalDigits);
    return unitScale;
  }

  /// <summary>
  /// Label width is the character count times fontSize. The characters are the digits of the
  /// rounded largest value plus one per leading decimal place in unitDistance. Example: 1000 at 0.5
  /// gives 500, three digits; a unitDistance of 0.2 adds one; font size 12 gives 48.
  /// </summary>
  private static int GetMaxScaleTextLength(double maxPixelScale, double unitDistance, double scaleUnitValue, double fontSize)
  {
    long maxScale = (long)(maxPixelScale * scaleUnitValue + 0.5);
    long i = maxScale.ToString(invariantCulture).Length;
    for (double j = unitDistance - (long)unitDistance; j > 0 && j < 1; j *= 10)
      i++;
    int maxScaleTextLength = (int)(i * fontSize);
    return maxScaleTextLength;
  }

  private static void CalculateScaleBarDistance(double viewportSize, double maxPixelScale, double zoom, int maxScaleTextLength, double unitDistance, double deltaC, double scaleUnitValue,
                                        out int largeScaleBarDistance, out int middleScaleBarDistance, out int smallScaleBarDistance)
  {
    largeScaleBarDistance = 0;
    middleScaleBarDistance = 5;
    smallScaleBarDistance = 1;
    if (scaleUnitValue == 0 || double.IsInfinity(scaleUnitValue))
      return;

    int textLength = (int)(largeScaleBarDistance * deltaC / scaleUnitValue);
    bool flag = false;
    while (!flag)
    {
      // Grows the spacing by 10 until its span reaches the label width and the label value, scaled
      // to two significant digits, ends in 00, 10, 20 or 50. Example: unitDistance 2 at spacing 10
      // gives 20, which is accepted.
      largeScaleBarDistance = largeScaleBarDistance + 10;
      textLength = (int)(largeScaleBarDistance * deltaC / scaleUnitValue);
      if (textLength >= maxScaleTextLength)
      {
        double value = unitDistance * largeScaleBarDistance;
        if (value < 10)
        {
          for (; value < 10; value *= 10)
          {
          }
          long k = (long)(value + 0.5);
          string digitsStr = k.ToString(invariantCulture);
          string lastTwoDigitsStr = digitsStr.Substring(digitsStr.Length - 2);
          if (lastTwoDigitsStr == "00" || lastTwoDigitsStr == "10" || lastTwoDigitsStr == "20" || lastTwoDigitsStr == "50")
          {
            flag = true;
            if (textLength / largeScaleBarDistance < 5)
              middleScaleBarDistance = largeScaleBarDistance / 2;
          }
        }
        else
        {
          for (; value > 10; value /= 10)
          {
          }
          long k = (long)(value * 10);
          string digitsStr = k.ToString(invariantCulture);
          string lastTwoDigitsStr = digitsStr.Substring(digitsStr.Length - 2);
          if (lastTwoDigitsStr == "00" || lastTwoDigitsStr == "10" || lastTwoDigitsStr == "20" || lastTwoDigitsStr == "50")
          {
            flag = true;
            if (textLength / largeScaleBarDistance < 5)
              middleScaleBarDistance = largeScaleBarDistance / 2;
          }
        }
      }
    }

    // The limit is the smaller of viewportSize and maxPixelScale, times zoom.
    double maxTextLength = (maxPixelScale > viewportSize) ? viewportSize * zoom : maxPixelScale * zoom;
    if (textLength > maxTextLength)
    {
      // Halves the spacing and rounds it up to a multiple of 10; 30 becomes 15, then 20, with
      // middle spacing 10.
      largeScaleBarDistance = largeScaleBarDistance / 2;
      int llanf = largeScaleBarDistance % 10;
      if (llanf != 0)
      {
        llanf = 10;
        for (; llanf < largeScaleBarDistance; llanf += 10)
        {
        }
        largeScaleBarDistance = llanf;
      }
      middleScaleBarDistance = largeScaleBarDistance / 2;
    }
    // Small ticks split a middle interval into five, so a middle spacing of 10 gives 2.
    smallScaleBarDistance = middleScaleBarDistance / 5;
  }
}
