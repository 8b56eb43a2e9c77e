using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Vision.Wpf.Controls
{
    [DefaultEvent("Selected")]
    public class ItemPickerItem : ContentControl
    {
        static ItemPickerItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ItemPickerItem), new FrameworkPropertyMetadata(typeof(ItemPickerItem)));

            // Arrow keys move focus into an item once, and Tab cycles only inside it.
            KeyboardNavigation.DirectionalNavigationProperty.OverrideMetadata(typeof(ItemPickerItem), new FrameworkPropertyMetadata(KeyboardNavigationMode.Once));
            KeyboardNavigation.TabNavigationProperty.OverrideMetadata(typeof(ItemPickerItem), new FrameworkPropertyMetadata(KeyboardNavigationMode.Local));
            AutomationProperties.IsOffscreenBehaviorProperty.OverrideMetadata(typeof(ItemPickerItem), new FrameworkPropertyMetadata(IsOffscreenBehavior.FromClip));
        }

        private static readonly DependencyPropertyKey IsPressedPropertyKey = DependencyProperty.RegisterReadOnly(
            "IsPressed",
            typeof(bool),
            typeof(ItemPickerItem),
            new PropertyMetadata(false));

        public static readonly DependencyProperty IsPressedProperty = IsPressedPropertyKey.DependencyProperty;

        /// <summary>
        /// Inherits down the tree, so setting it on an ancestor applies to every item beneath it.
        /// </summary>
        public static readonly DependencyProperty UseCustomVisualStatesProperty = DependencyProperty.RegisterAttached(
            "UseCustomVisualStates",
            typeof(bool),
            typeof(ItemPickerItem),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));

        public static bool GetUseCustomVisualStates(DependencyObject obj)
        {
            return (bool)obj.GetValue(UseCustomVisualStatesProperty);
        }

        public static void SetUseCustomVisualStates(DependencyObject obj, bool value)
        {
            obj.SetValue(UseCustomVisualStatesProperty, value);
        }

        /// <summary>
        /// Gets a value indicating whether this Item is being pressed by the user.
        /// </summary>
        public bool IsPressed
        {
            get => (bool)GetValue(IsPressedProperty);
            private set => SetValue(IsPressedPropertyKey, value);
        }

        /// <summary>
        /// Shares Selector.IsSelectedProperty, so the MultiSelector base sees this flag when it
        /// selects or clears items.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty = Selector.IsSelectedProperty.AddOwner(
            typeof(ItemPickerItem),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal, OnIsSelectedChanged));

        public static readonly RoutedEvent SelectedEvent = Selector.SelectedEvent.AddOwner(typeof(ItemPickerItem));
        public static readonly RoutedEvent UnselectedEvent = Selector.UnselectedEvent.AddOwner(typeof(ItemPickerItem));

        /// <summary>
        /// Gets a value indicating whether a <see cref="ItemPickerItem"/> is currently selected within a <see cref="ItemPicker"/>.
        /// </summary>
        [Bindable(true)]
        [Category("Appearance")]
        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }

        /// <summary>
        /// Occurs when a <see cref="ItemPickerItem"/> is selected in a <see cref="ItemPicker"/>.
        /// </summary>
        public event RoutedEventHandler Selected
        {
            add => AddHandler(SelectedEvent, value);
            remove => RemoveHandler(SelectedEvent, value);
        }

        /// <summary>
        /// Occurs when a <see cref="ItemPickerItem"/> is unselected in a <see cref="ItemPicker"/>.
        /// </summary>
        public event RoutedEventHandler Unselected
        {
            add => AddHandler(UnselectedEvent, value);
            remove => RemoveHandler(UnselectedEvent, value);
        }

        /// <summary>
        /// A container counts as selectable when both it and its data item are non-null and not a
        /// Separator. When the container is its own item, only the container is checked.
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
                    object item = parent.ItemContainerGenerator.ItemFromContainer(o);
                    return item == o || ItemGetIsSelectable(item);
                }
            }

            return false;
        }

        internal static bool ItemGetIsSelectable(object item)
        {
            return item != null && !(item is Separator);
        }

        internal ItemPicker ParentItemPicker => ParentSelector as ItemPicker;
        internal Selector ParentSelector => ItemsControl.ItemsControlFromItemContainer(this) as Selector;

        /// <summary>
        /// Invoked when an unhandled <see cref="E:Vision.Wpf.Controls.ItemPickerItem.Selected"/> routed event reaches an element in its route that is derived from this class. Implement this method to add class handling for this event. 
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> that contains the event data.</param>
        protected virtual void OnSelected(RoutedEventArgs e)
        {
            HandleIsSelectedChanged(true, e);
        }

        /// <summary>
        /// Invoked when an unhandled <see cref="E:Vision.Wpf.Controls.ItemPickerItem.Unselected"/> routed event reaches an element in its route that is derived from this class. Implement this method to add class handling for this event. 
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> that contains the event data.</param>
        protected virtual void OnUnselected(RoutedEventArgs e)
        {
            HandleIsSelectedChanged(false, e);
        }

        /// <summary>
        /// When overridden in a derived class, returns class-specific <see cref="T:System.Windows.Automation.Peers.AutomationPeer"/> subclass to carry out Microsoft UI Automation for the <see cref="T:Vision.Wpf.Controls.ItemPickerItem"/>.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new ItemPickerItemAutomationPeer(this);
        }

        /// <summary>
        /// Only unhandled presses change the selection; the press is marked handled so parent
        /// elements do not act on it again. IsPressed is set either way.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (!e.Handled)
            {
                e.Handled = true;
                HandleMouseButtonDown(MouseButton.Left);
            }

            IsPressed = true;
            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            IsPressed = false;

            // Calls the preview handler of the base class rather than its non-preview handler.
            base.OnPreviewMouseLeftButtonUp(e);
        }

        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            if (!e.Handled)
            {
                e.Handled = true;
                HandleMouseButtonDown(MouseButton.Right);
            }

            base.OnMouseRightButtonDown(e);
        }

        private static void OnIsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Assumes d is an ItemPickerItem; the callback is registered only through this type's
            // metadata.
            var item = d as ItemPickerItem;
            if ((bool)e.NewValue)
            {
                item.OnSelected(new RoutedEventArgs(Selector.SelectedEvent, item));
            }
            else
            {
                item.OnUnselected(new RoutedEventArgs(Selector.UnselectedEvent, item));
            }
        }

        private void HandleMouseButtonDown(MouseButton mouseButton)
        {
            // If we don't have an Selector parent, we shouldn't react to being clicked.
            // ItemPicker.CanMultiselect && ItemPicker.IsDropDownOpen => called when user clicks channel name.
            if (ParentItemPicker is null || (ParentItemPicker.IsDropDownOpen && ParentItemPicker.CanMultiselect))
                return;

            // The selection changes only when focus was actually taken.
            if (UiGetIsSelectable(this) && Focus())
            {
                ParentItemPicker?.NotifyListItemClicked(this, mouseButton);
            }
        }

        private void HandleIsSelectedChanged(bool newValue, RoutedEventArgs e)
        {
            // If we don't have an Selector parent, we shouldn't react to having our IsSelected value changed.
            // ItemPicker.CanMultiselect && ItemPicker.IsDropDownOpen => called when user clicks channel name.
            if (ParentItemPicker is null || (ParentItemPicker.IsDropDownOpen && ParentItemPicker.CanMultiselect))
                return;

            RaiseEvent(e);
        }
    }
}
