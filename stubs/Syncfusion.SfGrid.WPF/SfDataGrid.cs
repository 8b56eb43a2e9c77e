// Stand-in for Syncfusion's WPF data grid (Syncfusion.SfGrid.WPF): the grid with its columns and
// sort descriptions, the cell and the header context-menu info that Vision.Wpf code reads. Only the
// members the calnera code calls.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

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

    /// <summary>
    /// The data grid: its items, columns and column sorting.
    /// </summary>
    [ContentProperty(nameof(Columns))]
    public class SfDataGrid : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            nameof(ItemsSource), typeof(IEnumerable), typeof(SfDataGrid), new PropertyMetadata(null));

        public SfDataGrid()
        {
            Columns = new Columns();
            SortColumnDescriptions = new SortColumnDescriptions();
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public Columns Columns { get; }

        public SortColumnDescriptions SortColumnDescriptions { get; }
    }
}
