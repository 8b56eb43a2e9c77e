/*
 * Content container for one header cell, whose only code points its default style key at this
 * type.
 */
using System.Windows;
using System.Windows.Controls;

namespace Vision.Wpf.Controls;

public class GridItemPickerHeaderItem : ContentControl
{

    static GridItemPickerHeaderItem()
    {
        FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(GridItemPickerHeaderItem), new FrameworkPropertyMetadata(typeof(GridItemPickerHeaderItem)));
    }

}
