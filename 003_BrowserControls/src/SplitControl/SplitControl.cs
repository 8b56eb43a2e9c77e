/*
 * Lays out a grid of SubPanel controls inside a docked content panel, tracks one selected panel,
 * and lets the user drag the gaps between rows and columns to resize them. Setting Dimension
 * rebuilds the panel array through initializeSubPanels, which reuses old panels by index or
 * creates new ones through createSubPanel, raising PanelAdded and PanelRemoved, and then raises
 * DimensionChanged. Row heights and column widths live in m_rowSizes and m_columnSizes.
 * updateSubPanelSizes rescales them to ContentArea and positions every panel; it runs on each
 * appearance change and on each resize of the content panel. The mouse handlers find the divider
 * under the pointer, then shift size between neighbouring rows or columns while the button is
 * held.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BrowserControls.SplitControl {
	[ToolboxBitmap(typeof(SplitContainer))]
	[Description("Split Control (A resizable grid of selectable sub panels).")]
	[DefaultProperty("Dimension")]
	[DefaultEvent("SelectedPanelChanged")]
	public partial class SplitControl : UserControl {
		#region Construction and destruction

		// *********************************************************
		// class SelectedPanelChangedEventArgs
		// *********************************************************
		public class SelectedPanelChangedEventArgs : EventArgs {
			#region Construction and destruction

			// *********************************************************
			// constructor
			// *********************************************************
			public SelectedPanelChangedEventArgs(SubPanel oldSelection, SubPanel newSelection) {
				// Both references are stored as given and are exposed read-only by the properties
				// below.
				m_oldSelection = oldSelection;
				m_newSelection = newSelection;
			}
			#endregion  Construction and destruction

			#region Properties

			// *********************************************************
			// Property OldSelection
			// *********************************************************
			public SubPanel OldSelection {
				get { return m_oldSelection; }
			}
			// *********************************************************
			// Property NewSelection
			// *********************************************************
			public SubPanel NewSelection {
				get { return m_newSelection; }
			}
			#endregion  Properties

			#region Private fields
			private SubPanel m_oldSelection;
			private SubPanel m_newSelection;
			#endregion Private fields
		}


		// *********************************************************
		// constructor
		// *********************************************************
		public SplitControl() {
			// this reduces flicker on panel resize
			DoubleBuffered = true;
			// InitializeComponent must run before Dimension is set, because the Dimension setter
			// adds panels to m_contentPanel and reads its ClientSize; the 1x1 grid leaves one
			// panel in m_subPanels once construction ends.
			InitializeComponent();
			Dimension = new Size(1, 1);
			m_contentPanel.Text = "SplitControl.m_contentPanel";
		}
		#endregion Construction and destruction

		#region Properties

		// *********************************************************
		// Property BorderSize
		// *********************************************************
		[Category("Appearance"), DefaultValue(4)]
		public int BorderSize {
			get { return m_borderSize; }
			set {
				// The layout is redone at once; the size arrays it reads already exist, because
				// the constructor sets Dimension.
				m_borderSize = value;
				updateSubPanelSizes();
			}
		}
		// *********************************************************
		// Property DividerSize
		// *********************************************************
		[Category("Appearance"), DefaultValue(3)]
		public int DividerSize {
			get { return m_dividerSize; }
			set {
				m_dividerSize = value;
				updateSubPanelSizes();
			}
		}
		// *********************************************************
		// Property HideSelectionBorderForSinglePanel
		// *********************************************************
		[Category("Appearance"), DefaultValue(false), Description("Hide the selection border if there is just one panel (PanelCount=1).")]
		public bool HideSelectionBorderForSinglePanel {
			get { return m_hideSelectionBorderForSinglePanel; }
			set {
				m_hideSelectionBorderForSinglePanel = value;
				updateSubPanelSizes();
			}
		}
		// *********************************************************
		// Property MinimumPanelSize
		// *********************************************************
		[Category("Behavior"), DefaultValue(20), Description("The minimum size for a panel (on resizing by mouse).")]
		public int MinimumPanelSize {
			get { return m_minSubPanelSize; }
			// Only setRowSize and setColumnSize read this value, so changing it does not resize
			// existing panels.
			set { m_minSubPanelSize = value; }
		}
		// *********************************************************
		// Property CanResizePanels
		// *********************************************************
		[Category("Behavior"), DefaultValue(true), Description("Enables/Disables the resizing of the rows or columns by mouse.")]
		public bool CanResizePanels {
			get { return m_canResize; }
			// Each mouse handler checks this flag first and does nothing when it is false.
			set { m_canResize = value; }
		}
		// *********************************************************
		// Property Dimension
		// *********************************************************
		/// <summary>
		/// The count of columns and rows.
		/// </summary>
		[Category("Appearance"), Description("The count of columns and rows.")]
		public Size Dimension {
			get { return m_dimension; }
			set {
				// No check is made on the new value. DimensionChanged is raised only after the
				// rebuild, so handlers already see the new Panels.
				m_dimension = value;
				initializeSubPanels();
				OnDimensionChanged();
			}
		}
		// *********************************************************
		// Property PanelCount
		// *********************************************************
		public int PanelCount {
			// For example, a Dimension of 3x2 gives 6 panels.
			get { return m_dimension.Width * m_dimension.Height; }
		}
		// *********************************************************
		// Property Panels
		// *********************************************************
		[Browsable(false)]
		public ISubViewContainer[] Panels {
			get {
				// The internal array is returned through array covariance, not as a copy. Each
				// Dimension change replaces it with a new array, so a reference kept by a caller
				// then points at the old one.
				SubPanel[] result = m_subPanels;
				return result;
			}
		}
		// *********************************************************
		// Property SelectedPanel
		// *********************************************************
		[Browsable(false)]
		public ISubViewContainer SelectedPanel {
			get {
				// m_selectedSubPanel is a row-major index into m_subPanels.
				if (m_subPanels == null) return null;
				else return m_subPanels[m_selectedSubPanel];
			}
		}
		// *********************************************************
		// Property ContentArea
		// *********************************************************
		protected Size ContentArea {
			get {
				// Traced for a 200x150 client area with BorderSize 4, DividerSize 3 and a 2x2
				// grid: the height is 150-8-3=139 and the width is 200-4-4-3=189. With the border
				// hidden for a single panel, the result is 196x150.
				int height = ContentPanel.ClientSize.Height;
				int width = ContentPanel.ClientSize.Width - m_borderSize;

				if (!(m_hideSelectionBorderForSinglePanel && (PanelCount == 1))) {
					height -= 2 * m_borderSize;
					height -= m_dividerSize * (m_dimension.Height - 1);

					width -= m_borderSize;
					width -= m_dividerSize * (m_dimension.Width - 1);
				}

				return new Size(width, height);
			}
		}
		// *********************************************************
		// Property ContentPanel
		// *********************************************************
		protected Panel ContentPanel {
			get { return m_contentPanel; }
		}
		// *********************************************************
		// Property ReuseExistingPanels
		// *********************************************************
		/// <summary>
		/// Reuse existing panels. If set to false every panel is recreated if the Dimension changes.
		/// </summary>
		[Category("Behavior"), DefaultValue(true), Description("Reuse existing panels. If set to false every panel is recreated if the Dimension changes.")]
		public bool ReuseExistingPanels {
			get { return m_reuseExistingPanels; }
			// initializeSubPanels reads this value on each rebuild; it has no effect on the first
			// build, when no old panels exist.
			set { m_reuseExistingPanels = value; }
		}
		// *********************************************************
		// Property RetainSelectedPanel
		// *********************************************************
		/// <summary>
		/// Try to retain the selected panel on a dimension change. If set to true the currently selected panel will be the only one existing after changing the dimension to 1x1. Otherwise the former top left panel will be retained.
		/// Only useful in combination with ReuseExistingPanels=true.
		/// </summary>
		[Category("Behavior"), DefaultValue(true), Description("Try to retain the selected panel on a dimension change. If set to true the currently selected panel will be the only one existing after changing the dimension to 1x1. Otherwise the former top left panel will be retained. Only useful in combination with ReuseExistingPanels=true.")]
		public bool RetainSelectedPanel {
			get { return m_retainSelectedPanel; }
			set { m_retainSelectedPanel = value; }
		}
		#endregion  Properties

		#region Methods

		// *********************************************************
		// Event SelectedPanelChangedEventHandler
		// *********************************************************
		public delegate void SelectedPanelChangedEventHandler(SplitControl sender, SelectedPanelChangedEventArgs args);
		/// <summary>
		/// This event is raised only from onSubPanelSelected, after the old panel has been
		/// deselected.
		/// </summary>
		public event SelectedPanelChangedEventHandler SelectedPanelChanged;
		// *********************************************************
		// Event PanelEventHandler
		// *********************************************************
		public delegate void PanelEventHandler(SplitControl sender, SubPanel panel);
		/// <summary>
		/// PanelAdded is raised for each newly created panel before its selection events are
		/// hooked. PanelRemoved is raised just before disposeSubPanel, both for panels dropped in a
		/// rebuild and for all panels on dispose.
		/// </summary>
		public event PanelEventHandler PanelAdded;
		public event PanelEventHandler PanelRemoved;
		// *********************************************************
		// Event DimensionChangedEventHandler
		// *********************************************************
		public delegate void DimensionChangedEventHandler(SplitControl sender);
		public event DimensionChangedEventHandler DimensionChanged;
		// *********************************************************
		// Function OnSelectedPanelChanged
		// *********************************************************
		/// <summary>
		/// This event is called AFTER the selection was changed. oldSelection/newSelection must not be null in this case. Instead this event is NOT called when e.g. the selection was deleted.
		/// </summary>
		/// <param name="oldSelection">Old Selection. Never null here.</param>
		/// <param name="newSelection">New Selection. Never null here.</param>
		protected virtual void OnSelectedPanelChanged(SubPanel oldSelection, SubPanel newSelection) {
			if (SelectedPanelChanged != null) SelectedPanelChanged(this, new SelectedPanelChangedEventArgs(oldSelection, newSelection));
		}
		// *********************************************************
		// Function OnDimensionChanged
		// *********************************************************
		protected virtual void OnDimensionChanged() {
			if (DimensionChanged != null) DimensionChanged(this);
		}
		// *********************************************************
		// Function OnPanelAdded
		// *********************************************************
		protected virtual void OnPanelAdded(SubPanel panel) {
			if (PanelAdded != null) PanelAdded(this, panel);
		}
		// *********************************************************
		// Function OnPanelRemoved
		// *********************************************************
		protected virtual void OnPanelRemoved(SubPanel panel) {
			if (PanelRemoved != null) PanelRemoved(this, panel);
		}
		// *********************************************************
		// Function disposeSubPanels
		// *********************************************************
		protected void disposeSubPanels() {
			// prevent exceptions while disposing the subpanels
			// problems with resizing
			Controls.Clear();

			// The events are unhooked before PanelRemoved and disposeSubPanel so that a panel
			// being torn down cannot call back into the selection logic. m_subPanels is then set
			// to null, which makes SelectedPanel return null.
			if (m_subPanels != null) {
				foreach (SubPanel panel in m_subPanels) {
					panel.SubPanelSelectedEvent -= onSubPanelSelected;
					panel.SubPanelDeselectedEvent -= onSubPanelDeselected;
					OnPanelRemoved(panel);
					disposeSubPanel(panel);
				}
				m_subPanels = null;
			}
		}
		// *********************************************************
		// Function initializeRowAndColumnSizes
		// *********************************************************
		protected void initializeRowAndColumnSizes() {
			// Each row and column gets an equal share, and integer division drops the rest; for
			// example, a width of 189 over 2 columns gives 94 each, and 1 pixel is left
			// unassigned. The arrays must already be sized for the current Dimension.
			Size area = ContentArea;
			int rowHeight = area.Height / m_dimension.Height;
			int colWidth = area.Width / m_dimension.Width;

			for (int i = 0; i < m_dimension.Height; i++)
				m_rowSizes[i] = rowHeight;
			for (int i = 0; i < m_dimension.Width; i++)
				m_columnSizes[i] = colWidth;
		}
		// *********************************************************
		// Function initializeSubPanels
		// *********************************************************
		protected void initializeSubPanels() {
			// Rebuilds the grid by first choosing a valid selection and clearing the content
			// panel, then resetting sizes to equal shares, then filling each slot by reuse or
			// creation, then retiring the unused old panels, and finally selecting and laying out.
			SuspendLayout();
			int oldSelectedPanelIndex = m_selectedSubPanel;
			SubPanel[] oldSubPanels = m_subPanels;
			bool reuseExistPanels = m_reuseExistingPanels && (oldSubPanels != null);
			bool retainSelectedPanel = false;

			// When the old selected index would fall outside the new grid, the old first panel is
			// selected; the lookup of m_selectedSubPanel at the end of this method indexes the
			// new, possibly smaller array.
			if ((m_subPanels!=null)&&(!retainSelectedPanel)&&(m_selectedSubPanel >= PanelCount))
				m_subPanels[0].Selected = true;

			ContentPanel.SuspendLayout();
			ContentPanel.Controls.Clear();
			// New arrays are created, so row and column sizes set by dragging are lost on every
			// Dimension change.
			m_subPanels = new SubPanel[PanelCount];

			// initialize row and column sizes
			m_columnSizes = new int[m_dimension.Width];
			m_rowSizes = new int[m_dimension.Height];
			initializeRowAndColumnSizes();

			// create new panels
			if (retainSelectedPanel) {
				SubPanel selectedSubPanel = oldSubPanels[oldSelectedPanelIndex];
				oldSubPanels[oldSelectedPanelIndex] = null;

				selectedSubPanel.Row = 0;
				selectedSubPanel.Column = 0;
				ContentPanel.Controls.Add(selectedSubPanel);
				m_subPanels[0] = selectedSubPanel;
			}
			else {
				for (int iy = 0; iy < m_dimension.Height; iy++) {
					for (int ix = 0; ix < m_dimension.Width; ix++) {
						// The index is row-major: in a grid with 3 columns, row 1 and column 2
						// give index 5.
						int index = iy * m_dimension.Width + ix;
						SubPanel panel = null;
						// check if there is a re-usable panel
						if (reuseExistPanels && (index < oldSubPanels.Length)) {
							panel = oldSubPanels[index];
							panel.UseFocusTracking = false;
							oldSubPanels[index] = null;
						}
						// create dummy if not found
						if (panel == null) {
							// The panel is created with its index. Because reuse keeps the same
							// index, the Id that onSubPanelSelected uses to index m_subPanels
							// stays equal to the panel's slot.
							panel = createSubPanel(index);
							panel.Text = "SplitControl.m_subPanels[x]";
							OnPanelAdded(panel);
							panel.SubPanelSelectedEvent += onSubPanelSelected;
							panel.SubPanelDeselectedEvent += onSubPanelDeselected;
						}

						panel.Row = iy;
						panel.Column = ix;
						ContentPanel.Controls.Add(panel);
						m_subPanels[index] = panel;
						panel.UseFocusTracking = true;
					}
				}
			}

			// destroy old panels
			if (oldSubPanels != null) {
				// Only old panels that were not reused remain here: those past the new count, or
				// all of them when reuse is off.
				for (int i = 0; i < oldSubPanels.Length; i++) {
					SubPanel panel = oldSubPanels[i];
					if (panel != null) {
						panel.SubPanelSelectedEvent -= onSubPanelSelected;
						panel.SubPanelDeselectedEvent -= onSubPanelDeselected;
						OnPanelRemoved(panel);
						disposeSubPanel(panel);
					}
				}
			}

			// The selection flag is set on whichever panel now occupies the selected index, and
			// then every panel is sized and placed.
			m_subPanels[m_selectedSubPanel].Selected = true;
			updateSubPanelSizes();

			ContentPanel.ResumeLayout();
			ResumeLayout();
		}
		// *********************************************************
		// Function createSubPanel
		// *********************************************************
		protected virtual SubPanel createSubPanel(int subPanelId) {
			// Overrides may return a SubPanel subclass; the id passed in is the panel's index in
			// m_subPanels.
			return new SubPanel(subPanelId);
		}
		// *********************************************************
		// Function disposeSubPanel
		// *********************************************************
		protected virtual void disposeSubPanel(SubPanel subPanel) {
			// instances may overwrite this method to dispose their panel
		}
		// *********************************************************
		// Function setRowSize
		// *********************************************************
		protected void setRowSize(int row, int size) {
			// The new size is clamped to the content height and the minimum. The difference is
			// then taken from the row below, or from the row above for the last row, so the sum of
			// the two rows stays the same. For example, with rows 100 and 100, a minimum of 20 and
			// a request of 190, the size is capped at 180 and the rows become 180 and 20. A grid
			// with a single row returns unchanged.
			int height = ContentArea.Height;

			if (row >= m_dimension.Height) return;
			if (size > height) size = height;
			if (size < m_minSubPanelSize) size = m_minSubPanelSize;

			int row2 = row + 1;
			if (row2 >= m_dimension.Height) row2 = row - 1;
			if (row2 < 0) return;

			int oldRowSize = m_rowSizes[row];
			int oldRowSize2 = m_rowSizes[row2];

			// if size > oldRowSize+oldRowSize2 - m_minSubPanelSize ...
			if (size > oldRowSize + oldRowSize2 - m_minSubPanelSize)
				size = oldRowSize + oldRowSize2 - m_minSubPanelSize;

			m_rowSizes[row] = size;
			m_rowSizes[row2] = oldRowSize + oldRowSize2 - size;
		}
		// *********************************************************
		// Function setColumnSize
		// *********************************************************
		protected void setColumnSize(int column, int size) {
			// This mirrors setRowSize for columns: it clamps the size, then shifts the difference
			// to the right-hand neighbour, or to the left-hand one for the last column.
			int width = ContentArea.Width;

			if (column >= m_dimension.Width) return;
			if (size > width) size = width;
			if (size < m_minSubPanelSize) size = m_minSubPanelSize;

			int column2 = column + 1;
			if (column2 >= m_dimension.Width) column2 = column - 1;
			if (column2 < 0) return;

			int oldColSize = m_columnSizes[column];
			int oldColSize2 = m_columnSizes[column2];

			// if size > oldColSize+oldColSize2 - m_minSubPanelSize ...
			if (size > oldColSize + oldColSize2 - m_minSubPanelSize)
				size = oldColSize + oldColSize2 - m_minSubPanelSize;

			m_columnSizes[column] = size;
			m_columnSizes[column2] = oldColSize + oldColSize2 - size;
		}
		// *********************************************************
		// Function updateSubPanelSizes
		// *********************************************************
		protected void updateSubPanelSizes() {
			// Stored sizes are scaled in proportion to the current ContentArea and written back,
			// so the ratios survive repeated resizes. For example, rows of 60 and 40 in a height
			// of 150 become 90 and 60. If the area or either sum is not positive, nothing is
			// changed and the panels keep their bounds.
			if (PanelCount < 1) return;

			int rowSum = 0, columnSum = 0;
			int remainingHeight;

			ContentPanel.SuspendLayout();

			for (int i = 0; i < m_dimension.Height; i++)
				rowSum += m_rowSizes[i];

			for (int i2 = 0; i2 < m_dimension.Width; i2++)
				columnSum += m_columnSizes[i2];

			// these are the boundaries of the content area
			Size area = ContentArea;

			// scale the old percentages if there are valid sizes
			if ((area.Height > 0) && (area.Width > 0) && (columnSum > 0) && (rowSum > 0))
			{
				// scale rows and columns to the new size
				for (int i = 0; i < m_dimension.Height; i++)
					m_rowSizes[i] = (area.Height * m_rowSizes[i]) / rowSum;

				for (int i = 0; i < m_dimension.Width; i++)
					m_columnSizes[i] = (area.Width * m_columnSizes[i]) / columnSum;

				// The top offset is the border, unless the border is hidden for a single panel.
				// The left offset always starts at m_borderSize.
				remainingHeight = ((m_hideSelectionBorderForSinglePanel && (PanelCount == 1)) ? 0 : m_borderSize);
				for (int iy = 0; iy < m_dimension.Height; iy++) {
					int iteratedX = m_borderSize;
					for (int ix = 0; ix < m_dimension.Width; ix++) {
						// The panel is looked up in row-major order, matching the order used to
						// build m_subPanels.
						Control panel = m_subPanels[iy * m_dimension.Width + ix];
						panel.Size = new Size(m_columnSizes[ix], m_rowSizes[iy]);
						panel.Location = new Point(iteratedX, remainingHeight);
						iteratedX += m_columnSizes[ix] + m_dividerSize;
					}
					remainingHeight += m_rowSizes[iy] + m_dividerSize;
				}

				// Only the first panel's flag is set: false in a 1x1 grid, true otherwise.
				m_subPanels[0].SelectionBorderVisible = !(PanelCount == 1);
			}
			ContentPanel.ResumeLayout();
		}
		// *********************************************************
		// Function onSubPanelSelected
		// *********************************************************
		protected virtual void onSubPanelSelected(SubPanel sender) {
			// Selecting the panel that is already selected does nothing. Otherwise the old panel
			// is deselected, the sender's Id becomes the new index, and SelectedPanelChanged is
			// raised.
			if (m_subPanels[m_selectedSubPanel] != sender) {
				SubPanel oldSelected = m_subPanels[m_selectedSubPanel];
				oldSelected.Selected = false;

				m_selectedSubPanel = sender.Id;

				OnSelectedPanelChanged(oldSelected, m_subPanels[m_selectedSubPanel]);
			}
		}
		// *********************************************************
		// Function onSubPanelDeselected
		// *********************************************************
		protected virtual void onSubPanelDeselected(SubPanel sender) {
		}
		// *********************************************************
		// Event m_contentPanel_Resize
		// *********************************************************
		// Resize SubPanels if the content panel is resized.
		private void m_contentPanel_Resize(object sender, EventArgs e) {
			updateSubPanelSizes();
		}
		// *********************************************************
		// Event m_contentPanel_MouseDown
		// *********************************************************
		private void m_contentPanel_MouseDown(object sender, MouseEventArgs e) {
			// A drag starts only on a left press when no drag is pending and a hover has set
			// m_dragRow or m_dragColumn; the press point is stored as the drag origin. Point.Empty
			// marks the state of no press.
			if (!m_canResize) return;

			if (m_mouseDownPoint.IsEmpty && (e.Button == MouseButtons.Left)) {
				// start resize operation if possible
				if ((m_dragRow < 0) && (m_dragColumn < 0)) return;
				m_mouseDownPoint = e.Location;
			}
		}
		// *********************************************************
		// Event m_contentPanel_MouseUp
		// *********************************************************
		private void m_contentPanel_MouseUp(object sender, MouseEventArgs e) {
			if (!m_canResize) return;

			// This ends any drag and resets the cursor; the drag indices are left for the next
			// MouseMove to recompute.
			m_mouseDownPoint = Point.Empty;
			m_dragInProgress = false;
			this.Cursor = Cursors.Default;
		}
		// *********************************************************
		// Event m_contentPanel_MouseMove
		// *********************************************************
		private void m_contentPanel_MouseMove(object sender, MouseEventArgs e) {
			if (!m_canResize) return;

			// With no button held, the handler only looks for a divider under the pointer.
			// m_dragRow ends at the last row whose top is above the pointer. If the pointer is
			// still inside that row, the pointer is not on a divider. For example, with border 4,
			// row height 90 and divider 3, row 0 spans 4 to 94, so a Y of 95 gives m_dragRow 0
			// and, since 95 is not below 94, a row divider.
			if (m_mouseDownPoint.IsEmpty) {
				// see if there is anything to resize
				if ((e.Y < m_subPanels[PanelCount - 1].Bounds.Bottom) && (e.X < m_subPanels[m_dimension.Width - 1].Bounds.Right)) {
					// find rows and columns
					m_dragRow = -1;
					m_dragColumn = -1;

					while ((m_dragRow < m_dimension.Height - 1) && (e.Y > m_subPanels[(m_dragRow + 1) * m_dimension.Width].Bounds.Top)) m_dragRow++;
					while ((m_dragColumn < m_dimension.Width - 1) && (e.X > m_subPanels[m_dragColumn + 1].Bounds.Left)) m_dragColumn++;

					// mouse might be between columns/rows
					bool isAtRow = m_dragRow >= 0;
					bool isAtColumn = m_dragColumn >= 0;

					if (isAtRow && (e.Y < m_subPanels[m_dragRow * m_dimension.Width].Bounds.Bottom))
						isAtRow = false;

					if (isAtColumn && (e.X < m_subPanels[m_dragColumn].Bounds.Right))
						isAtColumn = false;

					// On a crossing of a row divider and a column divider, both indices are kept,
					// so the drag resizes a row and a column together.
					if (isAtColumn && isAtRow) {
						this.Cursor = Cursors.SizeNWSE;
						return;
					}
					else if (isAtColumn) {
						this.Cursor = Cursors.VSplit;
						m_dragRow = -1;
						return;
					}
					else if (isAtRow) {
						this.Cursor = Cursors.HSplit;
						m_dragColumn = -1;
						return;
					}
					else {
						return;
					}
				}

				// The pointer is below the last row or right of the last column, so any earlier
				// divider is dropped.
				if ((m_dragColumn >= 0) || (m_dragRow >= 0)) {
					m_dragRow = -1;
					m_dragColumn = -1;
					this.Cursor = Cursors.Default;
				}
			}
			else {
				// Deltas are taken from the last applied point. Nothing changes until the pointer
				// moves more than MINDRAGDISTANCE, but once a drag is in progress every move
				// applies. For example, from Y 95 a move to 98 does nothing, a move to 101 adds 6,
				// and a following move to 102 adds 1.
				int deltaX = e.X - m_mouseDownPoint.X;
				int deltaY = e.Y - m_mouseDownPoint.Y;
				bool sizeChanged = false;

				// check drag distances
				if (m_dragInProgress || (Math.Abs(deltaY) > MINDRAGDISTANCE)) {
					if (m_dragRow >= 0) {
						setRowSize(m_dragRow, m_rowSizes[m_dragRow] + deltaY);
						sizeChanged = true;
					}
				}

				if (m_dragInProgress || (Math.Abs(deltaX) > MINDRAGDISTANCE)) {
					if (m_dragColumn >= 0) {
						setColumnSize(m_dragColumn, m_columnSizes[m_dragColumn] + deltaX);
						sizeChanged = true;
					}
				}

				if (sizeChanged) {
					m_dragInProgress = true;
					updateSubPanelSizes();
					// Moving the origin to the current point makes the next delta incremental
					// rather than measured from the first press.
					m_mouseDownPoint = e.Location;
				}
			}
		}
		// *********************************************************
		// Event m_contentPanel_MouseLeave
		// *********************************************************
		private void m_contentPanel_MouseLeave(object sender, EventArgs e) {
			if (!m_canResize) return;

			// Leaving the content panel cancels a drag in the same way as releasing the button.
			m_mouseDownPoint = Point.Empty;
			m_dragInProgress = false;
			this.Cursor = Cursors.Default;
		}
		#endregion  Methods

		#region Private fields
		/// <summary>
		/// These defaults match the DefaultValue attributes on BorderSize, DividerSize,
		/// MinimumPanelSize and CanResizePanels.
		/// </summary>
		private int m_borderSize = 4;
		private int m_dividerSize = 3;
		private bool m_hideSelectionBorderForSinglePanel;
		private int m_minSubPanelSize = 20;
		private bool m_canResize = true;
		private Size m_dimension;
		private SubPanel[] m_subPanels;
		/// <summary>
		/// This is the row-major index of the selected panel in m_subPanels, starting at 0.
		/// </summary>
		private int m_selectedSubPanel;
		/// <summary>
		/// Pixel sizes, one per column and one per row, are reallocated on each Dimension change.
		/// </summary>
		private int[] m_columnSizes;
		private int[] m_rowSizes;
		// resize panels
		private Point m_mouseDownPoint;
		/// <summary>
		/// This becomes true after the first change beyond the threshold, and the threshold is then
		/// skipped until the button is released or the pointer leaves.
		/// </summary>
		private bool m_dragInProgress;
		/// <summary>
		/// These hold the index of the column or row left of or above the divider under the
		/// pointer, and -1 when there is none.
		/// </summary>
		private int m_dragColumn;
		private int m_dragRow;
		/// <summary>
		/// This is the distance in pixels the pointer must move before the first resize of a drag
		/// is applied.
		/// </summary>
		private const int MINDRAGDISTANCE = 5;
		private bool m_reuseExistingPanels = true;
		private bool m_retainSelectedPanel = true;
		#endregion Private fields
	}
}
