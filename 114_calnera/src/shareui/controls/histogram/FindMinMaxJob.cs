/*
 * Computes the smallest and largest pixel value for each requested channel over a region, for use
 * as an auto colour range. run splits the region into tiles and reads them in parallel on at most
 * two workers. It hands each tile to a CoreRunner built for the image's pixel type, which scans
 * the tile and calls back into UpdateMinMax. UpdateMinMax merges the results into m_values under a
 * shared lock. MinMaxValues indexes m_values by channel number, so it is only usable after run has
 * created and filled that array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using calnera.browser;
using calnera.browser.jobs;
using calnera.ImageAbstraction;

namespace calnera.shareui.controls.histogram;

public class FindMinMaxJob : DocumentJob
{
  Roi m_region;
  IEnumerable<int> m_channels;
  Tuple<double, double>[] m_values;

  public IImage5D Scope => m_region.Image;

    public FindMinMaxJob(Document document, Roi roi , IEnumerable<int> channels): base(document, false)
  {
    m_channels = channels;
    m_region = roi;
  }

  public IEnumerable<ChannelColorRange> MinMaxValues =>
      m_channels.Select(c => new ChannelColorRange(c, m_values[c].Item1, m_values[c].Item2));

  /// <summary>
  /// Merges one tile's extremes into the stored pair, keeping the lower min and the higher max. For
  /// example, a stored pair of (10, 50) and a tile of (5, 40) give (5, 50).
  /// </summary>
  void UpdateMinMax(double min, double max, int channel, object syncObject)
  {
    lock (syncObject)
    {
      if (min > m_values[channel].Item1)
      {
        min = m_values[channel].Item1;
      }
      if (max < m_values[channel].Item2)
      {
        max = m_values[channel].Item2;
      }
      m_values[channel] = new Tuple<double, double>(min, max);
    }
  }

  public override JobResult run(IProgressMonitor monitor)
  {
    IPixelTypeInformation type = m_region.Image.PixelType.Info();
    if (type.IsCompound)
    {
      throw new InvalidOperationException("unsupported pixel type");
    }

    ICoreRunner coreRunner = type.CreateNativeInstance<ICoreRunner>(typeof(CoreRunner<>), (Action<double, double, int, object>)UpdateMinMax);

    TileIterator tileIterator = new TileIterator(m_region, m_channels);
    long pixelCount = tileIterator.ScaledPixelCount;
    monitor.BeginTask("Performing auto color range", pixelCount);
    double minValue = type.MinValue;
    double maxValue = type.MaxValue;
    // Each pair starts inverted, as (type maximum, type minimum), so that real tile values replace
    // it. A channel for which no tile is ever reported keeps this inverted pair.
    m_values = Enumerable.Repeat(new Tuple<double, double>(Convert.ToDouble(maxValue), Convert.ToDouble(minValue)), m_region.Image.Bounds.SizeC).ToArray();

    object syncObject = new object();

    // Each worker gets its own NativeImageBuffer, reuses it across its tiles, and disposes it when
    // the worker finishes.
    Parallel.ForEach(tileIterator.GetPackages(),
      new ParallelOptions
      {
        MaxDegreeOfParallelism = 2
      },
      () => new NativeImageBuffer(m_region.Image.PixelType),
      (tile, state, buffer) =>
      {
        if (tile.ReadData(buffer, m_region.Image))
        {
          coreRunner.Run(buffer, tile.PixelCount, tile.Channel, syncObject);
        }
        monitor.Worked(tile.PixelCount);
        if (monitor.IsCanceled)
        {
          // Break stops further tiles from being started, and the job then reports CANCELLED.
          state.Break();
        }
        return buffer;
      },
      buffer =>
      {
        buffer.Dispose();
      });
    return monitor.IsCanceled ? JobResult.CANCELLED : JobResult.OK;
  }
}

internal partial class CoreRunner<T> : ICoreRunner where T : unmanaged, IPixel<T>
{
  private Action<double, double, int, object> UpdateMinMax;

  public CoreRunner(Action<double, double, int, object> updateMinMax)
  {
    UpdateMinMax = updateMinMax;
  }

  /// <summary>
  /// Finds the smallest and largest value of the buffer's first elementCount pixels and reports
  /// them for the channel.
  /// </summary>
  public void Run(NativeImageBuffer buffer, int elementCount, int channel, object syncObject)
  {
    // An empty tile reports nothing, so the starting double.MaxValue and double.MinValue never
    // reach UpdateMinMax.
    if (elementCount <= 0)
      return;
    Span<T> values = buffer.AsSpan<T>(elementCount);
    double min = double.MaxValue;
    double max = double.MinValue;
    foreach (T value in values)
    {
      double v = value.AverageGrayValue;
      if (v < min) min = v;
      if (v > max) max = v;
    }
    UpdateMinMax(min, max, channel, syncObject);
  }
}
