/*
 * Shows a document's low-resolution histogram for one image and a chosen set of channels, and
 * keeps it in step with document events. Init binds the document and image, moves the document
 * event subscriptions and drops the current data. UpdateHistogram then fetches data from
 * DocumentHistogramProvider, subscribes to its Changed event, colors the visible rows and fits the
 * viewport. One lock object guards the image, the channel selection and Data across these calls
 * and the event handlers. Row-change events are passed through an EventHandlingTimer rather than
 * handled at once.
 */
using calnera.curvecontrol;

using imagecore.interop;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using calnera.browser;
using calnera.ImageAbstraction;

namespace calnera.shareui.controls.histogram;

public class ScopeHistogramModel : HistogramModel
{
    private IImage5D? m_image;
    private Document? m_document;
    private int[] m_channels = [];
    /// <summary>
    /// Guards m_image, m_channels and Data between the UI calls and the histogram and document
    /// event handlers.
    /// </summary>
    private readonly object m_dataLockObject = new();
    private readonly EventHandlingTimer m_histogramEventCollector = new(300);

    public int MaxMbToAnalyze { get; set; }

    public ScopeHistogramModel()
    {
        ScalingMode = HistogramScalingMode.Logarithmic;
        MaxMbToAnalyze = 300;
        FitViewportToRange = true;
        UseChannelColors = true;
    }


    /// <summary>
    /// Calling with the same document and image does nothing. Otherwise the channel selection and
    /// data are dropped, so UpdateHistogram must be called before anything is shown again.
    /// </summary>
    public void Init(Document? document, IImage5D? image)
    {
        if (document == m_document && image == m_image) return;
        lock (m_dataLockObject)
        {
            SetDocument(document);
            m_image = image;
            m_channels = null;

            if (Data is not null)
            {
                Data.Changed -= HandleHistogramChanged;
                Data = null;
            }
        }
    }

    /// <summary>
    /// Rows are indexed by channel number, so a row is visible only while its channel is selected.
    /// </summary>
    protected override bool IsRowVisible(int rowIndex)
    {
        return m_channels.Contains(rowIndex);
    }

    public event EventHandler? Invalidated;

    /// <summary>
    /// Invalidate events are forwarded at once without taking the lock. Other changes run later
    /// through the collector and are ignored if Data has been replaced meanwhile; only row changes
    /// trigger recoloring.
    /// </summary>
    private void HandleHistogramChanged(object? sender, HistogramDataEventArgs e)
    {
        if (e.Change == HistogramDataChangedTypes.Invalidate)
        {
            Invalidated?.Invoke(this, EventArgs.Empty);
            return;
        }

        m_histogramEventCollector.Do(() =>
        {
            HistogramData? data = sender as HistogramData;
            lock (m_dataLockObject)
            {
                if (data != Data)
                    return;
                if (e.Change == HistogramDataChangedTypes.Rows)
                {
                    UpdateColors();
                }
            }
        });
    }

    public bool FitViewportToRange { get; set; }

    public bool UseChannelColors { get; set; }

    public void UpdateHistogram(int channel) => UpdateHistogram([channel]);

    public void UpdateHistogram(IEnumerable<int> channels)
    {
        // Nothing happens unless the image belongs to the bound document's container.
        if (m_document is null || m_image is null || m_image.Container != m_document.ImageContainer)
            return;

        channels ??= [];
        lock (m_dataLockObject)
        {
            // Only channels in [0, SizeC) are kept; for example, with SizeC = 3, the input [-1, 0,
            // 2, 5] becomes [0, 2].
            m_channels = channels.Where(c => c >= 0 && c < m_image.Bounds.SizeC).ToArray();
            var data = DocumentHistogramProvider.ForDocument(m_document).GetLowResolution(m_image);
            // When the provider returns different data, the handler moves to the new object. A
            // null result leaves Data null and skips coloring and viewport fitting.
            if (Data != data)
            {
                if (Data is not null)
                    Data.Changed -= HandleHistogramChanged;
                Data = data;
                if (data is null)
                    return;
                data.Changed += HandleHistogramChanged;
            }

            UpdateColors();
            UpdateViewport();
        }
    }

    /// <summary>
    /// Moves the ScopeRemoved and ColorSettingsChanged subscriptions from the old document to the
    /// new one, so events from an unbound document stop reaching this model.
    /// </summary>
    private void SetDocument(Document? document)
    {
        if (document == m_document)
            return;

        if (m_document is not null)
        {
            m_document.ScopeRemoved -= HandleScopeRemoved;
            m_document.ColorSettingsChanged -= HandleColorSettingsChanged;
        }
        m_document = document;
        if (m_document is not null)
        {
            m_document.ScopeRemoved += HandleScopeRemoved;
            m_document.ColorSettingsChanged += HandleColorSettingsChanged;
        }
    }

    private void HandleColorSettingsChanged(object? sender, ColorSettingsEventArgs e)
    {
        lock (m_dataLockObject)
        {
            // Events for other images, or arriving before any channel selection exists, are
            // ignored.
            if (e.Image != m_image || m_channels is null)
                return;

            if (e.Channel == ColorSettingsEventArgs.ALL_CHANNELS || m_channels.Contains(e.Channel))
            {
                UpdateColors();
                FireModelChanged(new ModelChangedEventArgs(false));
            }
            // Only a change of color range moves the viewport; other setting changes just recolor.
            if (e.IncludesChange(ColorSettingsEventArgs.ChangedSettings.COLOR_RANGE))
            {
                UpdateViewport();
            }
        }
    }

