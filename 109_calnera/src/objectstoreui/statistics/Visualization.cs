using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace calnera.objectstoreui.statistics
{
	/// <summary>
	/// A scatter plot visualization that can be used to get quick insights about the distribution of (probably multiple) data. It consists of three parts: A big scatter plot on the lower left, an X-axis histogram on the upper right and a Y-axis histogram on the lower right. Each axis of the scatter plot can have a different range. Both axes of the scatter plot are coupled to the asssociated histogram.
	/// It uses the native Microsoft chart control.
	/// </summary>
	public class Visualization : UserControl
	{
		private const int MarkerWidth = 6;

		#region Fields

		private Dictionary<int, DataItem[]> m_allItems;
		private Dictionary<int, DataGroup[]> m_allGroups;
		private Dictionary<int, DataItem[]> m_selectedItems;
		private Dictionary<int, DataGroup[]> m_selectedGroups;

		private bool m_isUpdatingUI;
		private ChartComponent m_mouseDownComponent;
		private UpdateFlags m_necessaryUpdates;

		private ChartArea m_scatterPlot;
		private ChartArea m_xAxisHistogram;
		private ChartArea m_yAxisHistogram;

		private DataRange m_allRangeX;
		private DataRange m_allRangeY;
		private DataRange m_selectedRangeX;
		private DataRange m_selectedRangeY;

		private bool m_allItemsBufferUpToDate;
		private bool m_allGroupsBufferUpToDate;
		private bool m_selectedItemsBufferUpToDate;
		private bool m_selectedGroupsBufferUpToDate;

		private Image m_allItemsBufferedImage;
		private Image m_allGroupsBufferedImage;
		private Image m_selectedItemsBufferedImage;
		private Image m_selectedGroupsBufferedImage;

		private bool m_showBackground = true;
		private bool m_isZooming = true;

		/// <summary>
		/// Whether dragging zooms by default (holding Ctrl inverts it) instead of selecting a range.
		/// </summary>
		public bool ZoomIsPrimaryInteraction;

		private IContainer components;
		private Chart m_chart;
		private ToolTip m_toolTip;

		#endregion

		#region Public events

		/// <summary>
		/// Arguments that are included in the <see cref="Visualization.SelectionChanged"/> event.
		/// </summary>
		public class SelectionEventArgs : EventArgs
		{
			/// <summary>
			/// An array containing the data items that are associated with the selected range.
			/// </summary>
			public Dictionary<int, DataItem[]> Items;

			/// <summary>
			/// An array containing the data groups that are associated with the selected range.
			/// </summary>
			public Dictionary<int, DataGroup[]> Groups;
		}

		/// <summary>
		/// Arguments that are included in the <see cref="Visualization.ChartHovered"/> event.
		/// </summary>
		public class ChartHoveringEventArgs : EventArgs
		{
			/// <summary>
			/// The highlighted value of the X-axis histogram.
			/// </summary>
			public double? X;

			/// <summary>
			/// The highlighted value of the Y-axis histogram.
			/// </summary>
			public double? Y;

			/// <summary>
			/// The count of highlighted data items.
			/// </summary>
			public long? Count;

			/// <summary>
			/// The count of selected highlighted data items.
			/// </summary>
			public long? SelectedCount;

			/// <summary>
			/// The ID if the first highlighted data item.
			/// </summary>
			public long? FirstId;
		}

		#endregion

		#region Events

		/// <summary>
		/// Occurs if the user selected a range on the visualization.
		/// </summary>
		public EventHandler<SelectionEventArgs> SelectionChanged;

		/// <summary>
		/// Occurs if the user hovered over the chart.
		/// </summary>
		public EventHandler<ChartHoveringEventArgs> ChartHovered;

		/// <summary>
		/// Occurs when the axis title of the X axis is clicked.
		/// </summary>
		public EventHandler XAxisTitleClicked;

		/// <summary>
		/// Occurs when the axis title of the Y axis is clicked.
		/// </summary>
		public EventHandler YAxisTitleClicked;

		/// <summary>
		/// Fires the <see cref="SelectionChanged"/> event if the visualization is not empty.
		/// </summary>
		/// <param name="items">Data items selected</param>
		/// <param name="groups">Data groups selected</param>
		private void FireSelectionChanged(Dictionary<int, DataItem[]> items, Dictionary<int, DataGroup[]> groups)
		{
			// Selections on an empty chart are dropped so the host never gets an empty or stale
			// result.
			if (!HasData()) return;

			var eventArgs = new SelectionEventArgs()
			{
				Items = items,
				Groups = groups
			};

			SelectionChanged?.Invoke(this, eventArgs);
		}

		/// <summary>
		/// Fires the <see cref="ChartHovered"/> event if the visualization is not empty.
		/// </summary>
		private void FireChartHovered(double? x, double? y, long? count, long? selectedCount, long? firstId)
		{
			if (!HasData()) return;

			var eventArgs = new ChartHoveringEventArgs()
			{
				X = x,
				Y = y,
				Count = count,
				SelectedCount = selectedCount,
				FirstId = firstId
			};

			ChartHovered?.Invoke(this, eventArgs);
		}

		/// <summary>
		/// Fires the <see cref="XAxisTitleClicked"/> and <see cref="YAxisTitleClicked"/> event if the visualization is not empty.
		/// </summary>
		/// <param name="x">Whether to use the X axis or the Y axis</param>
		private void FireAxisTitleClicked(bool x)
		{
			if (!HasData()) return;

			if (x)
				XAxisTitleClicked?.Invoke(this, EventArgs.Empty);
			else
				YAxisTitleClicked?.Invoke(this, EventArgs.Empty);
		}

		#endregion

		#region Constructor, Properties and UI Logic

		/// <summary>
		/// Creates a new <see cref="Visualization"/>.
		/// </summary>
		public Visualization()
		{
			InitializeComponent();

			// The area order matches the order they are added in InitializeComponent: scatter, X
			// histogram, Y histogram.
			m_scatterPlot = m_chart.ChartAreas[0];
			m_xAxisHistogram = m_chart.ChartAreas[1];
			m_yAxisHistogram = m_chart.ChartAreas[2];

			m_allItems = new Dictionary<int, DataItem[]>();
			m_allGroups = new Dictionary<int, DataGroup[]>();
			m_selectedItems = new Dictionary<int, DataItem[]>();
			m_selectedGroups = new Dictionary<int, DataGroup[]>();
		}

		/// <summary>
		/// Gets the number format scheme used in the histograms.
		/// </summary>
		public string LabelFormat
		{
			get { return m_scatterPlot.AxisX.LabelStyle.Format; }
		}

		/// <summary>
		/// Sets the tooltip of the chart.
		/// </summary>
		public string Tooltip
		{
			set { m_toolTip.SetToolTip(m_chart, value); }
		}

		/// <summary>
		/// The title of the X axis.
		/// </summary>
		public string XAxisTitle
		{
			set { m_xAxisTitle = value; }
		}

		private string m_xAxisTitle = string.Empty;

		/// <summary>
		/// The title of the Y axis.
		/// </summary>
		public string YAxisTitle
		{
			set { m_yAxisTitle = value; }
		}

		private string m_yAxisTitle = string.Empty;

		/// <summary>
		/// The scale of the X axis.
		/// </summary>
		public double XScale
		{
			set
			{
				if (m_xScale != value)
				{
					m_xScale = value;
					// A scale change moves all bounds, so the range, the buffers and the zoom must
					// be recomputed on the next UpdateVisualization.
					m_necessaryUpdates |= UpdateFlags.RangeX;
				}
			}
		}

		private double m_xScale = 1.0;

		/// <summary>
		/// The scale of the Y axis.
		/// </summary>
		public double YScale
		{
			set
			{
				if (m_yScale != value)
				{
					m_yScale = value;
					m_necessaryUpdates |= UpdateFlags.RangeY;
				}
			}
		}

		private double m_yScale = 1.0;

		/// <summary>
		/// The position of the X marker.
		/// </summary>
		public double XMarker
		{
			set
			{
				m_xMarker = value;
				// Markers are drawn in PostPaint, so only a repaint is needed and no update flag.
				m_chart.Refresh();
			}
		}

		private double m_xMarker = double.NaN;

		/// <summary>
		/// The position of the Y marker.
		/// </summary>
		public double YMarker
		{
			set
			{
				m_yMarker = value;
				m_chart.Refresh();
			}
		}

		private double m_yMarker = double.NaN;

		/// <summary>
		/// The maximum value for the time of the X dimension.
		/// </summary>
		public double MaxTimeX
		{
			set
			{
				m_maxTimeX = value;
				m_chart.Refresh();
			}
		}

		private double m_maxTimeX = double.NaN;

		/// <summary>
		/// Reset the live zoom rate of the visualization.
		/// </summary>
		public void ResetZoom()
		{
			// Prevents OnChartAxisViewChanged from re-zooming the linked axes while each one is
			// reset.
			m_isUpdatingUI = true;
			m_xAxisHistogram.AxisX.ScaleView.ZoomReset(0);
			m_yAxisHistogram.AxisX.ScaleView.ZoomReset(0);
			m_scatterPlot.AxisX.ScaleView.ZoomReset(0);
			m_scatterPlot.AxisY.ScaleView.ZoomReset(0);

			m_allItemsBufferUpToDate = false;
			m_allGroupsBufferUpToDate = false;
			m_selectedItemsBufferUpToDate = false;
			m_selectedGroupsBufferUpToDate = false;
			m_isUpdatingUI = false;
			UpdateChartGrid();
			m_chart.Refresh();
		}

		/// <summary>
		/// The current visualization mode.
		/// </summary>
		public VisualizationMode VisualizationType
		{
			get { return m_visualizationMode; }
			set
			{
				if (m_visualizationMode == value) return;

				m_visualizationMode = value;
				// A mode switch changes layout and histograms, so it needs a complete rebuild
				// rather than a single flag.
				m_necessaryUpdates |= UpdateFlags.Complete;
			}
		}

		private VisualizationMode m_visualizationMode = VisualizationMode.Scatterplot;

		/// <summary>
		/// Whether to show the groups in the visualization or not.
		/// </summary>
		public bool ShowGroups
		{
			get { return m_showGroups; }
			set
			{
				if (m_showGroups == value) return;

				m_showGroups = value;
				m_chart.Refresh();
			}
		}


		private bool m_showGroups = true;

		/// <summary>
		/// Whether data items and groups should be compared to help the user in making a decision how to manipulate visualization parameters. If this is enabled, two different modes are possible:
		/// <list type="number">
		/// <item>If data groups are available, the comparison is made between selected and non selected groups</item>
		/// <item>If no data groups are available, the comparison is made between selected and non selected data items</item>
		/// </list>
		/// </summary>
		public bool ShowComparison
		{
			get { return m_showComparison; }
			set
			{
				if (m_showComparison == value) return;

				m_showComparison = value;
				m_necessaryUpdates |= UpdateFlags.Complete;
			}
		}

		private bool m_showComparison;

		/// <summary>
		/// Removes the range selection from the scatter plot and both histograms.
		/// </summary>
		private void UpdateSelectionCursor()
		{
			m_scatterPlot.CursorX.SelectionStart = double.NaN;
			m_scatterPlot.CursorX.SelectionEnd = double.NaN;
			m_scatterPlot.CursorY.SelectionStart = double.NaN;
			m_scatterPlot.CursorY.SelectionEnd = double.NaN;
			m_xAxisHistogram.CursorX.SelectionStart = double.NaN;
			m_xAxisHistogram.CursorX.SelectionEnd = double.NaN;
			m_yAxisHistogram.CursorX.SelectionStart = double.NaN;
			m_yAxisHistogram.CursorX.SelectionEnd = double.NaN;
		}

		#endregion

		#region Item and Group Management

		/// <summary>
		/// Clears all data items and data groups without updating the _visualization.
		/// </summary>
		public void Clear()
		{
			m_allItems.Clear();
			m_allGroups.Clear();
			m_selectedItems.Clear();
			m_selectedGroups.Clear();

			m_necessaryUpdates = UpdateFlags.Complete;
		}

		/// <summary>
		/// Clears all data items and data groups without updating the _visualization.
		/// </summary>
		public void ClearAll()
		{
			m_allItems.Clear();
			m_allGroups.Clear();
			// Unlike Clear, the selection stays and the selection cursor is not reset.
			m_necessaryUpdates |= UpdateFlags.AllItems | UpdateFlags.AllGroups;
		}

		/// <summary>
		/// Clears the currently selected data items and data groups without updating the _visualization.
		/// </summary>
		public void ClearSelection()
		{
			m_selectedItems.Clear();
			m_selectedGroups.Clear();
			m_necessaryUpdates |= UpdateFlags.SelectedItems | UpdateFlags.SelectedGroups;

			UpdateSelectionCursor();
		}

		/// <summary>
		/// Updates all data items. <see cref="Clear"/> has to be called beforehand.
		/// </summary>
		/// <param name="series"><c>k</c> series with <c>k&gt;=0</c></param>
		/// <param name="items">The array of data items</param>
		public void SetAllItems(int series, DataItem[] items)
		{
			// Null or empty arrays remove the series, so a stored series always holds at least one
			// item.
			if (series < 0) throw new ArgumentOutOfRangeException(nameof(series), "This parameter has to be non negative");

			if (items == null || items.Length == 0)
				m_allItems.Remove(series);
			else
				m_allItems[series] = items;

			m_necessaryUpdates |= UpdateFlags.AllItems;
		}

		/// <summary>
		/// Updates the selected data items. <see cref="Clear"/> has to be called beforehand.
		/// </summary>
		/// <param name="series"><c>k</c> series with <c>k&gt;=0</c></param>
		/// <param name="items">The array of data items</param>
		public void SetSelectedItems(int series, DataItem[] items)
		{
			if (series < 0) throw new ArgumentOutOfRangeException(nameof(series), "This parameter has to be non negative");

			if (items == null || items.Length == 0)
				m_selectedItems.Remove(series);
			else
				m_selectedItems[series] = items;

			m_necessaryUpdates |= UpdateFlags.SelectedItems;
		}

		/// <summary>
		/// Updates all data groups. <see cref="Clear"/> has to be called beforehand.
		/// </summary>
		/// <param name="series"><c>k</c> series with <c>k&gt;=0</c></param>
		/// <param name="groups">The array of data groups</param>
		public void SetAllGroups(int series, DataGroup[] groups)
		{
			if (series < 0) throw new ArgumentOutOfRangeException(nameof(series), "This parameter has to be non negative");

			if (groups == null || groups.Length == 0)
				m_allGroups.Remove(series);
			else
				m_allGroups[series] = groups;

			m_necessaryUpdates |= UpdateFlags.AllGroups;
		}

		/// <summary>
		/// Updates the selected data groups. <see cref="Clear"/> has to be called beforehand.
		/// </summary>
		/// <param name="series"><c>k</c> series with <c>k&gt;=0</c></param>
		/// <param name="groups">The array of data groups</param>
		public void SetSelectedGroups(int series, DataGroup[] groups)
		{
			if (series < 0) throw new ArgumentOutOfRangeException(nameof(series), "This parameter has to be non negative");

			if (groups == null || groups.Length == 0)
				m_selectedGroups.Remove(series);
			else
				m_selectedGroups[series] = groups;

			m_necessaryUpdates |= UpdateFlags.SelectedGroups;
		}

		/// <summary>
		/// Gets all stored data items
		/// </summary>
		/// <returns>The data items per series</returns>
		public Dictionary<int, DataItem[]> GetAllItems()
		{
			return m_allItems;
		}

		/// <summary>
		/// Gets all stored data groups
		/// </summary>
		/// <returns>The data groups per series</returns>
		public Dictionary<int, DataGroup[]> GetAllGroups()
		{
			return m_allGroups;
		}

		/// <summary>
		/// Gets the first data item in the specified range together with its groups, or else the first group in the range.
		/// </summary>
		/// <param name="rangeX">The range on the X axis</param>
		/// <param name="rangeY">The range on the Y axis</param>
		/// <param name="items">The found data item per series</param>
		/// <param name="groups">The found data groups per series</param>
		/// <param name="forceSelected">Only search in the selected items, ignoring the all items</param>
		public void GetFirstItemInRange(DataRange? rangeX, DataRange? rangeY, out Dictionary<int, DataItem[]> items, out Dictionary<int, DataGroup[]> groups, bool forceSelected = false)
		{
			items = new Dictionary<int, DataItem[]>();
			groups = new Dictionary<int, DataGroup[]>();

			if (rangeX == null && rangeY == null) return;

			// Searches the full data when any is stored and falls back to the selected sets
			// otherwise, so the hover count still works when only a selection is loaded.
			bool isAll = !forceSelected && (m_allItems.Count > 0 || m_allGroups.Count > 0);
			var tmpItems = isAll ? m_allItems : m_selectedItems;
			var tmpGroups = isAll ? m_allGroups : m_selectedGroups;

			if (tmpItems.Count == 0 && tmpGroups.Count == 0) return;

			Func<DataItem, bool> candidateChecker;

			// Null ranges mean that axis is not constrained; bounds are inclusive on both ends.
			if (rangeX == null)
				candidateChecker = item => rangeY.Value.Min <= item.Y && item.Y <= rangeY.Value.Max;
			else if (rangeY == null)
				candidateChecker = item => rangeX.Value.Min <= item.X && item.X <= rangeX.Value.Max;
			else
				candidateChecker = item => rangeX.Value.Min <= item.X && item.X <= rangeX.Value.Max && rangeY.Value.Min <= item.Y && item.Y <= rangeY.Value.Max;

			foreach (var pair in tmpItems)
			{
				var selection = pair.Value.Where(candidateChecker).FirstOrDefault();

				if (selection != null)
				{
					// The first matching item wins, searched in dictionary order, and the groups
					// returned are only those containing that item's ID.
					items[pair.Key] = new[] { selection };
					foreach (var groupPair in tmpGroups)
					{
						var selectedGroups = groupPair.Value.Where(group => group.Items.Any(item => item.Id == selection.Id)).ToArray();

						if (selectedGroups.Length != 0) groups[groupPair.Key] = selectedGroups;
					}
					return;
				}
			}

			// Groups are searched on their own only when no single item matched.
			foreach (var pair in tmpGroups)
			{
				var selection = pair.Value.Where(group => group.Items.Any(candidateChecker)).FirstOrDefault();

				if (selection != null)
				{
					groups[pair.Key] = new[] { selection };
					return;
				}
			}
		}

		/// <summary>
		/// Gets the data items and data groups in the specified range.
		/// </summary>
		/// <param name="rangeX">The range on the X axis</param>
		/// <param name="rangeY">The range on the Y axis</param>
		/// <param name="items">The found data items per series</param>
		/// <param name="groups">The found data groups per series</param>
		/// <param name="forceSelected">Only search in the selected items, ignoring the all items</param>
		public void GetItemsInRange(DataRange? rangeX, DataRange? rangeY, out Dictionary<int, DataItem[]> items, out Dictionary<int, DataGroup[]> groups, bool forceSelected = false)
		{
			items = new Dictionary<int, DataItem[]>();
			groups = new Dictionary<int, DataGroup[]>();

			if (rangeX == null && rangeY == null) return;

			bool isAll = !forceSelected && (m_allItems.Count > 0 || m_allGroups.Count > 0);
			var tmpItems = isAll ? m_allItems : m_selectedItems;
			var tmpGroups = isAll ? m_allGroups : m_selectedGroups;

			if (tmpItems.Count == 0 && tmpGroups.Count == 0) return;

			Func<DataItem, bool> candidateChecker;

			if (rangeX == null)
				candidateChecker = item => rangeY.Value.Min <= item.Y && item.Y <= rangeY.Value.Max;
			else if (rangeY == null)
				candidateChecker = item => rangeX.Value.Min <= item.X && item.X <= rangeX.Value.Max;
			else
				candidateChecker = item => rangeX.Value.Min <= item.X && item.X <= rangeX.Value.Max && rangeY.Value.Min <= item.Y && item.Y <= rangeY.Value.Max;

			foreach (var pair in tmpItems)
			{
				var selectedItems = pair.Value.Where(candidateChecker).ToArray();

				if (selectedItems.Length != 0) items[pair.Key] = selectedItems;
			}

			foreach (var pair in tmpGroups)
			{
				var selectedGroups = pair.Value.Where(group => group.Items.Any(candidateChecker)).ToArray();

				if (selectedGroups.Length != 0) groups[pair.Key] = selectedGroups;
			}
		}

		#endregion

		#region Update and Drawing Methods

		/// <summary>
		/// Retrieves the number of data items and data groups stored in the visualization. If there are data items saved, the number of selected data items and data groups does not get added. If there are no data items saved, the number of selected data items and data groups is added.
		/// </summary>
		/// <returns>The number of saved items and groups</returns>
		public long GetNumberOfItems()
		{
			// Null dictionaries are counted as empty; the constructor never leaves them null.
			if (m_allItems == null || m_allGroups == null || m_selectedItems == null || m_selectedGroups == null) return 0L;

			long count = 0;
			foreach (DataItem[] dataItems in m_allItems.Values)
				count += dataItems.Length;
			foreach (DataGroup[] dataGroups in m_allGroups.Values)
				count += dataGroups.Length;

			// The selected sets count only when the full sets are empty, matching the source
			// choice in GetItemsInRange.
			if (count == 0)
			{
				foreach (DataItem[] dataItems in m_selectedItems.Values)
					count += dataItems.Length;
				foreach (DataGroup[] dataGroups in m_selectedGroups.Values)
					count += dataGroups.Length;
			}

			return count;
		}

		/// <summary>
		/// Returns if there are currently data items displayed in the visualization.
		/// </summary>
		/// <returns><c>True</c> if there is data to display, <c>false</c> otherwise</returns>
		public bool HasData()
		{
			DataRange rangeX;
			DataRange rangeY;

			if (m_allRangeX.IsValid || m_allRangeY.IsValid)
			{
				rangeX = m_allRangeX;
				rangeY = m_allRangeY;
			}
			else
			{
				rangeX = m_selectedRangeX;
				rangeY = m_selectedRangeY;
			}

			switch (m_visualizationMode)
			{
				case VisualizationMode.ColumnChart:
					// A column chart has only X data, so a missing Y range is replaced by a dummy
					// [0,1] to pass the validity check below; the bar chart does the same for X.
					// This mirrors the logic in UpdateVisualization and the two must stay in step.
					if (rangeX.IsValid && !rangeY.IsValid)
						rangeY = new DataRange()
						{
							Min = 0,
							Max = 1
						};
					break;

				case VisualizationMode.BarChart:
					if (rangeY.IsValid && !rangeX.IsValid)
						rangeX = new DataRange()
						{
							Min = 0,
							Max = 1
						};
					break;
			}

			if (!rangeX.IsValid || !rangeY.IsValid)
				return false;

			return GetNumberOfItems() > 0L;
		}

		/// <summary>
		/// Updates the user interface in order to display updated information.
		/// </summary>
		public void UpdateVisualization()
		{
			// Returns early when nothing is pending, so callers must set a flag in
			// m_necessaryUpdates (the setters do) before this call has any effect.
			if (m_necessaryUpdates == UpdateFlags.None || m_allItems == null) return;

			// Parse the values
			DataRange rangeX;
			DataRange rangeY;
			UpdateRanges(out rangeX, out rangeY);

			// Check if alterations are needed
			switch (m_visualizationMode)
			{
				case VisualizationMode.ColumnChart:
					if (rangeX.IsValid && !rangeY.IsValid)
						rangeY = new DataRange()
						{
							Min = 0,
							Max = 1
						};
					break;

				case VisualizationMode.BarChart:
					if (rangeY.IsValid && !rangeX.IsValid)
						rangeX = new DataRange()
						{
							Min = 0,
							Max = 1
						};
					break;
			}

			// Check if there is something to plot
			bool noEntries = GetNumberOfItems() == 0;

			// When there is nothing to draw, selection is disabled and all buffers are marked
			// stale so the next successful update repaints from scratch.
			if (!rangeX.IsValid || !rangeY.IsValid || noEntries)
			{
				m_chart.Series.Clear();
				m_chart.Titles.Clear();

				if (noEntries)
					m_chart.Titles.Add("No data available");
				else
					m_chart.Titles.Add("Data could not be calculated. Try different features.");

				m_scatterPlot.CursorX.IsUserSelectionEnabled = false;
				m_scatterPlot.CursorY.IsUserSelectionEnabled = false;
				m_xAxisHistogram.CursorX.IsUserSelectionEnabled = false;
				m_yAxisHistogram.CursorX.IsUserSelectionEnabled = false;

				m_allItemsBufferUpToDate = false;
				m_allGroupsBufferUpToDate = false;
				m_selectedItemsBufferUpToDate = false;
				m_selectedGroupsBufferUpToDate = false;
				return;
			}

			// BeginInit/EndInit bracket the layout changes so the chart does not redraw between
			// them.
			m_chart.BeginInit();
			m_chart.Titles.Clear();

			switch (m_visualizationMode)
			{
				case VisualizationMode.Scatterplot:
				case VisualizationMode.TimelinePlot:
					m_scatterPlot.Visible = true;
					m_xAxisHistogram.Visible = true;
					m_yAxisHistogram.Visible = true;

					// Positions are percentages of the chart; scatter plot and histograms share
					// edges so the linked axes line up.
					m_scatterPlot.Position = new ElementPosition(1, 25, 74, 73);
					m_xAxisHistogram.Position = new ElementPosition(1, 1, 74, 24);
					m_yAxisHistogram.Position = new ElementPosition(76, 25, 24, 73);

					m_scatterPlot.AxisX.Title = m_xAxisTitle;
					m_scatterPlot.AxisY.Title = m_yAxisTitle;
					m_xAxisHistogram.AxisX.Title = string.Empty;
					m_yAxisHistogram.AxisX.Title = string.Empty;
					break;

				case VisualizationMode.BarChart:
					m_scatterPlot.Visible = false;
					m_xAxisHistogram.Visible = false;
					m_yAxisHistogram.Visible = true;

					m_scatterPlot.Position = new ElementPosition(1, 1, 0, 99);
					m_xAxisHistogram.Position = new ElementPosition(1, 1, 0, 0);
					m_yAxisHistogram.Position = new ElementPosition(1, 1, 99, 99);

					m_scatterPlot.AxisX.Title = string.Empty;
					m_scatterPlot.AxisY.Title = string.Empty;
					m_xAxisHistogram.AxisX.Title = string.Empty;
					m_yAxisHistogram.AxisX.Title = m_yAxisTitle;
					break;

				case VisualizationMode.ColumnChart:
					m_scatterPlot.Visible = false;
					m_xAxisHistogram.Visible = true;
					m_yAxisHistogram.Visible = false;

					m_scatterPlot.Position = new ElementPosition(1, 1, 99, 0);
					m_xAxisHistogram.Position = new ElementPosition(1, 1, 99, 99);
					m_yAxisHistogram.Position = new ElementPosition(1, 1, 0, 0);

					m_scatterPlot.AxisX.Title = string.Empty;
					m_scatterPlot.AxisY.Title = string.Empty;
					m_xAxisHistogram.AxisX.Title = m_xAxisTitle;
					m_yAxisHistogram.AxisX.Title = string.Empty;
					break;
			}

			m_scatterPlot.AxisX.Minimum = rangeX.Min;
			m_scatterPlot.AxisX.Maximum = rangeX.Max;
			m_scatterPlot.AxisX.ScaleView.SmallScrollSize = rangeX.Diff / 100;
			m_scatterPlot.AxisX.ScaleView.SmallScrollMinSize = rangeX.Diff / 1000;
			m_scatterPlot.CursorX.Interval = rangeX.Diff / 1000;
			m_scatterPlot.CursorX.IsUserSelectionEnabled = true;

			m_scatterPlot.AxisY.Minimum = rangeY.Min;
			m_scatterPlot.AxisY.Maximum = rangeY.Max;
			m_scatterPlot.AxisY.ScaleView.SmallScrollSize = rangeY.Diff / 100;
			m_scatterPlot.AxisY.ScaleView.SmallScrollMinSize = rangeY.Diff / 1000;
			m_scatterPlot.CursorY.Interval = rangeY.Diff / 1000;
			m_scatterPlot.CursorY.IsUserSelectionEnabled = true;

			m_xAxisHistogram.AxisX.Minimum = rangeX.Min;
			m_xAxisHistogram.AxisX.Maximum = rangeX.Max;
			m_xAxisHistogram.AxisX.ScaleView.SmallScrollSize = rangeX.Diff / 100;
			m_xAxisHistogram.AxisX.ScaleView.SmallScrollMinSize = rangeX.Diff / 1000;
			m_xAxisHistogram.CursorX.Interval = m_scatterPlot.CursorX.Interval;
			m_xAxisHistogram.CursorX.IsUserSelectionEnabled = true;

			m_yAxisHistogram.AxisX.Minimum = rangeY.Min;
			m_yAxisHistogram.AxisX.Maximum = rangeY.Max;
			m_yAxisHistogram.AxisX.ScaleView.SmallScrollSize = rangeY.Diff / 100;
			m_yAxisHistogram.AxisX.ScaleView.SmallScrollMinSize = rangeY.Diff / 1000;
			m_yAxisHistogram.CursorX.Interval = m_scatterPlot.CursorY.Interval;
			m_yAxisHistogram.CursorX.IsUserSelectionEnabled = true;

			// Update the scatter plot
			UpdateScatterPlot(rangeX, rangeY);

			// Update the histograms
			UpdateXHistogram(rangeX);
			UpdateYHistogram(rangeY);

			UpdateChartGrid();

			// Reset the zoom factor
			if (m_necessaryUpdates.HasFlag(UpdateFlags.RangeX) || m_necessaryUpdates.HasFlag(UpdateFlags.RangeY))
				ResetZoom();

			m_chart.EndInit();
			m_chart.Refresh();

			// Flags are cleared only after every sub-update has read them.
			m_necessaryUpdates = UpdateFlags.None;
		}

		/// <summary>
		/// Recalculates all minima and maxima for all axis and stores them in the visualization
		/// </summary>
		private void UpdateRanges(out DataRange xRange, out DataRange yRange)
		{
			// The full-data range is recomputed only when the full data or a scale changed;
			// otherwise the stored m_allRangeX/Y are reused, so out parameters are always
			// reassigned at the end.
			if (m_necessaryUpdates.HasFlag(UpdateFlags.AllItems)
				|| m_necessaryUpdates.HasFlag(UpdateFlags.AllGroups)
				|| m_necessaryUpdates.HasFlag(UpdateFlags.RangeX)
				|| m_necessaryUpdates.HasFlag(UpdateFlags.RangeY))
			{
				xRange = new DataRange() { Min = double.PositiveInfinity, Max = double.NegativeInfinity };
				yRange = new DataRange() { Min = double.PositiveInfinity, Max = double.NegativeInfinity };
				foreach (var dataItems in m_allItems.Values)
				{
					foreach (DataItem item in dataItems)
					{
						if (DataRange.IsValidNumber(item.X))
						{
							xRange.Min = Math.Min(xRange.Min, item.X);
							xRange.Max = Math.Max(xRange.Max, item.X);
						}

						if (DataRange.IsValidNumber(item.Y))
						{
							yRange.Min = Math.Min(yRange.Min, item.Y);
							yRange.Max = Math.Max(yRange.Max, item.Y);
						}
					}
				}

				foreach (var dataGroups in m_allGroups.Values)
				{
					foreach (DataGroup group in dataGroups)
					{
						foreach (DataItem item in group.Items)
						{
							if (DataRange.IsValidNumber(item.X))
							{
								xRange.Min = Math.Min(xRange.Min, item.X);
								xRange.Max = Math.Max(xRange.Max, item.X);
							}

							if (DataRange.IsValidNumber(item.Y))
							{
								yRange.Min = Math.Min(yRange.Min, item.Y);
								yRange.Max = Math.Max(yRange.Max, item.Y);
							}
						}
					}
				}

				// Ranges are kept in scaled units (raw value times scale), matching the axes; hit
				// tests divide by the scale again to get back to raw values.
				xRange.Min *= m_xScale;
				xRange.Max *= m_xScale;
				yRange.Min *= m_yScale;
				yRange.Max *= m_yScale;

				RoundRange(ref xRange);
				RoundRange(ref yRange);

				m_allRangeX = xRange;
				m_allRangeY = yRange;

				m_allItemsBufferUpToDate = false;
				m_allGroupsBufferUpToDate = false;
				m_selectedItemsBufferUpToDate = false;
				m_selectedGroupsBufferUpToDate = false;
			}

			// A change of the full data does not re-run this block, so m_selectedRangeX/Y keep
			// their old values until selection or scale changes.
			if (m_necessaryUpdates.HasFlag(UpdateFlags.SelectedItems)
				|| m_necessaryUpdates.HasFlag(UpdateFlags.SelectedGroups)
				|| m_necessaryUpdates.HasFlag(UpdateFlags.RangeX)
				|| m_necessaryUpdates.HasFlag(UpdateFlags.RangeY))
			{
				xRange = new DataRange() { Min = double.PositiveInfinity, Max = double.NegativeInfinity };
				yRange = new DataRange() { Min = double.PositiveInfinity, Max = double.NegativeInfinity };
				foreach (var dataItems in m_selectedItems.Values)
				{
					foreach (DataItem item in dataItems)
					{
						if (DataRange.IsValidNumber(item.X))
						{
							xRange.Min = Math.Min(xRange.Min, item.X);
							xRange.Max = Math.Max(xRange.Max, item.X);
						}

						if (DataRange.IsValidNumber(item.Y))
						{
							yRange.Min = Math.Min(yRange.Min, item.Y);
							yRange.Max = Math.Max(yRange.Max, item.Y);
						}
					}
				}

				foreach (var dataGroups in m_selectedGroups.Values)
				{
					foreach (DataGroup group in dataGroups)
					{
						foreach (DataItem item in group.Items)
						{
							if (DataRange.IsValidNumber(item.X))
							{
								xRange.Min = Math.Min(xRange.Min, item.X);
								xRange.Max = Math.Max(xRange.Max, item.X);
							}

							if (DataRange.IsValidNumber(item.Y))
							{
								yRange.Min = Math.Min(yRange.Min, item.Y);
								yRange.Max = Math.Max(yRange.Max, item.Y);
							}
						}
					}
				}

				xRange.Min *= m_xScale;
				xRange.Max *= m_xScale;
				yRange.Min *= m_yScale;
				yRange.Max *= m_yScale;

				RoundRange(ref xRange);
				RoundRange(ref yRange);

				m_selectedRangeX = xRange;
				m_selectedRangeY = yRange;

				m_selectedItemsBufferUpToDate = false;
				m_selectedGroupsBufferUpToDate = false;
			}

			// The full data's range wins whenever either of its axes is valid; the selected data's
			// range is used only when nothing is stored in the full set, so the plot can show a
			// selection on its own.
			if (m_allRangeX.IsValid || m_allRangeY.IsValid)
			{
				xRange = m_allRangeX;
				yRange = m_allRangeY;
			}
			else
			{
				xRange = m_selectedRangeX;
				yRange = m_selectedRangeY;
			}
		}

		/// <summary>
		/// Rounds a range up and down to ease the visualization.
		/// </summary>
		/// <param name="range">Range to process</param>
		private void RoundRange(ref DataRange range)
		{
			// A zero-width range (all values equal, or a single point) is widened to one unit so
			// the logarithm below stays finite; an empty range arrives as Min=+Infinity,
			// Max=-Infinity and stays non-finite, which IsValid presumably rejects.
			if (range.Diff == 0) range.Max = range.Min + 1;

			// Calculate the exponent of the range
			int exponent = (int)Math.Floor(Math.Log10(range.Max - range.Min));

			// We don't worry about tiny numbers then
			int exponentOffset = (exponent >= 1) ? Math.Max(0, exponent - 3) : (exponent - 3);

			// Snaps the bounds outward to a multiple of 10^exponentOffset after padding by 1% of
			// the width. Example: Min=3.2, Max=87.6 gives Diff 84.4, exponent 1, offset 0, divisor
			// 1, fudge 0.844, so the range becomes [2, 89].
			double divisor = Math.Pow(10, exponentOffset);
			double fudge = range.Diff / 100;

			range.Min = divisor * Math.Floor((range.Min - fudge) / divisor);
			range.Max = divisor * Math.Ceiling((range.Max + fudge) / divisor);
		}

		/// <summary>
		/// Updates the associated scatter plot
		/// </summary>
		private void UpdateScatterPlot(DataRange rangeX, DataRange rangeY)
		{
			// Register the on paint event
			if (!m_chart.Series.Any(series => series.ChartArea == m_scatterPlot.Name))
			{
				Series scatterSeries = new Series();
				scatterSeries.ChartArea = m_scatterPlot.Name;
				scatterSeries.ChartType = SeriesChartType.Point;
				// Fully opaque white point at (0,0) only keeps the area alive; the actual data is
				// drawn from bitmaps.
				scatterSeries.Color = Color.FromArgb(255, 255, 255, 255);
				scatterSeries.Points.AddXY(0, 0);
				m_chart.Series.Add(scatterSeries);
			}

			// These checks only invalidate buffers; the images themselves are rebuilt lazily in
			// OnChartPrePaint.
			if (m_necessaryUpdates.HasFlag(UpdateFlags.Complete)
				|| m_necessaryUpdates.HasFlag(UpdateFlags.AllItems)
				|| m_necessaryUpdates.HasFlag(UpdateFlags.Resize))
			{
				m_allItemsBufferUpToDate = false;
			}

			if (m_necessaryUpdates.HasFlag(UpdateFlags.Complete)
				|| m_necessaryUpdates.HasFlag(UpdateFlags.AllGroups)
				|| m_necessaryUpdates.HasFlag(UpdateFlags.Resize)
				|| m_necessaryUpdates.HasFlag(UpdateFlags.Complete))
			{
				m_allGroupsBufferUpToDate = false;
			}

			if (m_necessaryUpdates.HasFlag(UpdateFlags.Complete)
				|| m_necessaryUpdates.HasFlag(UpdateFlags.SelectedItems)
				|| m_necessaryUpdates.HasFlag(UpdateFlags.Resize))
			{
				m_selectedItemsBufferUpToDate = false;
			}

			if (m_necessaryUpdates.HasFlag(UpdateFlags.Complete)
				|| m_necessaryUpdates.HasFlag(UpdateFlags.SelectedGroups)
				|| m_necessaryUpdates.HasFlag(UpdateFlags.Resize)
				|| m_necessaryUpdates.HasFlag(UpdateFlags.Complete))
			{
				m_selectedGroupsBufferUpToDate = false;
			}
		}

		/// <summary>
		/// Updates the associated X-axis histogram
		/// </summary>
		private void UpdateXHistogram(DataRange rangeX)
		{
			if (m_necessaryUpdates.HasFlag(UpdateFlags.Complete)
				|| m_necessaryUpdates.HasFlag(UpdateFlags.SelectedItems)
				|| m_necessaryUpdates.HasFlag(UpdateFlags.AllItems)
				|| m_necessaryUpdates.HasFlag(UpdateFlags.Resize)
				|| m_necessaryUpdates.HasFlag(UpdateFlags.RangeX))
			{
				if (m_showComparison)
					HistogramRenderer.CalculateComparisonHistogram(m_chart, m_xAxisHistogram, rangeX, m_xScale, m_allItems, m_selectedItems, XHistogramDataAccessor.Instance);
				else
					HistogramRenderer.CalculateSimpleHistogram(m_chart, m_xAxisHistogram, rangeX, m_xScale, m_allItems, m_selectedItems, XHistogramDataAccessor.Instance);
			}
		}

		/// <summary>
		/// Updates the associated Y-axis histogram
		/// </summary>
		private void UpdateYHistogram(DataRange rangeY)
		{
			if (m_necessaryUpdates.HasFlag(UpdateFlags.Complete)
				|| m_necessaryUpdates.HasFlag(UpdateFlags.SelectedItems)
				|| m_necessaryUpdates.HasFlag(UpdateFlags.AllItems)
				|| m_necessaryUpdates.HasFlag(UpdateFlags.Resize)
				|| m_necessaryUpdates.HasFlag(UpdateFlags.RangeY))
			{
				if (m_showComparison)
					HistogramRenderer.CalculateComparisonHistogram(m_chart, m_yAxisHistogram, rangeY, m_yScale, m_allItems, m_selectedItems, YHistogramDataAccessor.Instance);
				else
					HistogramRenderer.CalculateSimpleHistogram(m_chart, m_yAxisHistogram, rangeY, m_yScale, m_allItems, m_selectedItems, YHistogramDataAccessor.Instance);
			}
		}

		/// <summary>
		/// Updates the grid of the chart to make well-defined intervals
		/// </summary>
		private void UpdateChartGrid()
		{
			// Calculate the best label interval values
			double scatterPlotWidth = m_chart.Width * m_scatterPlot.Position.Width / 100.0;
			double scatterPlotHeight = m_chart.Height * m_scatterPlot.Position.Height / 100.0;

			int countLabelsX = LabelCount(scatterPlotWidth);
			int countLabelsY = LabelCount(scatterPlotHeight);

			// The label interval follows the current zoom window, roughly one label per 100
			// pixels. Example: a 400-pixel-wide plot showing 0..50 gives 4 labels and an interval
			// of 12.5.
			double intervalX = (m_scatterPlot.AxisX.ScaleView.ViewMaximum - m_scatterPlot.AxisX.ScaleView.ViewMinimum) / countLabelsX;
			double intervalY = (m_scatterPlot.AxisY.ScaleView.ViewMaximum - m_scatterPlot.AxisY.ScaleView.ViewMinimum) / countLabelsY;

			// Guards against an empty or inverted view, which would give a non-positive interval
			// the chart cannot use.
			if (intervalX <= 0) intervalX = 1;
			if (intervalY <= 0) intervalY = 1;

			m_scatterPlot.AxisX.Interval = intervalX;
			m_scatterPlot.AxisY.Interval = intervalY;

			m_xAxisHistogram.AxisX.Interval = intervalX;
			m_yAxisHistogram.AxisX.Interval = intervalY;
		}

		/// <summary>
		/// Returns the inner chart area as a rectangle
		/// </summary>
		/// <param name="chart">The chart area element to parse</param>
		/// <param name="args">The paint event args</param>
		/// <returns>The inner chart area as a rectangle</returns>
		private RectangleF GetInnerChartArea(ChartArea chart, ChartPaintEventArgs args)
		{
			// Position and InnerPlotPosition are percentages; the inner plot is a percentage of
			// the area, which is itself a percentage of the chart, so both are applied in turn.
			RectangleF absolouteChartPosition = args.ChartGraphics.GetAbsoluteRectangle(chart.Position.ToRectangleF());
			return new RectangleF(absolouteChartPosition.X + (chart.InnerPlotPosition.X * absolouteChartPosition.Width / 100f),
									absolouteChartPosition.Y + (chart.InnerPlotPosition.Y * absolouteChartPosition.Height / 100f),
									(absolouteChartPosition.Width * chart.InnerPlotPosition.Width) / 100f,
									(absolouteChartPosition.Height * chart.InnerPlotPosition.Height) / 100f);
		}

		/// <summary>
		/// Calculate the bitmaps representing the heat maps before the chart control prepares to draw
		/// </summary>
		private void OnChartPrePaint(object sender, ChartPaintEventArgs e)
		{
			// Draw the items
			if (!Equals(e.ChartElement, m_scatterPlot)) return;

			// Get the inner chart area in absolute terms
			RectangleF innerChartArea = GetInnerChartArea(m_scatterPlot, e);

			// Determine parameters to use for the calculation
			AxisScaleView viewX = m_scatterPlot.AxisX.ScaleView;
			AxisScaleView viewY = m_scatterPlot.AxisY.ScaleView;

			// The bitmaps cover the visible zoom window, not the full range, which is why every
			// view change marks them stale.
			DataRange rangeX = new DataRange() { Min = viewX.ViewMinimum, Max = viewX.ViewMaximum };
			DataRange rangeY = new DataRange() { Min = viewY.ViewMinimum, Max = viewY.ViewMaximum };

			// Groups
			if (!m_allGroupsBufferUpToDate && m_showBackground)
			{
				if (m_allGroupsBufferedImage != null) m_allGroupsBufferedImage.Dispose();

				var groupData = new ScatterPlotGroupData()
				{
					Width = (int)innerChartArea.Width,
					Height = (int)innerChartArea.Height,
					RangeX = rangeX,
					RangeY = rangeY,
					ScaleX = m_xScale,
					ScaleY = m_yScale,
					MaxTimeX = m_maxTimeX,
					Groups = m_allGroups
				};

				m_allGroupsBufferedImage = ScatterplotRenderer.CalculateGroupColorImage(groupData, m_visualizationMode == VisualizationMode.Scatterplot, false);

				m_allGroupsBufferUpToDate = true;
			}

			// Items
			if (!m_allItemsBufferUpToDate && m_showBackground)
			{
				// The old image is disposed before replacement to release its GDI handle.
				if (m_allItemsBufferedImage != null) m_allItemsBufferedImage.Dispose();

				var groupData = new ScatterplotItemData()
				{
					Width = (int)innerChartArea.Width / 4,
					Height = (int)innerChartArea.Height / 4,
					RangeX = rangeX,
					RangeY = rangeY,
					ScaleX = m_xScale,
					ScaleY = m_yScale,
					Items = m_allItems
				};

				if (m_showComparison)
					m_allItemsBufferedImage = ScatterplotRenderer.CalculateComparisonHeightMap(groupData, false);
				else
					m_allItemsBufferedImage = ScatterplotRenderer.CalculateHeightMap(groupData);

				m_allItemsBufferUpToDate = true;
			}

			// Selected groups
			if (!m_selectedGroupsBufferUpToDate)
			{
				if (m_selectedGroupsBufferedImage != null) m_selectedGroupsBufferedImage.Dispose();

				var groupData = new ScatterPlotGroupData()
				{
					Width = (int)innerChartArea.Width,
					Height = (int)innerChartArea.Height,
					RangeX = rangeX,
					RangeY = rangeY,
					ScaleX = m_xScale,
					ScaleY = m_yScale,
					MaxTimeX = m_maxTimeX,
					Groups = m_selectedGroups
				};

				m_selectedGroupsBufferedImage = ScatterplotRenderer.CalculateGroupColorImage(groupData, m_visualizationMode == VisualizationMode.Scatterplot, true);

				m_selectedGroupsBufferUpToDate = true;
			}

			// Selected items
			if (!m_selectedItemsBufferUpToDate)
			{
				if (m_selectedItemsBufferedImage != null) m_selectedItemsBufferedImage.Dispose();

				var groupData = new ScatterplotItemData()
				{
					Width = (int)innerChartArea.Width / 4,
					Height = (int)innerChartArea.Height / 4,
					RangeX = rangeX,
					RangeY = rangeY,
					ScaleX = m_xScale,
					ScaleY = m_yScale,
					Items = m_selectedItems
				};

				if (m_showComparison)
					m_selectedItemsBufferedImage = ScatterplotRenderer.CalculateComparisonHeightMap(groupData, true);
				else
					m_selectedItemsBufferedImage = ScatterplotRenderer.CalculateColorMap(groupData);

				m_selectedItemsBufferUpToDate = true;
			}

			// Draw everything
			Region prevClip = e.ChartGraphics.Graphics.Clip;
			InterpolationMode prevInterpolationMode = e.ChartGraphics.Graphics.InterpolationMode;
			e.ChartGraphics.Graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
			// Clipping to the inner plot keeps the images off the axes and labels; the previous
			// clip and interpolation mode are restored afterwards because the Graphics object is
			// shared with the chart's own drawing.
			e.ChartGraphics.Graphics.Clip = new Region(innerChartArea);

			if (m_allGroupsBufferedImage != null && m_showBackground && m_showGroups)
				e.ChartGraphics.Graphics.DrawImage(m_allGroupsBufferedImage, innerChartArea);

			if (m_allItemsBufferedImage != null && m_showBackground)
				e.ChartGraphics.Graphics.DrawImage(m_allItemsBufferedImage, innerChartArea);

			if (m_selectedGroupsBufferedImage != null && m_showGroups)
				e.ChartGraphics.Graphics.DrawImage(m_selectedGroupsBufferedImage, innerChartArea);

			if (m_selectedItemsBufferedImage != null)
				e.ChartGraphics.Graphics.DrawImage(m_selectedItemsBufferedImage, innerChartArea);

			e.ChartGraphics.Graphics.Clip = prevClip;
			e.ChartGraphics.Graphics.InterpolationMode = prevInterpolationMode;
		}

		/// <summary>
		/// Updates the UI after the bitmaps are finished
		/// </summary>
		private void OnChartPostPaint(object sender, ChartPaintEventArgs e)
		{
			PaintXMarker(sender, e);
			PaintYMarker(sender, e);
		}

		/// <summary>
		/// Draw the marker after the scatterplot has been calculated
		/// </summary>
		private void PaintXMarker(object sender, ChartPaintEventArgs e)
		{
			if (!DataRange.IsValidNumber(m_xMarker)) return;

			ChartArea artifact = null;
			if (Equals(e.ChartElement, m_scatterPlot))
				artifact = m_scatterPlot;
			else if (Equals(e.ChartElement, m_xAxisHistogram))
				artifact = m_xAxisHistogram;

			if (artifact == null) return;

			AxisScaleView viewX = artifact.AxisX.ScaleView;

			// Markers are given in raw units and scaled here to match the axis; a marker outside
			// the visible window is not drawn.
			double xScaledMarker = m_xMarker * m_xScale;
			if (xScaledMarker < viewX.ViewMinimum || xScaledMarker > viewX.ViewMaximum) return;

			RectangleF innerChartArea = GetInnerChartArea(artifact, e);
			// Linear map from the view window to pixels. Example: view 0..100, marker at 25, inner
			// area X=50 and width 400 gives 150.
			double posXMarker = ((xScaledMarker - viewX.ViewMinimum) / (viewX.ViewMaximum - viewX.ViewMinimum)) * innerChartArea.Width + innerChartArea.X;

			e.ChartGraphics.Graphics.FillRectangle(new SolidBrush(Color.FromArgb(150, 0, 255, 255)), new Rectangle((int)posXMarker - MarkerWidth / 2, (int)innerChartArea.Y, MarkerWidth, (int)innerChartArea.Height));
		}

		/// <summary>
		/// Draw the marker after the scatterplot has been calculated
		/// </summary>
		private void PaintYMarker(object sender, ChartPaintEventArgs e)
		{
			if (!DataRange.IsValidNumber(m_yMarker)) return;

			ChartArea artifact = null;
			if (Equals(e.ChartElement, m_scatterPlot))
				artifact = m_scatterPlot;
			else if (Equals(e.ChartElement, m_yAxisHistogram))
				artifact = m_yAxisHistogram;

			if (artifact == null) return;

			// The Y marker always uses the scatter plot's Y view, also when drawn on the Y
			// histogram; the two are kept in step by OnChartAxisViewChanged.
			AxisScaleView viewY = m_scatterPlot.AxisY.ScaleView;

			double yScaledMarker = m_yMarker * m_yScale;
			if (yScaledMarker < viewY.ViewMinimum || yScaledMarker > viewY.ViewMaximum) return;

			RectangleF innerChartArea = GetInnerChartArea(artifact, e);
			// Pixel Y grows downward, so the value position is flipped against the height.
			double posYMarker = innerChartArea.Height - ((yScaledMarker - viewY.ViewMinimum) / (viewY.ViewMaximum - viewY.ViewMinimum)) * innerChartArea.Height + innerChartArea.Y;

			e.ChartGraphics.Graphics.FillRectangle(new SolidBrush(Color.FromArgb(150, 0, 255, 255)), new Rectangle((int)innerChartArea.X, (int)posYMarker - MarkerWidth / 2, (int)innerChartArea.Width, MarkerWidth));
		}

		/// <summary>
		/// Update the relating aixs and charts after the live zoom event has occured
		/// </summary>
		private void OnChartAxisViewChanged(object sender, ViewEventArgs e)
		{
			// Ignores view changes caused by the control itself, for example from ResetZoom, so
			// linked zooms do not echo back.
			if (m_isUpdatingUI) return;

			m_isZooming = true;

			if (Equals(e.ChartArea, m_scatterPlot))
			{
				// The Y histogram shows Y values on its own X axis, so scatter Y maps to histogram
				// X.
				if (e.Axis.AxisName == AxisName.X)
					m_xAxisHistogram.AxisX.ScaleView.Zoom(e.ChartArea.AxisX.ScaleView.ViewMinimum, e.ChartArea.AxisX.ScaleView.ViewMaximum);
				else if (e.Axis.AxisName == AxisName.Y)
					m_yAxisHistogram.AxisX.ScaleView.Zoom(e.ChartArea.AxisY.ScaleView.ViewMinimum, e.ChartArea.AxisY.ScaleView.ViewMaximum);
			}
			else if (Equals(e.ChartArea, m_xAxisHistogram))
			{
				if (e.Axis.AxisName == AxisName.X)
					m_scatterPlot.AxisX.ScaleView.Zoom(e.ChartArea.AxisX.ScaleView.ViewMinimum, e.ChartArea.AxisX.ScaleView.ViewMaximum);
			}
			else if (Equals(e.ChartArea, m_yAxisHistogram))
			{
				if (e.Axis.AxisName == AxisName.X)
					m_scatterPlot.AxisY.ScaleView.Zoom(e.ChartArea.AxisX.ScaleView.ViewMinimum, e.ChartArea.AxisX.ScaleView.ViewMaximum);
			}

			UpdateChartGrid();

			m_allItemsBufferUpToDate = false;
			m_allGroupsBufferUpToDate = false;
			m_selectedItemsBufferUpToDate = false;
			m_selectedGroupsBufferUpToDate = false;
		}

		/// <summary>
		/// Called if the chart shall resize
		/// </summary>
		private void OnChartResize(object sender, EventArgs e)
		{
			// A resize changes pixel sizes of the bitmaps and grid, so the update runs right away.
			m_necessaryUpdates |= UpdateFlags.Resize;
			UpdateVisualization();
		}

		/// <summary>
		/// Updates the histograms after the Range selection of the scatterplot has occured.
		/// </summary>
		private void OnChartSelectionRangeChanging(object sender, CursorEventArgs e)
		{
			// While zooming, cursor events are zoom drags and must not be mirrored as a selection.
			if (m_isUpdatingUI || m_isZooming || !HasData()) return;

			Focus();

			if (Equals(e.ChartArea, m_scatterPlot))
			{
				if (e.Axis.AxisName == AxisName.X)
				{
					// m_isUpdatingUI stops the mirrored assignment from re-entering this handler
					// through the chart's events.
					m_isUpdatingUI = true;
					m_xAxisHistogram.CursorX.SelectionStart = e.NewSelectionStart;
					m_xAxisHistogram.CursorX.SelectionEnd = e.NewSelectionEnd;
					m_isUpdatingUI = false;
				}
				else if (e.Axis.AxisName == AxisName.Y)
				{
					m_isUpdatingUI = true;
					m_yAxisHistogram.CursorX.SelectionStart = e.NewSelectionStart;
					m_yAxisHistogram.CursorX.SelectionEnd = e.NewSelectionEnd;
					m_isUpdatingUI = false;
				}
			}
			else if (Equals(e.ChartArea, m_xAxisHistogram))
			{
				if (e.Axis.AxisName == AxisName.X)
				{
					m_isUpdatingUI = true;
					m_scatterPlot.CursorX.SelectionStart = e.NewSelectionStart;
					m_scatterPlot.CursorX.SelectionEnd = e.NewSelectionEnd;
					m_isUpdatingUI = false;
				}
			}
			else if (Equals(e.ChartArea, m_yAxisHistogram))
			{
				if (e.Axis.AxisName == AxisName.X)
				{
					m_isUpdatingUI = true;
					m_scatterPlot.CursorY.SelectionStart = e.NewSelectionStart;
					m_scatterPlot.CursorY.SelectionEnd = e.NewSelectionEnd;
					m_isUpdatingUI = false;
				}
			}
		}

		/// <summary>
		/// Updates the histograms after the Range selection of the scatterplot has occured.
		/// </summary>
		private void OnChartSelectionRangeChanged(object sender, CursorEventArgs e)
		{
			if (m_isUpdatingUI || !HasData()) return;
			// The final range goes through the same mirroring so both linked areas end on
			// identical bounds.
			OnChartSelectionRangeChanging(sender, e);
		}

		/// <summary>
		/// Reports the hover information for the moused-over pixel
		/// </summary>
		private void OnChartGetToolTipText(object sender, ToolTipEventArgs e)
		{
			switch (e.HitTestResult.ChartElementType)
			{
				case ChartElementType.PlottingArea:
				case ChartElementType.Gridlines:
				case ChartElementType.DataPoint:
				case ChartElementType.Annotation:
				{
					GetHoveredRange(new Point(e.X, e.Y), out double? x, out double? y, out long? count, out long? selectedCount, out long? id);
					FireChartHovered(x, y, count, selectedCount, id);
				}
				break;

				default:
				{
					FireChartHovered(null, null, null, null, null);
				}
				break;
			}
		}

		/// <summary>
		/// Hides the hover info from the UI.
		/// </summary>
		private void OnChartMouseLeave(object sender, EventArgs e)
		{
			FireChartHovered(null, null, null, null, null);
		}

		/// <summary>
		/// Decides between zooming and selecting and prepares the selection cursors.
		/// </summary>
		private void OnChartMouseDown(object sender, MouseEventArgs e)
		{
			if (!HasData()) return;

			// Ctrl inverts the default: with ZoomIsPrimaryInteraction false, a Ctrl-drag zooms and
			// a plain drag selects.
			m_isZooming = ZoomIsPrimaryInteraction ^ ModifierKeys.HasFlag(Keys.Control);
			m_scatterPlot.AxisX.ScaleView.Zoomable = m_isZooming;
			m_scatterPlot.AxisY.ScaleView.Zoomable = m_isZooming;
			m_xAxisHistogram.AxisX.ScaleView.Zoomable = m_isZooming;
			m_yAxisHistogram.AxisX.ScaleView.Zoomable = m_isZooming;

			m_mouseDownComponent = GetChartComponent(e.Location);

			m_isUpdatingUI = true;
			// Dragging in one histogram selects the full extent of the other axis, so the scatter
			// selection becomes a full-height or full-width band.
			if (m_mouseDownComponent == ChartComponent.XAxisHistogram)
			{
				m_scatterPlot.CursorY.SelectionStart = m_scatterPlot.AxisY.Minimum;
				m_scatterPlot.CursorY.SelectionEnd = m_scatterPlot.AxisY.Maximum;
				m_yAxisHistogram.CursorX.SelectionStart = m_scatterPlot.AxisY.Minimum;
				m_yAxisHistogram.CursorX.SelectionEnd = m_scatterPlot.AxisY.Maximum;
			}
			else if (m_mouseDownComponent == ChartComponent.YAxisHistogram)
			{
				m_scatterPlot.CursorX.SelectionStart = m_scatterPlot.AxisX.Minimum;
				m_scatterPlot.CursorX.SelectionEnd = m_scatterPlot.AxisX.Maximum;
				m_xAxisHistogram.CursorX.SelectionStart = m_scatterPlot.AxisX.Minimum;
				m_xAxisHistogram.CursorX.SelectionEnd = m_scatterPlot.AxisX.Maximum;
			}
			m_isUpdatingUI = false;
		}

		/// <summary>
		/// Returns the chart component under a given mouse position
		/// </summary>
		/// <param name="mousePosition">Position of the mouse</param>
		/// <returns>The chart component</returns>
		private ChartComponent GetChartComponent(Point mousePosition)
		{
			// Converted to percent of the chart to compare with ChartArea.Position, which is in
			// percent.
			double x = 100.0 * mousePosition.X / m_chart.Width;
			double y = 100.0 * mousePosition.Y / m_chart.Height;

			// The leftmost 5% and bottom 5% strips count as the axis-title hit areas, except in
			// the mode where that axis is not shown; these checks win over the chart areas.
			if (VisualizationType != VisualizationMode.ColumnChart && x < 5)
				return ChartComponent.YAxisTitle;
			else if (VisualizationType != VisualizationMode.BarChart && y > 95)
				return ChartComponent.XAxisTitle;

			if (IsInChartArea(m_scatterPlot, x, y))
				return ChartComponent.ScatterPlot;
			else if (IsInChartArea(m_xAxisHistogram, x, y))
				return ChartComponent.XAxisHistogram;
			else if (IsInChartArea(m_yAxisHistogram, x, y))
				return ChartComponent.YAxisHistogram;
			else
				return ChartComponent.None;
		}

		/// <summary>
		/// Returns whether the specified point is located in the given area.
		/// </summary>
		private bool IsInChartArea(ChartArea area, double x, double y)
		{
			if (x < area.Position.X) return false;
			if (area.Position.Right < x) return false;
			if (y < area.Position.Y) return false;
			if (area.Position.Bottom < y) return false;

			return true;
		}

		private enum ChartComponent
		{
			None,
			ScatterPlot,
			XAxisHistogram,
			YAxisHistogram,
			XAxisTitle,
			YAxisTitle
		}

		/// <summary>
		/// Reports the selection or the clicked axis title when the mouse button is released.
		/// </summary>
		private void OnChartMouseUp(object sender, MouseEventArgs e)
		{
			// Do not do anything if there is no data
			if (m_isZooming || !HasData()) return;

			// A title click counts only if press and release hit the same title.
			ChartComponent chartComponentUp = GetChartComponent(e.Location);

			if (chartComponentUp == ChartComponent.XAxisTitle && m_mouseDownComponent == chartComponentUp)
			{
				FireAxisTitleClicked(true);
				return;
			}
			else if (chartComponentUp == ChartComponent.YAxisTitle && m_mouseDownComponent == chartComponentUp)
			{
				FireAxisTitleClicked(false);
				return;
			}

			// Calculate the relevant information
			DataRange? rangeX = null;
			DataRange? rangeY = null;

			double xStartValue = Math.Min(m_scatterPlot.CursorX.SelectionStart, m_scatterPlot.CursorX.SelectionEnd);
			double xEndValue = Math.Max(m_scatterPlot.CursorX.SelectionStart, m_scatterPlot.CursorX.SelectionEnd);

			double yStartValue = Math.Min(m_scatterPlot.CursorY.SelectionStart, m_scatterPlot.CursorY.SelectionEnd);
			double yEndValue = Math.Max(m_scatterPlot.CursorY.SelectionStart, m_scatterPlot.CursorY.SelectionEnd);

			// A zero-width selection on an axis means the user clicked rather than dragged on it.
			bool isXClick = Math.Abs(xEndValue - xStartValue) <= 0.0;
			bool isYClick = Math.Abs(yEndValue - yStartValue) <= 0.0;

			// In a histogram only one axis can be dragged, so the other axis's click state is
			// taken from it.
			if (chartComponentUp == ChartComponent.XAxisHistogram)
				isYClick = isXClick;
			else if (chartComponentUp == ChartComponent.YAxisHistogram)
				isXClick = isYClick;

			if (isXClick && isYClick)
			{
				// A click is widened by about 4 pixels each way to make single objects hittable.
				// pixelInterval takes 85% of the area as the inner plot width. Example: view width
				// 100 over 400 pixels adds 1 on each side.
				double xViewWidth = m_scatterPlot.AxisX.ScaleView.ViewMaximum - m_scatterPlot.AxisX.ScaleView.ViewMinimum;
				double pixelInterval = 0.85 * m_scatterPlot.Position.Width * m_chart.Width / 100;
				double add = xViewWidth / pixelInterval * 4;

				xStartValue -= add;
				xEndValue += add;

				double yViewHeight = m_scatterPlot.AxisY.ScaleView.ViewMaximum - m_scatterPlot.AxisY.ScaleView.ViewMinimum;
				pixelInterval = 0.85 * m_scatterPlot.Position.Height * m_chart.Height / 100;
				add = yViewHeight / pixelInterval * 4;

				yStartValue -= add;
				yEndValue += add;

				// Values are divided by the scale to go back to raw data units, which
				// GetItemsInRange compares against.
				if (chartComponentUp != ChartComponent.YAxisHistogram)
					rangeX = new DataRange() { Min = xStartValue / m_xScale, Max = xEndValue / m_xScale };

				if (chartComponentUp != ChartComponent.XAxisHistogram)
					rangeY = new DataRange() { Min = yStartValue / m_yScale, Max = yEndValue / m_yScale };
			}
			else if (isXClick)
				rangeY = new DataRange() { Min = yStartValue / m_yScale, Max = yEndValue / m_yScale };
			else if (isYClick)
				rangeX = new DataRange() { Min = xStartValue / m_xScale, Max = xEndValue / m_xScale };
			else
			{
				if (chartComponentUp != ChartComponent.YAxisHistogram)
					rangeX = new DataRange() { Min = xStartValue / m_xScale, Max = xEndValue / m_xScale };

				if (chartComponentUp != ChartComponent.XAxisHistogram)
					rangeY = new DataRange() { Min = yStartValue / m_yScale, Max = yEndValue / m_yScale };
			}

			Dictionary<int, DataItem[]> items;
			Dictionary<int, DataGroup[]> groups;

			if (isXClick && isYClick)
			{
				GetFirstItemInRange(rangeX, rangeY, out items, out groups, false);
				// A click on empty space changes nothing instead of clearing the selection.
				if (items.Count == 0 && groups.Count == 0) return;
			}
			else
				GetItemsInRange(rangeX, rangeY, out items, out groups, false);

			FireSelectionChanged(items, groups);
		}

		private void GetHoveredRange(Point mousePosition, out double? xValue, out double? yValue, out long? count, out long? selectedCount, out long? id)
		{
			xValue = null;
			yValue = null;
			count = null;
			selectedCount = null;
			id = null;

			try
			{
				// Check if chart is defined
				if (m_visualizationMode != VisualizationMode.BarChart)
				{
					double xPos = m_xAxisHistogram.AxisX.PixelPositionToValue(mousePosition.X);
					if (m_xAxisHistogram.AxisX.ScaleView.ViewMinimum <= xPos && xPos <= m_xAxisHistogram.AxisX.ScaleView.ViewMaximum)
						xValue = xPos;
				}

				if (m_visualizationMode != VisualizationMode.ColumnChart)
				{
					double yPos = m_yAxisHistogram.AxisX.PixelPositionToValue(mousePosition.Y);
					if (m_yAxisHistogram.AxisX.ScaleView.ViewMinimum <= yPos && yPos <= m_yAxisHistogram.AxisX.ScaleView.ViewMaximum)
						yValue = yPos;
				}

				DataRange? rangeX = null;
				DataRange? rangeY = null;
				if (xValue != null)
				{
					// The hover window spans 4 pixels right of the cursor in X and 4 pixels below
					// it in Y; lower pixels mean lower values, so the +4 point is the Y minimum.
					rangeX = new DataRange()
					{
						Min = xValue.Value / m_xScale,
						Max = m_xAxisHistogram.AxisX.PixelPositionToValue(mousePosition.X + 4) / m_xScale
					};
				}
				if (yValue != null)
				{
					rangeY = new DataRange()
					{
						Min = m_yAxisHistogram.AxisX.PixelPositionToValue(mousePosition.Y + 4) / m_yScale,
						Max = yValue.Value / m_yScale
					};
				}

				if (rangeX != null || rangeY != null)
				{
					// Get ids
					GetItemsInRange(rangeX, rangeY, out var selectedItems, out var selectedGroups, true);
					selectedCount = 0L;
					if (selectedItems.Count > 0)
					{
						var selectedSeries = selectedItems.First();
						id = selectedSeries.Value.FirstOrDefault()?.Id;

						foreach (var array in selectedItems.Values)
							selectedCount += array.Length;
					}

					if (selectedGroups.Count > 0)
					{
						if (id == null)
						{
							var selectedSeries = selectedGroups.First();
							id = selectedSeries.Value.FirstOrDefault()?.Id;
						}

						foreach (var array in selectedGroups.Values)
							selectedCount += array.Length;
					}

					// Zero counts are reported as null so the host can hide them.
					if (selectedCount == 0L) selectedCount = null;

					// Get counts
					GetItemsInRange(rangeX, rangeY, out var items, out var groups, false);
					count = 0L;
					if (items.Count > 0)
					{
						if (id == null)
						{
							var firstSeries = items.First();
							id = firstSeries.Value.FirstOrDefault()?.Id;
						}

						foreach (var array in items.Values)
							count += array.Length;
					}

					if (groups.Count > 0)
					{
						if (id == null)
						{
							var firstSeries = groups.First();
							id = firstSeries.Value.FirstOrDefault()?.Id;
						}

						foreach (var array in groups.Values)
							count += array.Length;
					}

					if (count == 0L) count = null;
				}
			}
			catch
			{
				xValue = null;
				yValue = null;
				count = null;
				selectedCount = null;
				id = null;
			}
		}

		/// <summary>
		/// Gets a number of labels that can be displayed on a line depending on its length
		/// </summary>
		/// <param name="size">Size of the line</param>
		/// <returns>The number of labels that can be maximally displayed on the line</returns>
		private static int LabelCount(double size)
		{
			// About one label per 100 pixels, at least one. Example: 250 pixels gives 3.
			return (int)Math.Max(1.0, Math.Ceiling(size / 100.0));
		}
		#endregion

		#region Types

		[Flags]
		private enum UpdateFlags
		{
			None = 0,
			Complete = 1,
			RangeX = 2,
			RangeY = 4,
			AllItems = 8,
			AllGroups = 16,
			SelectedItems = 32,
			SelectedGroups = 64,
			Resize = 128
		}

		/// <summary>
		/// The available visualization modes.
		/// </summary>
		public enum VisualizationMode
		{
			Scatterplot = 0,
			TimelinePlot = 1,
			ColumnChart = 2,
			BarChart = 3
		}

		#endregion

		#region Component Designer

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			components = new Container();
			ChartArea scatterPlotArea = new ChartArea();
			ChartArea xAxisHistogramArea = new ChartArea();
			ChartArea yAxisHistogramArea = new ChartArea();
			Series series1 = new Series();
			Series series2 = new Series();
			Series series3 = new Series();
			m_chart = new Chart();
			m_toolTip = new ToolTip(components);
			((ISupportInitialize)m_chart).BeginInit();
			SuspendLayout();
			//
			// scatterPlotArea
			//
			scatterPlotArea.AlignmentOrientation = AreaAlignmentOrientations.Vertical | AreaAlignmentOrientations.Horizontal;
			scatterPlotArea.AxisX.IsMarginVisible = false;
			scatterPlotArea.AxisX.LabelStyle.Format = "0.####";
			scatterPlotArea.AxisX.ScrollBar.BackColor = SystemColors.Control;
			scatterPlotArea.AxisX.ScrollBar.ButtonColor = SystemColors.ScrollBar;
			scatterPlotArea.AxisX.ScrollBar.LineColor = SystemColors.ControlDarkDark;
			scatterPlotArea.AxisX.Title = "Mean Intensity (Ch1)";
			scatterPlotArea.AxisY.IsMarginVisible = false;
			scatterPlotArea.AxisY.LabelStyle.Format = "0.####";
			scatterPlotArea.AxisY.ScrollBar.BackColor = SystemColors.Control;
			scatterPlotArea.AxisY.ScrollBar.ButtonColor = SystemColors.ScrollBar;
			scatterPlotArea.AxisY.ScrollBar.LineColor = SystemColors.ControlDarkDark;
			scatterPlotArea.AxisY.Title = "Surface Area";
			scatterPlotArea.BackImageAlignment = ChartImageAlignmentStyle.Center;
			scatterPlotArea.BackImageWrapMode = ChartImageWrapMode.Scaled;
			scatterPlotArea.CursorX.IsUserSelectionEnabled = true;
			scatterPlotArea.CursorX.SelectionColor = Color.PaleTurquoise;
			scatterPlotArea.CursorY.IsUserSelectionEnabled = true;
			scatterPlotArea.CursorY.SelectionColor = Color.PaleTurquoise;
			scatterPlotArea.Name = "Scatterplot";
			scatterPlotArea.Position.Auto = false;
			scatterPlotArea.Position.Height = 72F;
			scatterPlotArea.Position.Width = 74F;
			scatterPlotArea.Position.X = 1F;
			scatterPlotArea.Position.Y = 25F;
			//
			// xAxisHistogramArea
			//
			xAxisHistogramArea.AlignmentStyle = AreaAlignmentStyles.Position | AreaAlignmentStyles.PlotPosition;
			xAxisHistogramArea.AlignWithChartArea = "Scatterplot";
			xAxisHistogramArea.AxisX.IsMarginVisible = false;
			xAxisHistogramArea.AxisX.LabelStyle.Format = "0.####";
			xAxisHistogramArea.AxisX.ScrollBar.BackColor = SystemColors.Control;
			xAxisHistogramArea.AxisX.ScrollBar.ButtonColor = SystemColors.ScrollBar;
			xAxisHistogramArea.AxisX.ScrollBar.LineColor = SystemColors.ControlDarkDark;
			xAxisHistogramArea.AxisY.IsLogarithmic = true;
			xAxisHistogramArea.CursorX.IsUserSelectionEnabled = true;
			xAxisHistogramArea.CursorX.SelectionColor = Color.PaleTurquoise;
			xAxisHistogramArea.Name = "XAxisHistogram";
			xAxisHistogramArea.Position.Auto = false;
			xAxisHistogramArea.Position.Height = 24F;
			xAxisHistogramArea.Position.Width = 74F;
			xAxisHistogramArea.Position.X = 1F;
			xAxisHistogramArea.Position.Y = 1F;
			//
			// yAxisHistogramArea
			//
			yAxisHistogramArea.AlignmentOrientation = AreaAlignmentOrientations.Horizontal;
			yAxisHistogramArea.AlignmentStyle = AreaAlignmentStyles.Position | AreaAlignmentStyles.PlotPosition;
			yAxisHistogramArea.AlignWithChartArea = "Scatterplot";
			yAxisHistogramArea.AxisX.IsMarginVisible = false;
			yAxisHistogramArea.AxisX.LabelStyle.Format = "0.####";
			yAxisHistogramArea.AxisX.ScrollBar.BackColor = SystemColors.Control;
			yAxisHistogramArea.AxisX.ScrollBar.ButtonColor = SystemColors.ScrollBar;
			yAxisHistogramArea.AxisX.ScrollBar.LineColor = SystemColors.ControlDarkDark;
			yAxisHistogramArea.AxisY.IsLogarithmic = true;
			yAxisHistogramArea.CursorX.IsUserSelectionEnabled = true;
			yAxisHistogramArea.CursorX.SelectionColor = Color.PaleTurquoise;
			yAxisHistogramArea.Name = "YAxisHistogram";
			yAxisHistogramArea.Position.Auto = false;
			yAxisHistogramArea.Position.Height = 74F;
			yAxisHistogramArea.Position.Width = 24F;
			yAxisHistogramArea.Position.X = 76F;
			yAxisHistogramArea.Position.Y = 26F;
			//
			// m_chart
			//
			m_chart.ChartAreas.Add(scatterPlotArea);
			m_chart.ChartAreas.Add(xAxisHistogramArea);
			m_chart.ChartAreas.Add(yAxisHistogramArea);
			m_chart.Dock = DockStyle.Fill;
			m_chart.Location = new Point(0, 0);
			m_chart.Name = "m_chart";
			series1.ChartArea = "Scatterplot";
			series1.ChartType = SeriesChartType.Point;
			series1.Name = "Series1";
			series2.ChartArea = "XAxisHistogram";
			series2.Name = "Series2";
			series3.ChartArea = "YAxisHistogram";
			series3.ChartType = SeriesChartType.Bar;
			series3.Name = "Series3";
			m_chart.Series.Add(series1);
			m_chart.Series.Add(series2);
			m_chart.Series.Add(series3);
			m_chart.Size = new Size(554, 458);
			m_chart.SuppressExceptions = true;
			m_chart.TabIndex = 1;
			m_chart.Text = "chart1";
			m_chart.GetToolTipText += new EventHandler<ToolTipEventArgs>(OnChartGetToolTipText);
			m_chart.SelectionRangeChanging += new EventHandler<CursorEventArgs>(OnChartSelectionRangeChanging);
			m_chart.SelectionRangeChanged += new EventHandler<CursorEventArgs>(OnChartSelectionRangeChanged);
			m_chart.AxisViewChanged += new EventHandler<ViewEventArgs>(OnChartAxisViewChanged);
			m_chart.PostPaint += new EventHandler<ChartPaintEventArgs>(OnChartPostPaint);
			m_chart.PrePaint += new EventHandler<ChartPaintEventArgs>(OnChartPrePaint);
			m_chart.MouseDown += new MouseEventHandler(OnChartMouseDown);
			m_chart.MouseLeave += new EventHandler(OnChartMouseLeave);
			m_chart.MouseUp += new MouseEventHandler(OnChartMouseUp);
			m_chart.Resize += new EventHandler(OnChartResize);
			//
			// m_toolTip
			//
			m_toolTip.AutoPopDelay = 5000;
			m_toolTip.InitialDelay = 0;
			m_toolTip.ReshowDelay = 0;
			m_toolTip.ShowAlways = true;
			//
			// Visualization
			//
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add(m_chart);
			Name = "Visualization";
			Size = new Size(554, 458);
			((ISupportInitialize)m_chart).EndInit();
			ResumeLayout(false);
		}

		#endregion
	}
}
