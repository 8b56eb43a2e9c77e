/*
 * Supports highlighting of grid columns: an inheritable attached flag marks an element and passes
 * its value on to descendants, two resource keys name the highlighted cell styles, and a style
 * selector picks a plain or alternating highlighted style by row parity.
 */
using System.Windows;
using System.Windows.Controls;

namespace Vision.Wpf.Theme;

public static class SfDataGridColumnHighlightHelper
{
    public static readonly DependencyProperty IsHighlightColumnProperty = DependencyProperty.RegisterAttached(
        "IsHighlightColumn", typeof (bool), typeof (SfDataGridColumnHighlightHelper), new FrameworkPropertyMetadata(
            false, FrameworkPropertyMetadataOptions.Inherits));

    public static void SetIsHighlightColumn(DependencyObject element, bool value)
    {
        element.SetValue(IsHighlightColumnProperty, value);
    }

    public static bool GetIsHighlightColumn(DependencyObject element)
    {
        return (bool) element.GetValue(IsHighlightColumnProperty);
    }

    public static ComponentResourceKey CellHighlighted { get; } = new ComponentResourceKey { ResourceId = "Calnera.SfDataGrid.Cell.Highlighted" };

    public static ComponentResourceKey AlternatingCellHighlighted { get; } = new ComponentResourceKey { ResourceId = "Calnera.SfDataGrid.Cell.Alternating.Highlighted" };
}

public class SfHighlightedColumnCellStyleSelector : StyleSelector
{
    public Style? HighlightedCellStyle { get; set; }
    public Style? HighlightedCellStyleAlternate { get; set; }

    public override Style? SelectStyle(object? item, DependencyObject container)
    {
        // Containers that are not grid cells have no row index to check, so they get the plain
        // highlighted style.
        if (container is not Syncfusion.UI.Xaml.Grid.GridCell c)
        {
            return HighlightedCellStyle;
        }

        // Even row indices take the alternate style when one is set; for example row 4 gives 4 % 2
        // == 0 and the alternate style, while row 3 gets the plain one.
        if (HighlightedCellStyleAlternate is not null && c.ColumnBase.RowIndex % 2 == 0)
        {
            return HighlightedCellStyleAlternate;
        }

        return HighlightedCellStyle;
    }
}
