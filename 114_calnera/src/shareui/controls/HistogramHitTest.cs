/*
 * Hit-test result made of entries, each pairing a row with an intensity interval and a count.
 */
namespace calnera.shareui.controls;

public class HistogramHitTestResultEntry
{
  public HistogramDisplayDataRow Row;

  public double IntensityStart;

  public double IntensityEnd;

  public ulong Count;
}

public class HistogramHitTestResult
{
  public List<HistogramHitTestResultEntry> Entries { get; } = [];
}
