/*
 * One histogram row for a channel and component. Raw bin counts over an intensity range are
 * resampled into a power-of-two number of bins sized to the render width. They are then scaled to
 * fractions of a maximum supplied by the caller, either linearly or logarithmically. Resample must
 * run before Scale. The pen and fill are built lazily from override colors or channel settings,
 * and they are reset when the settings change or the row is resampled.
 */
using System.Windows.Media;
using calnera.browser;
using calnera.ImageAbstraction;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Drawing.Color;
using Range = System.Range;
namespace calnera.shareui.controls;

public class HistogramDisplayDataRow
{
  private ulong[] m_rawData;

  private ulong[] m_resampled;

  /// <summary>
  /// The values lie in 0 to 1 when the max passed to Scale is at least every bin.
  /// </summary>
  private double[] m_scaledDisplayData;

  private System.Windows.Media.Pen m_pen;

  private System.Windows.Media.Brush m_fill;

  /// <summary>
  /// Once set, override colors take precedence over channel settings; no member clears the flag.
  /// </summary>
  private bool m_useOverride;

  private System.Windows.Media.Pen m_overridePen;

  private System.Windows.Media.Brush m_overrideFill;

  private HistogramIntensityRange m_rawDataRange;

  private HistogramIntensityRange m_displayRange;

  private ChannelSettings m_channelSettings;

  public HistogramDisplayDataRow()
  {
    m_rawData = [];
    m_rawDataRange = new HistogramIntensityRange(0, 1);
  }

  public HistogramDisplayDataRow(int channel, int component, ulong[] rawData, double intensityMin, double intensityMax)
  {
    Channel = channel;
    Component = component;
    m_rawData = rawData;
    m_rawDataRange = new HistogramIntensityRange(intensityMin, intensityMax);
  }

  public HistogramIntensityRange RawDataRange => m_rawDataRange;

  public ulong[] RawData => m_rawData;

  public ulong[] Resampled => m_resampled;

  public double[] ScaledDisplayData => m_scaledDisplayData;

  public int Channel { get; }

  public int Component { get; }

  public ChannelSettings ChannelSettings
  {
    get { return m_channelSettings; }
    set
    {
      m_channelSettings = value;
      m_pen = null;
      m_fill = null;
    }
  }

  internal System.Windows.Media.Pen TopLine
  {
    get
    {
      CheckBrush();
      return m_pen;
    }
  }

  internal System.Windows.Media.Brush Fill
  {
    get
    {
      CheckBrush();
      return m_fill;
    }
  }

  public void OverrideColors(System.Windows.Media.Pen topLine, System.Windows.Media.Brush fill)
  {
    m_useOverride = true;
    m_overridePen = topLine;
    m_overrideFill = fill;
  }

  public void OverrideColors(System.Windows.Media.Brush brush)
  {
    m_useOverride = true;
    m_overridePen = new System.Windows.Media.Pen(brush, 1);
    // The fill is a 30% opacity clone because stock WPF brushes are frozen and cannot take a new
    // Opacity.
    m_overrideFill = brush.Clone();
    m_overrideFill.Opacity = 0.3;
  }

  public void SetRawData(ulong[] rawData, double intensityMin, double intensityMax)
  {
    this.m_rawData = rawData;
    this.m_rawDataRange = new HistogramIntensityRange(intensityMin, intensityMax);
  }

  internal void Resample(double displayWidth, HistogramIntensityRange range, out ulong maxResampled)
  {
    m_displayRange = range;
    // This widens the width so that the visible part of the raw range fills the render width.
    // Example: raw range 0 to 4096, display range 0 to 1024, width 500 gives 500 × 4096 / 1024 =
    // 2000.
    if (m_displayRange != null!)
    {
      var visbileLeft = Math.Max(m_displayRange.Min, m_rawDataRange.Min);
      var visibleWidth = Math.Min(m_displayRange.Max, m_rawDataRange.Max) - visbileLeft;
      displayWidth *= m_rawDataRange.Size / visibleWidth;
    }

    // For example, 2000 gives 1024 bins and 10 gives 16.
    var binCount = GetBinCount((int)Math.Round(displayWidth));

    // The brushes depend on the display range through CreateBrush, so they are rebuilt on the next
    // access.
    m_fill = null;
    m_pen = null;

    if (m_rawData is null)
    {
      maxResampled = 0;
      m_resampled = null;
      return;
    }

    m_resampled = ResampleHistogram(m_rawData, binCount, Range.All);
    maxResampled = Max(m_resampled, Range.All);
  }

  internal void Scale(ulong maxResampled, bool logarithmicScaling)
  {
    m_scaledDisplayData = this.m_resampled is not null
      ? ScaleHistogram(this.m_resampled, maxResampled, Range.All, logarithmicScaling)
      : null;
  }

  private static int GetBinCount(int actualWidth)
  {
    // This rounds down to a power of two with a minimum of 16. A width of 0 gives Log of
    // -infinity, Pow of 0, and therefore 16.
    return Math.Max(
      16,
      (int)Math.Ceiling(Math.Pow(2, Math.Floor(Math.Log(actualWidth, 2))))
    );
  }

