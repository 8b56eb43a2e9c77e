// Stand-in for Syncfusion's WPF data grid (Syncfusion.SfGrid.WPF): the grid with its columns and
// sort descriptions, the cell and the header context-menu info that Vision.Wpf code reads, columns
// generated from a DataView, the column dragging/resizing queries and scrolling. Only the members the
// calnera code calls.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.Linq;
using System.Windows.Markup;
using Syncfusion.Data;
using Syncfusion.UI.Xaml.ScrollAxis;

[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.UI.Xaml.Grid")]

namespace Syncfusion.UI.Xaml.Grid
{
    /// <summary>A column bound to the item property named by MappingName.</summary>
    public class GridColumn : DependencyObject
    {
        public static readonly DependencyProperty MappingNameProperty = DependencyProperty.Register(
            nameof(MappingName), typeof(string), typeof(GridColumn), new PropertyMetadata(null));

        public static readonly DependencyProperty CellStyleSelectorProperty = DependencyProperty.Register(
            nameof(CellStyleSelector), typeof(StyleSelector), typeof(GridColumn), new PropertyMetadata(null));

        public string MappingName
        {
            get => (string)GetValue(MappingNameProperty);
            set => SetValue(MappingNameProperty, value);
        }

        public StyleSelector CellStyleSelector
        {
            get => (StyleSelector)GetValue(CellStyleSelectorProperty);
            set => SetValue(CellStyleSelectorProperty, value);
        }

        public string HeaderText { get; set; }

        /// <summary>The set width; NaN sizes the column automatically.</summary>
        public double Width { get; set; } = double.NaN;

        public double MinimumWidth { get; set; }

        /// <summary>The width shown: the set width, at least the minimum (a default width for auto columns).</summary>
        public double ActualWidth => Math.Max(MinimumWidth, double.IsNaN(Width) ? 100 : Width);

        public bool IsHidden { get; set; }

        public bool AllowResizing { get; set; } = true;
    }

    /// <summary>A column of numbers, shown with a fixed count of decimal digits.</summary>
    public class GridNumericColumn : GridColumn
    {
        public int NumberDecimalDigits { get; set; } = 2;
    }

    /// <summary>A column of text.</summary>
    public class GridTextColumn : GridColumn
    {
    }

    /// <summary>The grid's columns; Changed fires after every change of the collection.</summary>
    public class Columns : ObservableCollection<GridColumn>
    {
        public event EventHandler Changed;

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>Sorting of one column.</summary>
    public class SortColumnDescription
    {
        public string ColumnName { get; set; }

        public ListSortDirection SortDirection { get; set; }
    }

    public class SortColumnDescriptions : ObservableCollection<SortColumnDescription>
    {
    }

    /// <summary>Row and column of a cell's data.</summary>
    public class DataColumnBase
    {
        public int RowIndex { get; set; }

        public int ColumnIndex { get; set; }

        public GridColumn GridColumn { get; set; }
    }

    /// <summary>A cell of the grid.</summary>
    public class GridCell : ContentControl
    {
        public DataColumnBase ColumnBase { get; set; }
    }

    /// <summary>What a column header's context menu is opened for.</summary>
    public class GridColumnContextMenuInfo
    {
        public SfDataGrid DataGrid { get; set; }

        public GridColumn Column { get; set; }
    }

    /// <summary>Why a column drag is queried.</summary>
    public enum QueryColumnDraggingReason
    {
        DragStarting,
        DragStarted,
        Dragging,
        Dropping,
        Dropped
    }

    public class GridCancelEventArgs : CancelEventArgs
    {
        public GridCancelEventArgs(object originalSender) { OriginalSender = originalSender; }

        public object OriginalSender { get; }
    }

    /// <summary>A column is dragged from one display index to another (-1: no drop position).</summary>
    public class QueryColumnDraggingEventArgs : GridCancelEventArgs
    {
        public QueryColumnDraggingEventArgs(object originalSender) : base(originalSender) { }

        public int From { get; set; }

        public int To { get; set; }

        public QueryColumnDraggingReason Reason { get; set; }
    }

    /// <summary>A column is resized.</summary>
    public class ResizingColumnsEventArgs : GridCancelEventArgs
    {
        public ResizingColumnsEventArgs(object originalSender) : base(originalSender) { }

        public int ColumnIndex { get; set; }

        public double Width { get; set; }
    }

    /// <summary>A column is generated for a field of the items; cancelled, it is not added.</summary>
    public class AutoGeneratingColumnArgs : GridCancelEventArgs
    {
        public AutoGeneratingColumnArgs(GridColumn column, object originalSender) : base(originalSender) { Column = column; }

        public GridColumn Column { get; set; }
    }

    public class GridItemsSourceChangedEventArgs : EventArgs
    {
        public GridItemsSourceChangedEventArgs(object oldItemsSource, object newItemsSource)
        {
            OldItemsSource = oldItemsSource;
            NewItemsSource = newItemsSource;
        }

        public object OldItemsSource { get; }

        public object NewItemsSource { get; }
    }

    public class GridSelectionChangedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// The data grid: its items, columns (generated from a DataView's columns), column sorting and
    /// the selected row.
    /// </summary>
    [ContentProperty(nameof(Columns))]
    public class SfDataGrid : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            nameof(ItemsSource), typeof(IEnumerable), typeof(SfDataGrid), new PropertyMetadata(null, OnItemsSourceChanged));

        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register(
            nameof(SelectedIndex), typeof(int), typeof(SfDataGrid), new PropertyMetadata(-1, OnSelectedIndexChanged));

        private Columns m_columns;

        public SfDataGrid()
        {
            Columns = new Columns();
            SortColumnDescriptions = new SortColumnDescriptions();
            SortComparers = new SortComparers();
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public Columns Columns
        {
            get => m_columns;
            set => m_columns = value ?? new Columns();
        }

        public SortColumnDescriptions SortColumnDescriptions { get; }

        public SortComparers SortComparers { get; }

        public bool AutoGenerateColumns { get; set; } = true;

        public bool AllowDraggingColumns { get; set; }

        public bool AllowResizingColumns { get; set; }

        public bool AllowSorting { get; set; } = true;

        public ContextMenu HeaderContextMenu { get; set; }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        /// <summary>The first visible row and column (the row index counts the header row).</summary>
        public RowColumnIndex ScrolledTo { get; private set; }

        public event EventHandler<AutoGeneratingColumnArgs> AutoGeneratingColumn;

        public event EventHandler<GridItemsSourceChangedEventArgs> ItemsSourceChanged;

        public event EventHandler<QueryColumnDraggingEventArgs> QueryColumnDragging;

        public event EventHandler<ResizingColumnsEventArgs> ResizingColumns;

        public event EventHandler<GridSelectionChangedEventArgs> SelectionChanged;

        public void ScrollInView(RowColumnIndex index)
        {
            ScrolledTo = index;
        }

        /// <summary>Sorts by one column: it replaces the column sorting.</summary>
        public void Sort(string propertyName, ListSortDirection direction)
        {
            SortColumnDescriptions.Clear();
            SortColumnDescriptions.Add(new SortColumnDescription { ColumnName = propertyName, SortDirection = direction });
        }

        /// <summary>Asks whether a column may be dragged from one display index to another.</summary>
        public bool RaiseQueryColumnDragging(int from, int to, QueryColumnDraggingReason reason)
        {
            var args = new QueryColumnDraggingEventArgs(this) { From = from, To = to, Reason = reason };
            QueryColumnDragging?.Invoke(this, args);
            return !args.Cancel;
        }

        /// <summary>Resizes a column unless the ResizingColumns handler cancels it.</summary>
        public bool ResizeColumn(int columnIndex, double width)
        {
            if (!AllowResizingColumns || !Columns[columnIndex].AllowResizing)
                return false;
            var args = new ResizingColumnsEventArgs(this) { ColumnIndex = columnIndex, Width = width };
            ResizingColumns?.Invoke(this, args);
            if (args.Cancel)
                return false;
            Columns[columnIndex].Width = width;
            return true;
        }

        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = (SfDataGrid)d;
            if (grid.AutoGenerateColumns)
                grid.GenerateColumns();
            grid.ItemsSourceChanged?.Invoke(grid, new GridItemsSourceChangedEventArgs(e.OldValue, e.NewValue));
        }

        private static void OnSelectedIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = (SfDataGrid)d;
            grid.SelectionChanged?.Invoke(grid, new GridSelectionChangedEventArgs());
        }

        // One column per field of a DataView (numbers get numeric columns); the handler may change or cancel each.
        private void GenerateColumns()
        {
            Columns.Clear();
            if (!(ItemsSource is DataView view) || view.Table == null)
                return;
            foreach (DataColumn dataColumn in view.Table.Columns)
            {
                Type type = dataColumn.DataType;
                bool numeric = type == typeof(double) || type == typeof(float) || type == typeof(decimal)
                    || type == typeof(int) || type == typeof(long) || type == typeof(short);
                GridColumn column = numeric ? new GridNumericColumn() : new GridTextColumn();
                column.MappingName = dataColumn.ColumnName;
                column.HeaderText = dataColumn.ColumnName;
                var args = new AutoGeneratingColumnArgs(column, this);
                AutoGeneratingColumn?.Invoke(this, args);
                if (!args.Cancel)
                    Columns.Add(args.Column);
            }
        }
    }
}

