/*
 * Provides a templated picker that mirrors a SelectedChannels list into a multi-select ListBox and
 * an all-channels RadioButton, and writes user changes back. Property callbacks call
 * UpdateSelection to rebuild the list box selection. The list box and button handlers build a new
 * list, check it with ValidationFunc and assign SelectedChannels. The suppressUpdate flag and
 * cachedSelectedChannels stop these two directions from feeding each other, and the parts are
 * hooked in OnApplyTemplate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Vision.Wpf.Controls;

[TemplatePart(Name = PART_ChannelsLb, Type = typeof(ListBox))]
[TemplatePart(Name = PART_AllChannelsBtn, Type = typeof(RadioButton))]
public class QuickChannelPicker : Control
{
    /// <summary>
    /// Assigning null to Channels or SelectedChannels stores a fresh empty list through the coerce
    /// callbacks; SelectedChannels binds two-way by default.
    /// </summary>
    public static readonly DependencyProperty ChannelsProperty = DependencyProperty
        .Register("Channels", typeof(List<Channel>), typeof(QuickChannelPicker),
            new FrameworkPropertyMetadata(null, ChannelsChanged, CoerceChannels));

    public static readonly DependencyProperty SelectedChannelsProperty = DependencyProperty.Register(
        "SelectedChannels", typeof(List<Channel>), typeof(QuickChannelPicker),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
            SelectedChannelsChanged, CoerceSelectedChannels));

    private const string PART_ChannelsLb = "PART_ChannelsLb";
    private const string PART_AllChannelsBtn = "PART_AllChannelsBtn";
    /// <summary>
    /// Holds the list most recently pushed from the list box without a ValidationFunc, so
    /// SelectedChannelsChanged can recognise it and skip the rebuild.
    /// </summary>
    private List<Channel> cachedSelectedChannels;

    /// <summary>
    /// True while UpdateSelection edits the list box, so the SelectionChanged events it triggers
    /// are ignored rather than written back into SelectedChannels.
    /// </summary>
    private bool suppressUpdate;
    private ListBox m_channelListBox;
    private RadioButton m_allChannelsButton;

    private static readonly DependencyPropertyKey AreAllChannelsSelectedPropertyKey = DependencyProperty.RegisterReadOnly(
            "AreAllChannelsSelected", typeof(bool), typeof(QuickChannelPicker),
            new PropertyMetadata(false));

    public static readonly DependencyProperty AreAllChannelsSelectedProperty = AreAllChannelsSelectedPropertyKey.DependencyProperty;
    /// <summary>
    /// The function receives the proposed selection and returns true to accept it; when null, every
    /// proposed selection is accepted.
    /// </summary>
    public static readonly DependencyProperty ValidationFuncProperty = DependencyProperty.Register("ValidationFunc",
        typeof(Func<List<Channel>, bool>), typeof(QuickChannelPicker), new PropertyMetadata(null));

    /// <summary>
    /// ChannelCount is kept in step with Channels by coercion: the callback ignores the base value
    /// and returns Channels.Count, or 0 when Channels is null.
    /// </summary>
    private static readonly DependencyPropertyKey ChannelCountPropertyKey = DependencyProperty
        .RegisterReadOnly(
            "ChannelCount", typeof(int), typeof(QuickChannelPicker),
            new FrameworkPropertyMetadata(0, null, CoerceChannelCount));

    public static readonly DependencyProperty ChannelCountProperty = ChannelCountPropertyKey.DependencyProperty;

    static QuickChannelPicker()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(QuickChannelPicker),
            new FrameworkPropertyMetadata(typeof(QuickChannelPicker)));
    }

    public int ChannelCount
    {
        get => (int)GetValue(ChannelCountPropertyKey.DependencyProperty);
        private set => SetValue(ChannelCountPropertyKey, value);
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

    public Func<List<Channel>, bool> ValidationFunc
    {
        get => (Func<List<Channel>, bool>)GetValue(ValidationFuncProperty);
        set => SetValue(ValidationFuncProperty, value);
    }

    /// <summary>
    /// Detaches handlers from the previous template's parts before hooking the new ones, then
    /// pushes the current selection into them.
    /// </summary>
    public override void OnApplyTemplate()
    {
        if (m_channelListBox != null)
        {
            m_channelListBox.SelectionChanged -= ChannelLb_SelectionChanged;
            m_channelListBox = null;
        }

        if (GetTemplateChild(PART_ChannelsLb) is ListBox partChannelsLb)
        {
            m_channelListBox = partChannelsLb;
            m_channelListBox.SelectionChanged += ChannelLb_SelectionChanged;
        }

        if (m_allChannelsButton != null)
        {
            m_allChannelsButton.Click -= AllButton_Clicked;
            m_allChannelsButton = null;
        }

        if (GetTemplateChild(PART_AllChannelsBtn) is RadioButton partAllChannelsBtn)
        {
            m_allChannelsButton = partAllChannelsBtn;
            m_allChannelsButton.Click += AllButton_Clicked;
        }

        UpdateSelection();
    }

    /// <summary>
    /// Raises the channel menu event only when the right-clicked element's DataContext is a
    /// Channel; otherwise it returns without calling the base handler.
    /// </summary>
    protected override void OnContextMenuOpening(ContextMenuEventArgs e)
    {
        if (e.OriginalSource is not FrameworkElement frameworkElement)
        {
            return;
        }

        if (frameworkElement.DataContext is not Channel channel)
        {
            return;
        }

        RaiseEvent(new ChannelContextMenuEventArgs(ChannelPicker.ChannelMenuOpeningEvent, e, channel));

        base.OnContextMenuOpening(e);
    }

    #region Methods

    private static object CoerceChannels(DependencyObject d, object baseValue)
    {
        if (baseValue == null)
        {
            return new List<Channel>();
        }

        return baseValue;
    }

    private static object CoerceSelectedChannels(DependencyObject d, object baseValue)
    {
        if (baseValue == null)
        {
            return new List<Channel>();
        }

        return baseValue;
    }

    private static object CoerceChannelCount(DependencyObject d, object baseValue)
    {
        if (d is QuickChannelPicker quickChannelPicker && baseValue is int _)
        {
            var count = quickChannelPicker.Channels?.Count ?? 0;
            return count;
        }

        return 0;
    }

    private static void ChannelsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var channelPicker = (QuickChannelPicker)d;

        // Refreshes ChannelCount, then recomputes the all-selected flag by count alone: 3 selected
        // out of 3 channels gives true, regardless of which items they are.
        channelPicker.CoerceValue(ChannelCountProperty);

        channelPicker.AreAllChannelsSelected = channelPicker.SelectedChannels?.Count == channelPicker.Channels?.Count;

        channelPicker.UpdateSelection();
    }

    private static void SelectedChannelsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var channelPicker = (QuickChannelPicker)d;

        channelPicker.CoerceValue(ChannelCountProperty);

        channelPicker.AreAllChannelsSelected = channelPicker.SelectedChannels?.Count == channelPicker.Channels?.Count;

        // Skips the rebuild when the same list reference was reassigned, or when the new list is
        // the one the list box itself just produced.
        if (e.OldValue == e.NewValue || e.NewValue == channelPicker.cachedSelectedChannels)
        {
            return;
        }

        channelPicker.UpdateSelection();
    }

    private void AllButton_Clicked(object sender, RoutedEventArgs e)
    {
        var checkBox = sender as RadioButton;

        List<Channel> result;

        // Checked selects the whole Channels list itself; unchecked falls back to the first
        // channel, so channels A, B, C give [A], and no channels give an empty list.
        if (checkBox!.IsChecked.GetValueOrDefault())
        {
            result = Channels;
        }
        else
        {
            result = Channels.Take(1).ToList();
        }

        if (ValidationFunc == null || ValidationFunc(result))
        {
            SelectedChannels = result;
        }
        else
        {
            // A rejected result leaves SelectedChannels unchanged and resets the list box and
            // button to match it.
            UpdateSelection();
        }
    }

    private void ChannelLb_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (suppressUpdate)
        {
            return;
        }

        if (GetTemplateChild(PART_ChannelsLb) is ListBox channelListBox)
        {
            var result = channelListBox.SelectedItems.Cast<Channel>().ToList();

            // Selected [A, B] against result [A, C] has equal counts but C is new, so it is
            // applied; the same items in another order are ignored.
            if (SelectedChannels == null || result.Count != SelectedChannels.Count || result.Except(SelectedChannels).Any())
            {
                // With a validator, the accepted list is not cached, so SelectedChannelsChanged
                // rebuilds the list box from it; a rejected one restores the list box from the
                // current SelectedChannels.
                if (ValidationFunc != null)
                {
                    if (ValidationFunc(result))
                    {
                        SelectedChannels = result;
                    }
                    else
                    {
                        UpdateSelection();
                    }
                }
                else
                {
                    // Without a validator the result is cached first so the change callback skips
                    // the rebuild, and the button is synced here by comparing counts.
                    cachedSelectedChannels = result;

                    SelectedChannels = result;

                    if (GetTemplateChild(PART_AllChannelsBtn) is RadioButton allChannelsBtn)
                    {
                        allChannelsBtn.IsChecked = SelectedChannels?.Count == Channels?.Count;
                    }
                }
            }
        }
    }

    private void ChannelPicker_Initialized(object sender, EventArgs e)
    {
        if (Channels.Count == 0 || SelectedChannels.Count == 0)
        {
            return;
        }

        if (Channels.Except(SelectedChannels).Any() == false)
        {
            AreAllChannelsSelected = true;
        }
    }

    private void UpdateSelection()
    {
        if (SelectedChannels == null)
        {
            return;
        }

        if (GetTemplateChild(PART_ChannelsLb) is ListBox channelListBox)
        {
            // Clearing and re-adding items raises SelectionChanged; the flag makes the handler
            // ignore those events until the rebuild ends.
            SuppressUpdate();

            channelListBox.SelectedItems.Clear();

            foreach (var channel in SelectedChannels)
            {
                channelListBox.SelectedItems.Add(channel);
            }

            if (GetTemplateChild(PART_AllChannelsBtn) is RadioButton allChannelsBtn)
            {
                allChannelsBtn.IsChecked = AreAllChannelsSelected;
            }

            SuspendSuppressUpdate();
        }
    }

    private void SuppressUpdate()
    {
        suppressUpdate = true;
    }

    private void SuspendSuppressUpdate()
    {
        suppressUpdate = false;
    }

    #endregion
}
