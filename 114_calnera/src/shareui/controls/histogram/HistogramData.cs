/*
 * Holds the bin counts of one histogram as a list of rows, one row per (channel, component) pair,
 * and announces changes through Changed. Rows report range and data changes back to their owning
 * HistogramData, which forwards them unless BeginUpdate is active. EndUpdate then raises a single
 * Reset. SimpleHistogramDataRow is a plain bin array that is merged into a HistogramDataRow
 * through Increment or CopyFrom.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace calnera.shareui.controls.histogram;

public class HistogramData
{
  private int m_binCount;
  private bool m_insideChange;

  public bool IsValid { get; private set; } = true;

  private List<HistogramDataRow> m_dataRows = new List<HistogramDataRow>();

  public HistogramData(int binCount, IEnumerable<(int, int)> rows)
  {
    m_binCount = binCount;
    Initialize(binCount, rows);
  }

  public HistogramData(int binCount) : this(binCount, Enumerable.Empty<(int, int)>())
  {
  }

  /// <summary>
  /// While BeginUpdate is active, row notifications are dropped rather than queued. Listeners learn
  /// of them only through the Reset that EndUpdate raises.
  /// </summary>
  internal void InternalOnDataRowChanged(HistogramDataRow sender, HistogramDataChangedTypes change)
  {
    if (m_insideChange)
    {
      return;
    }
    OnChanged(change);
  }

  public int RowCount => m_dataRows.Count;

  public HistogramDataRow GetDataRowForIndex(int index)
  {
    return m_dataRows[index];
  }

  public HistogramDataRow GetDataRow(int channel, int component)
  {
    // Returns the first row with a matching channel and component. First throws
    // InvalidOperationException when no row matches.
    return m_dataRows.First(x => x.Channel == channel && x.Component == component);
  }

  public IEnumerable<HistogramDataRow> GetDataRowsForChannel(int channel)
  {
    return m_dataRows.Where(x => x.Channel == channel);
  }

  /// <summary>
  /// Zeroes each row's bins without raising Changed, because HistogramDataRow.Clear does not notify
  /// the owner.
  /// </summary>
  public void ClearRows()
  {
    foreach (var dataRow in m_dataRows)
    {
      dataRow.Clear();
    }
  }

  public IEnumerable<HistogramDataRow> DataRows => m_dataRows;

  public int BinCount => m_binCount;

  public bool IsUpdating { get; private set; } = false;

  public event HistogramDataEventHandler Changed;

  public void BeginUpdate()
  {
    m_insideChange = true;
  }

  public void EndUpdate()
  {
    // Calls do not nest: a single EndUpdate ends any number of BeginUpdate calls, and Reset is
    // raised every time EndUpdate runs.
    m_insideChange = false;
    if (!m_insideChange)
    {
      OnChanged(HistogramDataChangedTypes.Reset);
    }
  }

  /// <summary>
  /// IsUpdating is set in every case, but the BeginOperation event is held back while BeginUpdate
  /// is active.
  /// </summary>
  public void BeginOperation()
  {
    IsUpdating = true;
    if (!m_insideChange)
    {
      OnChanged(HistogramDataChangedTypes.BeginOperation);
    }
  }

  public void EndOperation()
  {
    IsUpdating = false;
    if (!m_insideChange)
    {
      OnChanged(HistogramDataChangedTypes.EndOperation);
    }
  }

  private void OnChanged(HistogramDataChangedTypes change)
  {
    // Copying the delegate to a local keeps the null check and the call working on the same
    // handler list.
    var handler = Changed;
    if (handler != null)
    {
      handler(this, new HistogramDataEventArgs(change));
    }
  }

  /// <summary>
  /// Rebuilds the row list. Row colours follow creation order, so the same rows given in a
  /// different order get different colours.
  /// </summary>
  private void Initialize(int binCount, IEnumerable<(int /* channel */, int /* component */)> rows)
  {
    Clear();
    m_binCount = binCount;
    foreach (var rowInfo in rows)
    {
      int channel = rowInfo.Item1;
      int component = rowInfo.Item2;
      var row = new HistogramDataRow(this, m_binCount, GetColorByIndex(m_dataRows.Count), channel, component);
      m_dataRows.Add(row);
    }
  }

  private void Clear()
  {
    m_dataRows.Clear();
    if (!m_insideChange)
    {
      OnChanged(HistogramDataChangedTypes.DataChanged);
    }
  }

  /// <summary>
  /// Unlike the other notifications, Invalidate is raised even while BeginUpdate is active.
  /// </summary>
  internal void Invalidate()
  {
    IsValid = false;
    OnChanged(HistogramDataChangedTypes.Invalidate);
  }

  private static Color GetColorByIndex(int index)
  {
    // Colours repeat every six rows. For example, index 7 gives 7 % 6 = 1, which is Green.
    switch (index % 6)
    {
      case 0:
        return Color.Red;
      case 1:
        return Color.Green;
      case 2:
        return Color.Blue;
      case 3:
        return Color.Yellow;
      case 4:
        return Color.Magenta;
      case 5:
        return Color.Black;
      default:
        return Color.Black;
    }
  }


}

