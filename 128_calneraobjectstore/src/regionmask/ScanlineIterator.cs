/*
 * Steps through a scanline's items one at a time and can splice a list of items in front of the
 * ones not yet consumed.
 */
using calnera.objectstore.geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.objectstore.regionmask
{
  internal class ScanlineIterator
  {
    private ScanlineItem m_current;
    private ScanlineItem[] m_array;
    private int m_index;

    public ScanlineIterator(Scanline scanline)
    {
      m_array = scanline.Items;
      // Starts before the first item, so Next must succeed before X1 or X2 are read.
      m_index = -1;
    }

    public int X1
    {
      get { return m_current.X1; }
    }

    public int X2
    {
      get { return m_current.X2; }
    }

    public bool Next()
    {
      if (++m_index < m_array.Length)
      {
        m_current = m_array[m_index];
        return true;
      }
      else
      {
        return false;
      }
    }

    /// <summary>
    /// Keeps the current item too: with 5 items at index 2, items 2..4 follow the list's contents.
    /// </summary>
    public ScanlineItem[] ConcatWith(List<ScanlineItem> items)
    {
      int size = m_array.Length - m_index;
      var newItems = new ScanlineItem[items.Count + size];
      items.CopyTo(newItems);
      Array.Copy(m_array, m_index, newItems, items.Count, size);
      return newItems;
    }
  }
}
