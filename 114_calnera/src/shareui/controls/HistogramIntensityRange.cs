/*
 * An intensity interval with settable bounds; as a record, two instances are equal when Min and
 * Max match.
 */
namespace calnera.shareui.controls;

public record HistogramIntensityRange
{
  public HistogramIntensityRange(double min, double max)
  {
    Min = min;
    Max = max;
  }

  public double Min { get; set; }
  public double Max { get; set; }

  public double Size => this.Max - this.Min;
}