  private static ulong Max(ulong[] histogram, Range range)
  {
    if (histogram is null || histogram.Length == 0)
    {
      return 0UL;
    }

    // An empty or reversed range yields 0.
    var start = range.Start.GetOffset(histogram.Length);
    var end = range.End.GetOffset(histogram.Length);
    if (start >= end)
    {
      return 0UL;
    }

    var max = histogram[start];
    for (int i = start + 1; i < end; i++)
    {
      var data = histogram[i];
      if (data > max)
      {
        max = data;
      }
    }

    return max;
  }

  private static double[] ScaleHistogram(
    ulong[] histogram,
    ulong? maxValue,
    Range range,
    bool logarithmicScaling)
  {
    if (histogram is null || histogram.Length == 0)
    {
      return null;
    }

    // A null maxValue scales against this histogram's own maximum.
    var max = maxValue ?? Max(histogram, range);
    var start = range.Start.GetOffset(histogram.Length);
    var end = range.End.GetOffset(histogram.Length);
    if (!logarithmicScaling)
    {
      return ScaleHistogramLinear(histogram, max, start, end);
    }
    else
    {
      return ScaleHistogramLogarithmic(histogram, max, start, end);
    }
  }

  private static double[] ScaleHistogramLogarithmic(ulong[] histogram, ulong max, int start, int end)
  {
    // Counts below 2 map to 0 because ln 1 = 0. Example: max 1000 and count 100 give ln 100 / ln
    // 1000 ≈ 0.67. A max below 2 uses divisor 1.
    var divisor = max < 2 ? 1 : Math.Log(max);
    var scaled = new double[end - start];
    for (int i = start, j = 0; i < end; i++, j++)
    {
      var rawValue = histogram[i];
      var value = rawValue < 2 ? 0 : Math.Log(rawValue);
      scaled[j] = value / divisor;
    }

    return scaled;
  }

  private static double[] ScaleHistogramLinear(ulong[] histogram, ulong max, int start, int end)
  {
    // A max of 0 or 1 uses divisor 1; for example, count 50 with max 200 gives 0.25.
    var divisor = max < 2 ? 1 : (double)max;
    var scaled = new double[end - start];
    for (int i = start, j = 0; i < end; i++, j++)
    {
      var rawValue = histogram[i];
      scaled[j] = rawValue / divisor;
    }

    return scaled;
  }

  private static ulong[] ResampleHistogram(ulong[] histogram, int maxBinCount, Range range)
  {
    if (histogram is null)
    {
      return null;
    }

    var start = range.Start.GetOffset(histogram.Length);
    var end = range.End.GetOffset(histogram.Length);
    var count = end - start;
    if (maxBinCount >= count)
    {
      // When no reduction is needed and the range covers everything, the raw array itself is
      // returned and shared.
      return start == 0 && end == histogram.Length ? histogram : histogram.AsSpan(start, count).ToArray();
    }

    var resampled = new ulong[maxBinCount];
    // Neighbouring source bins are summed into one target bin. For example, 10 bins into 4 gives
    // factor 0.4, so the targets are 0,0,0,1,1,2,2,2,3,3 and the groups are uneven.
    var factor = (double)maxBinCount / count;
    for (int i = start, j = 0; i < end; i++, j++)
    {
      var index = (int)Math.Floor(j * factor);
      resampled[index] += histogram[i];
    }

    return resampled;
  }

  private void CheckBrush()
  {
    if (m_useOverride)
    {
      // The override brushes are copied in again on every access, replacing any that were reset.
      m_pen = m_overridePen;
      m_fill = m_overrideFill;
    }
    else
    {
      if (m_pen is null)
      {
        var brush = CreateBrush();
        m_pen = new System.Windows.Media.Pen(brush, 1);
      }

      if (m_fill is null)
      {
        // The fill uses the pen's color at 30% opacity.
        var newBrush = m_pen.Brush.Clone();
        newBrush.Opacity = 0.3;
        m_fill = newBrush;
      }
    }
  }

  private System.Windows.Media.Brush CreateBrush()
  {
    if (m_channelSettings is null)
    {
      return Brushes.Gray;
    }

    var gradient = m_channelSettings.Gradient;
    // Before the first Resample, the display range falls back to the raw range.
    var displayRange = m_displayRange ?? m_rawDataRange;

    var black = Color.Black.ToArgb();
    // An all-black gradient gives gray. A two-point gradient with one black point gives a solid
    // brush of the other color, which Single finds because the all-black case has already
    // returned.
    var blackOnly = gradient.ControlPoints.All(point => point.Color.ToArgb() == black);
    if (blackOnly)
    {
      return new SolidColorBrush(Colors.Gray);
    }
    else if (gradient.ControlPoints.Count() == 2 && gradient.ControlPoints.Any(point => point.Color.ToArgb() == black))
    {
      var color = gradient.ControlPoints.Single(point => point.Color.ToArgb() != black).Color;
      return new SolidColorBrush(System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B));
    }

    // The gradient spans only the overlap of the display range and the raw range.
    var min = Math.Max(displayRange.Min, m_rawDataRange.Min);
    var max = Math.Min(displayRange.Max, m_rawDataRange.Max);
    return m_channelSettings.CreateBrush(min, max, false);
  }
}