public class HistogramDataEventArgs
{
  public HistogramDataEventArgs(HistogramDataChangedTypes change)
  {
    Change = change;
  }

  public HistogramDataChangedTypes Change { get; private set; }
}

internal class SimpleHistogramDataRow
{
  public SimpleHistogramDataRow(int binCount)
  {
    m_values = new ulong[binCount];
  }

  public int BinCount => m_values.Length;

  public double RangeMax { get; set; }
  public double RangeMin { get; set; }
  public ulong[] Values => m_values;

  public void Increment(int index)
  {
    m_values[index]++;
  }

  public void Clear()
  {
    Array.Clear(m_values, 0, m_values.Length);
  }

  ulong[] m_values;
}

public class HistogramDataRow
{
  public int Channel { get; }
  public int Component { get; }

  internal HistogramDataRow(HistogramData owner, int binCount, Color color, int channel, int component)
  {
    m_maxValue = 0;
    m_values = new ulong[binCount];
    // m_owner must be set before RangeMax below, because the RangeMax setter notifies the owner.
    m_owner = owner;
    m_style = new DataRowStyle(color);
    // The range starts at 0 to binCount, one unit per bin, since m_rangeMin defaults to 0.
    RangeMax = binCount;
    Channel = channel;
    Component = component;
  }

  public int BinCount => m_values.Length;

  public double RangeMax
  {
    get { return m_rangeMax; }
    set
    {
      m_rangeMax = value;
      NotifyOwner(HistogramDataChangedTypes.RangeChanged);
    }
  }

  public double RangeMin
  {
    get { return m_rangeMin; }
    set
    {
      m_rangeMin = value;
      NotifyOwner(HistogramDataChangedTypes.RangeChanged);
    }
  }

  public ulong[] Values => m_values;

  public ulong MaxValue => m_maxValue;

  #region Methods

  internal void Increment(SimpleHistogramDataRow simpleRow)
  {
    // Only the bins that both rows share are added; extra bins on either side are ignored. For
    // example, a 256-bin row added into a 128-bin row adds just the first 128 bins.
    int binCount = Math.Min(simpleRow.BinCount, BinCount);
    ulong[] simpleValues = simpleRow.Values;
    for (int i = 0; i < binCount; ++i)
    {
      m_values[i] += simpleValues[i];
      m_maxValue = m_values[i] > m_maxValue ? m_values[i] : m_maxValue;
    }
    NotifyOwner(HistogramDataChangedTypes.DataChanged);
  }

  internal void CopyFrom(SimpleHistogramDataRow simpleRow)
  {
    int binCount = Math.Min(simpleRow.BinCount, BinCount);
    ulong[] simpleValues = simpleRow.Values;
    for (int i = 0; i < binCount; ++i)
    {
      m_values[i] = simpleValues[i];
      // MaxValue only rises here, so after CopyFrom it can still hold a larger peak from earlier
      // data unless Clear ran first.
      m_maxValue = m_values[i] > m_maxValue ? m_values[i] : m_maxValue;
    }
    NotifyOwner(HistogramDataChangedTypes.DataChanged);
  }

  /// <summary>
  /// Resets the bins and the peak without notifying the owner.
  /// </summary>
  public void Clear()
  {
    Array.Clear(m_values, 0, m_values.Length);
    m_maxValue = 0;
  }
  #endregion

  private void NotifyOwner(HistogramDataChangedTypes change)
  {
    m_owner.InternalOnDataRowChanged(this, change);
  }

  #region Fields
  DataRowStyle m_style;
  ulong m_maxValue;
  HistogramData m_owner;
  ulong[] m_values;
  double m_rangeMin;
  double m_rangeMax;
  #endregion
}
