/*
 * Reports whether the column behind a Syncfusion grid column context menu is currently sorted in
 * the ListSortDirection given as the ConverterParameter.
 */
using Syncfusion.UI.Xaml.Grid;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Vision.Wpf.Controls;

[MarkupExtensionReturnType(typeof(IValueConverter))]
public sealed class SfDataGridColumnSortedConverter : MarkupExtension, IValueConverter
{
	public static readonly SfDataGridColumnSortedConverter Instance = new();

	public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	{
		if (value is GridColumnContextMenuInfo gridColumnContextMenuInfo)
		{
			// Finds this column's entry among the grid's sort descriptions by its MappingName, so
			// other sorted columns don't affect the result.
			var sortColumnDescription = gridColumnContextMenuInfo.DataGrid.SortColumnDescriptions.FirstOrDefault(col => col.ColumnName == gridColumnContextMenuInfo.Column.MappingName);
			if (sortColumnDescription == null)
			{
				// An unsorted column gives false for either direction.
				return false;
			}

			if (parameter is ListSortDirection)
			{
				var sortDirection = (ListSortDirection)parameter;
				return sortColumnDescription.SortDirection == sortDirection;
			}
		}

		// Values that aren't menu info, or a sorted column with a non-direction parameter, give
		// UnsetValue.
		return DependencyProperty.UnsetValue;
	}

	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
	{
		return DependencyProperty.UnsetValue;
	}

	public override object ProvideValue(IServiceProvider serviceProvider)
	{
		return Instance;
	}
}
