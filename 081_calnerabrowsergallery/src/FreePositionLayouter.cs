/*
 * Keeps gallery items at free pixel positions and indexes them two ways. m_items maps each item to
 * its top-left point. m_positions is a sorted list of rows keyed by Y; each row is a sorted list
 * of columns keyed by X, holding the items stacked at that point. setPosition and removePosition
 * keep both indexes and the cached layout bounds in step, and a scale change rewrites every
 * position. Rectangle queries walk the sorted rows and columns through getFirstItemIn and
 * getNextItemIn, the nested collection enumerates items that way, and hit-testing and neighbour
 * lookups build on that collection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace calnera.browser.gallery {

/// <summary>
/// Summary description for FreePositionLayouter.
/// </summary>
public partial class FreePositionLayouter : GalleryLayouter, ScalableLayouter {
  /// <summary>
  /// Handlers are combined under the instance lock. raise_LayoutScaleChangedEvent copies the
  /// delegate to a local before its null check, so the check and the call see the same handler
  /// list.
  /// </summary>
  public virtual event ScalableLayouter.LayoutScaleChangedEventHandler LayoutScaleChangedEvent
  {
    [MethodImpl(MethodImplOptions.Synchronized)]
    add {
      m_layoutScaleChanged = (ScalableLayouter.LayoutScaleChangedEventHandler)Delegate.Combine(m_layoutScaleChanged, value);
      GC.KeepAlive(this);
    }
    [MethodImpl(MethodImplOptions.Synchronized)]
    remove {
      m_layoutScaleChanged = (ScalableLayouter.LayoutScaleChangedEventHandler)Delegate.Remove(m_layoutScaleChanged, value);
      GC.KeepAlive(this);
    }
  }

  ScalableLayouter.LayoutScaleChangedEventHandler m_layoutScaleChanged;

  protected virtual void raise_LayoutScaleChangedEvent(ScalableLayouter sender, LayoutScaleChangedEventArgs e) {
    ScalableLayouter.LayoutScaleChangedEventHandler handler = m_layoutScaleChanged;
    if (handler != null) {
      handler(sender, e);
    }
  }

  /// <summary>
  /// Bounds are rebuilt from the stored positions first. Then the scroll hints are set to one tile
  /// as the small step and the whole view width or height as the large step.
  /// </summary>
  public override void initializeLayout(Size viewSize) {
    recalculateLayoutBounds();

    HorizontalScrollingHints = new GalleryLayoutScrollingHints(TileSize.Width, viewSize.Width);
    VerticalScrollingHints = new GalleryLayoutScrollingHints(TileSize.Height, viewSize.Height);

    GC.KeepAlive(this);
  }

  /// <summary>
  /// Each call builds a new collection bound to this layouter and the requested rectangle. No
  /// results are kept between calls.
  /// </summary>
  public override VisibleGalleryItemCollection getVisibleItemsInArea(Rectangle area) {
    VisibleGalleryItemCollection res = new FreePositionLayouterItemCollection(this, area);

    return res;
  }
  public override GalleryCachingStrategy getCachingStrategy() {
    FreePositionLayoutCachingStrategy result = FreePositionLayoutCachingStrategy.getInstance();

    GC.KeepAlive(this);
    return result;
  }

  /// <summary>
  /// While the flag is set, setPosition raises no per-item change and setLayoutBounds uses
  /// setLayoutSize instead of the LayoutSize property. endUpdate clears the flag and reports one
  /// bulk change. setScale clears the same flag itself, so a scale change between the two calls
  /// ends the suppression early.
  /// </summary>
  public void startUpdate() {
    m_suppressPositionEvents = true;
  }

  public void endUpdate() {
    m_suppressPositionEvents = false;
    onPositionsChanged();
  }

  /// <summary>
  /// Placing an item at its current point does nothing. Placing it at a new point removes it from
  /// both indexes and adds it again, and only such a move raises onPositionChanged with the old
  /// point. Adding a new item raises no change.
  /// </summary>
  public virtual void setPosition(GalleryItemReference item, Point pos) {
    SortedList<int, List<GalleryItemReference>> row = null;
    List<GalleryItemReference> col = null;
    bool isRepositioning = false;
    Point oldPosition = new Point();

    if (m_items.TryGetValue(item, out oldPosition)) {
      // Already added, update position and row position.
      if (pos == oldPosition) {
        GC.KeepAlive(this);
        return; // The item was already added.
      } else {
        // Item has new position.
        removePosition(item);
        isRepositioning = true;
      }
    }

    // Creates new item array position record.
    m_items.Add(item, pos);

    // Creates new row position record, if needed.
    row = null;
    // Row and column lists are created on first use. Items placed at the same point share one
    // column list in insertion order, which getNextItemIn follows when it enumerates stacked
    // items.
    m_positions.TryGetValue(pos.Y, out row);
    if (row == null) {
      row = new SortedList<int, List<GalleryItemReference>>();
      m_positions[pos.Y] = row;
    }

    // Creates new colmun position record, if needed.
    col = null;
    row.TryGetValue(pos.X, out col);
    if (col == null) {
      col = new List<GalleryItemReference>();
      row[pos.X] = col;
    }

    // Adds item to column position record.
    col.Add(item);

    // Bounds only grow here. removePosition never shrinks them, so after removals they may be
    // larger than the items need until recalculateLayoutBounds runs.
    adjustLayoutBoundsIfNeeded(pos);

    // Notify the layouter has changed.
    if (isRepositioning && !m_suppressPositionEvents) {
      onPositionChanged(item, oldPosition);
    }
  }

  /// <summary>
  /// A null or unplaced item yields Point.Empty, so this result alone does not tell such an item
  /// apart from one placed at (0,0).
  /// </summary>
  public override Point getPosition(GalleryItemReference item) {
    if (item == null) {
      GC.KeepAlive(this);
      return Point.Empty;
    } else {
      Point pos = new Point();

      if (m_items.TryGetValue(item, out pos)) {
        GC.KeepAlive(this);
        return pos;
      } else {
        return Point.Empty;
      }
    }
  }

  /// <summary>
  /// An emptied column is removed from its row, and an emptied row from m_positions. This keeps
  /// every stored list non-empty, which getFirstItemIn and getNextItemIn rely on when they read
  /// element [0] of a column.
  /// </summary>
  public virtual void removePosition(GalleryItemReference item) {
    SortedList<int, List<GalleryItemReference>> row = null;
    List<GalleryItemReference> col = null;

    if (item == null)
    {
      GC.KeepAlive(this);
    } else {
      Point pos = new Point();

      if (m_items.TryGetValue(item, out pos)) {
        // Removes from ffreeitem array.
        m_items.Remove(item);

        // Removes from row position record.
        row = null;
        m_positions.TryGetValue(pos.Y, out row);
        if (row != null) {
          // Removes from column position record.
          col = null;
          row.TryGetValue(pos.X, out col);
          if (col != null) {
            col.Remove(item);
            if (col.Count == 0) {
              row.Remove(pos.X);
              if (row.Count == 0) {
                m_positions.Remove(pos.Y);
              }
            }
          }
        }
      }
    
      GC.KeepAlive(this);
    }
  }
  /// <summary>
  /// Replaces both indexes with new empty ones instead of clearing them. processScaleChange depends
  /// on this: it still holds the old m_positions and reads from it while setPosition fills the new
  /// one.
  /// </summary>
  public virtual void removePositions() {
    m_positions = new SortedList<int, SortedList<int, List<GalleryItemReference>>>();
    m_items = new Dictionary<GalleryItemReference, Point>();
    resetLayoutBounds();
  }

  /// <summary>
  /// All items share the current TileSize. An unplaced item gets a tile-sized rectangle at the
  /// origin.
  /// </summary>
  public override Rectangle getItemBounds(GalleryItemReference item) {
    Point itemLocation = getPosition(item);
    Size itemSize = new Size(TileSize.Width, TileSize.Height);
    Rectangle result = new Rectangle(itemLocation, itemSize);

    GC.KeepAlive(this);
    return result;
  }

  /// <summary>
  /// The search square starts at pos, shifted up and left by half a tile when centerBased, and its
  /// side is half of startDistance. The item whose top-left corner has the smallest Manhattan
  /// distance to the square's corner, and is below startDistance, wins. With maxDistance 0 and a
  /// 100x80 tile, startDistance is 50+40=90 and the square is 45x45. In that case an item also
  /// counts only if its tile contains pos.
  /// </summary>
  protected GalleryItemReference getItemAt(Point pos, [MarshalAs(UnmanagedType.U1)] bool centerBased, int maxDistance) {
    int startDistance;
    if (maxDistance > 0) {
      startDistance = maxDistance;
    } else {
      startDistance = TileSize.Width / 2 + (TileSize.Height / 2);
    }
    int distance = startDistance;
    int max_distance = startDistance / 2;
    Rectangle mouseArea = new Rectangle(pos, new Size(max_distance, max_distance));
    if (centerBased) {
      mouseArea.Offset(-TileSize.Width / 2, -TileSize.Height / 2);
    }

    GalleryItemReference result = null;

    foreach (GalleryItemReference item in new FreePositionLayouterItemCollection(this, mouseArea)) {
      Rectangle itemRect = getItemBounds(item);
      Point curPos = itemRect.Location;

      // Distance is measured to the search square's corner, not to pos. With centerBased set, that
      // corner sits half a tile up and left of pos.
      int curDistance = Math.Abs(curPos.X - mouseArea.X) + Math.Abs(curPos.Y - mouseArea.Y);

      if (curDistance < distance) {
        if (maxDistance > 0 || itemRect.Contains(pos)) {
          distance = curDistance;
          result = item;
        }
      }
    }

    GC.KeepAlive(this);
    return result;
  }

  protected GalleryItemReference getItemAt(Point pos, [MarshalAs(UnmanagedType.U1)] bool centerBased) {
    return getItemAt(pos, centerBased, 0);
  }
  public override GalleryItemReference getItemAt(Point pos) {
    return getItemAt(pos, true, 0);
  }
  /// <summary>
  /// The search radius starts at tile width plus tile height and doubles after each miss, until it
  /// reaches layout width plus height. With a 100x80 tile and a 1000x800 layout, radii 180, 360,
  /// 720 and 1440 are tried, and the result is null if all four miss.
  /// </summary>
  public override GalleryItemReference getItemNextTo(Point pos) {
    if (m_items.Count == 0) {
      GC.KeepAlive(this);
      return null;
    }
    int max_distance = TileSize.Height + TileSize.Width;
    GalleryItemReference result;

    do {
      result = getItemAt(pos, true, max_distance);
      max_distance *= 2;

      if (result != null) break;
    } while (max_distance < (LayoutSize.Height + LayoutSize.Width));

    return result;
  }


  /// <summary>
  /// Each direction moves one SmallChange step, which setTileSize keeps equal to the tile width or
  /// height. The nearest item found beyond that step is then chosen.
  /// </summary>
  public override GalleryItemReference getItemLeftTo(GalleryItemReference item) {
    return getItemAround(item, -HorizontalScrollingHints.SmallChange, 0);
  }
  public override GalleryItemReference getItemRightTo(GalleryItemReference item) {
    return getItemAround(item, HorizontalScrollingHints.SmallChange, 0);
  }
  public override GalleryItemReference getItemBelow(GalleryItemReference item) {
    return getItemAround(item, 0, VerticalScrollingHints.SmallChange);
  }
  public override GalleryItemReference getItemAbove(GalleryItemReference item) {
    return getItemAround(item, 0, -VerticalScrollingHints.SmallChange);
  }

  /// <summary>
  /// Gets or sets the zoom factor. This is a [0..1] fractional value.
  /// </summary>
  public virtual double Scale {
    get {
      return m_scale;
    }
    // setScale runs only when the value actually changes, so assigning the same scale raises no
    // event and moves nothing.
    set {
      if (value != m_scale) setScale(value);
    }
  }

  /// <summary>
  /// Gets or sets the layout origin offset .
  /// This is such a Point that determines relative position on diagram,
  /// if it is valid: when exists of one layout item, it is located ad position
  /// ((double)Tilesize.Width* Scale * GlobalOffset.X, (double)Tilesize.height * Scale * GlobalOffset.Y) on layout.
  /// </summary>
  public virtual Point GlobalOffset {
    get {
      return m_globalOffset;
    }
    // Any non-empty value turns UseGlobalOffset on, and assigning (0,0) turns it off. Bounds are
    // recomputed only when the offset itself changes.
    set {
      m_useGlobalOffset = !value.IsEmpty;

      if (m_globalOffset == value) {
        GC.KeepAlive(this);
      } else {
        m_globalOffset = value;
        recalculateLayoutBounds();
      }
    }
  }

  /// <summary>
  /// Gets or sets the flags, whether layout origin should be used.
  /// This is such a boolean flag, that determines whether g position on diagram
  /// is valid. If cleared, the GlobalOffset property will be ignored.
  /// </summary>
  public virtual bool UseGlobalOffset {
    [return: MarshalAs(UnmanagedType.U1)]
    get {
      return m_useGlobalOffset;
    }
    [param: MarshalAs(UnmanagedType.U1)]
    set {
      m_useGlobalOffset = value;
    }
  }

  /// <summary>
  /// Gets or sets the default size of item.
  /// </summary>
  /// <value>The default tile size.</value>
  public Size DefaultTileSize {
    get {
      return m_defaultTileSize;
    }
    // The value is adopted as TileSize only while TileSize is still empty. Afterwards, setScale
    // derives TileSize from this default.
    set {
      m_defaultTileSize = value;

      if (this.TileSize.IsEmpty)
        this.TileSize = value;
    }
  }

  public override Rectangle LayoutArea {
    get {
      return m_layoutBounds;
    }
  }

  /// <summary>
  /// Rows are skipped until one whose tiles reach below area.Y (row Y + tile height &gt; area.Y).
  /// Then, for each row that starts above area.Bottom, the first column whose tile reaches right of
  /// area.X is checked. If that column starts left of area.Right, its first stacked item is
  /// returned; otherwise the search moves to the next row. With a 100x80 tile and area.Y 50, a row
  /// at Y 0 is kept (80 &gt; 50) and a row at Y -40 is skipped (40 &gt; 50 is false).
  /// </summary>
  protected GalleryItemReference getFirstItemIn(Rectangle area) {
    if (area.IsEmpty) {
      GC.KeepAlive(this);
      return null;
    } else {
      int iRow = 0;

      // Find row according area.Y
      if (iRow < m_positions.Count) {
        do {
          if (m_positions.Keys[iRow] + TileSize.Height > area.Y) break;
          ++iRow;
        } while (iRow < m_positions.Count);
      }

      GalleryItemReference result = null;

      if (result == null) {
        while (iRow < m_positions.Count && m_positions.Keys[iRow] < area.Bottom) {
          SortedList<int, List<GalleryItemReference>> row = m_positions.Values[iRow];

          Debug.Assert(row != null);

          // Find column according to area.X
          int iCol = 0;
          if (iCol < row.Count) {
            do {
              if (row.Keys[iCol] + TileSize.Width > area.X) break;
              ++iCol;
            } while (iCol < row.Count);
          }

          if (iCol < row.Count && row.Keys[iCol] < area.Right) {
            result = row.Values[iCol][0];
          } else {
            ++iRow;
            continue;
          }
          if (result != null) break;
        }
      }

      GC.KeepAlive(this);
      return result;
    }
  }
  /// <summary>
  /// Gives the item after item in row-major order inside area. Remaining items stacked at the same
  /// point come first, then later columns of the same row, then rows below, each starting at its
  /// first column that reaches right of area.X. It returns null if item's tile lies outside area or
  /// its point is not indexed.
  /// </summary>
  protected GalleryItemReference getNextItemIn(Rectangle area, GalleryItemReference item) {
    SortedList<int, List<GalleryItemReference>> row = null;

    Rectangle itemBounds = getItemBounds(item);
    if (area.IntersectsWith(itemBounds) == false) {
      GC.KeepAlive(this);
      return null;
    } else {
      // Find the row of item
      row = null;
      if (m_positions.TryGetValue(itemBounds.Y, out row)) {
        int rowIndex = m_positions.IndexOfKey(itemBounds.Y);
        int colIndex = row.IndexOfKey(itemBounds.X);
        if (rowIndex == -1 || colIndex == -1) {
          GC.KeepAlive(this);
          return null;
        } else {
          GalleryItemReference result = null;

          // Try to find the item in the same column
          if (row.Values[colIndex].Count > 1) {
            // The stacked item is located with List.IndexOf, so the next one is the entry after
            // its first occurrence in the column list.
            int itemIndex = row.Values[colIndex].IndexOf(item);
            if (itemIndex >= 0 && itemIndex < row.Values[colIndex].Count - 1) {
              result = row.Values[colIndex][itemIndex + 1];

              if (result != null) {
                GC.KeepAlive(this);
                return result;
              }
            }
          }

          // Try to find the next item
          int curRowIndex = rowIndex;
          int curColIndex = colIndex + 1;

          // Each pass tests one column of the current row. A miss moves to the next row and its
          // first column reaching area.X. The loop stops once a tile intersects area, rows run
          // out, or the Y of the row just tested lies below area.Bottom.
          while (true) {
            int curY = m_positions.Keys[curRowIndex];
            if (curColIndex < row.Count) {
              int curX = row.Keys[curColIndex];

              Rectangle curRect = new Rectangle(curX, curY, TileSize.Width, TileSize.Height);

              if (area.IntersectsWith(curRect)) {
                result = row.Values[curColIndex][0];
                break;
              }
            }

            ++curRowIndex;
            if (curRowIndex < m_positions.Count) {
              row = m_positions.Values[curRowIndex];
              curColIndex = 0;
              if (curColIndex < row.Count) {
                do {
                  if (row.Keys[curColIndex] + TileSize.Width > area.X) break;
                  ++curColIndex;
                } while (curColIndex < row.Count);
              }
            }

            // Break at the end of positions or area
            if (result == null && curRowIndex < m_positions.Count && curY <= area.Bottom) {
              continue;
            } else {
              break;
            }
          }
          GC.KeepAlive(this);
          return result;
        }
      } else {
        GC.KeepAlive(this);
        return null;
      }

    }
  }

  /// <summary>
  /// The item's tile is shifted by (dx,dy) and clipped to the layout bounds. The closest other item
  /// inside it, by Manhattan distance from the clipped corner, is chosen. If none is found, the
  /// rectangle grows by its own size on every side, is shifted again and clipped, and the search
  /// repeats. It stops when an item is found, the rectangle equals the whole layout, or it
  /// collapses to nothing.
  /// </summary>
  protected GalleryItemReference getItemAround(GalleryItemReference item, int dx, int dy) {
    if (item == null) {
      GC.KeepAlive(this);
      return null;
    } else if (m_items.Count == 0) {
      GC.KeepAlive(this);
      return null;
    } else {
      GalleryItemReference result = null;
      Rectangle area = m_layoutBounds;
      Rectangle itemBounds = getItemBounds(item);

      if (area.IsEmpty) {
        GC.KeepAlive(this);
        return null;
      } else if (itemBounds.IsEmpty) {
        GC.KeepAlive(this);
        return null;
      } else {
        itemBounds.Offset(dx, dy);
        itemBounds.Intersect(area);
        Point itemPos = itemBounds.Location;

        int minDistance;
        do {
          minDistance = itemBounds.Width + itemBounds.Height;
          foreach (GalleryItemReference subItem in new FreePositionLayouterItemCollection(this, itemBounds)) {
            if (subItem != item) {
              Point subItemPos = getPosition(subItem);
              int distance = Math.Abs(subItemPos.X - itemPos.X) + Math.Abs(subItemPos.Y - itemPos.Y);
              if (distance < minDistance) {
                minDistance = distance;
                result = subItem;
              }
            }
          }
          // For a rightward search with a 100x80 tile, the first rectangle is (x+100,y,100,80).
          // This step turns it into (x,y-80,300,240), and the shift makes it (x+100,y-80,300,240).
          // itemPos stays at the first shifted corner.
          itemBounds.Inflate(itemBounds.Width, itemBounds.Height);
          itemBounds.Offset(dx, dy);
          itemBounds.Intersect(area);
        } while (result == null && itemBounds != area && itemBounds.Width > 0 && itemBounds.Height > 0);

        GC.KeepAlive(this);
        return result;
      }
    }
  }

  /// <summary>
  /// Every position is multiplied by newScale/oldScale and truncated. Going from 0.5 to 1.0 (k=2)
  /// moves (150,75) to (300,150); going from 1.0 to 0.3 moves it to (45,22). Points that meet after
  /// truncation end up stacked in one column list.
  /// </summary>
  protected virtual void processScaleChange(double oldScale, double newScale) {
    double k = newScale / oldScale;
    if (k != 1.0d) {
      {
        SortedList<int, SortedList<int, List<GalleryItemReference>>> oldSnapshot = m_positions;
        if (oldSnapshot != null) {
          removePositions();

          // setting positions to all items in loop causing recursion, so create backup of current tems
          foreach (var positionEntry in oldSnapshot) {
            int y = positionEntry.Key;
            foreach (var rowEntry in positionEntry.Value) {
              int x = rowEntry.Key;
              foreach (var item in rowEntry.Value) {
                setPosition(item, new Point((int)(x * k), (int)(y * k)));
              }
            }
          }
        }
      }
    }
    GC.KeepAlive(this);
  }

  protected virtual void onScaleChanged(double oldScale, double newScale) {
    raise_LayoutScaleChangedEvent(this, new LayoutScaleChangedEventArgs(oldScale, newScale));
  }

  /// <summary>
  /// The small scroll step follows the new tile size and the large step is kept. The hints are
  /// updated before the base class stores the size.
  /// </summary>
  protected override void setTileSize(Size newTileSize) {
    {
      GalleryLayoutScrollingHints tmp = this.HorizontalScrollingHints;
      GalleryLayoutScrollingHints scrollHints = new GalleryLayoutScrollingHints(newTileSize.Width, tmp.LargeChange);
      HorizontalScrollingHints = scrollHints;
    }
    {
      GalleryLayoutScrollingHints scrollHints = this.VerticalScrollingHints;
      scrollHints = new GalleryLayoutScrollingHints(newTileSize.Height, scrollHints.LargeChange);
      VerticalScrollingHints = scrollHints;
    }
    base.setTileSize(newTileSize);
  }
  /// <summary>
  /// The tile size is the default size times the scale, rounded up: 120x90 at 0.33 gives 39.6 and
  /// 29.7, so 40x30. The tile size is set before positions are rescaled, so the bounds rebuilt
  /// during rescaling use the new tile. Per-item events stay off until the scale event is raised.
  /// </summary>
  protected virtual void setScale(double newScale) {
    double oldScale = m_scale;
    m_scale = newScale;
    double h = ((double)(m_defaultTileSize.Width));
    int w = (int)Math.Ceiling(m_scale * h);
    double h1 = ((double)(m_defaultTileSize.Height));
    int h2 = (int)Math.Ceiling(m_scale * h1);
    Size newTileSize = new Size(w, h2);
    setTileSize(newTileSize);
    m_suppressPositionEvents = true;
    processScaleChange(oldScale, m_scale);
    m_suppressPositionEvents = false;
    onScaleChanged(oldScale, m_scale);
  }

  /// <summary>
  /// In normal operation the size goes through the LayoutSize property. During bulk work it goes
  /// through setLayoutSize instead.
  /// </summary>
  protected virtual void setLayoutBounds(Rectangle newBounds) {
    m_layoutBounds = newBounds;
    if (!m_suppressPositionEvents)
      LayoutSize = m_layoutBounds.Size;
    else
      setLayoutSize(m_layoutBounds.Size);

    GC.KeepAlive(this);
  }

  /// <summary>
  /// The empty bounds sit at the origin, or at the scaled global offset with each coordinate capped
  /// at 0. For offset (-3,2) at scale 50, left is -150 and top is min(100,0)=0.
  /// </summary>
  protected void resetLayoutBounds() {
    int left = 0;
    int top = 0;

    if (m_useGlobalOffset) {
      double h = ((double)(m_globalOffset.X));
      left = Math.Min((int)Math.Ceiling(m_scale * h), 0);
      double h1 = ((double)(m_globalOffset.Y));
      top = Math.Min((int)Math.Ceiling(m_scale * h1), 0);
    }

    Rectangle newBounds = new Rectangle(left, top, 0, 0);
    setLayoutBounds(newBounds);
    GC.KeepAlive(this);
  }
  /// <summary>
  /// Left and right come from the smallest and largest column keys over all rows, and top and
  /// bottom from the first and last row keys; one tile is then added. Items at (0,0) and (300,160)
  /// with a 100x80 tile give (0,0,400,240). Because right starts at 0, the right edge is never
  /// taken from a key below 0. The global offset can only extend the left and top edges.
  /// </summary>
  protected void recalculateLayoutBounds() {
    if (m_positions.Count == 0) {
      resetLayoutBounds();
    } else {
      int left = int.MaxValue;
      int top;
      int right = 0;

      foreach (SortedList<int, List<GalleryItemReference>> row in m_positions.Values) {
        if (row != null) {
          int value0 = row.Count - 1;
          int xValue = row.Keys[value0];
          if (xValue > right) {
            right = xValue;
          }
          int lValue = row.Keys[0];
          if (lValue < left) {
            left = lValue;
          }
        }
      }
      top = m_positions.Keys[0];
      int bottom = m_positions.Count - 1;
      int bValue = m_positions.Keys[bottom];
      // Apply Layout Offset
      if (m_useGlobalOffset) {
        left = Math.Min((int)Math.Ceiling(m_scale * m_globalOffset.X), left);
        top = Math.Min((int)Math.Ceiling(m_scale * m_globalOffset.Y), top);
      }
      Rectangle newBounds = new Rectangle(left, top, TileSize.Width + (right - left), TileSize.Height + (bValue - top));
      setLayoutBounds(newBounds);
      GC.KeepAlive(this);
    }
  }

  [return: MarshalAs(UnmanagedType.U1)]
  protected bool adjustLayoutBoundsIfNeeded(Point itemPosition) {
    bool result = false;
    bool isEmpty = m_layoutBounds.Size.IsEmpty;

    int left;
    if (isEmpty)
      left = int.MaxValue;
    else
      left = m_layoutBounds.Left;

    int right;
    if (isEmpty)
      right = int.MinValue;
    else
      right = m_layoutBounds.Right - TileSize.Width;

    int top;
    if (isEmpty)
      top = int.MaxValue;
    else
      top = m_layoutBounds.Top;

    int bottom;
    if (isEmpty)
      bottom = int.MinValue;
    else
      bottom = m_layoutBounds.Bottom - TileSize.Height;

    if (itemPosition.X > right) { right = itemPosition.X; result = true; }
    if (itemPosition.X < left) { left = itemPosition.X; result = true; }
    if (itemPosition.Y > bottom) { bottom = itemPosition.Y; result = true; }
    if (itemPosition.Y < top) { top = itemPosition.Y; result = true; }

    if (result) {
      if (isEmpty && m_useGlobalOffset) {
        left = Math.Min((int)Math.Ceiling(m_scale * m_globalOffset.X), left);
        top = Math.Min((int)Math.Ceiling(m_scale * m_globalOffset.Y), top);
      }

      Rectangle newBounds = new Rectangle(left, top, TileSize.Width + (right - left), TileSize.Height + (bottom - top));
      setLayoutBounds(newBounds);
    }

    GC.KeepAlive(this);
    return result;
  }

  protected partial class FreePositionLayouterItemCollection : VisibleGalleryItemCollection {
    /// <summary>
    /// m_layoutArea starts as the requested rectangle and initialize widens it to cover every whole
    /// tile it finds. m_searchArea keeps the original rectangle for enumeration.
    /// </summary>
    FreePositionLayouter m_layouter;
    GalleryItemReference m_start;
    GalleryItemReference m_stop;

    GalleryItemReference m_current;
    int m_count;
    Rectangle m_layoutArea;
    Rectangle m_searchArea;

    protected override GalleryItemReference getCurrent() {
      return m_current;
    }
    public override GalleryItemReference getFirstItem() {
      return m_start;
    }
    public override GalleryItemReference getLastItem() {
      return m_stop;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    protected override bool moveNext() {
      if (getItemCount() > 0) {
        if (m_current == null) {
          m_current = m_start;
          return true;
        } else if (getItemCount() == 1) {
          m_current = null;

          return false;
        } else {
          GalleryItemReference next = m_layouter.getNextItemIn(m_searchArea, m_current);
          m_current = next;
          bool result = next != null;

          GC.KeepAlive(this);
          return result;
        }
      } else {
        GC.KeepAlive(this);
        return false;
      }
    }
    protected override void reset() {
      m_current = null;
    }
    public override int getItemCount() {
      return m_count;
    }
    public override Rectangle getLayoutArea() {
      return m_layoutArea;
    }
    public override GalleryLayouter getLayouter() {
      return m_layouter;
    }

    /// <summary>
    /// Walks the same chain that enumeration will use. It counts the items, records the last one,
    /// and unions each tile into m_layoutArea. Because of this, the area returned by getLayoutArea
    /// includes partly visible tiles before the caching strategy enlarges it.
    /// </summary>
    protected void initialize() {
      m_count = 0;

      Rectangle searchArea = m_layoutArea;
      m_searchArea = searchArea;
      m_start = m_layouter.getFirstItemIn(searchArea);

      if (m_start != null) {
        GalleryItemReference item = m_start;

        do {
          Rectangle itemBounds = m_layouter.getItemBounds(item);

          if (m_layoutArea.Contains(itemBounds) == false) {
            m_layoutArea = Rectangle.Union(m_layoutArea, itemBounds);
          }
          m_stop = item;
          ++m_count;
          item = m_layouter.getNextItemIn(searchArea, item);
        } while (item != null);
      }

      GC.KeepAlive(this);
    }
  }

  /// <summary>
  /// m_items and m_positions hold the same items, and every row and column list stored in
  /// m_positions is non-empty.
  /// </summary>
  protected SortedList<int, SortedList<int, List<GalleryItemReference>>> m_positions;
  protected Dictionary<GalleryItemReference, Point> m_items;

  /// <summary>
  /// Ratio applied to DefaultTileSize to get TileSize, and to GlobalOffset to get the offset corner
  /// of the bounds.
  /// </summary>
  double m_scale;

  Point m_globalOffset;

  bool m_useGlobalOffset;

  // The default size of a layout item
  Size m_defaultTileSize;

  // The suppressPositionEvents flag is true, when function is called as part of bulk operation, so invalidation of cache
  // during operation can be prevented.
  bool m_suppressPositionEvents;

  // Caches the bounds of items allocated on my layout.
  Rectangle m_layoutBounds;
}
}
