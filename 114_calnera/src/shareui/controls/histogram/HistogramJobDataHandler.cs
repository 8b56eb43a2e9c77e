using System;
using System.Collections.Generic;
using System.Linq;
using calnera.ImageAbstraction;

namespace calnera.shareui.controls.histogram;

internal partial class HistogramJobDataHandler<TComponentType>
{
  /// <summary>
  /// Gives each row (one per component) its value range: the full range of 8- and 16-bit
  /// components, else the smallest and largest value found in the tiles.
  /// </summary>
  public void PrepareBins(IProgressMonitor monitor, HistogramDataRow[] dataRows, IEnumerable<DataPackage> tiles)
  {
    if (!NeedsBinCalculation)
    {
      foreach (HistogramDataRow row in dataRows)
      {
        row.RangeMin = 0;
        row.RangeMax = MaxValue;
      }
      return;
    }

    double[] min = Enumerable.Repeat(double.MaxValue, dataRows.Length).ToArray();
    double[] max = Enumerable.Repeat(double.MinValue, dataRows.Length).ToArray();
    using (var buffer = new NativeImageBuffer(Image.PixelType))
    {
      foreach (DataPackage tile in tiles)
      {
        if (monitor.IsCanceled)
          return;
        if (tile.ReadData(buffer, Image))
        {
          Span<TComponentType> values = buffer.AsSpan<TComponentType>(tile.PixelCount * ComponentCount);
          for (int i = 0; i < values.Length; i++)
          {
            int row = i % ComponentCount;
            if (row >= dataRows.Length)
              continue;
            double v = values[i].AverageGrayValue;
            if (v < min[row]) min[row] = v;
            if (v > max[row]) max[row] = v;
          }
        }
        monitor.Worked(tile.PixelCount);
      }
    }
    for (int row = 0; row < dataRows.Length; row++)
    {
      // No value found: an empty range at zero.
      if (min[row] > max[row])
        min[row] = max[row] = 0;
      dataRows[row].RangeMin = min[row];
      dataRows[row].RangeMax = max[row];
    }
  }

  /// <summary>
  /// Counts the buffer's first elementCount pixels into the rows' bins, component by component;
  /// values outside a row's range count in its first or last bin.
  /// </summary>
  public void ProcessBuffer(SimpleHistogramDataRow[] simpleRows, NativeImageBuffer buffer, int elementCount)
  {
    Span<TComponentType> values = buffer.AsSpan<TComponentType>(elementCount * ComponentCount);
    for (int i = 0; i < values.Length; i++)
    {
      int row = i % ComponentCount;
      if (row >= simpleRows.Length)
        continue;
      SimpleHistogramDataRow target = simpleRows[row];
      double span = target.RangeMax - target.RangeMin;
      int bins = target.BinCount;
      int bin = span <= 0 ? 0 : (int)((values[i].AverageGrayValue - target.RangeMin) * bins / span);
      target.Increment(bin < 0 ? 0 : bin >= bins ? bins - 1 : bin);
    }
  }
}