    /// <summary>
    /// Chooses a style for each selected channel that has a row. The default color is used when
    /// channel colors are off or the gradient is all black. A two-point gradient with one black
    /// point gives its other color at alpha 180. Any other gradient gives one color per bin from
    /// the channel settings.
    /// </summary>
    private void UpdateColors()
    {
        if (m_image is null || Data is null || m_channels is null)
            return;

        for (int channelIndex = 0; channelIndex < m_channels.Length; channelIndex++)
        {
            var channel = m_channels[channelIndex];
            var channelSettings = m_image.GetChannelSettings(channel);
            var gradient = channelSettings.Gradient;

            if (channel < Data.RowCount)
            {
                var row = Data.GetDataRowForIndex(channel);

                if (UseChannelColors is false
                    || gradient.ControlPoints.All(point => point.Color.ToArgb() == Color.Black.ToArgb()))
                {
                    RowStyles[channel] = new DataRowStyle(DataRowStyle.DefaultColor);
                    continue;
                }

                // The all-black case was handled above, so exactly one point here is non-black and
                // Single finds it.
                if (gradient.ControlPoints.Count() == 2
                    && gradient.ControlPoints.Any(point => point.Color.ToArgb() == Color.Black.ToArgb()))
                {
                    Color color = gradient.ControlPoints.Single(point => point.Color.ToArgb() != Color.Black.ToArgb()).Color;
                    color = Color.FromArgb(180, color);
                    RowStyles[channel] = new DataRowStyle(color);
                    continue;
                }

                // Receives one ARGB value per bin from channelSettings.Apply.
                int[] colorBytes = new int[Data.BinCount];
                // Width of one bin in data units; for example, RangeMin 0, RangeMax 256 and 256
                // bins gives 1, so bin i is sampled at value i.
                var dataRange = (row.RangeMax - row.RangeMin) / row.BinCount;

                switch (m_image.PixelType)
                {
                    case PixelType.Unsigned:
                        var valuesByte = new byte[row.BinCount]; // In: Data in Pixeltype, Out: Rgb Components depending on gradient
                        for (int i = 0; i < row.BinCount; i++)
                        {
                            valuesByte[i] = (byte)(i * dataRange);
                        }
                        channelSettings.Apply(valuesByte, colorBytes);
                        break;
                    case PixelType.UnsignedInteger:
                        var valuesUInt16 = new ushort[row.BinCount];
                        for (int i = 0; i < row.BinCount; i++)
                        {
                            valuesUInt16[i] = (ushort)(i * dataRange);
                        }
                        channelSettings.Apply(valuesUInt16, colorBytes);
                        break;
                    case PixelType.Float:
                        var valuesFloat = new float[row.BinCount];
                        for (int i = 0; i < row.BinCount; i++)
                        {
                            valuesFloat[i] = (float)(row.RangeMin + i * dataRange);
                        }
                        channelSettings.Apply(valuesFloat, colorBytes);
                        break;
                    case PixelType.Signed:
                        var valuesUInt32 = new uint[row.BinCount];
                        for (int i = 0; i < row.BinCount; i++)
                        {
                            valuesUInt32[i] = (uint)(row.RangeMin + i * dataRange);
                        }
                        channelSettings.Apply(valuesUInt32, colorBytes);
                        break;
                    default:
                        throw new InvalidOperationException("Unsupported PixelType for histogram.");
                }

                RowStyles[channel] = new DataRowStyle(
                    colorBytes
                        .Select(intValue => Color.FromArgb(intValue))
                        .ToArray()
                    );
            }
        }
    }

    /// <summary>
    /// Spans the union of the selected channels' display ranges. For example, ranges [10, 200] and
    /// [0, 150] give start 0 and width 200. Y is kept, and the height is kept unless it is 0, in
    /// which case it becomes 1.
    /// </summary>
    private void UpdateViewport()
    {
        if (FitViewportToRange is false)
            return;

        if (m_image is null || m_channels.Length == 0 || m_channels.Max() >= m_image.Bounds.SizeC)
        {
            // wait for maximum possible channel count
            return;
        }

        double dataStart = double.MaxValue;
        double dataEnd = double.MinValue;

        foreach (var channel in m_channels)
        {
            var channelSettings = m_image.GetChannelSettings(channel);
            dataStart = Math.Min(dataStart, (double)channelSettings.RangeMin);
            dataEnd = Math.Max(dataEnd, (double)channelSettings.RangeMax);
        }

        // The viewport is read, changed and assigned back so the new size is applied through the
        // Viewport setter.
        var viewport = Base.Viewport;
        var max = viewport.Size.Height == 0 ? 1 : viewport.Size.Height;
        viewport.Size = new RectangleF((float)dataStart, viewport.Size.Y, (float)(dataEnd - dataStart), max);
        Base.Viewport = viewport;
    }

    /// <summary>
    /// When the removed scope is the bound image, the image is cleared, so later UpdateHistogram
    /// calls return early until Init binds a new image.
    /// </summary>
    private void HandleScopeRemoved(object? sender, ScopeEventArgs e)
    {
        if (e.Image != m_image)
            return;

        m_image = null;
        UpdateHistogram(m_channels);

    }
}
