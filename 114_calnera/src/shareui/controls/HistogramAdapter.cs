/*
 * Connects an image in a document to a histogram owner and keeps the owner's display data current.
 * SetImage fetches low-resolution histogram data from the document's provider and subscribes to
 * its Changed event. SetChannels chooses which channels are shown. UpdateChannelData then builds
 * one display row per chosen channel and pixel component and assigns it to the owner. Rebuilds run
 * through BrowserUI.RunAsync when the data finishes an operation, and at most once per 300 ms for
 * intermediate changes; an Invalidate change fetches the data again.
 */
using System.Runtime.CompilerServices;
using calnera.browser;
using calnera.ImageAbstraction;
using calnera.shareui.controls.histogram;
using Microsoft.Extensions.Logging;

namespace calnera.shareui.controls;

public class HistogramAdapter
{
  private readonly IHistogramOwner m_owner;

  /// <summary>
  /// Minimum gap between rebuilds caused by intermediate change events.
  /// </summary>
  private readonly TimeSpan m_refreshTime = TimeSpan.FromMilliseconds(300);

  private Document m_document;

  private IImage5D m_image;

  private HistogramData m_data;

  private int[] m_channels;

  /// <summary>
  /// MinValue makes the first intermediate change always exceed the refresh interval.
  /// </summary>
  private DateTime m_lastUpdateTime = DateTime.MinValue;

  /// <summary>
  /// When set, it replaces all built-in coloring of newly built rows.
  /// </summary>
  private Action<HistogramDisplayDataRow> m_customColorCallback;

  public HistogramAdapter(IHistogramOwner owner)
  {
    m_owner = owner;
  }

  public void UseCustomColorCallback(Action<HistogramDisplayDataRow> customColorCallback)
  {
    m_customColorCallback = customColorCallback;
  }

  public void SetImage(Document document, IImage5D image)
  {
    // The same document and image, compared by reference, keep the current data and subscription.
    if (m_document == document && m_image == image)
    {
      return;
    }

    m_document = document;
    m_image = image;
    if (m_document != null && m_image != null)
    {
      SetHistogramData(DocumentHistogramProvider.ForDocument(m_document).GetLowResolution(m_image));
    }
    else { SetHistogramData(null); }
  }

  public void SetChannels(IEnumerable<int> channels)
  {
    // The rebuild runs right away on the caller's thread, unlike the event-driven rebuilds that
    // are queued.
    m_channels = channels.ToArray();
    UpdateChannelData();
  }

  public void UpdateChannelSettings()
  {
    var displayData = m_owner.Histogram;
    if (displayData is null)
    {
      return;
    }

    var rows = displayData.Rows;
    if (rows is null || m_data is null || m_image is null)
    {
      return;
    }

    try
    {
      // Only channels present in both the image and the data get settings. Rows are changed in
      // place, and a new instance is then assigned; Copy shares the same Rows array.
      int chCount = Math.Min(m_image.Bounds.SizeC, m_data.RowCount);
      foreach (var row in rows)
      {
        if (row.Channel < chCount)
        {
          row.ChannelSettings = m_image.GetChannelSettings(row.Channel);
        }
      }

      m_owner.Histogram = displayData.Copy();
    }
    catch (Exception ex)
    {
      LogMethodFailed(ex);
    }
  }

  private void SetHistogramData(HistogramData histogramData)
  {
    // The handler is removed from the old data first, so a previous image's data can no longer
    // trigger rebuilds.
    if (m_data is not null)
    {
      m_data.Changed -= HistogramDataChanged;
    }

    m_data = histogramData;
    if (m_data is not null)
    {
      m_data.Changed += HistogramDataChanged;
      // While the data is still being computed, the EndOperation event queues the rebuild instead.
      if (!m_data.IsUpdating)
      {
        BrowserUI.RunAsync(UpdateChannelData);
      }
    }
  }

