/*
 * Holds a selected sub-range (RangeMin to RangeMax) inside a full intensity span, with positions
 * and width also given as fractions of that span.
 */
namespace calnera.shareui.controls;

public record CurveRange
{
  public double IntensityMinimum { get; set; }

  public double IntensityMaximum { get; set; }

  public double IntensityWidth => IntensityMaximum - IntensityMinimum;

  public double RangeMin { get; set; }

  public double RangeMax { get; set; }

  public double RangeWidth => RangeMax - RangeMin;

  /// <summary>
  /// Example: span 0 to 255 with RangeMin 51 gives 51 / 255 = 0.2; a zero-width span yields
  /// infinity or NaN.
  /// </summary>
  public double RangeMinN => (RangeMin - IntensityMinimum) / IntensityWidth;

  public double RangeMaxN => (RangeMax - IntensityMinimum) / IntensityWidth;

  public double RangeWidthN => RangeWidth / IntensityWidth;

  public static CurveRange Default => new CurveRange
  {
    IntensityMinimum = 0,
    IntensityMaximum = 255,
    RangeMin = 0,
    RangeMax = 255
  };
}
