/*
 * Gives the grid a filtered view of a SummaryDataModel's rows. SetValues picks the visible rows as
 * indices, and Count, GetItemAt and CopyItems read through that index list into the model's
 * current Rows. The min and max lookups read fixed rows 0 and 1 of the model directly and ignore
 * the filter.
 */
using System;
using System.Linq;
using calnera.gridview.data;
using calnera.objectstoreui.data;

namespace calnera.objectstoreui.dialog
{
  internal class SummaryItemCollection : IGridViewItemCollection, ISummaryItemCollection
  {
    private SummaryDataModel m_model;
    private string[]         m_values;
    private int[]            m_rowIndicies;

    /// <summary>
    /// No rows are visible until SetValues is called.
    /// </summary>
    public SummaryItemCollection(SummaryDataModel model)
    {
      m_model = model;
      m_values = new string[0];
      m_rowIndicies = new int[0];
    }

    public string[] Values { get { return m_values; } }

    public void  SetValues(string[] values)
    {
      if (values == null)
      {
        // Null shows every row the model has now; rows added later stay hidden until SetValues
        // runs again.
        m_rowIndicies = Enumerable.Range(0, m_model.Rows.Length).ToArray();
      }
      else
      {
        var allRows = m_model.Rows;
        // Each value maps to the first row whose RowItem string equals it, and unknown values are
        // dropped. The result is sorted and deduplicated: values c, a, c, x over rows a, b, c give
        // indices 0 and 2.
        m_rowIndicies = values.Select(value => Array.FindIndex(allRows, row => row.RowItem as string == value))
                              .Where(index => index >= 0)
                              .OrderBy(index => index).Distinct()
                              .ToArray();
      }
    }

    #region IGridViewItemCollection
    public int Count { get { return m_rowIndicies.Length; } }

    public void  CopyItems(int index, object[] array, int arrayIndex, int count)
    {
      var allRows = m_model.Rows;
      // Projects all visible rows first, then copies count of them starting at position index in
      // that filtered list.
      Array.Copy(m_rowIndicies.Select(i => allRows[i]).ToArray(), index, array, arrayIndex, count);
    }

    public object GetItemAt(int itemIndex)
    {
      // itemIndex is a position in the filtered list and is mapped here to a model row index.
      int viewIndex = m_rowIndicies[itemIndex];
      return m_model.Rows[viewIndex];
    }
    #endregion

    #region ISummaryItemCollection
    public double? GetMinValue(string columnId)
    {
      if (m_model.IsEnabled == false || m_model.Rows.Length < 1)
        return null;

      // the first row of the summary always contains the min values
      return m_model.Rows[0].GetContent(columnId) as double?;
    }

    public double? GetMaxValue(string columnId)
    {
      if (m_model.IsEnabled == false || m_model.Rows.Length < 2)
        return null;

      // the second row of the summary always contains the max values
      return m_model.Rows[1].GetContent(columnId) as double?;
    }
    #endregion
  }
}