  private void HistogramDataChanged(object sender, HistogramDataEventArgs e)
  {
    if (e.Change == HistogramDataChangedTypes.EndOperation)
    {
      BrowserUI.RunAsync(UpdateChannelData);
    }
    else if (e.Change == HistogramDataChangedTypes.Invalidate)
    {
      if (m_document is not null && m_image is not null)
      {
        // Going through SetHistogramData moves the subscription from the invalidated object to the
        // newly fetched one.
        this.SetHistogramData(DocumentHistogramProvider.ForDocument(m_document).GetLowResolution(m_image));
      }
    }
    else if ((DateTime.Now - m_lastUpdateTime) > m_refreshTime)
    {
      // Throttled: if the last rebuild was 200 ms ago this is skipped, and at 350 ms one is
      // queued.
      BrowserUI.RunAsync(UpdateChannelData);
    }
  }

  private void UpdateChannelData()
  {
    // Data and channels are read once into locals for the rest of the build.
    var data = m_data;
    var channels = m_channels;
    if (data is null || channels is null || m_image is null)
    {
      m_owner.Histogram = null;
      return;
    }

    HistogramDisplayData displayData = null;
    try
    {
      var chCount = Math.Min(m_image.Bounds.SizeC, data.RowCount);
      // Example: channels {0, 2, 5}, SizeC 4 and 3 data rows give chCount 3, so {0, 2} is used.
      var useChannels = channels.Where(c => c >= 0 && c < chCount).ToArray();
      if (useChannels.Length == 0)
      {
        m_owner.Histogram = null;
        return;
      }

      var components = Enumerable.Range(0, m_image.PixelType.Info().ComponentCount);
      // Rows are ordered channel-first. With channels {0, 2} and 3 components they are (0,0),
      // (0,1), (0,2), (2,0) and so on. The constructor materializes the query, so CreateDisplayRow
      // runs inside the try.
      displayData = new HistogramDisplayData(
        from channel in useChannels
        from component in components
        select CreateDisplayRow(data.GetDataRow(channel, component), channel, component));
    }
    catch (Exception ex)
    {
      LogMethodFailed(ex);
    }

    // After an exception displayData is still null, which clears the owner's histogram; the
    // timestamp is updated in both cases.
    m_owner.Histogram = displayData;
    m_lastUpdateTime = DateTime.Now;
  }

  private HistogramDisplayDataRow CreateDisplayRow(HistogramDataRow dataRow, int channel, int component)
  {
    // Color precedence: custom callback first, then RGB component colors, then complex even/odd
    // colors, and otherwise channel settings.
    var displayRow = new HistogramDisplayDataRow(channel, component, dataRow.Values, dataRow.RangeMin, dataRow.RangeMax);
    if (m_customColorCallback is not null)
    {
      m_customColorCallback(displayRow);
      return displayRow;
    }

    var pixelTypeInformation = m_image?.PixelType.Info();
    if (pixelTypeInformation is not null && pixelTypeInformation.IsRGB)
    {
      // Complex RGB has two components per color, so component 3 maps to 1 (Green); the order is
      // Blue, Green, Red.
      component = pixelTypeInformation.IsComplex ? component / 2 : component;
      switch (component)
      {
        case 0:
          displayRow.OverrideColors(System.Windows.Media.Brushes.Blue);
          return displayRow;

        case 1:
          displayRow.OverrideColors(System.Windows.Media.Brushes.Green);
          return displayRow;

        case 2:
          displayRow.OverrideColors(System.Windows.Media.Brushes.Red);
          return displayRow;
      }
    }

    if (pixelTypeInformation is not null && pixelTypeInformation.IsComplex)
    {
      // Non-RGB complex pixels: even components are drawn red and odd ones green.
      switch (component % 2)
      {
        case 0:
          displayRow.OverrideColors(System.Windows.Media.Brushes.Red);
          return displayRow;

        case 1:
          displayRow.OverrideColors(System.Windows.Media.Brushes.Green);
          return displayRow;
      }
    }

    // Rows without an override get their brush from these channel settings.
    displayRow.ChannelSettings = this.m_image?.GetChannelSettings(channel);
    return displayRow;
  }

  /// <summary>
  /// CallerMemberName fills in the calling method, so the log reads, for example,
  /// "UpdateChannelData failed".
  /// </summary>
  private void LogMethodFailed(Exception ex, [CallerMemberName] string methodName = "")
  {
    var log = LogManager.GetLogger(typeof(HistogramAdapter));
    log.Error(methodName + " failed", ex);
  }
}
