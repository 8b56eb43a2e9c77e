/*
 * Holds the rows shown in a histogram. It resamples and rescales them only when the render width,
 * the visible intensity range or the scaling mode changes. Every row is scaled against the largest
 * resampled bin across all rows, which keeps row heights comparable.
 */
using System.Windows;
using Range = System.Range;

namespace calnera.shareui.controls;

public class HistogramDisplayData
{
  /// <summary>
  /// A public field that copies made with Copy share.
  /// </summary>
  public HistogramDisplayDataRow[] Rows;

  private HistogramIntensityRange m_displayRange;

  private double m_actualWidth;

  private bool m_logarithmicScaling = true;

  public HistogramDisplayData()
  {
    Rows = [];
  }

  public HistogramDisplayData(IEnumerable<HistogramDisplayDataRow> rows)
  {
    Rows = rows?.ToArray() ?? [];
  }

  public void Resize(System.Windows.Size renderSize, HistogramIntensityRange displayRange, bool logarithmicScaling)
  {
    var updateRows = false;
    // Record inequality compares Min and Max by value, so an equal new instance does not trigger
    // an update.
    if (m_displayRange != displayRange)
    {
      m_displayRange = displayRange;
      updateRows = true;
    }

    if (m_actualWidth != renderSize.Width)
    {
      m_actualWidth = renderSize.Width;
      updateRows = true;
    }

    if (m_logarithmicScaling != logarithmicScaling)
    {
      m_logarithmicScaling = logarithmicScaling;
      updateRows = true;
    }

    if (updateRows)
    {
      UpdateRows(logarithmicScaling);
    }
  }

  /// <summary>
  /// The copy is shallow: it shares the Rows array and the row objects, so later resampling affects
  /// both.
  /// </summary>
  public HistogramDisplayData Copy()
  {
    return new HistogramDisplayData
    {
      Rows = Rows, m_displayRange = m_displayRange, m_actualWidth = m_actualWidth, m_logarithmicScaling = m_logarithmicScaling
    };
  }

  private void UpdateRows(bool logarithmicScaling)
  {
    // Two passes are needed: scaling requires the global maximum gathered in the first.
    var maxResampled = 0UL;
    foreach (var rectData in Rows)
    {
      rectData.Resample(m_actualWidth, m_displayRange, out var rowMaxResampled);
      if (rowMaxResampled > maxResampled)
      {
        maxResampled = rowMaxResampled;
      }
    }

    foreach (var rectData in Rows)
    {
      rectData.Scale(maxResampled, logarithmicScaling);
    }
  }
}
