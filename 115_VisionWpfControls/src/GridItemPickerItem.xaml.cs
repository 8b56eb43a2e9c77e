/*
 * Represents one selectable cell of a GridItemPicker, holding its Row and Column and its selected
 * and preview-selected state. Mouse and key input on the cell is marked handled and forwarded to
 * the parent GridItemPicker through its Notify methods, together with whether the cell is
 * selectable and, for mouse presses, the pointer position relative to the parent selector. Changes
 * to IsSelected raise the Selected or Unselected routed event, which this type shares with
 * Selector.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Vision.Wpf.Controls;

[DefaultEvent("Selected")]
public class GridItemPickerItem : ContentControl
{

    static GridItemPickerItem()
    {
        FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(GridItemPickerItem), new FrameworkPropertyMetadata(typeof(GridItemPickerItem)));
        // Once lets arrow-key navigation enter the item a single time rather than moving through
        // its children, and Local keeps tab order within the item's own subtree.
        KeyboardNavigation.DirectionalNavigationProperty.OverrideMetadata(typeof(GridItemPickerItem), new FrameworkPropertyMetadata(KeyboardNavigationMode.Once));
        KeyboardNavigation.TabNavigationProperty.OverrideMetadata(typeof(GridItemPickerItem), new FrameworkPropertyMetadata(KeyboardNavigationMode.Local));
        // UI Automation judges the item offscreen from its clipped bounds.
        System.Windows.Automation.AutomationProperties.IsOffscreenBehaviorProperty.OverrideMetadata(typeof(GridItemPickerItem), new FrameworkPropertyMetadata(System.Windows.Automation.IsOffscreenBehavior.FromClip));
    }


    #region Properties

    public static readonly DependencyProperty RowProperty =
        DependencyProperty.Register("Row", typeof(int), typeof(GridItemPickerItem), new PropertyMetadata(0));

    public static readonly DependencyProperty ColumnProperty =
        DependencyProperty.Register("Column", typeof(int), typeof(GridItemPickerItem), new PropertyMetadata(0));

    /// <summary>
    /// Shares the attached property registered by ItemPickerItem; GetUseCustomVisualStates and
    /// SetUseCustomVisualStates below read and write that same property.
    /// </summary>
    public static readonly DependencyProperty UseCustomVisualStatesProperty =
        ItemPickerItem.UseCustomVisualStatesProperty.AddOwner(typeof(GridItemPickerItem));

    /// <summary>
    /// Reuses Selector.IsSelectedProperty so selectors and bindings see a standard selection flag;
    /// it binds two-way by default and every change runs OnIsSelectedChanged.
    /// </summary>
    public static readonly DependencyProperty IsSelectedProperty =
        Selector.IsSelectedProperty.AddOwner(typeof(GridItemPickerItem), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal, OnIsSelectedChanged));

    public static readonly DependencyProperty IsPreviewSelectedProperty =
        DependencyProperty.Register("IsPreviewSelected", typeof(bool), typeof(GridItemPickerItem), new PropertyMetadata(false));

    public static readonly RoutedEvent SelectedEvent = Selector.SelectedEvent.AddOwner(typeof(GridItemPickerItem));
    public static readonly RoutedEvent UnselectedEvent = Selector.UnselectedEvent.AddOwner(typeof(GridItemPickerItem));

    public static bool GetUseCustomVisualStates(DependencyObject obj)
    {
        return (bool)obj.GetValue(UseCustomVisualStatesProperty);
    }

    public static void SetUseCustomVisualStates(DependencyObject obj, bool value)
    {
        obj.SetValue(UseCustomVisualStatesProperty, value);
    }

    public int Column
    {
        get { return (int)GetValue(ColumnProperty); }
        set { SetValue(ColumnProperty, value); }
    }

    public int Row
    {
        get { return (int)GetValue(RowProperty); }
        set { SetValue(RowProperty, value); }
    }

    [Bindable(true), Category("Appearance")]
    public bool IsSelected
    {
        get { return (bool)GetValue(IsSelectedProperty); }
        set { SetValue(IsSelectedProperty, value); }
    }

    public bool IsPreviewSelected
    {
        get { return (bool)GetValue(IsPreviewSelectedProperty); }
        set { SetValue(IsPreviewSelectedProperty, value); }
    }


    public event RoutedEventHandler Selected
    {
        add { AddHandler(SelectedEvent, value); }
        remove { RemoveHandler(SelectedEvent, value); }
    }

    public event RoutedEventHandler Unselected
    {
        add { AddHandler(UnselectedEvent, value); }
        remove { RemoveHandler(UnselectedEvent, value); }
    }

    #endregion

    /// <summary>
    /// True only for a non-null element that is not a Separator and that sits in an ItemsControl;
    /// the element then counts if it is its own item, or else if its data item is non-null and not
    /// a Separator. An element with no owning ItemsControl is never selectable.
    /// </summary>
    internal static bool UiGetIsSelectable(DependencyObject o)
    {
        if (o != null)
        {
            if (!ItemGetIsSelectable(o))
                return false;

            ItemsControl parent = ItemsControl.ItemsControlFromItemContainer(o);
            if (parent != null)
            {
                object obj = o;
                object item = parent.ItemContainerGenerator.ItemFromContainer(o);
                return obj == item || ItemGetIsSelectable(item);
            }
        }
        return false;
    }

    internal static bool ItemGetIsSelectable(object item)
    {
        return item != null && !(item is Separator);
    }

    internal GridItemPicker ParentItemPicker
    {
        get
        {
            return ParentSelector as GridItemPicker;
        }
    }

    internal Selector ParentSelector
    {
        get
        {
            return ItemsControl.ItemsControlFromItemContainer(this) as Selector;
        }
    }

    protected virtual void OnSelected(RoutedEventArgs e)
    {
        HandleIsSelectedChanged(true, e);
    }

    protected virtual void OnUnselected(RoutedEventArgs e)
    {
        HandleIsSelectedChanged(false, e);
    }

    protected override AutomationPeer OnCreateAutomationPeer()
    {
        return new GridItemPickerItemAutomationPeer(this);
    }

    /// <summary>
    /// Unhandled releases are marked handled first so ancestors' ordinary handlers do not act on
    /// the same click; the button-down and key handlers below do the same.
    /// </summary>
    protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
    {
        if (!e.Handled)
        {
            e.Handled = true;
            HandleMouseButtonUp(MouseButton.Left);
        }
    }

    protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
    {
        if (!e.Handled)
        {
            e.Handled = true;
            HandleMouseButtonUp(MouseButton.Right);
        }
    }

    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        if (!e.Handled)
        {
            e.Handled = true;
            // The position is taken relative to the parent selector, not to this item, so the
            // picker receives coordinates in its own space.
            HandleMouseButtonDown(MouseButton.Left, e.GetPosition(this.ParentSelector));
        }
    }
    protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
    {
        if (!e.Handled)
        {
            e.Handled = true;
            HandleMouseButtonDown(MouseButton.Right, e.GetPosition(this.ParentSelector));
        }
    }

    /// <summary>
    /// Every unhandled key release is marked handled, even when the item is not selectable and the
    /// picker is not notified.
    /// </summary>
    protected override void OnKeyUp(KeyEventArgs e)
    {
        if (!e.Handled)
        {
            e.Handled = true;
            HandleKeyButtonUp(e.Key);
        }
    }

    /// <summary>
    /// Raises the shared Selector routed events with this item as source, so handlers for
    /// Selector.Selected or Selector.Unselected on ancestors also receive them.
    /// </summary>
    private static void OnIsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var dgi = d as GridItemPickerItem;
        if ((bool)e.NewValue)
        {
            dgi!.OnSelected(new RoutedEventArgs(Selector.SelectedEvent, dgi));
        }
        else
        {
            dgi!.OnUnselected(new RoutedEventArgs(Selector.UnselectedEvent, dgi));
        }
    }

    private void HandleMouseButtonDown(MouseButton mouseButton, System.Windows.Point position)
    {
        ParentItemPicker?.NotifyGridItemMouseDown(this, mouseButton, position, GridItemPickerItem.UiGetIsSelectable(this));
    }

    /// <summary>
    /// Focus is attempted only when the item is selectable, and the picker is told it may select
    /// only if that focus succeeded.
    /// </summary>
    private void HandleMouseButtonUp(MouseButton mouseButton)
    {
        var canSelect = GridItemPickerItem.UiGetIsSelectable(this);
        canSelect = canSelect && Focus();
        ParentItemPicker?.NotifyGridItemMouseUp(this, mouseButton, canSelect);
    }

    /// <summary>
    /// Keys reach the picker only when the item is selectable and takes focus.
    /// </summary>
    private void HandleKeyButtonUp(Key key)
    {
        if (GridItemPickerItem.UiGetIsSelectable(this) && this.Focus())
        {
            ParentItemPicker?.NotifyListItemKeyPressed(this, key);
        }
    }

    private void HandleIsSelectedChanged(bool newValue, RoutedEventArgs e)
    {
        this.RaiseEvent(e);
    }

}
