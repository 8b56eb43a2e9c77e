/*
 * Computes histograms for an image region as a document job and fills the rows of a shared
 * HistogramData. Init must run while the job is still waiting. It stores the region and the data,
 * creating the data from the image's pixel type when none is given. run first checks that the bin
 * count matches the pixel component type, then hands a handler for that type to RunImpl. RunImpl
 * gets tile packages from a TileIterator and groups them by channel. It reads each tile into one
 * reused buffer, bins it into temporary rows, scales the counts up when only a sample of tiles was
 * read, and adds them to the shared rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using calnera.browser;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using System.Diagnostics.CodeAnalysis;

namespace calnera.shareui.controls.histogram;

public class ScalableHistogramJob : DocumentJob
{
    private Roi m_region;
    private List<int> m_channels = new();
    private HistogramData m_data;

    public ScalableHistogramJob(Document document) : base(document, false)
    {
        Name = "Histogram calculation";
    }

    public object Family { get; set; }

    [AllowNull] public IImage5D Scope => m_region?.Image;

    /// <summary>
    /// Within two HistogramJobFamily values, a null Document, ScopeId or IsLowRes on the requested
    /// family acts as a wildcard. Each field that is set must equal this job's field, checked in
    /// that order.
    /// </summary>
    public override bool belongsTo(object family)
    {
        if (family == null)
            return false;

        var me = Family as HistogramJobFamily;
        var other = family as HistogramJobFamily;
        if (me is null || other is null)
            return me == family;

        if (other.Document is null)
            return true;

        if (other.Document != me.Document)
            return false;

        if (other.ScopeId is not { } otherScope)
            return true;

        if (otherScope != me.ScopeId)
            return false;

        if (other.IsLowRes is not { } otherLowRes)
            return true;

        return otherLowRes == me.IsLowRes;
    }

    #region Init job
    /// <summary>
    /// The channel list is taken from the data rows, not from the argument, so duplicates collapse
    /// and given data decides which channels are processed.
    /// </summary>
    public void Init(HistogramData data, Roi region, IEnumerable<int> channels)
    {
        if (State is not JobState.Waiting)
            throw new InvalidOperationException("Initializing must be done before scheduling the job");

        m_region = region ?? throw new ArgumentNullException(nameof(region));
        // The null check on channels only runs when no data was passed, because ?? short-circuits.
        m_data = data ?? InitHistogramData(m_region.Image, channels ?? throw new ArgumentNullException(nameof(channels)));
        m_channels = m_data.DataRows.Select(r => r.Channel).Distinct().ToList();
    }

    public static HistogramData InitHistogramData(IImage5D image)
    {
        if (image == null) return new HistogramData(0);
        // Covers every channel of the image; for example, C = 0 and SizeC = 3 gives channels 0, 1
        // and 2.
        var channels = Enumerable.Range(image.Bounds.C, image.Bounds.SizeC);
        return InitHistogramData(image, channels);
    }

    private static HistogramData InitHistogramData(IImage5D image, IEnumerable<int> channels)
    {
        if (image == null) return new HistogramData(0);
        var info = image.PixelType.Info();
        // One row is made per channel and component, so an RGB pixel type with three components
        // gives three rows per channel.
        int maxBinCount = info.ComponentCount;
        // Unknown component types get 0 bins, which makes run return NOT_NEEDED.
        int binCount = info.ComponentType switch
        {
            PixelType.Unsigned => 256,
            PixelType.Float
            or PixelType.UnsignedInteger
            or PixelType.Signed => 65536,
            _ => 0,
        };
        return new HistogramData(binCount, EnumerateChannelComponents(image, channels, maxBinCount));
    }
    #endregion

    public HistogramData Data => m_data;

    public int MaxMbToAnalyze { get; set; }


    #region Implement Job

    public override JobResult run(IProgressMonitor monitor)
    {
        if (m_data is null)
            return JobResult.FAILED;

        if (m_region is null)
            return JobResult.NOT_NEEDED;

        if (m_data.RowCount == 0 || m_data.BinCount == 0)
            return JobResult.NOT_NEEDED;

        // Rows are cleared before the bin count is validated, so a FAILED result below leaves them
        // empty.
        m_data.ClearRows();

        var info = m_region.Image.PixelType.Info();
        switch (info.ComponentType)
        {
            case PixelType.Unsigned:
                if (m_data.BinCount != 256)
                    return JobResult.FAILED;
                break;
            case PixelType.Float:
            case PixelType.UnsignedInteger:
            case PixelType.Signed:
                if (m_data.BinCount != 65536)
                    return JobResult.FAILED;
                break;
        }

        try
        {
            // Obtains a handler from the generic HistogramJobDataHandler<> for this component
            // type. A null handler is reported as FAILED, and only index or range exceptions are
            // turned into FAILED; others propagate.
            var task = info.ComponentType.Info().CreateNativeInstance<IHistogramJobDataHandler>(typeof(HistogramJobDataHandler<>), m_region.Image);
            if (task == null)
                return JobResult.FAILED;
            return RunImpl(monitor, task);
        }
        catch (Exception ex) when (ex is IndexOutOfRangeException or ArgumentOutOfRangeException)
        {
            return JobResult.FAILED;
        }
    }

    private JobResult RunImpl(IProgressMonitor monitor, IHistogramJobDataHandler dataHandler)
    {
        if (m_data is null || m_region is null)
            return JobResult.FAILED;

        var tileIterator = new TileIterator(m_region, m_channels)
        {
            MaxMbToAnalyze = MaxMbToAnalyze,
        };

        var packages = tileIterator.GetPackages();

        long scaledPixelCount = tileIterator.ScaledPixelCount;
        // With nothing to sample, bins are still prepared for each channel with an empty package
        // list, and the job reports NOT_NEEDED.
        if (scaledPixelCount == 0)
        {
            foreach (var channel in m_channels)
            {
                HistogramDataRow[] dataRows = m_data.GetDataRowsForChannel(channel).ToArray();
                dataHandler.PrepareBins(monitor, dataRows, Enumerable.Empty<DataPackage>());
            }

            return JobResult.NOT_NEEDED;
        }

        // The progress total doubles when the handler needs a bin calculation; the loop below
        // reports only PixelCount per package.
        double allPixelCount = dataHandler.NeedsBinCalculation
            ? scaledPixelCount * 2
            : scaledPixelCount;
        monitor.BeginTask("Calculate histogram", allPixelCount);

        // Integer ratio of all pixels to sampled pixels, used to extrapolate counts. For example,
        // 10,000,000 over 2,500,000 gives 4, while 10,000,000 over 3,000,000 truncates to 3.
        ulong allTilesFactor = (ulong)(tileIterator.TotalPixelCount / scaledPixelCount);

        // EndOperation in the finally block pairs with this call even when the job is cancelled or
        // throws.
        m_data.BeginOperation();
        try
        {
            // A single buffer serves every package; DataPackage.ReadData grows it when a tile
            // needs more samples.
            using var buffer = new NativeImageBuffer(m_region.Image.PixelType, 0, 0, 0, 0);
            foreach (var dataPackages in packages.GroupBy(t => t.Channel))
            {
                HistogramDataRow[] dataRows = m_data.GetDataRowsForChannel(dataPackages.Key).ToArray();
                dataHandler.PrepareBins(monitor, dataRows, dataPackages);

                // Temporary rows share range and bin count with the data rows at the same index,
                // so each tile can be scaled on its own before it is added.
                SimpleHistogramDataRow[] tileHistogramRows =
                    dataRows.Select(x => new SimpleHistogramDataRow(m_data.BinCount) { RangeMin = x.RangeMin, RangeMax = x.RangeMax })
                    .ToArray();

                foreach (var package in dataPackages)
                {
                    // Cancelling leaves the rows with counts from the tiles already added.
                    if (monitor.IsCanceled)
                        return JobResult.CANCELLED;

                    if (package.ReadData(buffer, m_region.Image))
                    {
                        dataHandler.ProcessBuffer(tileHistogramRows, buffer, package.PixelCount);

                        if (allTilesFactor != 1)
                        {
                            foreach (var tileHistogramRow in tileHistogramRows)
                            {
                                ulong[] values = tileHistogramRow.Values;
                                for (int i = 0; i < values.Length; i++)
                                    values[i] *= allTilesFactor;
                            }
                        }

                        // The index pairs each temporary row with the data row it was built from.
                        // Clearing it makes the next tile start from zero.
                        for (int channelIndex = 0; channelIndex < dataRows.Length; channelIndex++)
                        {
                            dataRows[channelIndex].Increment(tileHistogramRows[channelIndex]);
                            tileHistogramRows[channelIndex].Clear();
                        }
                    }
                    // Progress advances even when the read was skipped for out-of-range indices.
                    monitor.Worked(package.PixelCount);
                }
            }
        }
        finally
        {
            m_data.EndOperation();
            monitor.Done();
        }

        // The bins are filled: the callers read the data of a job that ends with Success.
        return JobResult.SUCCESS;
    }

    /// <summary>
    /// Yields lazily only channels inside [C, MaxC], each once, with components 0 to componentCount
    /// − 1. For example, channels {1, 1, 5} with C = 0, MaxC = 2 and three components yield (1,0),
    /// (1,1) and (1,2).
    /// </summary>
    internal static IEnumerable<(int channel, int component)> EnumerateChannelComponents(IImage5D image, IEnumerable<int> channels, int componentCount)
    {
        int minC = image.Bounds.C;
        int maxC = image.Bounds.MaxC;

        foreach (int channel in channels.Where(c => c >= minC && c <= maxC).Distinct())
            for (var component = 0; component < componentCount; component++)
                yield return (channel, component);
    }
    #endregion
}
