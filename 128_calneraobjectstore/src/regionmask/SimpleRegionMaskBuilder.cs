/*
 * Gathers scanline items row by row in a dictionary while tracking a bounding box, then packs them
 * into a RegionMask. Items can come from whole scanlines, from single items checked for overlap,
 * or from another builder. GetRegionMask sorts each row and rejects rows whose items overlap, so
 * callers may add items in any order. A companion comparer orders builders by top row, then by
 * left edge.
 */
using calnera.objectstore.geometry;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace calnera.objectstore.regionmask
{
  public class SimpleRegionMaskBuilder
  {
    public static SimpleRegionMaskBuilder Empty = new SimpleRegionMaskBuilder();

    private class ScanlineItemComparer : IComparer<ScanlineItem>
    {
      public int Compare(ScanlineItem item1, ScanlineItem item2)
      {
        if (item1.X1 < item2.X1)
          return -1;
        else if (item1.X1 > item2.X1)
          return 1;
        else if (item1.X2 < item2.X2)
          return -1;
        else if (item1.X2 > item2.X2)
          return 1;
        else
          return 0;
      }
    }

    /// <summary>
    /// Maps row y to its items; rows never added are absent and become empty scanlines in
    /// GetRegionMask.
    /// </summary>
    private Dictionary<int, List<ScanlineItem>> m_scanlines = new Dictionary<int, List<ScanlineItem>>();

    /// <summary>
    /// Bounds start inverted so the first Min or Max sets them.
    /// </summary>
    public int X1 = int.MaxValue;
    public int X2 = int.MinValue;
    public int Y1 = int.MaxValue;
    public int Y2 = int.MinValue;

    /// <summary>
    /// Merges another builder's rows and bounds. A row absent here takes the other builder's list
    /// object itself, so later changes to it show in both builders. Merging Empty changes nothing,
    /// as its inverted bounds leave the row loop without a single pass.
    /// </summary>
    public void Add(SimpleRegionMaskBuilder regionMask)
    {
      X1 = Math.Min(X1, regionMask.X1);
      X2 = Math.Max(X2, regionMask.X2);
      Y1 = Math.Min(Y1, regionMask.Y1);
      Y2 = Math.Max(Y2, regionMask.Y2);

      for (int y = regionMask.Y1; y <= regionMask.Y2; y++)
      {
        List<ScanlineItem> items;
        if (regionMask.m_scanlines.TryGetValue(y, out items))
        {
          List<ScanlineItem> currentItems;
          if (!m_scanlines.TryGetValue(y, out currentItems))
          {
            m_scanlines[y] = items;
          }
          else
          {
            currentItems.AddRange(items);
          }
        }
      }
    }

    /// <summary>
    /// There is no overlap check here, and the X bounds come from the first and last items, so the
    /// line's items must be in x order.
    /// </summary>
    public void AddScanline(int y, Scanline line)
    {
      if (line.Items.Length == 0)
      {
        return;
      }

      List<ScanlineItem> items;
      if (!m_scanlines.TryGetValue(y, out items))
      {
        items = new List<ScanlineItem>();
        m_scanlines[y] = items;
      }
      items.AddRange(line.Items);

      X1 = Math.Min(X1, line.Items[0].X1);
      X2 = Math.Max(X2, line.Items[line.Items.Length - 1].X2);
      Y1 = Math.Min(Y1, y);
      Y2 = Math.Max(Y2, y);
    }

    public void AddScanlineItem(int y, ScanlineItem item)
    {
      List<ScanlineItem> items;
      if (!m_scanlines.TryGetValue(y, out items))
      {
        items = new List<ScanlineItem>();
        m_scanlines[y] = items;
      }

      // Throws if RegionMaskOperations.Overlap reports the new item against any item already in
      // this row.
      foreach (var curItem in items)
      {
        if (RegionMaskOperations.Overlap(item, curItem, true))
        {
          throw new Exception("invalid use of simple region mask builder");
        }
      }

      items.Add(item);

      X1 = Math.Min(X1, item.X1);
      X2 = Math.Max(X2, item.X2);
      Y1 = Math.Min(Y1, y);
      Y2 = Math.Max(Y2, y);
    }

    /// <summary>
    /// Returns the stored list itself, not a copy, or an empty array for a row never added.
    /// </summary>
    public IEnumerable<ScanlineItem> GetScanline(int y)
    {
      List<ScanlineItem> items;
      if (m_scanlines.TryGetValue(y, out items))
      {
        return items;
      }
      else
      {
        return new ScanlineItem[0];
      }
    }

    public RegionMask GetRegionMask()
    {
      if (m_scanlines == null || m_scanlines.Count == 0)
      {
        return RegionMask.Empty;
      }

      var bounds = new Bounds2D(X1, Y1, X2, Y2);
      var scanlines = new Scanline[bounds.SizeY];
      int y = Y1;
      int index = 0;
      while (y <= Y2)
      {
        List<ScanlineItem> items;
        if (m_scanlines.TryGetValue(y, out items))
        {
          // Sorting here lets items arrive in any order. The check that follows throws when an
          // item ends at or past the next one's start, while touching items pass. Example:
          // [0,4],[5,8] pass, but [0,5],[5,8] throw.
          items.Sort(new ScanlineItemComparer());
          var item = items[0];
          for (int i = 1; i < items.Count; i++)
          {
            var nextItem = items[i];
            if (item.X2 > nextItem.X1 - 1)
            {
              throw new Exception("invalid use of simple region mask builder");
            }
            item = nextItem;
          }
          scanlines[index] = new Scanline(items.ToArray());
        }
        else
        {
          scanlines[index] = new Scanline(new ScanlineItem[0]);
        }

        y++;
        // index tracks y - Y1, the row's slot in the array.
        index++;
      }

      return new RegionMask(bounds, scanlines);
    }

  }

  public class SimpleRegionMaskBuilderComparer : IComparer<SimpleRegionMaskBuilder>
  {
    /// <summary>
    /// Orders by Y1, then X1; builders equal on both compare as 0 whatever their other bounds.
    /// </summary>
    public int Compare(SimpleRegionMaskBuilder x, SimpleRegionMaskBuilder y)
    {
      if (x.Y1 > y.Y1)
      {
        return 1;
      }
      else if (x.Y1 < y.Y1)
      {
        return -1;
      }
      else if (x.X1 > y.X1)
      {
        return 1;
      }
      else if (x.X1 < y.X1)
      {
        return -1;
      }
      else
      {
        return 0;
      }
    }
  }
}