namespace Syncfusion.UI.Xaml.Grid.Helpers
{
    using Syncfusion.UI.Xaml.ScrollAxis;

    /// <summary>The grid's inner panel, through which its rows and columns scroll.</summary>
    public static class GridHelper
    {
        public static VisualContainer GetVisualContainer(SfDataGrid grid) => new VisualContainer(grid);
    }

    public class VisualContainer
    {
        internal VisualContainer(SfDataGrid grid)
        {
            ScrollColumns = new ScrollColumns(grid);
        }

        public ScrollColumns ScrollColumns { get; }
    }

    /// <summary>Scrolls the grid's columns.</summary>
    public class ScrollColumns
    {
        private readonly SfDataGrid m_grid;

        internal ScrollColumns(SfDataGrid grid) { m_grid = grid; }

        public void ScrollInView(int columnIndex)
        {
            m_grid.ScrollInView(new RowColumnIndex(m_grid.ScrolledTo.RowIndex, columnIndex));
        }
    }
}

namespace Syncfusion.UI.Xaml.ScrollAxis
{
    /// <summary>A row and a column of the grid (-1: any).</summary>
    public struct RowColumnIndex
    {
        public RowColumnIndex(int rowIndex, int columnIndex)
        {
            RowIndex = rowIndex;
            ColumnIndex = columnIndex;
        }

        public int RowIndex { get; set; }

        public int ColumnIndex { get; set; }
    }
}
