using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace calnera.browser.gallery
{
    /// <summary>
    /// Layouts the images in a grid pattern.
    /// The layout is carried out left to right,
    /// wrapping at the boundaries of the available area.
    /// The vertical spacing between the items is dependent
    /// on the height of the individual groups.
    /// </summary>
	public partial class GridGalleryLayouter : GalleryLayouter
	{
		protected GridGalleryLayouter.BasicGridLayoutCachingStrategy m_cachingStrategy;
		protected int m_totalRows;
		protected int m_totalColumns;
		protected int m_columnWidth;
		protected int m_rowHeight;
		private Dictionary<GalleryItemGroup, GridGalleryLayouter.GroupLayout> m_layouts;
		private int m_maxVisibleRows;
		private int m_maxVisibleColumns;
		private int m_maxVisibleItems;
		private LinkedList<GalleryItemGroup> m_items;

		/// <summary>
		/// m_totalColumns must be set beforehand, and be nonzero whenever a visible group has
		/// items, since group rows divide by it.
		/// </summary>
		public override void initializeLayout(Size viewSize)
		{
			Size layoutSize = Size.Empty;
			m_columnWidth = Spacing.X + TileSize.Width;
			int rowHeight = Spacing.Y + TileSize.Height;
			m_rowHeight = rowHeight;
			if (m_columnWidth > 0 && rowHeight > 0)
			{
				m_totalRows = 0;
				layoutSize.Height = 0;
				// A leading gap plus one column width per column, e.g. 4 + 4 * 100 = 404.
				layoutSize.Width = Spacing.X + m_totalColumns * m_columnWidth;
				int indexOffset = 0;
				m_layouts = new Dictionary<GalleryItemGroup, GridGalleryLayouter.GroupLayout>(m_items.Count);
				foreach (GalleryItemGroup group in m_items)
				{
					if (group.Visible)
					{
						GridGalleryLayouter.GroupLayout groupLayout = initializeLayoutGroup(viewSize, group);
						// Offsets accumulate over visible groups only. Hidden groups get no entry,
						// so later lookups for them fail.
						groupLayout.IndexOffset = indexOffset;
						groupLayout.LayoutOffset = layoutSize.Height;
						m_layouts[group] = groupLayout;
						m_totalRows += groupLayout.Rows;
						layoutSize.Height = groupLayout.LayoutHeight + layoutSize.Height;
						indexOffset += group.ItemCount;
					}
				}
				// Adds the trailing gap below the last row.
				layoutSize.Height = Spacing.Y + layoutSize.Height;
				// The extra two count the rows and columns cut off at both edges when scrolled,
				// e.g. (300 - 4) / 100 + 2 = 4.
				m_maxVisibleRows = (viewSize.Height - Spacing.Y) / m_rowHeight + 2;
				m_maxVisibleColumns = (viewSize.Width - Spacing.X) / m_columnWidth + 2;
				m_maxVisibleItems = m_maxVisibleRows * m_maxVisibleColumns;
				LayoutSize = layoutSize;
				// Arrow keys step one column or row; a page step is one view.
				GalleryLayoutScrollingHints scrollingHints = default(GalleryLayoutScrollingHints);
				scrollingHints.SmallChange = m_columnWidth;
				scrollingHints.LargeChange = viewSize.Width;
				HorizontalScrollingHints = scrollingHints;
				scrollingHints = default(GalleryLayoutScrollingHints);
				scrollingHints.SmallChange = m_rowHeight;
				scrollingHints.LargeChange = viewSize.Height;
				VerticalScrollingHints = scrollingHints;
			}
			else
			{
				resetLayout();
			}
		}

        public override VisibleGalleryItemCollection getVisibleItemsInArea(Rectangle area)
		{
			GalleryItemReference firstItemIn = getFirstItemIn(area);
			GalleryItemReference lastItemIn = getLastItemIn(area);
			return new GridGalleryLayouter.GridGalleryLayouterItemCollection(this, area, firstItemIn, lastItemIn);
		}

		public override GalleryCachingStrategy getCachingStrategy()
		{
			return m_cachingStrategy;
		}

		public override Point getPosition(GalleryItemReference item)
		{
			if (item == null)
			{
				return Point.Empty;
			}
			if (m_layouts == null)
			{
				return Point.Empty;
			}
			int x = 0;
			int y = 0;
			if (m_totalColumns > 0)
			{
				GridGalleryLayouter.GroupLayout groupLayout = null;
				if (m_layouts.TryGetValue(item.ItemGroup, out groupLayout))
				{
					// Index 9 in 4 columns is row 2, column 1, which gives (104, offset + 204).
					int row = item.Index / m_totalColumns;
					int column = item.Index - m_totalColumns * row;
					x = m_columnWidth * column;
					y = groupLayout.LayoutOffset + m_rowHeight * row;
				}
			}
			return new Point(Spacing.X + x, Spacing.Y + y);
		}

		public override Rectangle getItemBounds(GalleryItemReference item)
		{
			Point position = getPosition(item);
			return new Rectangle(position, new System.Drawing.Size(TileSize.Width, TileSize.Height));
		}

		public override GalleryItemReference getItemAt(Point pos)
		{
			GalleryItemGroup galleryItemGroup = getItemGroupAt(pos);
			if (galleryItemGroup != null)
			{
				GridGalleryLayouter.GroupLayout groupLayout = null;
				if (m_layouts.TryGetValue(galleryItemGroup, out groupLayout))
				{
					// The gap left of and above a tile counts as part of it. There is no item past
					// the last row, the last column or the last item of a partial row.
					int row = (pos.Y - groupLayout.LayoutOffset) / m_rowHeight;
					if (row >= groupLayout.Rows)
					{
						return null;
					}
					int totalColumns = m_totalColumns;
					int column = pos.X / m_columnWidth;
					if (column >= totalColumns)
					{
						return null;
					}
					int index = totalColumns * row + column;
					if (index >= galleryItemGroup.ItemCount)
					{
						return null;
					}
					if (index < 0)
					{
						return null;
					}
					return galleryItemGroup.createReference(index);
				}
			}
			return null;
		}

		public override GalleryItemReference getItemNextTo(Point pos)
		{
			GalleryItemGroup galleryItemGroup = getItemGroupAt(pos);
			if (galleryItemGroup != null)
			{
				GridGalleryLayouter.GroupLayout groupLayout = null;
				if (m_layouts.TryGetValue(galleryItemGroup, out groupLayout))
				{
					// Like getItemAt, but clamps to the nearest existing item instead of returning
					// null.
					int row = (pos.Y - groupLayout.LayoutOffset) / m_rowHeight;
					int rows = groupLayout.Rows;
					if (row >= rows)
					{
						row = rows - 1;
					}
					int column = pos.X / m_columnWidth;
					int totalColumns = m_totalColumns;
					if (column >= totalColumns)
					{
						column = totalColumns - 1;
					}
					if (column < 0)
					{
						column = 0;
					}
					int index = totalColumns * row + column;
					if (index >= galleryItemGroup.ItemCount)
					{
						index = galleryItemGroup.ItemCount - 1;
					}
					if (index < 0)
					{
						index = 0;
					}
					return galleryItemGroup.createReference(index);
				}
			}
			return null;
		}

		public override GalleryItemReference getItemLeftTo(GalleryItemReference item)
		{
			// The neighbour moves depend on the scroll hints set by initializeLayout.
			return getItemAround(item, -HorizontalScrollingHints.SmallChange, 0);
		}

		public override GalleryItemReference getItemRightTo(GalleryItemReference item)
		{
			return getItemAround(item, HorizontalScrollingHints.SmallChange, 0);
		}

		public override GalleryItemReference getItemBelow(GalleryItemReference item)
		{
			return getItemAround(item, 0, VerticalScrollingHints.SmallChange);
		}

		public override GalleryItemReference getItemAbove(GalleryItemReference item)
		{
			return getItemAround(item, 0, -VerticalScrollingHints.SmallChange);
		}

		protected virtual void resetLayout()
		{
			// Keeps the column width and row height so later divisions by them stay valid, and
			// leaves an empty map rather than null.
			LayoutSize = Size.Empty;
			m_totalRows = 0;
			m_maxVisibleRows = 0;
			m_maxVisibleColumns = 0;
			m_layouts = new Dictionary<GalleryItemGroup, GridGalleryLayouter.GroupLayout>(m_items.Count);
			m_maxVisibleRows = 0;
			m_maxVisibleItems = 0;
			System.Drawing.Point spacing = Spacing;
			m_columnWidth = spacing.X + TileSize.Width;
			System.Drawing.Point spacing2 = Spacing;
			m_rowHeight = spacing2.Y + TileSize.Height;
		}

        /// <summary>
        /// The GalleryItemGroup containing the specified position.
        /// Note: we search linearly as we assume that there
        /// will be only a handful of item groups.
        /// </summary>
        /// <param name="pos">Position where we want to know the item group.</param>
        /// <returns>The GalleryItemGroup containing the specified position, or the last group if none contains it.</returns>
        protected GalleryItemGroup getItemGroupAt(System.Drawing.Point pos)
		{
			GalleryItemGroup galleryItemGroup = null;
			GridGalleryLayouter.GroupLayout groupLayout = null;
			foreach (GalleryItemGroup group in m_items)
			{
				galleryItemGroup = group;
				if (group.Visible)
				{
					groupLayout = null;
					if (m_layouts.TryGetValue(group, out groupLayout) && pos.Y >= groupLayout.LayoutOffset)
					{
						if (pos.Y < groupLayout.LayoutOffset + groupLayout.LayoutHeight)
						{
							break;
						}
					}
				}
			}
			return galleryItemGroup;
		}

		protected GridGalleryLayouter.GroupLayout initializeLayoutGroup(Size viewSize, GalleryItemGroup items)
		{
			GridGalleryLayouter.GroupLayout groupLayout = new GridGalleryLayouter.GroupLayout();
			int itemCount = items.ItemCount;
			if (itemCount != 0)
			{
				int totalColumns = m_totalColumns;
				// Ceiling division: 10 items in 4 columns take 3 rows. An empty group keeps zero
				// rows and zero height.
				int partialRow = itemCount % totalColumns != 0 ? 1 : 0;
				groupLayout.Rows = itemCount / totalColumns + partialRow;
				groupLayout.LayoutHeight = groupLayout.Rows * m_rowHeight;
			}
			return groupLayout;
		}

		protected GalleryItemReference getRowStart(GalleryItemReference iref)
		{
			if (iref == null)
			{
				return getFirstItem();
			}
			int totalColumns = m_totalColumns;
			// Gives the first index of the same row, e.g. 9 in 4 columns gives 8.
			int row = iref.Index / totalColumns;
			int index = totalColumns * row;
			if (index >= iref.ItemGroup.ItemCount)
			{
				index = iref.ItemGroup.ItemCount - 1;
			}
			if (index < 0)
			{
				index = 0;
			}
			return iref.ItemGroup.createReference(index);
		}

        protected GalleryItemReference getFirstItem()
        {
            foreach (var t in this.m_items)
            {
                bool visible = t.Visible;
                if (visible)
                {
                    return t.createReference(0);
                }
            }
            return null;
        }

        protected GalleryItemReference getFirstItemIn(Rectangle layoutArea)
        {
            System.Drawing.Point pp = layoutArea.Location;
            GalleryItemReference galleryItemReference = null;
            // Walks down the area's left edge one row at a time, and returns null if no item is
            // hit.
            while (galleryItemReference == null && this.m_rowHeight > 0 && layoutArea.Contains(pp))
            {
                galleryItemReference = this.getItemAt(pp);
                pp.Y += this.m_rowHeight;
                if (galleryItemReference != null)
                {
                    break;
                }
            }
            return galleryItemReference;
        }

		protected GalleryItemReference getLastItemIn(Rectangle layoutArea)
		{
			System.Drawing.Point spacing = Spacing;
			System.Drawing.Point spacing2 = Spacing;
			// Starts just inside the exclusive bottom-right corner, inset by the spacing. It then
			// walks left one column at a time and wraps to the right edge one row up.
			int bottom = layoutArea.Bottom + (-1 - spacing.Y);
			System.Drawing.Point pp = new Point(layoutArea.Right + (-1 - spacing2.X), bottom);
			GalleryItemReference galleryItemReference = null;
			while (galleryItemReference == null && this.m_rowHeight > 0 && layoutArea.Contains(pp))
			{
				galleryItemReference = this.getItemAt(pp);
				pp.X -= this.m_columnWidth;
				if (pp.X < Spacing.X + layoutArea.Left)
				{
					pp.X = layoutArea.Right + (-1 - Spacing.X);
					pp.Y -= this.m_rowHeight;
				}
				if (galleryItemReference != null)
				{
					break;
				}
			}
			return galleryItemReference;
		}

		protected GalleryItemReference getItemAround(GalleryItemReference item, int dx, int dy)
		{
			if (item == null)
			{
				return null;
			}
			Rectangle layoutArea = LayoutArea;
			Rectangle itemBounds = getItemBounds(item);
			if (layoutArea.IsEmpty)
			{
				return null;
			}
			if (itemBounds.IsEmpty)
			{
				return null;
			}
			itemBounds.Offset(dx, dy);
			// Overflowing right wraps to the start of the next row, and overflowing left to the
			// end of the previous one. This happens only when that row lies inside the layout
			// area.
			if (itemBounds.Right > layoutArea.Right && itemBounds.Bottom + m_rowHeight < layoutArea.Bottom)
			{
				itemBounds.Offset(-layoutArea.Width, m_rowHeight);
			}
			else if (itemBounds.Left < layoutArea.Left && itemBounds.Top - m_rowHeight > layoutArea.Top)
			{
				itemBounds.Offset(layoutArea.Width, -m_rowHeight);
			}
			// Rectangle.Intersect yields an empty rectangle when nothing overlaps, so the lookup
			// then starts at the origin. getItemNextTo snaps to the nearest item.
			itemBounds.Intersect(layoutArea);
			return getItemNextTo(itemBounds.Location);
		}

        protected class GroupLayout
        {
            /// <summary>
            /// Number of items in the preceding visible groups.
            /// </summary>
            public int IndexOffset { get; set; }

            public int Rows { get; set; }

            public int LayoutHeight { get; set; }

            /// <summary>
            /// Top of the group, not counting the leading Spacing.Y.
            /// </summary>
            public int LayoutOffset { get; set; }
        }

        protected class BasicGridLayoutCachingStrategy : GalleryCachingStrategy
        {
            public virtual IEnumerable<GalleryItemReference> getItemsToPrefetchAround(GalleryItemReference selectedItem)
            {
                return new List<GalleryItemReference>
                {
                    selectedItem
                };
            }

            public virtual IEnumerable<GalleryItemReference> getItemsToPrefetchAround(VisibleGalleryItemCollection visibleItems)
            {
                Rectangle rectangle = visibleItems.getLayoutArea();
                // Adds one area size on each side to make a 3 by 3 block: (0, 200, 400, 300)
                // becomes (-400, -100, 1200, 900), which is then clipped to the layout.
                rectangle = new Rectangle(rectangle.Left - rectangle.Width, rectangle.Top - rectangle.Height, rectangle.Width * 3, rectangle.Height * 3);
                System.Drawing.Size layoutSize = visibleItems.getLayouter().LayoutSize;
                System.Drawing.Point pos = new Point(0, 0);
                Rectangle rect = new Rectangle(pos, layoutSize);
                rectangle.Intersect(rect);
                return new List<GalleryItemReference>(visibleItems.getLayouter().getVisibleItemsInArea(rectangle));
            }
        }

        protected partial class GridGalleryLayouterItemCollection : VisibleGalleryItemCollection
        {
            private GridGalleryLayouter m_layouter;
            private GalleryItemReference m_start;
            private GalleryItemReference m_stop;
            private GalleryItemReference m_current;
            private Rectangle m_layoutArea;
            private int m_startColumn;
            private int m_stopColumn;
            private int m_startRow;
            private int m_stopRow;

            protected override GalleryItemReference getCurrent()
			{
				return m_current;
			}

			public override GalleryItemReference getFirstItem()
			{
				return m_start;
			}

			public override GalleryItemReference getLastItem()
			{
				return m_stop;
			}

			protected override bool moveNext()
			{
				// There are no visible items until a layout with positive visible counts has been
				// initialized.
				if (m_start == null || m_stop == null || m_layouter.m_maxVisibleItems <= 0)
				{
					return false;
				}
				if (m_current == null)
				{
					m_current = m_start;
					return true;
				}
				int nextIndex = m_current.Index + 1;
				int totalColumns = m_layouter.m_totalColumns;
				int row = nextIndex / totalColumns;
				int column = nextIndex - totalColumns * row;
				// Stays within the area's columns: with 4 columns and area columns 1 to 2, index 6
				// is followed by 9.
				if (column > m_stopColumn)
				{
					column = m_startColumn;
					row++;
				}
				else if (column < m_startColumn)
				{
					column = m_startColumn;
				}
				int index = totalColumns * row + column;
				if (m_current.ItemGroup == m_stop.ItemGroup && index > m_stop.Index)
				{
					return false;
				}
				if (index < m_current.ItemGroup.ItemCount)
				{
					m_current = m_current.ItemGroup.createReference(index);
					return true;
				}
				// At the end of a group, continues in the next visible group at the area's first
				// column.
				LinkedListNode<GalleryItemGroup> node = m_layouter.m_items.Find(m_current.ItemGroup);
				if (node != null)
				{
					m_current = null;
					while (node != m_layouter.m_items.Last)
					{
						node = node.Next;
						if (node.Value.Visible)
						{
							m_current = node.Value.createReference(m_startColumn);
						}
						if (m_current != null)
						{
							break;
						}
					}
				}
				return m_current != null;
			}

			protected override void reset()
			{
				m_current = null;
				// An area without items (as after a reset to a zero row height) has no rows or
				// columns to work out.
				if (m_start == null || m_stop == null)
				{
					return;
				}
				int rowHeight = m_layouter.m_rowHeight;
				// Rows and columns are in layout coordinates across all groups.
				m_startRow = m_layoutArea.Top / rowHeight;
				// An area ending exactly on a boundary excludes the next row: with rows of 100,
				// height 300 covers rows 0 to 2 and height 350 covers rows 0 to 3.
				int rowAdjust = m_layoutArea.Height % rowHeight == 0 ? 1 : 0;
				m_stopRow = m_startRow + (m_layoutArea.Height / rowHeight - rowAdjust);
				int columnWidth = m_layouter.m_columnWidth;
				m_startColumn = m_layoutArea.Left / columnWidth;
				int columnAdjust = m_layoutArea.Width % columnWidth == 0 ? 1 : 0;
				m_stopColumn = m_startColumn + (m_layoutArea.Width / columnWidth - columnAdjust);
			}

			public override int getItemCount()
			{
				if (m_start == null || m_stop == null)
				{
					return 0;
				}
				// Counts the grid cells the area covers, including the empty cells of partial
				// rows.
				return (1 - m_startColumn + m_stopColumn) * (1 - m_startRow + m_stopRow);
			}

			public override Rectangle getLayoutArea()
			{
				return m_layoutArea;
			}

			public override GalleryLayouter getLayouter()
			{
				return m_layouter;
			}
		}
	}
}
