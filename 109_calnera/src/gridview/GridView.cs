/*
 * Implements a scrolling, owner-drawn grid control that shows an IGridViewModel's items as rows
 * under a header row, with optional summary rows pinned to the bottom. Model, column, font, resize
 * and scroll changes all go through UpdateLayoutData. That method computes line height, grid size,
 * scroll bar layout, visible column and row ranges into m_layoutData, then invalidates, and
 * GridViewRenderer draws from that data in OnPaint. Mouse and keyboard handlers map points to rows
 * and columns through GetHitInfo, which reads the same layout data. They also edit an
 * IGridViewSelection, using an anchor/end SelectionRange for shift, control and drag selection.
 */
using calnera.gridview.cache;
using calnera.gridview.data;
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace calnera.gridview
{
	[DesignerCategory("Generic")]
	public class GridView : Control
	{
		/// <summary>
		/// Field initializers have already created m_renderer and both scroll bars when this body
		/// runs, so the renderer font and scroll handlers can be set up here. m_model is assigned
		/// directly rather than through Model, so no change handlers are attached to the initial
		/// empty model.
		/// </summary>
		public GridView()
		{
			m_columns = new GridViewColumnCollection(this, OnColumnListChange);

			SetStyle(ControlStyles.AllPaintingInWmPaint |
					 ControlStyles.UserPaint |
					 ControlStyles.ResizeRedraw |
					 ControlStyles.OptimizedDoubleBuffer |
					 ControlStyles.Selectable, true);

			m_renderer.Font = this.Font;
			// This font is created here and disposed in Dispose.
			m_renderer.NoContentFont = new Font("Segoe UI", 10.0f);

			m_horizScrollBar.Scroll += this.HandleHorizScrollBarScroll;

			m_vertScrollBar.Scroll += this.HandleVertScrollBarScroll;

			this.Controls.Add(m_horizScrollBar);
			this.Controls.Add(m_vertScrollBar);
			m_selection = new GridViewRowSelection();
			m_model = new EmptyGridViewModel();
		}

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never), Bindable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IGridViewModel Model
		{
			get
			{
				return m_model;
			}
			// Handlers are detached before the new model is stored so the old model no longer
			// drives this control. OnModelChanging runs after detaching and before assignment. A
			// null model leaves both row counts at 0.
			set
			{
				if (m_model != null)
				{
					m_model.ItemsChanged -= OnItemsChanged;
					m_model.SummaryItemsChanged -= OnSummaryItemsChanged;
				}
				this.OnModelChanging();
				m_model = value;
				this.OnModelChanged();
				if (m_model != null)
				{
					m_model.ItemsChanged += OnItemsChanged;
					m_model.SummaryItemsChanged += OnSummaryItemsChanged;
				}
				m_rowCount = (m_model != null) ? m_model.Items.Count : 0;
				m_summaryRowCount = (m_model != null) ? m_model.SummaryItems.Count : 0;
				this.UpdateLayoutData();
			}
		}

		public GridViewColumnCollection Columns
		{
			get {
				return m_columns;
			}
		}

		internal int FirstDisplayedScrollingRowIndex
		{
			get
			{
				return m_layoutData.FirstRow;
			}
			// The value is not range-checked here: UpdateLayoutData calls LayoutScrollBars, which
			// clamps FirstRow to between 0 and RowCount minus the rows that fit.
			set
			{
				if (m_layoutData.FirstRow != value)
				{
					m_layoutData.FirstRow = value;
					this.UpdateLayoutData();
				}
			}
		}

		public int RowCount
		{
			get
			{
				return m_rowCount;
			}
		}

		internal int HorizontalScrollingOffset
		{
			get
			{
				return m_scrollX;
			}
			// Pixel offset of the grid's left edge. It is clamped the same way during
			// UpdateLayoutData, and the layout is rebuilt only when the value actually changes.
			set
			{
				if (m_scrollX != value)
				{
					m_scrollX = value;
					this.UpdateLayoutData();
				}
			}
		}

		public override Rectangle DisplayRectangle
		{
			// The scroll bars sit at the bottom and right edges, so the top of the horizontal bar
			// and the left of the vertical bar give the usable height and width.
			get
			{
				Rectangle rectangle = base.ClientRectangle;
				if (m_horizScrollBar != null && m_horizScrollBar.Visible)
				{
					rectangle.Height = m_horizScrollBar.Top;
				}
				if (m_vertScrollBar != null && m_vertScrollBar.Visible)
				{
					rectangle.Width = m_vertScrollBar.Left;
				}

				return rectangle;
			}
		}

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never), Bindable(false)]
		public override string Text
		{
			get
			{
				return base.Text;
			}
			set
			{
				base.Text = value;
			}
		}

		public IGridViewSelection Selection
		{
			get { return m_selection; }
			set { m_selection = value; }
		}

		public void AutoSizeColumns()
		{
			// Each column is sized to its own preferred width, and the layout is rebuilt once
			// after all of them are set.
			for (int i = 0; i < m_columns.Count; i++)
			{
				m_columns[i].Width = m_columns[i].GetPreferredWidth();
			}
			this.UpdateLayoutData();
		}

		public void SelectAll()
		{
			m_selection.SelectAll();
			m_selection.NotifyChanged();
			this.Invalidate();
		}

		/// <summary>
		/// Redraws the whole control for any row at or after the first displayed row. Rows above
		/// the viewport are ignored.
		/// </summary>
		public void InvalidateRow(int row)
		{
			if (row >= m_layoutData.FirstRow)
				this.Invalidate();
		}

		/// <summary>
		/// Replaces any existing page cache. Item changes and column additions or removals later
		/// call Reset on whatever cache is set here.
		/// </summary>
		public void EnableCaching(IGridViewPageLoader pageLoader, int maxPageCount, int pageSize)
		{
			m_pageCache = new GridViewPageCache(pageLoader, maxPageCount, pageSize);
		}

		protected virtual void OnColumnHeaderMouseClick(GridViewMouseEventArgs e)
		{
			if (ColumnHeaderMouseClick != null) ColumnHeaderMouseClick(this, e);
		}

		protected virtual void OnCellClick(GridViewMouseEventArgs e)
		{
			if (CellClick != null) CellClick(this, e);
		}

		protected virtual void OnCellDoubleClick(GridViewMouseEventArgs e)
		{
			if (CellDoubleClick != null) CellDoubleClick(this, e);
		}

		protected virtual void OnModelChanging()
		{
		}

		protected virtual void OnModelChanged()
		{
		}

		protected virtual ContextMenuStrip GetColumnHeaderContextMenu(GridViewColumn column) { return null; }

		internal GridViewLayoutData LayoutData
		{
			get
			{
				return m_layoutData;
			}
		}

		internal GridViewRenderer Renderer
		{
			get
			{
				return m_renderer;
			}
		}

		internal GridViewPageCache PageCache
		{
			get
			{
				return m_pageCache;
			}
		}
		internal ScrollBarStyles HScrollbarStyle
		{
			get
			{
				return m_hStyle;
			}

			set
			{
				if (m_hStyle != value)
				{
					m_hStyle = value;
					this.UpdateLayoutData();
				}
			}
		}

		internal ScrollBarStyles VScrollbarStyle
		{
			get
			{
				return m_vStyle;
			}

			set
			{
				if (m_vStyle != value)
				{
					m_vStyle = value;
					this.UpdateLayoutData();
				}
			}
		}

		/// <summary>
		/// Only vertical scaling is passed on to the renderer, and only when the height is actually
		/// scaled.
		/// </summary>
		protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
		{
			base.ScaleControl(factor, specified);
			if (factor.Height != 1 && (specified & BoundsSpecified.Height) == BoundsSpecified.Height)
				m_renderer.ScaleY *= factor.Height;
		}

		protected override void OnMouseClick(MouseEventArgs e)
		{
			base.OnMouseClick(e);
			GridViewHitInfo hitInfo = GetHitInfo(e.Location);
			// A single left click on a resize grip is dropped so that the click of a grip
			// double-click does not also raise a header click.
			if (e.Button == MouseButtons.Left && e.Clicks == 1 && hitInfo.HeaderResize)
			{
				// Discard a possible click on the header resize grip when auto calculating the preferred column size.
				return;
			}
			// A header click counts only if the pointer stayed within the system drag size since
			// OnMouseDown. This keeps the release after a column-resize drag from raising
			// ColumnHeaderMouseClick.
			if (hitInfo.HeaderRow && hitInfo.ColumnIndex != -1 && Math.Abs(e.X - m_mouseDownPos.X) < SystemInformation.DragSize.Width && Math.Abs(e.Y - m_mouseDownPos.Y) < SystemInformation.DragSize.Height)
			{
				OnColumnHeaderMouseClick(new GridViewMouseEventArgs(hitInfo.ColumnIndex, -1, e.Button, e.Clicks, e.X, e.Y, e.Delta));
			}
			if ((hitInfo.ColumnIndex != -1) && hitInfo.DataRow)
			{
				OnCellClick(new GridViewMouseEventArgs(hitInfo.ColumnIndex, hitInfo.RowIndex, e.Button, e.Clicks, e.X, e.Y, e.Delta));
			}
			if (e.Button == MouseButtons.Right && e.Clicks == 1 && hitInfo.HeaderRow && hitInfo.ColumnIndex != -1)
			{
				ContextMenuStrip menu = GetColumnHeaderContextMenu(m_columns[hitInfo.ColumnIndex]);
				if (menu != null)
				{
					menu.Show(this, e.Location);
				}
			}
		}

		protected override void OnMouseDoubleClick(MouseEventArgs e)
		{
			base.OnMouseDoubleClick(e);
			GridViewHitInfo hitInfo = GetHitInfo(e.Location);
			// Double-clicking the grip at a column's right edge auto-sizes that column to its
			// preferred width.
			if (hitInfo.HeaderResize)
			{
				m_columns[hitInfo.ColumnIndex].Width = m_columns[hitInfo.ColumnIndex].GetPreferredWidth();
				this.UpdateLayoutData();
			}
			else
			{
				if ((hitInfo.ColumnIndex != -1) && hitInfo.DataRow)
				{
					OnCellDoubleClick(new GridViewMouseEventArgs(hitInfo.ColumnIndex, hitInfo.RowIndex, e.Button, e.Clicks, e.X, e.Y, e.Delta));
				}
			}
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			this.Invalidate();
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);
			this.Invalidate();
		}

		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged(e);
			m_renderer.Font = this.Font;
		}

		/// <summary>
		/// The layout is rebuilt before base.OnResize so that handlers of the Resize event see
		/// layout data for the new size.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			this.UpdateLayoutData();
			base.OnResize(e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// DisplaySize is taken from DisplayRectangle before UpdateLayoutData applies the new
			// scroll bar visibility, so it can lag one layout behind. This comparison rebuilds the
			// layout when the two disagree.
			if (m_layoutData.DisplaySize != this.DisplayRectangle.Size)
			{
				this.UpdateLayoutData();
			}
			m_renderer.RenderGridView(e, this);
		}

		protected override void OnPaintBackground(PaintEventArgs pevent)
		{
			// The whole clip rectangle is painted white here. The renderer then draws the grid
			// over it in OnPaint.
			pevent.Graphics.FillRectangle(Brushes.White, pevent.ClipRectangle);
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (disposing && m_renderer.NoContentFont != null)
			{
				m_renderer.NoContentFont.Dispose();
				m_renderer.NoContentFont = null;
			}
		}

		private void OnItemsChanged(object sender, EventArgs e)
		{
			// Row count is re-read and any page cache is reset, because cached pages may no longer
			// match the model's items.
			m_rowCount = m_model.Items.Count;
			if (m_pageCache != null)
			{
				m_pageCache.Reset();
			}
			this.UpdateLayoutData();
		}

		private void OnSummaryItemsChanged(object sender, EventArgs e)
		{
			m_summaryRowCount = m_model.SummaryItems.Count;
			this.UpdateLayoutData();
		}

		/// <summary>
		/// Maps a client point to header, summary or data row and to a column. Points at or above
		/// LineHeight are the header (RowIndex -1). Points in the bottom SummaryHeight band are
		/// summary rows, numbered from 0 at the top of that band.
		/// </summary>
		private GridViewHitInfo GetHitInfo(Point location)
		{
			GridViewHitInfo result = new GridViewHitInfo();
			if (location.Y <= m_layoutData.LineHeight)
			{
				result.HeaderRow = true;
				result.RowIndex = -1;
			}
			else
			{
				if (location.Y >= m_layoutData.DisplaySize.Height - m_layoutData.SummaryHeight && location.Y <= m_layoutData.DisplaySize.Height)
				{
					result.SummaryRow = true;
					result.RowIndex = (location.Y - m_layoutData.DisplaySize.Height + m_layoutData.SummaryHeight) / m_layoutData.LineHeight;
				}
				else
				{
					// The header takes the first line, hence the -1. For example, LineHeight 20, Y
					// 45 and FirstRow 10 give 45/20 + 10 - 1 = row 11. Y is above LineHeight here,
					// so the result is at least FirstRow.
					result.RowIndex = (location.Y / m_layoutData.LineHeight) + m_layoutData.FirstRow - 1;
					result.DataRow = result.RowIndex >= 0 && result.RowIndex < m_rowCount;
				}
			}

			// Column X and Right are in grid coordinates, so the horizontal scroll offset is added
			// to the client X.
			int x = location.X + m_scrollX;
			for (int i = m_layoutData.FirstColumn; i <= m_layoutData.LastColumn; i++)
			{
				GridViewLayoutColumn column = m_layoutData.Columns[i];
				// In the header row, a 5-pixel band on each side of a column's right edge is a
				// resize grip. It is tested before the column body so that the grip wins near an
				// edge.
				if (result.RowIndex == -1 &&
					x >= column.Right - 5 && x <= column.Right + 5)
				{
					result.ColumnIndex = i;
					result.HeaderResize = true;
					break;
				}

				if (x > column.X && x <= column.Right)
				{
					result.ColumnIndex = i;
					break;
				}
			}

			return result;
		}

		private void HandleVertScrollBarScroll(object sender, ScrollEventArgs e)
		{
			this.FirstDisplayedScrollingRowIndex = e.NewValue;
		}

		private void HandleHorizScrollBarScroll(object sender, ScrollEventArgs e)
		{
			this.HorizontalScrollingOffset = e.NewValue;
		}

		/// <summary>
		/// Works out scroll bar visibility, enablement, bounds and ranges, and clamps FirstRow and
		/// m_scrollX to what can be shown. Results are returned rather than applied;
		/// ApplyScrollBarLayout applies them. The name scrollBarWidth holds the horizontal bar's
		/// thickness and scrollBarHeight the vertical bar's thickness. Both are also written to the
		/// bars here.
		/// </summary>
		void LayoutScrollBars(out ScrollbarLayoutInfo vertScrollBar, out ScrollbarLayoutInfo horizScrollBar)
		{
			Size clientSize = m_layoutData.ClientSize;
			Size renderSize = new Size(clientSize.Width, clientSize.Height - m_layoutData.SummaryHeight);
			Size size2 = m_layoutData.GridSize;
			int scrollBarWidth = m_horizScrollBar.Height = SystemInformation.HorizontalScrollBarHeight;
			int scrollBarHeight = m_vertScrollBar.Width = SystemInformation.VerticalScrollBarWidth;

			// A style of Visible forces a bar on and Hidden forces it off. Any other style shows
			// the bar only when the grid overflows.
			bool horzScrollNeeded = size2.Width > renderSize.Width;
			bool horzScroll =
				m_hStyle == ScrollBarStyles.Visible ||
				(m_hStyle != ScrollBarStyles.Hidden && horzScrollNeeded);

			bool vertScrollNeeded = size2.Height > renderSize.Height;
			bool vertScroll =
				m_vStyle == ScrollBarStyles.Visible ||
				(m_vStyle != ScrollBarStyles.Hidden && vertScrollNeeded);

			// A horizontal bar takes height, so vertical need is rechecked against the smaller
			// height. Horizontal need is then rechecked against the width left beside a vertical
			// bar. This covers the case where each bar causes the other.
			if (!vertScroll && horzScroll && size2.Height > renderSize.Height - scrollBarWidth - 1)
			{
				vertScrollNeeded = true;
				vertScroll =
					m_vStyle == ScrollBarStyles.Visible ||
					(m_vStyle != ScrollBarStyles.Hidden && vertScrollNeeded);
			}
			horzScrollNeeded = vertScroll ? (size2.Width > renderSize.Width - scrollBarHeight - 1) : (size2.Width > renderSize.Width);
			horzScroll =
				m_hStyle == ScrollBarStyles.Visible ||
				(m_hStyle != ScrollBarStyles.Hidden && horzScrollNeeded);

			int gridHeight = (horzScroll) ? clientSize.Height - 2 - scrollBarWidth : clientSize.Height - 2;
			// Number of whole data rows below the header. For example, client height 300 with no
			// horizontal bar gives gridHeight 298. With LineHeight 20 and no summary, (298 + 1) /
			// 20 - 1 = 13 rows, with a minimum of 1.
			int descreasedLineheight = (gridHeight - m_layoutData.SummaryHeight + 1) / m_layoutData.LineHeight - 1;
			int rowsDisplayed = Math.Max(1, descreasedLineheight);
			// FirstRow is kept in 0..RowCount-rowsDisplayed, so the last page stays full. With
			// RowCount 0 this gives 0.
			m_layoutData.FirstRow =
				Math.Max(
					0,
					Math.Min(
						m_layoutData.FirstRow,
						this.RowCount - rowsDisplayed));

			int gridWidth = (vertScroll) ? renderSize.Width - 2 - scrollBarHeight : renderSize.Width - 2;
			int width = Math.Max(1, (vertScroll) ? gridWidth + 1 : gridWidth + 2);
			m_scrollX =
					Math.Max(
						0,
						Math.Min(
							m_scrollX,
							size2.Width - width));


			vertScrollBar.Visible = vertScroll;
			vertScrollBar.Enabled = vertScrollNeeded;
			vertScrollBar.Bounds = new Rectangle(renderSize.Width - scrollBarHeight - 1, 1, scrollBarHeight, gridHeight);
			// Maximum RowCount-1 with LargeChange rowsDisplayed lets the bar reach
			// Maximum-LargeChange+1 = RowCount-rowsDisplayed. That is the same limit FirstRow is
			// clamped to above.
			vertScrollBar.Maximum = Math.Max(0, this.RowCount - 1);
			vertScrollBar.LargeChange = rowsDisplayed;
			vertScrollBar.Value = m_layoutData.FirstRow;

			horizScrollBar.Visible = horzScroll;
			horizScrollBar.Enabled = horzScrollNeeded;
			horizScrollBar.Bounds = new Rectangle(1, clientSize.Height - scrollBarWidth - 1, gridWidth, scrollBarWidth);
			horizScrollBar.Maximum = Math.Max(0, size2.Width - 1);
			horizScrollBar.LargeChange = width;
			horizScrollBar.Value = m_scrollX;
		}
		/// <summary>
		/// Value is dropped to 0 first if it exceeds the new Maximum, so it stays in range while
		/// Maximum shrinks. The final Value was already clamped by LayoutScrollBars.
		/// </summary>
		void ApplyScrollBarLayout(ScrollBar scrollBar, ScrollbarLayoutInfo info)
		{
			scrollBar.Bounds = info.Bounds;

			if (scrollBar.Value > info.Maximum)
				scrollBar.Value = 0;

			scrollBar.Maximum = info.Maximum;
			scrollBar.LargeChange = info.LargeChange;
			scrollBar.Value = info.Value;

			scrollBar.Visible = info.Visible;
			scrollBar.Enabled = info.Enabled;
		}


		/// <summary>
		/// Adding or removing columns resets the page cache and rebuilds the layout. LayoutChanged
		/// only rebuilds the layout, and any other change type just repaints.
		/// </summary>
		private void OnColumnListChange(ColumnListChangedType change)
		{
			bool clearPageCache = false;
			bool recalculateLayoutData = false;

			switch (change)
			{
				default:
					break;
				case ColumnListChangedType.ColumnsAdded:
				case ColumnListChangedType.ColumnsRemoved:
					clearPageCache = true;
					recalculateLayoutData = true;
					break;
				case ColumnListChangedType.LayoutChanged:
					recalculateLayoutData = true;
					break;
			}

			var pageCache = this.PageCache;
			if (clearPageCache && pageCache != null)
			{
				pageCache.Reset();
			}
			if (recalculateLayoutData)
			{
				UpdateLayoutData();
			}
			else
			{
				Invalidate();
			}
		}

		/// <summary>
		/// Rebuilds every derived layout value from the renderer font, row counts, columns and
		/// client size, then repaints. Scroll bar layout runs before the column pass because it
		/// clamps m_scrollX, which the column pass uses.
		/// </summary>
		private void UpdateLayoutData()
		{
			m_layoutData.LineHeight = m_renderer.Font.Height + 1;
			m_layoutData.LineHeight += m_layoutData.CellPadding.Vertical;

			// The extra line is the header row. For example, 10 rows at LineHeight 20 give 20 * 11
			// + 1 = 221 pixels.
			m_layoutData.GridSize.Height = m_layoutData.LineHeight * (m_rowCount + 1) + 1;
			m_layoutData.GridSize.Width = m_columns.GetTotalWidth() + 1;

			m_layoutData.SummaryRowCount = m_summaryRowCount;
			m_layoutData.SummaryHeight = m_layoutData.SummaryRowCount * m_layoutData.LineHeight;

			m_layoutData.ClientSize = this.ClientSize;

			ScrollbarLayoutInfo vsbInfo, hsbInfo;
			this.LayoutScrollBars(out vsbInfo, out hsbInfo);

			m_layoutData.Columns = new GridViewLayoutColumn[m_columns.Count];
			m_layoutData.FirstColumn = 0;
			m_layoutData.LastColumn = -1;
			m_layoutData.OffsetX = m_scrollX;
			Size displaySize  = m_layoutData.DisplaySize = this.DisplayRectangle.Size;

			int x = 0;
			for (int i = 0; i < m_columns.Count; i++)
			{
				GridViewLayoutColumn layoutColumn = new GridViewLayoutColumn();

				layoutColumn.ColumnIndex = i;
				layoutColumn.Column = m_columns[i];
				layoutColumn.X = x;
				layoutColumn.Width = m_columns[i].Width;
				m_layoutData.Columns[i] = layoutColumn;

				x += layoutColumn.Width;

				// FirstColumn ends up as the last column whose span contains m_scrollX. LastColumn
				// is the first column reaching the right edge of the view, or the final column
				// when none does.
				if (layoutColumn.X <= m_scrollX && layoutColumn.Right >= m_scrollX)
				{
					m_layoutData.FirstColumn = i;
				}

				if (m_layoutData.LastColumn == -1 && layoutColumn.Right >= m_scrollX + displaySize.Width)
				{
					m_layoutData.LastColumn = i;
				}
			}

			if (m_layoutData.LastColumn == -1)
			{
				m_layoutData.LastColumn = m_columns.Count - 1;
			}

			displaySize.Height -= m_layoutData.SummaryHeight;

			// One line is the header, hence the -2. For example, a display height of 201 with
			// LineHeight 20 fits 10 lines. With FirstRow 5, LastFullRow is 5 + 10 - 2 = 13, capped
			// at the last row. LastPartialRow adds one more line for a row that is only partly
			// visible.
			int lastRowFits = ((displaySize.Height - 1) / m_layoutData.LineHeight);

			m_layoutData.LastFullRow = m_layoutData.FirstRow + lastRowFits - 2;
			m_layoutData.LastFullRow =
				Math.Min(
					m_layoutData.LastFullRow,
					m_rowCount - 1);
			m_layoutData.LastPartialRow =
				Math.Min(
					m_layoutData.LastFullRow + 1,
					m_rowCount - 1);

			// A box covering 80% of the client area in each direction, centred.
			m_layoutData.MessageBox.Width = m_layoutData.ClientSize.Width * 80 / 100;
			m_layoutData.MessageBox.Height = m_layoutData.ClientSize.Height * 80 / 100;

			m_layoutData.MessageBox.X = (m_layoutData.ClientSize.Width - m_layoutData.MessageBox.Width) / 2;
			m_layoutData.MessageBox.Y = (m_layoutData.ClientSize.Height - m_layoutData.MessageBox.Height) / 2;

			// A one-line strip at the left, just above the summary rows.
			m_layoutData.CachingTextBox.Height = m_layoutData.LineHeight;
			m_layoutData.CachingTextBox.Y = m_layoutData.DisplaySize.Height - m_layoutData.SummaryHeight - m_layoutData.CachingTextBox.Height;
			m_layoutData.CachingTextBox.X = 0;
			m_layoutData.CachingTextBox.Width = 200;

			ApplyScrollBarLayout(m_vertScrollBar, vsbInfo);
			ApplyScrollBarLayout(m_horizScrollBar, hsbInfo);

			this.Invalidate();
		}

		/// <summary>
		/// The timer is created on first use, and only selection dragging outside the control uses
		/// it.
		/// </summary>
		private Timer VerticalScrollTimer
		{
			get
			{
				if (m_verticalScrollTimer == null)
				{
					m_verticalScrollTimer = new Timer();
					m_verticalScrollTimer.Tick += this.HandleVerticalScrollTimerTick;
				}
				return m_verticalScrollTimer;
			}
		}


		/// <summary>
		/// Up and Down reach here because OnPreviewKeyDown marks them as input keys. Ctrl+A is
		/// marked handled and does not reach base.OnKeyDown.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
				case Keys.Up:
				case Keys.Down:
					this.EditKeyboardSelection(e);
					break;
				case Keys.A:
					if (e.Control)
					{
						this.SelectAll();
						e.Handled = true;
						return;
					}
					break;
			}
			base.OnKeyDown(e);
		}

		protected override void OnPreviewKeyDown(PreviewKeyDownEventArgs e)
		{
			base.OnPreviewKeyDown(e);
			switch (e.KeyCode)
			{
				case Keys.Up:
				case Keys.Down:
					// Without IsInputKey, arrow keys would be taken for focus navigation and would
					// never raise KeyDown on this control.
					e.IsInputKey = true;
					break;
				case Keys.A:
					e.IsInputKey = e.Control;
					break;
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			// The mouse-down position is kept for the drag-distance test in OnMouseClick and for
			// the resize delta in OnMouseMove.
			this.Focus();
			m_mouseDownPos = e.Location;
			if (e.Button == MouseButtons.Left)
			{
				GridViewHitInfo info = this.GetHitInfo(e.Location);
				if (info.HeaderResize)
				{
					m_resizeColumnIndex = info.ColumnIndex;
					m_resizeColumnStartWidth = m_columns[m_resizeColumnIndex].Width;
					m_operation[Operation_ResizeColumn] = true;
				}
				int rowIndex = info.RowIndex;
				if (info.DataRow)
				{
					// ModifierKeys is compared for equality, so Ctrl+Shift falls through to the
					// plain single-row case. The Ctrl branch toggles one row and makes it the new
					// anchor.
					if (ModifierKeys == Keys.Control) // add/remove this rect
					{
						if (m_selection.Contains(rowIndex))
						{
							m_selection.Remove(rowIndex);
						}
						else
						{
							m_selection.Add(rowIndex);
						}
						m_selectionRange = new SelectionRange(rowIndex);
					}
					else if (ModifierKeys == Keys.Shift && m_selectionRange.IsSet) // range from pivot to this rect
					{
						SelectionRange pRemoved, pAdded;
						m_selectionRange.SetEnd(rowIndex, out pAdded, out pRemoved);
						pRemoved.RemoveFrom(m_selection);
						pAdded.AddTo(m_selection);
					}
					else // clear and select this rect
					{
						m_selection.Set(rowIndex);
						m_selectionRange = new SelectionRange(rowIndex);
					}
					this.Refresh();
					// NotifyChanging is raised on mouse down and again on each drag step.
					// NotifyChanged follows once, in OnMouseUp.
					m_operation[Operation_SelectRow] = true;
					m_selection.NotifyChanging();
				}
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if ((e.Button == MouseButtons.Left) && m_operation[Operation_ResizeColumn])
			{
				GridViewColumn column = m_columns[m_resizeColumnIndex];
				// The new width is the width at mouse down plus the horizontal drag distance, with
				// a minimum of 50 pixels.
				var calcWidth = Math.Max(m_resizeColumnStartWidth + e.X - m_mouseDownPos.X, 50);
				if (column.Width != calcWidth)
				{
					column.Width = calcWidth;
					UpdateLayoutData();
				}
				return;
			}
			if ((e.Button == MouseButtons.Left) && m_operation[Operation_SelectRow])
			{
				GridViewHitInfo hitInfo = GetHitInfo(e.Location);
				UpdateRowSelection(hitInfo);
				// Dragging above or below the control starts the auto-scroll timer, at a rate from
				// GetRowScrollRate. Returning inside the control stops it.
				if ((e.Y < 0) || (e.Y > base.Height))
				{
					int yOffset = (e.Y < 0) ? Math.Abs(e.Y) : e.Y - base.Height;
					VerticalScrollTimer.Interval = GetRowScrollRate(yOffset);
					VerticalScrollTimer.Enabled = true;
				}
				else if (m_verticalScrollTimer != null)
				{
					m_verticalScrollTimer.Enabled = false;
				}
				this.Refresh();
			}
			else
			{
				GridViewHitInfo info2 = this.GetHitInfo(e.Location);
				this.Cursor = (info2.HeaderResize) ? Cursors.SizeWE : Cursors.Default;
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if (e.Button == MouseButtons.Left)
			{
				// Both operation flags are cleared on any left release, but the selection change
				// is reported only when a row selection was in progress.
				bool notify = m_operation[Operation_SelectRow];
				m_operation[Operation_ResizeColumn] = false;
				m_operation[Operation_SelectRow] = false;
				if (notify)
				{
					m_selection.NotifyChanged();
				}
			}
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel(e);
			// The wheel is ignored with Alt or Shift held or a mouse button down. Ctrl switches it
			// to horizontal scrolling.
			if (e is HandledMouseEventArgs && ((HandledMouseEventArgs)e).Handled) return;
			if ((Control.ModifierKeys & (Keys.Alt | Keys.Shift)) != 0 || MouseButtons != MouseButtons.None) return;
			bool isVertical = (Control.ModifierKeys & Keys.Control) == 0;
			var scrollbar = isVertical ? (ScrollBar)m_vertScrollBar : m_horizScrollBar;
			if (!scrollbar.Visible || !scrollbar.Enabled)
				return;
			int mouseWheelScrollLines = SystemInformation.MouseWheelScrollLines;
			if (mouseWheelScrollLines == 0) return;
			if (isVertical)
			{
				// Deltas are summed until a whole 120-unit notch builds up, and the remainder is
				// kept for the next event. For example, two 60-unit events give 0 and then 1
				// notch. With 3 scroll lines per notch, that moves 3 rows up; negative deltas
				// scroll down.
				m_mouseWheelDeltaVertical += e.Delta;
				int lines = m_mouseWheelDeltaVertical / WHEEL_DELTA;
				m_mouseWheelDeltaVertical = m_mouseWheelDeltaVertical % WHEEL_DELTA;
				this.FirstDisplayedScrollingRowIndex -= lines * mouseWheelScrollLines;
				this.UpdateLayoutData();
			}
			else
				this.HorizontalScrollingOffset -= e.Delta;
		}


		private void EditKeyboardSelection(KeyEventArgs e)
		{
			if (this.RowCount == 0) return;
			int row = 0;
			if (m_selectionRange.IsSet)
			{
				// Up moves from the range start and Down from its end. With no range set, the
				// start is row 0, so Down selects row 1 and Up selects row 0 after clamping.
				row = (e.KeyCode == Keys.Up) ? m_selectionRange.Start : m_selectionRange.End;
			}
			row += (e.KeyCode == Keys.Up) ? -1 : 1;
			row = Math.Max(0, Math.Min(row, this.RowCount - 1));
			m_selectionRange = new SelectionRange(row);
			if (m_selection.Set(row))
			{
				m_selection.NotifyChanged();
				if (row < this.FirstDisplayedScrollingRowIndex)
				{
					this.FirstDisplayedScrollingRowIndex = row;
				}
				else if (row > m_layoutData.LastFullRow)
				{
					// Scrolls just enough to bring the row to the bottom. For example, FirstRow 5,
					// LastFullRow 13 and row 14 give a new FirstRow of 5 + 14 - 13 = 6.
					this.FirstDisplayedScrollingRowIndex = m_layoutData.FirstRow + row - m_layoutData.LastFullRow;
				}
				else
				{
					this.Refresh();
				}
			}
		}

		/// <summary>
		/// Called while dragging. With Ctrl, only the rows gained or lost by moving the range end
		/// are changed, keeping rows selected earlier. Otherwise the selection is replaced by the
		/// range from the anchor to the hovered row.
		/// </summary>
		private void UpdateRowSelection(GridViewHitInfo hitInfo)
		{
			if (hitInfo.DataRow)
			{
				if (ModifierKeys == Keys.Control)
				{
					SelectionRange oldrows, newrows;
					m_selectionRange.SetEnd(hitInfo.RowIndex, out newrows, out oldrows);
					oldrows.RemoveFrom(m_selection);
					newrows.AddTo(m_selection);
				}
				else
				{
					m_selectionRange.End = hitInfo.RowIndex;
					m_selection.Clear();
					m_selectionRange.AddTo(m_selection);
				}
				m_selection.NotifyChanging();
			}
		}

		/// <summary>
		/// Each tick scrolls one row toward the pointer and extends the selection to the row now
		/// under it. The timer stops when no selection drag is active, the pointer is back in
		/// range, or the bar cannot move further.
		/// </summary>
		private void HandleVerticalScrollTimerTick(object sender, EventArgs e)
		{
			if (!m_operation[Operation_SelectRow])
			{
				m_verticalScrollTimer.Enabled = false;
				return;
			}
			Point pt = base.PointToClient(Control.MousePosition);
			int y = pt.Y;
			if ((y < 0) && (m_vertScrollBar.Value > 0))
			{
				this.FirstDisplayedScrollingRowIndex -=1;
				this.UpdateLayoutData();
				UpdateRowSelection(GetHitInfo(pt));
			}
			else if ((y > base.Height) && (m_vertScrollBar.Value < (m_vertScrollBar.Maximum - m_vertScrollBar.LargeChange)))
			{
				this.FirstDisplayedScrollingRowIndex +=1;
				this.UpdateLayoutData();
				UpdateRowSelection(GetHitInfo(pt));
			}
			else
			{
				m_verticalScrollTimer.Enabled = false;
			}
		}

		/// <summary>
		/// Returns a timer interval in milliseconds that shrinks as the pointer moves farther
		/// outside the control, so scrolling speeds up. For example, 60 pixels away gives 600 / 60
		/// = 10 ms. The minimum is 1 ms.
		/// </summary>
		private static int GetRowScrollRate(int yOffset)
		{
			if (yOffset <= 10)
			{
				return 90;
			}
			if (yOffset <= 15)
			{
				return 57;
			}
			if (yOffset <= 25)
			{
				return 30;
			}
			if (yOffset <= 35)
			{
				return 18;
			}
			return Math.Max(1, 600 / yOffset);
		}

		#region Range struct
		/// <summary>
		/// Start is the anchor row and End the row that moves. Either may be the larger, and -1 in
		/// either marks the range as unset.
		/// </summary>
		private struct SelectionRange
		{
			public SelectionRange(int row)
				: this()
			{
				this.Start = row;
				this.End = row;
			}

			public SelectionRange(int start, int end)
				: this()
			{
				this.Start = start;
				this.End = end;
			}

			public int Start { get; set; }
			public int End { get; set; }

			/// <summary>
			/// Compares the ordered range before and after moving End, and returns the rows that
			/// left it and the rows that joined it. For example, Start 5, End 8 and SetEnd(3) go
			/// from 5..8 to 3..5: added 3..4, removed 6..8. An unchanged side is returned as the
			/// unset range (-1).
			/// </summary>
			public void SetEnd(int end, out SelectionRange added, out SelectionRange removed)
			{
				SelectionRange before = (this.Start <= this.End) ? new SelectionRange(this.Start, this.End) : new SelectionRange(this.End, this.Start);
				this.End = end;
				SelectionRange after = (this.Start <= this.End) ? new SelectionRange(this.Start, this.End) : new SelectionRange(this.End, this.Start);

				removed = new SelectionRange(-1);
				added = new SelectionRange(-1);

				// start moved relative to end --> addition up or down
				if (before.Start < after.Start)
				{
					// start moved down --> deselection
					removed = new SelectionRange(before.Start, after.Start - 1);
				}
				else if (before.Start > after.Start)
				{
					// start moved up -- addition
					added = new SelectionRange(after.Start, before.Start - 1);
				}
				// end moved relative to start -->
				if (before.End < after.End)
				{
					// end moved down -- addition
					added = new SelectionRange(before.End + 1, after.End);
				}
				if (before.End > after.End)
				{
					// end moved up --> deselection
					removed = new SelectionRange(after.End + 1, before.End);
				}
			}

			/// <summary>
			/// The bounds are put in order before the call, and an unset range removes nothing and
			/// returns false.
			/// </summary>
			public bool RemoveFrom(IGridViewSelection selection)
			{
				if (this.IsSet)
				{
					int ss = (Start < End) ? Start : End;
					int es = (Start < End) ? End : Start;
					return selection.RemoveRange(ss, es);
				}
				return false;
			}

			public bool AddTo(IGridViewSelection selection)
			{
				if (this.IsSet)
				{
					int ss = (Start < End) ? Start : End;
					int es = (Start < End) ? End : Start;
					return selection.AddRange(ss, es);
				}
				return false;
			}

			public bool IsSet
			{
				get { return Start != -1 && End != -1; }
			}
		}
		#endregion

		#region ScrollbarLayouInfo struct
		/// <summary>
		/// Holds scroll bar values worked out by LayoutScrollBars until ApplyScrollBarLayout writes
		/// them to a real scroll bar.
		/// </summary>
		private struct ScrollbarLayoutInfo
		{
			public bool Visible;
			public bool Enabled;
			public Rectangle Bounds;
			public int Maximum;
			public int LargeChange;
			public int Value;
		}
		#endregion

		/// <summary>
		/// Row counts are cached from the model and refreshed only by the Model setter and the
		/// model's change events.
		/// </summary>
		int m_rowCount;
		int m_summaryRowCount;

		int m_scrollX;

		IGridViewModel m_model;
		GridViewColumnCollection m_columns;

		GridViewLayoutData m_layoutData = new GridViewLayoutData();
		GridViewRenderer m_renderer = new GridViewRenderer();
		GridViewPageCache m_pageCache;
		/// <summary>
		/// Starts unset, so the first Shift click acts as a plain click.
		/// </summary>
		SelectionRange m_selectionRange = new SelectionRange(-1, -1);
		IGridViewSelection m_selection;

		private HScrollBar m_horizScrollBar = new HScrollBar();
		private VScrollBar m_vertScrollBar = new VScrollBar();

		private ScrollBarStyles m_hStyle;
		private ScrollBarStyles m_vStyle;
		private Point m_mouseDownPos = Point.Empty;

		#region Mouse states
		/// <summary>
		/// Indexed with Operation_ResizeColumn and Operation_SelectRow. The int indexer treats each
		/// as a bit mask, so the two must stay distinct single bits.
		/// </summary>
		private BitVector32 m_operation;
		private int m_resizeColumnIndex = -1;
		private int m_resizeColumnStartWidth;
		private Timer m_verticalScrollTimer;
		private int m_mouseWheelDeltaVertical = 0;

		#region Mouse Wheel

		/// <summary>
		/// Wheel delta for one notch, as reported by Windows.
		/// </summary>
		const int WHEEL_DELTA = 120;
		#endregion

		private const int Operation_ResizeColumn = 1;
		private const int Operation_SelectRow = 2;
		#endregion

		#region Events
		/// <summary>
		/// Occurs when mouse button is clicked.
		/// </summary>
		public event EventHandler<GridViewMouseEventArgs> ColumnHeaderMouseClick;

		/// <summary>
		/// Occurs when mouse button is clicked.
		/// </summary>
		public event EventHandler<GridViewMouseEventArgs> CellClick;

		/// <summary>
		/// Occurs when mouse button is double clicked.
		/// </summary>
		public event EventHandler<GridViewMouseEventArgs> CellDoubleClick;
		#endregion
	}
}
