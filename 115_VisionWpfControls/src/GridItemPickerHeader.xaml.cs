/*
 * Lists header cells for the grid picker, wrapping each item in a GridItemPickerHeaderItem
 * container unless it already is one. When a container is prepared, HeaderItemHeight and
 * HeaderItemWidth are copied onto it as a fixed Height and Width, so every header cell shares one
 * size set on the header.
 */
using System.Windows;
using System.Windows.Controls;

namespace Vision.Wpf.Controls;

public class GridItemPickerHeader : ItemsControl
{

    static GridItemPickerHeader()
    {
        FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(GridItemPickerHeader), new FrameworkPropertyMetadata(typeof(GridItemPickerHeader)));
    }

    public static readonly DependencyProperty OrientationProperty =
        DependencyProperty.Register("Orientation", typeof(Orientation), typeof(GridItemPickerHeader), new PropertyMetadata(default(Orientation)));

    public Orientation Orientation
    {
        get { return (Orientation)GetValue(OrientationProperty); }
        set { SetValue(OrientationProperty, value); }
    }

    /// <summary>
    /// The default 0 leaves container height to the container's style; see
    /// PrepareContainerForItemOverride.
    /// </summary>
    public static readonly DependencyProperty HeaderItemHeightProperty =
        DependencyProperty.Register("HeaderItemHeight", typeof(double), typeof(GridItemPickerHeader), new PropertyMetadata(0.0));

    public double HeaderItemHeight
    {
        get { return (double)GetValue(HeaderItemHeightProperty); }
        set { SetValue(HeaderItemHeightProperty, value); }
    }

    public static readonly DependencyProperty HeaderItemWidthProperty =
        DependencyProperty.Register("HeaderItemWidth", typeof(double), typeof(GridItemPickerHeader), new PropertyMetadata(0.0));

    public double HeaderItemWidth
    {
        get { return (double)GetValue(HeaderItemWidthProperty); }
        set { SetValue(HeaderItemWidthProperty, value); }
    }

    protected override bool IsItemItsOwnContainerOverride(object item)
    {
        return item is GridItemPickerHeaderItem;
    }

    protected override DependencyObject GetContainerForItemOverride()
    {
        return new GridItemPickerHeaderItem();
    }

    /// <summary>
    /// Runs once per container as it is generated, and the sizes are read only here, so a later
    /// change to HeaderItemHeight or HeaderItemWidth reaches containers prepared after it, not
    /// those already shown. Only positive values are applied, e.g. HeaderItemWidth 40 sets Width 40
    /// on each new container, while 0 or a negative value leaves Width unset.
    /// </summary>
    protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
    {
        base.PrepareContainerForItemOverride(element, item);

        var itemPickerItem = element as GridItemPickerHeaderItem;

        if (HeaderItemHeight > 0)
        {
            itemPickerItem!.SetValue(FrameworkElement.HeightProperty, HeaderItemHeight);
        }

        if (HeaderItemWidth > 0)
        {
            itemPickerItem!.SetValue(FrameworkElement.WidthProperty, HeaderItemWidth);
        }

    }

}
