/*
 * Defines a templated WPF control with a list of channels, a two-way selected subset, an optional
 * validation delegate, a mode and the text for the all-channels option. Its look and behavior come
 * from its default style. Assigning Channels runs a callback that recomputes the read-only
 * IsDropModePrefered flag, which a template can read to switch presentation when the list is long.
 * The control also declares a bubbling ChannelMenuOpening routed event that carries a
 * ChannelContextMenuEventArgs.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Vision.Wpf.Controls
{
    public class ChannelPicker : Control
    {
        #region Dependency Properties

        public static readonly DependencyProperty ChannelsProperty = DependencyProperty.Register(
          "Channels", typeof(List<Channel>), typeof(ChannelPicker), new FrameworkPropertyMetadata(null, ChannelsChanged));

        /// <summary>
        /// Bindings on SelectedChannels are two-way unless they set a Mode, so any value the
        /// control assigns here is pushed back to the bound source.
        /// </summary>
        public static readonly DependencyProperty SelectedChannelsProperty = DependencyProperty.Register(
          "SelectedChannels", typeof(List<Channel>), typeof(ChannelPicker), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Stored as a plain delegate over a channel list, with a null default when no function is
        /// supplied.
        /// </summary>
        public static readonly DependencyProperty ValidationFuncProperty = DependencyProperty.Register(
          "ValidationFunc", typeof(System.Func<List<Channel>, bool>), typeof(ChannelPicker), new PropertyMetadata(default(System.Func<List<Channel>, bool>)));

        public static readonly DependencyProperty ModeProperty = DependencyProperty.Register(
          "Mode", typeof(ChannelPickerMode), typeof(ChannelPicker), new PropertyMetadata(ChannelPickerMode.Auto));

        public static readonly DependencyProperty AllChannelsTextProperty = DependencyProperty.Register(
          "AllChannelsText", typeof(string), typeof(ChannelPicker), new FrameworkPropertyMetadata("All Channels"));

        /// <summary>
        /// Registered read-only, so only ChannelPicker can change it, through the private setter.
        /// Bindings, triggers and styles can read it but cannot set it.
        /// </summary>
        private static readonly DependencyPropertyKey IsDropModePreferedPropertyKey = DependencyProperty.RegisterReadOnly(
      "IsDropModePrefered", typeof(bool), typeof(ChannelPicker), new PropertyMetadata(default(bool)));

        public static readonly DependencyProperty IsDropModePreferedProperty = IsDropModePreferedPropertyKey.DependencyProperty;

        #endregion

        #region Routed Events

        public delegate void ChannelMenuOpeningEventHandler(object sender, ChannelContextMenuEventArgs e);

        public static readonly RoutedEvent ChannelMenuOpeningEvent = EventManager.RegisterRoutedEvent(
          "ChannelMenuOpening", RoutingStrategy.Bubble, typeof(ChannelMenuOpeningEventHandler), typeof(ChannelPicker));

        public event ChannelMenuOpeningEventHandler ChannelMenuOpening
        {
            add => AddHandler(ChannelMenuOpeningEvent, value);
            remove => RemoveHandler(ChannelMenuOpeningEvent, value);
        }

        #endregion

        /// <summary>
        /// Points the default style key at this type, so WPF looks up the control's template in the
        /// theme style keyed by ChannelPicker rather than the base Control style.
        /// </summary>
        static ChannelPicker()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ChannelPicker), new FrameworkPropertyMetadata(typeof(ChannelPicker)));
        }

        #region Public Properties

        public string AllChannelsText
        {
            get => (string)GetValue(AllChannelsTextProperty);
            set => SetValue(AllChannelsTextProperty, value);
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

        public System.Func<List<Channel>, bool> ValidationFunc
        {
            get => (System.Func<List<Channel>, bool>)GetValue(ValidationFuncProperty);
            set => SetValue(ValidationFuncProperty, value);
        }

        public ChannelPickerMode Mode
        {
            get => (ChannelPickerMode)GetValue(ModeProperty);
            set => SetValue(ModeProperty, value);
        }

        public bool IsDropModePrefered
        {
            get => (bool)GetValue(IsDropModePreferedProperty);
            private set => SetValue(IsDropModePreferedPropertyKey, value);
        }

        #endregion

        #region Property Changed Callback

        /// <summary>
        /// Runs when Channels is assigned a different list and reads the new value back from the
        /// control. The lifted comparison yields false for a null list. So 6 channels set the flag
        /// true, while 5 channels or null set it false. The callback fires only on reassignment, so
        /// adding items to the same List instance does not update the flag.
        /// </summary>
        private static void ChannelsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ChannelPicker).IsDropModePrefered = (d as ChannelPicker).Channels?.Count > 5;
        }
        #endregion
    }
}
