/*
 * A selection control built on MultiSelector that shows its items either as quick-mode buttons or
 * inside a drop-down, with optional multi-selection. BindableSelectedItems is a two-way list that
 * is kept in step with the base SelectedItems in both directions. OnSelectedItemsChanged pushes
 * the bound list into SelectedItems, and UpdateBindableSelectedItems writes SelectedItems back.
 * The shared suspendSelectionUpdate flag stops each direction from triggering the other. While a
 * multi-select drop-down is open, the bound list, SelectionState and IsDropModePrefered are left
 * unchanged; DropDownButton_DropDownClosed rebuilds the selection from the item containers and
 * refreshes all three. Mouse clicks arrive from ItemPickerItem through NotifyListItemClicked,
 * which dispatches to single, toggle or anchored range selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Metadata;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Vision.Wpf.Theme;

namespace Vision.Wpf.Controls
{
    /// <summary>
    /// Every use of either part goes through a null check, so a template may leave out one or both
    /// parts. The drop-down button is found by the string value of PART_DropDownBtn, not by the
    /// constant's identifier.
    /// </summary>
    [TemplatePart(Name = PART_DropDownBtn, Type = typeof(DropDownButton))]
    [TemplatePart(Name = PART_AllChannelsBtn, Type = typeof(ToggleButton))]
    public class ItemPicker : MultiSelector
    {
        /// <summary>
        /// The property callback fires only when a different list instance is assigned. Adding to
        /// or removing from the bound list in place is therefore not applied to the selection.
        /// </summary>
        public static readonly DependencyProperty BindableSelectedItemsProperty =
            DependencyProperty.Register("BindableSelectedItems",
                typeof(List<NamedItem>),
                typeof(ItemPicker),
                new FrameworkPropertyMetadata(null,
                FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                SelectedItemsChanged));

        public List<NamedItem> BindableSelectedItems
        {
            get => (List<NamedItem>)GetValue(BindableSelectedItemsProperty);
            set => SetValue(BindableSelectedItemsProperty, value);
        }

        public static readonly DependencyProperty ValidationFuncProperty =
            DependencyProperty.Register("ValidationFunc",
                                        typeof(Func<List<object>, bool>),
                                        typeof(ItemPicker),
                                        new PropertyMetadata(null));
        public Func<List<object>, bool> ValidationFunc
        {
            get => (Func<List<object>, bool>)GetValue(ValidationFuncProperty);
            set => SetValue(ValidationFuncProperty, value);
        }

        public static readonly DependencyProperty ModeProperty =
            DependencyProperty.Register("Mode",
                typeof(ItemPickerMode),
                typeof(ItemPicker),
                new FrameworkPropertyMetadata(ItemPickerMode.Auto));

        public static readonly DependencyProperty QuickModeAllItemsTextProperty =
            DependencyProperty.Register("QuickModeAllItemsText",
                                        typeof(string),
                                        typeof(ItemPicker),
                                        new FrameworkPropertyMetadata("All"));

        /// <summary>
        /// Written only by UpdatePreferedMode.
        /// </summary>
        private static readonly DependencyPropertyKey IsDropModePreferedPropertyKey =
           DependencyProperty.RegisterReadOnly("IsDropModePrefered",
                typeof(bool),
                typeof(ItemPicker),
               new PropertyMetadata(false));

        public static readonly DependencyProperty IsDropModePreferedProperty =
            IsDropModePreferedPropertyKey.DependencyProperty;

        public ItemPickerMode Mode
        {
            get => (ItemPickerMode)GetValue(ModeProperty);
            set => SetValue(ModeProperty, value);
        }

        public bool IsDropModePrefered
        {
            get => (bool)GetValue(IsDropModePreferedProperty);
            private set => SetValue(IsDropModePreferedPropertyKey, value);
        }

        /// <summary>
        /// Computed only by UpdateSelectionState from the selected count and the total item count.
        /// </summary>
        private static readonly DependencyPropertyKey SelectionStatePropertyKey =
            DependencyProperty.RegisterReadOnly("SelectionState",
                                            typeof(SelectionState),
                                            typeof(ItemPicker),
                                            new PropertyMetadata(SelectionState.None));

        public static readonly DependencyProperty SelectionStateProperty =
            SelectionStatePropertyKey.DependencyProperty;

        public SelectionState SelectionState
        {
            get => (SelectionState)GetValue(SelectionStateProperty);
        }

        public static readonly DependencyProperty DropModeAllItemsTextProperty =
            DependencyProperty.Register("DropModeAllItemsText",
                                        typeof(string),
                                        typeof(ItemPicker),
                                        new PropertyMetadata("All Items"));

        public string QuickModeAllItemsText
        {
            get => (string)GetValue(QuickModeAllItemsTextProperty);
            set => SetValue(QuickModeAllItemsTextProperty, value);
        }

        public string DropModeAllItemsText
        {
            get => (string)GetValue(DropModeAllItemsTextProperty);
            set => SetValue(DropModeAllItemsTextProperty, value);
        }

        /// <summary>
        /// Refreshed at the start of UpdateBindableSelectedItems, before its drop-down check, so it
        /// tracks the selection even while the drop-down is open.
        /// </summary>
        private static readonly DependencyPropertyKey SelectedItemsCountPropertyKey =
            DependencyProperty.RegisterReadOnly("SelectedItemsCount",
                                                typeof(int),
                                                typeof(ItemPicker),
                                                new PropertyMetadata(0));

        public static readonly DependencyProperty SelectedItemsCountProperty =
            SelectedItemsCountPropertyKey.DependencyProperty;

        public int SelectedItemsCount
        {
            get => (int)GetValue(SelectedItemsCountProperty);
        }

        /// <summary>
        /// Threshold in UpdateSelectionState between Multiple and MultipleCompact. With the default
        /// of 5, five selected out of ten gives Multiple and six gives MultipleCompact.
        /// </summary>
        public static readonly DependencyProperty MaxHorizontalItemsProperty =
            DependencyProperty.Register("MaxHorizontalItems",
                typeof(int),
                typeof(ItemPicker),
                new PropertyMetadata(5));

        public int MaxHorizontalItems
        {
            get => (int)GetValue(MaxHorizontalItemsProperty);
            set => SetValue(MaxHorizontalItemsProperty, value);
        }

        public static readonly DependencyProperty CompactSelectionStringFormatProperty =
            DependencyProperty.Register("CompactSelectionStringFormat",
                                        typeof(string),
                                        typeof(ItemPicker),
                                        new PropertyMetadata("{0} Items"));

        public string CompactSelectionStringFormat
        {
            get => (string)GetValue(CompactSelectionStringFormatProperty);
            set => SetValue(CompactSelectionStringFormatProperty, value);
        }

        public static readonly DependencyProperty DropModeItemTemplateProperty =
            DependencyProperty.Register("DropModeItemTemplate",
                                        typeof(DataTemplate),
                                        typeof(ItemPicker),
                                        new PropertyMetadata(null));

        public DataTemplate DropModeItemTemplate
        {
            get => (DataTemplate)GetValue(DropModeItemTemplateProperty);
            set => SetValue(DropModeItemTemplateProperty, value);
        }

        public static readonly DependencyProperty QuickModeItemTemplateProperty =
            DependencyProperty.Register("QuickModeItemTemplate",
                                        typeof(DataTemplate),
                                        typeof(ItemPicker),
                                        new PropertyMetadata(null));

        public DataTemplate QuickModeItemTemplate
        {
            get => (DataTemplate)GetValue (QuickModeItemTemplateProperty);
            set => SetValue (QuickModeItemTemplateProperty, value);
        }

        public static readonly DependencyProperty DropModeSelectionTemplateProperty =
            DependencyProperty.Register("DropModeSelectionTemplate",
                                        typeof(ControlTemplate),
                                        typeof(ItemPicker),
                                        new PropertyMetadata(null));

        public ControlTemplate DropModeSelectionTemplate
        {
            get => (ControlTemplate)GetValue(DropModeSelectionTemplateProperty);
            set => SetValue(DropModeSelectionTemplateProperty, value);
        }

        /// <summary>
        /// CanMultiSelectChanged copies each change into CanSelectMultipleItems. The same flag
        /// decides how clicks, the All button, OnSelectedItemsChanged and the drop-down close
        /// handler treat the selection.
        /// </summary>
        public static readonly DependencyProperty CanMultiselectProperty =
            DependencyProperty.Register("CanMultiselect",
                                        typeof(bool),
                                        typeof(ItemPicker),
                                        new PropertyMetadata(true, CanMultiSelectChanged));

        public bool CanMultiselect
        {
            get => (bool)GetValue(CanMultiselectProperty);
            set => SetValue(CanMultiselectProperty, value);
        }

        public static readonly DependencyProperty ShowAllOptionProperty =
            DependencyProperty.Register("ShowAllOption",
                typeof(bool),
                typeof(ItemPicker),
                new PropertyMetadata(true));

        public bool ShowAllOption
        {
            get => (bool)GetValue(ShowAllOptionProperty);
            set => SetValue(ShowAllOptionProperty, value);
        }

        private const string PART_AllChannelsBtn = "PART_AllChannelsBtn";
        private const string PART_DropDownBtn = "PART_DropDownButton";
        private ToggleButton allChannelsButton;
        private DropDownButton dropDownButton;
        /// <summary>
        /// Holds the data item, not its container, from which Shift and Ctrl+Shift ranges start. If
        /// it is null, MakeAnchorSelection picks one.
        /// </summary>
        private object anchorItem;
        private object lastActionItem;

        /// <summary>
        /// Points the default style key at this type, so the theme's ItemPicker style and template
        /// are applied.
        /// </summary>
        static ItemPicker()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ItemPicker), new FrameworkPropertyMetadata(typeof(ItemPicker)));
        }

        /// <summary>
        /// Returns false when the template has no drop-down part. ItemPickerItem reads this to
        /// ignore clicks and selection events while a multi-select drop-down is open.
        /// </summary>
        internal bool IsDropDownOpen
        {
            get => dropDownButton?.IsDropDownOpen == true;
        }

        private static void SelectedItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ItemPicker picker)
                picker.OnSelectedItemsChanged();
        }

        private static void CanMultiSelectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ItemPicker).CanSelectMultipleItems = (d as ItemPicker).CanMultiselect;
        }

        /// <summary>
        /// Writes SelectedItems back to BindableSelectedItems as a new list, which is the only kind
        /// of change the property callback reacts to.
        /// </summary>
        private void UpdateBindableSelectedItems()
        {
            // Initialize SelectedItemsCount
            SetValue(SelectedItemsCountPropertyKey, SelectedItems.Count);

            // DropDownButton_DropDownClosed calls this method again once the drop-down closes.
            if (dropDownButton?.IsDropDownOpen == true) return;

            // No need to update
            if (BindableSelectedItems != null && BindableSelectedItems.Count == SelectedItems.Count)
            {
                // Equal counts plus containment means no write happens. For example, bound {A,B}
                // and selected {B,A} returns here, so a difference in order alone never triggers a
                // binding update.
                if (BindableSelectedItems.All(SelectedItems.Contains))
                    return;
            }

            // Without this flag, assigning the property would run OnSelectedItemsChanged, which
            // would clear SelectedItems and re-add it from the list just built.
            suspendSelectionUpdate = true;
            // The cast requires every selected item to be a NamedItem; any other item type throws
            // InvalidCastException here.
            BindableSelectedItems = SelectedItems.Cast<NamedItem>().ToList();
            suspendSelectionUpdate = false;
        }

        /// <summary>
        /// Handlers are detached from the previous template's parts before the new parts are looked
        /// up, so reapplying the template does not leave old buttons wired to this control.
        /// SelectionState is then recomputed.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (allChannelsButton != null)
            {
                allChannelsButton.Click -= AllButton_Clicked;
            }

            if (dropDownButton != null)
            {
                dropDownButton.DropDownClosed -= DropDownButton_DropDownClosed;
            }

            // Get the Dropdown part
            if (GetTemplateChild(PART_AllChannelsBtn) is ToggleButton button)
            {
                allChannelsButton = button;
                allChannelsButton.Click += AllButton_Clicked;
            }

            if (GetTemplateChild(PART_DropDownBtn) is DropDownButton btn)
            {
                dropDownButton = btn;
                dropDownButton.DropDownClosed += DropDownButton_DropDownClosed;
            }

            UpdateSelectionState();
        }

        /// <summary>
        /// Receives clicks forwarded by ItemPickerItem after it has focused the item. Right clicks
        /// with Shift or Ctrl held are ignored, as are buttons other than left and right.
        /// </summary>
        internal void NotifyListItemClicked(ItemPickerItem item, MouseButton mouseButton)
        {
            // The Ctrl+Shift test must come first, because the Ctrl-only and Shift-only tests
            // below also match when both keys are down. Ctrl+Shift adds the anchor range to the
            // current selection, while plain Shift replaces the selection with that range.
            if (mouseButton == MouseButton.Left)
            {
                // When in single selection mode, just set it
                if (!CanMultiselect)
                {
                    // In single-selection mode, modifier keys are ignored and a click always
                    // replaces the selection.
                    MakeSingleSelection(item);
                    return;
                }

                // Flag: Control + Shift or Command + Shift
                if ((Keyboard.Modifiers & (ModifierKeys.Shift | ModifierKeys.Control)) == (ModifierKeys.Shift | ModifierKeys.Control))
                {
                    // When Ctrl+Shift are held down, Replace everything between the current 
                    // anchor and the 
                    // item with a selection of everything from the anchor point 
                    // to the new item.

                    MakeAnchorSelection(item, false);
                }
                // Flag: Control --- Toggle Selection
                else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    // Adds or removes only this item and moves the anchor to it, so a following
                    // Shift-click ranges from here.
                    MakeToggleSelection(item);
                }
                // Flag: Shift
                else if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
                {
                    // When Shift is held down, select everything from 
                    // the anchor point to the new item.
                    MakeAnchorSelection(item, true);
                }
                else
                {
                    MakeSingleSelection(item);
                }
            }
            else if (mouseButton == MouseButton.Right)
            {
                // When we right-click on an item, it should not throw away the old
                // selection if the item is in the list, but the anchor and 
                // active 'pointers' should be updated to the current item.
                if ((Keyboard.Modifiers & (ModifierKeys.Shift | ModifierKeys.Control)) == ModifierKeys.None)
                {
                    // Right-clicking an item that is already selected keeps the whole selection
                    // and only moves the anchor. Right-clicking an unselected item selects that
                    // item alone.
                    if (item.IsSelected)
                    {
                        UpdateAnchorAndActionItem(item);
                    }
                    else
                    {
                        MakeSingleSelection(item);
                    }
                }
            }
        }

        /// <summary>
        /// Like CloseDropDown, this does nothing when the template has no drop-down part.
        /// </summary>
        internal void OpenDropDown()
        {
            dropDownButton?.OpenDropDown();
        }

        internal void CloseDropDown()
        {
            dropDownButton?.CloseDropDown();
        }

        // Handle selection by mouse
        internal void MakeSingleSelection(ItemPickerItem item)
        {
            // Acts only on containers generated by this picker. The clear and the add are batched
            // into one update, so a single SelectionChanged follows; then the item takes focus and
            // becomes the anchor. Any exception in these steps is caught and discarded, leaving
            // whatever state had been reached.
            if (ItemsControlFromItemContainer(item) == this)
            {
                try
                {
                    BeginUpdateSelectedItems();
                    SelectedItems.Clear();
                    SelectedItems.Add(ItemContainerGenerator.ItemFromContainer(item));
                    EndUpdateSelectedItems();
                    item.Focus();
                    UpdateAnchorAndActionItem(item);
                }
                catch { }
            }
        }

        internal void ScrollIntoView(object item)
        {
            // If the ItemContainerGenerator is busy, then posting a work item at Loaded priority 
            // will make us wait until it has completed what it's doing. 
            // If it's idle, then invoking OnBringItemIntoView synchronously is better, to 
            // avoid unnecessary repaint.
            if (ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
                OnBringItemIntoView(item);
            else
            {
                Dispatcher.BeginInvoke(
                    DispatcherPriority.Loaded,
                    new DispatcherOperationCallback(OnBringItemIntoView),
                    item);
            }
        }

        /// <summary>
        /// True only while UpdateBindableSelectedItems assigns the bound list; during that time
        /// OnSelectedItemsChanged returns at once.
        /// </summary>
        bool suspendSelectionUpdate;

        /// <summary>
        /// A new source changes the item count behind IsDropModePrefered. A non-empty bound list is
        /// then re-applied so the selection is rebuilt against the new items.
        /// </summary>
        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            UpdatePreferedMode();

            // resync with new ItemsSource -- but only if the BindableSelectedItems property was set
            if (BindableSelectedItems != null && BindableSelectedItems.Count > 0)
                OnSelectedItemsChanged();
        }

        /// <summary>
        /// In single-select mode, any selection closes the drop-down at once. The two refreshes
        /// below return early while the drop-down stays open, so in multi-select mode they wait for
        /// the close handler.
        /// </summary>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);

            if (!CanMultiselect && dropDownButton != null && dropDownButton.IsDropDownOpen)
            {
                CloseDropDown();
            }

            UpdateBindableSelectedItems();
            UpdateSelectionState();
        }

        /// <summary>
        /// Updates the SelectionState property of the picker
        /// </summary>
        protected void UpdateSelectionState()
        {
            // The displayed state is frozen while the drop-down is open;
            // DropDownButton_DropDownClosed recomputes it.
            if (dropDownButton != null && dropDownButton.IsDropDownOpen)
                return;

            SelectionState state = SelectionState.None;

            int itemCount = Items.Count;
            int selItemCount = SelectedItems.Count;

            // With 10 items and MaxHorizontalItems of 5: 0 selected gives None, 1 gives Single, 4
            // gives Multiple, 7 gives MultipleCompact and 10 gives All. With a one-item list,
            // Single wins over All. If the selected count exceeds the item count, the property
            // keeps its old value.
            if (selItemCount == 0)
                state = SelectionState.None;
            else if (selItemCount == 1)
                state = SelectionState.Single;
            else if (selItemCount < itemCount && selItemCount <= MaxHorizontalItems)
                state = SelectionState.Multiple;
            else if (selItemCount < itemCount && selItemCount > MaxHorizontalItems)
                state = SelectionState.MultipleCompact;
            else if (selItemCount == itemCount)
                state = SelectionState.All;
            else
                return;

            SetValue(SelectionStatePropertyKey, state);
        }

        /// <summary>
        /// Copies BindableSelectedItems into SelectedItems as one batched update. It returns early
        /// when there are no items yet, and OnItemsSourceChanged re-applies the list later. A null
        /// or empty list clears the selection, and in single-select mode only the first element is
        /// used.
        /// </summary>
        protected virtual void OnSelectedItemsChanged()
        {
            if (suspendSelectionUpdate) return;
            if (Items.Count == 0) return;

            BeginUpdateSelectedItems();
            SelectedItems.Clear();

            if (BindableSelectedItems?.Count > 0)
            {
                if (CanMultiselect)
                {
                    foreach (var item in BindableSelectedItems)
                    {
                        SelectedItems.Add(item);
                    }
                }
                else
                {
                    SelectedItems.Add(BindableSelectedItems.First());
                }
            }
            EndUpdateSelectedItems();
        }

        /// <summary>
        /// Each item is wrapped in an ItemPickerItem, whose mouse handlers route clicks back into
        /// NotifyListItemClicked.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ItemPickerItem();
        }

        /// <summary>
        /// Items that already are ItemPickerItem instances are used directly, without a wrapper.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is ItemPickerItem;
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new ItemPickerAutomationPeer(this);
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
        }

        /// <summary>
        /// While a multi-select drop-down is open, ItemPickerItem does not raise its Selected and
        /// Unselected events, so container IsSelected values change without reaching SelectedItems.
        /// On close, the selection is rebuilt from those flags. Only generated containers count, so
        /// an item without a container ends up unselected. The deferred mode, state and bound-list
        /// updates then run.
        /// </summary>
        private void DropDownButton_DropDownClosed(object sender, RoutedEventArgs e)
        {
            if (CanMultiselect)
            {
                BeginUpdateSelectedItems();
                SelectedItems.Clear();
                foreach (var item in Items)
                {
                    var container = ItemContainerGenerator.ContainerFromItem(item) as ItemPickerItem;

                    if (container?.IsSelected == true)
                        SelectedItems.Add(item);
                }
                EndUpdateSelectedItems();
            }

            UpdatePreferedMode();
            UpdateSelectionState();
            UpdateBindableSelectedItems();
        }

        /// <summary>
        /// Works as a toggle that is ignored in single-select mode. When every item is already
        /// selected, the selection shrinks to just the first item instead of becoming empty;
        /// otherwise SelectAll selects everything.
        /// </summary>
        private void AllButton_Clicked(object sender, RoutedEventArgs e)
        {
            if (!CanMultiselect)
                return;

            if (Items.Count > 0 && Items.Count == SelectedItems.Count)
            {
                BeginUpdateSelectedItems();
                SelectedItems.Clear();
                SelectedItems.Add(Items[0]);
                EndUpdateSelectedItems();
            }
            else
            {
                SelectAll();
            }
        }

        /// <summary>
        /// Frozen while the drop-down is open; the close handler recomputes it.
        /// </summary>
        private void UpdatePreferedMode()
        {
            if (dropDownButton is not null && dropDownButton.IsDropDownOpen)
                return;

            // Requires strictly more than five items: 5 items gives false, 6 gives true, and a
            // null Items collection gives false.
            IsDropModePrefered = Items?.Count > 5;
        }

        /// <summary>
        /// These changes are not wrapped in a batched update, so each toggle raises its own
        /// SelectionChanged.
        /// </summary>
        private void MakeToggleSelection(ItemPickerItem actionItem)
        {
            bool willBeSelected = !actionItem.IsSelected;
            object item = ItemContainerGenerator.ItemFromContainer(actionItem);
            if (willBeSelected)
                SelectedItems.Add(item);
            else
                SelectedItems.Remove(item);

            UpdateAnchorAndActionItem(actionItem);
        }

        /// <summary>
        /// Selects the inclusive index range between the anchor and the clicked item, clearing the
        /// selection first when clearCurrent is set. Without an anchor, the last entry in
        /// SelectedItems is used, or the first item if nothing is selected. The anchor is not
        /// moved, so repeated Shift-clicks all range from the same point.
        /// </summary>
        private void MakeAnchorSelection(ItemPickerItem actionItem, bool clearCurrent)
        {
            if (anchorItem == null)
            {
                if (SelectedItems.Count > 0)
                {
                    anchorItem = SelectedItems[SelectedItems.Count - 1];
                }
                else
                {
                    anchorItem = Items[0];
                }

                if (anchorItem == null)
                    return;
            }

            int indexOfActionItem = ItemContainerGenerator.IndexFromContainer(actionItem);
            int indexOfAnchorItem = ItemContainerGenerator.IndexFromContainer(
                ItemContainerGenerator.ContainerFromItem(anchorItem));

            // The indices are swapped so the loop always runs upward. For example, anchor 6 and
            // click 8 become the range 6 to 8, while anchor 6 and click 2 stay as the range 2 to
            // 6.
            if (indexOfActionItem > indexOfAnchorItem)
            {
                int z = indexOfActionItem;
                indexOfActionItem = indexOfAnchorItem;
                indexOfAnchorItem = z;
            }

            if (!IsUpdatingSelectedItems)
            {
                BeginUpdateSelectedItems();
            }

            try
            {
                if (clearCurrent)
                {
                    SelectedItems.Clear();
                }

                // Null entries inside the range are skipped.
                for (int i = indexOfActionItem; i <= indexOfAnchorItem; i++)
                {
                    if (Items[i] != null)
                    {
                        SelectedItems.Add(Items[i]);
                    }
                }
            }
            finally
            {
                if (IsUpdatingSelectedItems)
                {
                    EndUpdateSelectedItems();
                }
            }

            lastActionItem = actionItem;
        }

        /// <summary>
        /// Stores the data item behind the container, because MakeAnchorSelection looks the anchor
        /// up with ContainerFromItem. A null container clears both fields.
        /// </summary>
        private void UpdateAnchorAndActionItem(ItemPickerItem item)
        {
            if (item == null)
            {
                anchorItem = null;
                lastActionItem = null;
            }
            else
            {
                anchorItem = ItemContainerGenerator.ItemFromContainer(item);
                lastActionItem = ItemContainerGenerator.ItemFromContainer(item);
            }
        }

        /// <summary>
        /// Returns null only to match the DispatcherOperationCallback signature. It does nothing if
        /// the item has no generated container.
        /// </summary>
        private object OnBringItemIntoView(object item)
        {
            var typedItem = ItemContainerGenerator.ContainerFromItem(item) as ItemPickerItem;

            if (typedItem != null)
                typedItem.BringIntoView();

            return null;
        }
    }
}
