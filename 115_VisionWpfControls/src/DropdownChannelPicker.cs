/*
 * Shows a drop-down list of channels with an "all" checkbox and keeps the list box's selection,
 * the checkbox and the `SelectedChannels` property in step. Changes made in the list box stay
 * local until the drop-down closes; only then are they sorted by Id, optionally validated, and
 * written to `SelectedChannels`. Changes arriving through `SelectedChannels` or `Channels` are
 * pushed back into the list box. After each change, `UpdateSelectionConstraints` stops the user
 * from clicking away the last selected item and syncs the checkbox. The `suppressUpdate` flag
 * stops that pass from running while selection is rebuilt item by item in code.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Vision.Wpf.Controls
{
    /// <summary>
    /// `OnApplyTemplate` looks these parts up by name, and each lookup is type-checked, so a
    /// template that leaves out a part just loses that behaviour.
    /// </summary>
    [TemplatePart(Name = PART_DropDownButton, Type = typeof(Controls.DropDownButton))]
    [TemplatePart(Name = PART_ChannelsList, Type = typeof(ListBox))]
    [TemplatePart(Name = PART_AllCb, Type = typeof(CheckBox))]
    internal class DropDownChannelPicker : Control
    {
        private const string PART_DropDownButton = "PART_DropDownButton";
        private const string PART_ChannelsList = "PART_ChannelsList";
        private const string PART_AllCb = "PART_AllCb";

        // Flag to suppress constraint updates while the list box selection is changed in code
        private bool suppressUpdate;
        /// <summary>
        /// These three fields hold the template parts found by `OnApplyTemplate`; each is null
        /// until a template with that part is applied.
        /// </summary>
        private CheckBox m_allCheckBox;
        private DropDownButton m_dropDownButton;
        private ListBox m_listBox;

        #region Dependency Properties

        /// <summary>
        /// The coerce callback turns a null value into an empty list, so the code can read
        /// `Channels.Count` without a null check.
        /// </summary>
        public static readonly DependencyProperty ChannelsProperty =
            DependencyProperty.Register("Channels", typeof(List<Channel>), typeof(DropDownChannelPicker),
            new FrameworkPropertyMetadata(null, ChannelsChanged, CoerceChannels));

        /// <summary>
        /// This binds two-way by default, so the list committed when the drop-down closes flows
        /// back to the bound source.
        /// </summary>
        public static readonly DependencyProperty SelectedChannelsProperty =
            DependencyProperty.Register("SelectedChannels", typeof(List<Channel>), typeof(DropDownChannelPicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, SelectedChannelsChanged, CoerceSelectedChannels));

        public static readonly DependencyProperty AllChannelsTextProperty =
            DependencyProperty.Register("AllChannelsText", typeof(string), typeof(DropDownChannelPicker),
            new FrameworkPropertyMetadata("All Channels"));

        /// <summary>
        /// The read-only keys below can be set only through this class's private setters; outside
        /// code can only read or bind to them.
        /// </summary>
        private static readonly DependencyPropertyKey AreAllChannelsSelectedPropertyKey =
            DependencyProperty.RegisterReadOnly("AreAllChannelsSelected", typeof(bool),
            typeof(DropDownChannelPicker), new PropertyMetadata(false));
        public static readonly DependencyProperty AreAllChannelsSelectedProperty = AreAllChannelsSelectedPropertyKey.DependencyProperty;

        /// <summary>
        /// `SelectedChannelsChanged` sets this to true when more than five channels are selected.
        /// </summary>
        private static readonly DependencyPropertyKey IsCompactViewPropertyKey =
            DependencyProperty.RegisterReadOnly("IsCompactView", typeof(bool),
            typeof(DropDownChannelPicker), new FrameworkPropertyMetadata());

        public static readonly DependencyProperty IsCompactViewProperty = IsCompactViewPropertyKey.DependencyProperty;

        /// <summary>
        /// The coerce callback ignores the stored value and recomputes the count from `Channels`
        /// whenever `CoerceValue` is called in the change callbacks.
        /// </summary>
        private static readonly DependencyPropertyKey ChannelCountPropertyKey =
            DependencyProperty.RegisterReadOnly("ChannelCount", typeof(int), typeof(DropDownChannelPicker),
            new FrameworkPropertyMetadata(0, null, CoerceChannelCount));

        public static readonly DependencyProperty ChannelCountProperty = ChannelCountPropertyKey.DependencyProperty;

        /// <summary>
        /// The coerce callback clamps the value to the number of channels: for example, 10 selected
        /// entries with 8 channels gives 8.
        /// </summary>
        private static readonly DependencyPropertyKey SelectedChannelCountPropertyKey =
            DependencyProperty.RegisterReadOnly("SelectedChannelCount", typeof(int), typeof(DropDownChannelPicker),
            new FrameworkPropertyMetadata(0, null, CoerceSelectedChannelCount));

        public static readonly DependencyProperty SelectedChannelCountProperty = SelectedChannelCountPropertyKey.DependencyProperty;

        /// <summary>
        /// When set, closing the drop-down commits the sorted selection only if this returns true;
        /// on false, `SelectedChannels` is left unchanged.
        /// </summary>
        public static readonly DependencyProperty ValidationFuncProperty =
            DependencyProperty.Register("ValidationFunc", typeof(Func<List<Channel>, bool>), typeof(DropDownChannelPicker),
            new PropertyMetadata(null));

        #endregion

        /// <summary>
        /// Makes the control take its default style from a theme resource keyed by this type.
        /// </summary>
        static DropDownChannelPicker()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DropDownChannelPicker),
                new FrameworkPropertyMetadata(typeof(DropDownChannelPicker)));
        }

        public Func<List<Channel>, bool> ValidationFunc
        {
            get => (Func<List<Channel>, bool>)GetValue(ValidationFuncProperty);
            set => SetValue(ValidationFuncProperty, value);
        }

        public bool IsCompactView
        {
            get => (bool)GetValue(IsCompactViewPropertyKey.DependencyProperty);
            private set => SetValue(IsCompactViewPropertyKey, value);
        }

        public int ChannelCount
        {
            get => (int)GetValue(ChannelCountPropertyKey.DependencyProperty);
            private set => SetValue(ChannelCountPropertyKey, value);
        }

        public int SelectedChannelCount
        {
            get => (int)GetValue(SelectedChannelCountPropertyKey.DependencyProperty);
            private set => SetValue(SelectedChannelCountPropertyKey, value);
        }

        public List<Channel> Channels
        {
            get => (List<Channel>)GetValue(ChannelsProperty);
            set => SetValue(ChannelsProperty, value);
        }

        public List<Channel> SelectedChannels
        {
            get => (List<Channel>)GetValue(SelectedChannelsProperty);
            set => SetValue(SelectedChannelsProperty, value);
        }

        public bool AreAllChannelsSelected
        {
            get => (bool)GetValue(AreAllChannelsSelectedPropertyKey.DependencyProperty);
            private set => SetValue(AreAllChannelsSelectedPropertyKey, value);
        }

        public string AllChannelsText
        {
            get => (string)GetValue(AllChannelsTextProperty);
            set => SetValue(AllChannelsTextProperty, value);
        }

        /// <summary>
        /// Handlers are detached from the previous parts before new ones are attached, so
        /// re-templating neither doubles the handlers nor leaves old parts wired to this control.
        /// </summary>
        public override void OnApplyTemplate()
        {
            if (m_dropDownButton is not null)
            {
                // remove old handlers
                m_dropDownButton.DropDownClosed -= DropDownBtn_DropDownClosed;
                m_dropDownButton.Loaded -= DropDownBtn_Loaded;
                m_dropDownButton = null;
            }
            if (GetTemplateChild(PART_DropDownButton) is DropDownButton dropDownButton)
            {
                m_dropDownButton = dropDownButton;

                m_dropDownButton.DropDownClosed += DropDownBtn_DropDownClosed;
                // Once the button loads, the current `SelectedChannels` is pushed into the list
                // box.
                m_dropDownButton.Loaded += DropDownBtn_Loaded;
            }
            if (m_listBox is not null)
            {
                // remove old handlers
                m_listBox.SelectionChanged -= ListBox_SelectionChanged;
                m_listBox.ItemContainerGenerator.StatusChanged -= ItemContainerGenerator_StatusChanged;
                m_listBox = null;
            }
            if (GetTemplateChild(PART_ChannelsList) is ListBox listBox)
            {
                m_listBox = listBox;
                m_listBox.SelectionChanged += ListBox_SelectionChanged;
                // List items may have no containers when selection is set, so the selection and
                // hit-test constraints are applied again once containers are generated.
                m_listBox.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
            }
            if (m_allCheckBox is not null)
            {
                // remove old handlers
                m_allCheckBox.Checked -= AllCheckBox_Checked;
                m_allCheckBox.Unchecked -= AllCheckBox_Unchecked;
                m_allCheckBox = null;
            }
            if (GetTemplateChild(PART_AllCb) is CheckBox allCheckBox)
            {
                m_allCheckBox = allCheckBox;
                m_allCheckBox.Checked += AllCheckBox_Checked;
                m_allCheckBox.Unchecked += AllCheckBox_Unchecked;
            }
        }

        /// <summary>
        /// Blocks the control's context menu while the drop-down is open.
        /// </summary>
        protected override void OnContextMenuOpening(ContextMenuEventArgs e)
        {
            if (m_dropDownButton is not null && m_dropDownButton.IsDropDownOpen)
            {
                e.Handled = true;
            }
            else
                base.OnContextMenuOpening(e);
        }

        #region Coerce Callbacks

        private static object CoerceChannels(DependencyObject d, object baseValue)
        {
            if (baseValue is null)
                return new List<Channel>();

            return baseValue;
        }

        /// <summary>
        /// For an int base value, returns the current channel count, or 0 when `Channels` is null;
        /// any other base value gives 0.
        /// </summary>
        private static object CoerceChannelCount(DependencyObject d, object baseValue)
        {
            if (d is DropDownChannelPicker dropDownPicker && baseValue is int)
            {
                var _ = (int)baseValue;
                return dropDownPicker.Channels?.Count ?? 0;
            }
            return 0;
        }

        private static object CoerceSelectedChannels(DependencyObject d, object baseValue)
        {
            if (baseValue is null)
                return new List<Channel>();

            return baseValue;
        }

        /// <summary>
        /// Returns min(selected count, channel count), never below 0; if `SelectedChannels` is null
        /// it counts as 0.
        /// </summary>
        private static object CoerceSelectedChannelCount(DependencyObject d, object baseValue)
        {
            if (d is DropDownChannelPicker dropDownPicker)
            {
                return Math.Max(0, Math.Min(dropDownPicker.SelectedChannels?.Count ?? 0, dropDownPicker.Channels.Count));
            }
            return 0;
        }

        #endregion

        #region Change Callbacks

        /// <summary>
        /// Re-coerces both counts before comparing them for `AreAllChannelsSelected`: for example,
        /// going from 3 to 5 channels with 3 selected gives 5 and 3, so false. The list box is
        /// resynced only once the template has supplied it.
        /// </summary>
        private static void ChannelsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var dropDownPicker = d as DropDownChannelPicker;
            dropDownPicker.CoerceValue(ChannelCountProperty);
            dropDownPicker.CoerceValue(SelectedChannelCountProperty);
            dropDownPicker.AreAllChannelsSelected = dropDownPicker.ChannelCount == dropDownPicker.SelectedChannelCount;

            if (dropDownPicker.GetTemplateChild(PART_ChannelsList) is ListBox listBox)
            {
                dropDownPicker.UpdateListBoxSelection();
            }
        }

        private static void SelectedChannelsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var dropDownPicker = d as DropDownChannelPicker;
            dropDownPicker.CoerceValue(ChannelCountProperty);
            dropDownPicker.CoerceValue(SelectedChannelCountProperty);
            // Example: 6 selected channels turns compact view on, and 5 turns it off.
            dropDownPicker.IsCompactView = dropDownPicker.SelectedChannelCount > 5;
            dropDownPicker.AreAllChannelsSelected = dropDownPicker.Channels.Count == dropDownPicker.SelectedChannels.Count;

            if (dropDownPicker.GetTemplateChild(PART_ChannelsList) is ListBox listBox)
            {
                // This is a two-way set difference, so the list box is rebuilt only when it holds
                // a different set of channels. A commit from `DropDownBtn_DropDownClosed` already
                // matches the list box, so it is not rebuilt.
                var listBoxItems = listBox.SelectedItems.Cast<Channel>();
                if (listBoxItems.Except(dropDownPicker.SelectedChannels).Any() || dropDownPicker.SelectedChannels.Except(listBoxItems).Any())
                {
                    dropDownPicker.UpdateListBoxSelection();
                }
            }
        }

        #endregion

        private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            // Acts only after the generator reports `ContainersGenerated`, when
            // `ContainerFromItem` can return real containers.
            if (GetTemplateChild(PART_ChannelsList) is ListBox listBox && listBox.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
            {
                UpdateListBoxSelection();
                UpdateSelectionConstraints();
            }
        }

        /// <summary>
        /// Runs only when not every channel is selected. Existing selected entries are overwritten
        /// by index and the rest are appended: with 5 channels and 2 selected, slots 0–1 are
        /// replaced and channels 2–4 are added. `suppressUpdate` skips the constraint pass for each
        /// intermediate SelectionChanged, and a single pass runs at the end.
        /// </summary>
        private void AllCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (GetTemplateChild(PART_ChannelsList) is ListBox listBox && Channels.Count != listBox.SelectedItems.Count)
            {
                suppressUpdate = true;

                for (int i = 0; i < Channels.Count; i++)
                {
                    if (i < listBox.SelectedItems.Count)
                    {
                        listBox.SelectedItems[i] = Channels[i];
                    }
                    else
                    {
                        listBox.SelectedItems.Add(Channels[i]);
                    }

                    if (listBox.ItemContainerGenerator.ContainerFromIndex(i) is ListBoxItem container)
                    {
                        container.IsEnabled = true;
                    }
                }

                suppressUpdate = false;

                UpdateSelectionConstraints();
            }
        }

        private void AllCheckBox_Unchecked(object sender, RoutedEventArgs e)
        { 
            // The handler acts only when every item is selected. When `UpdateSelectionConstraints`
            // unchecks the box because the user deselected one item, this guard fails, and that
            // user selection is left as is.
            if (GetTemplateChild(PART_ChannelsList) is ListBox listBox && listBox.SelectedItems.Count == listBox.Items.Count)
            {
                suppressUpdate = true;

                listBox.SelectedItems.Clear();
                // Reduces the selection to the first channel, so the list keeps one selected item.
                listBox.SelectedItems.Add(Channels.FirstOrDefault<Channel>());

                suppressUpdate = false;

                UpdateSelectionConstraints();
            }
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateSelectionConstraints();
        }

        private void DropDownBtn_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateListBoxSelection();
        }

        /// <summary>
        /// Commits the list box selection into `SelectedChannels` in ascending Id order.
        /// </summary>
        private void DropDownBtn_DropDownClosed(object sender, RoutedEventArgs e)
        {
            // Save user selection
            if (GetTemplateChild(PART_ChannelsList) is ListBox listBox)
            {
                var lowIndex = listBox.SelectedItems.Cast<Channel>().OrderBy(c => c.Id).ToList();

                // Don't update if user selection was not changed
                if (SelectedChannels != null && SelectedChannels.All(lowIndex.Contains) && SelectedChannels.Count == lowIndex.Count)
                {
                    return;
                }

                if (ValidationFunc != null)
                {
                    if (ValidationFunc(lowIndex))
                    {
                        SelectedChannels = lowIndex;
                    }

                    return;
                }

                SelectedChannels = lowIndex;
            }
        }

        /// <summary>
        /// If exactly one item is selected, that item's container stops taking clicks, so the user
        /// cannot deselect the last item; every other generated container is made clickable again.
        /// Items without containers are skipped here and handled when the generator's status
        /// changes.
        /// </summary>
        private void UpdateSelectionConstraints()
        {
            if (suppressUpdate)
                return;

            if (GetTemplateChild(PART_ChannelsList) is ListBox listBox)
            {
                foreach (var item in listBox.Items)
                {
                    if (listBox.ItemContainerGenerator.ContainerFromItem(item) is ListBoxItem listBoxItem)
                    {
                        // Enfore selection constraints
                        if (listBox.SelectedItems.Count == 1 && item == listBox.SelectedItems.Cast<Channel>().FirstOrDefault())
                            listBoxItem.IsHitTestVisible = false;
                        else
                            listBoxItem.IsHitTestVisible = true;
                    }
                }

                // Checking the box raises `Checked`, whose handler returns early because the
                // counts are already equal. Unchecking raises `Unchecked`, which returns early
                // because not all items are selected. This prevents a loop between the handlers.
                if (GetTemplateChild(PART_AllCb) is CheckBox checkbox)
                {
                    // Check the All checkbox if all channels are selected
                    if (listBox.SelectedItems.Count == Channels.Count)
                        checkbox.IsChecked = true;
                    // Uncheck the All checkbox otherwise
                    else if(checkbox.IsChecked.GetValueOrDefault())
                        checkbox.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Rebuilds the list box selection from `SelectedChannels` with `suppressUpdate` set, then
        /// runs one constraint pass once the selection is complete.
        /// </summary>
        private void UpdateListBoxSelection()
        {
            if (GetTemplateChild(PART_ChannelsList) is ListBox listBox && SelectedChannels != null)
            {
                suppressUpdate = true;
                listBox.SelectedItems.Clear();
                foreach (var item in SelectedChannels)
                    listBox.SelectedItems.Add(item);
                suppressUpdate = false;

                UpdateSelectionConstraints();
            }
        }
    }
}
