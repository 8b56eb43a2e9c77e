/*
 * Positions two thumbs on a canvas so that RangeStart and RangeEnd, scaled linearly from
 * Minimum..Maximum, become the thumbs' Canvas.Top values. OnApplyTemplate has to run first: it
 * fetches the four template parts, repairs inconsistent values, sets m_valuesAssigned so the value
 * callbacks begin clamping and syncing, and then hooks the drag, size and context-menu handlers.
 * During a drag, the pointer's movement is added to the thumb's starting top and DragThumb turns
 * that back into a value. That value is written to RangeStart or RangeEnd, whose callbacks clamp
 * it, refresh the tooltip and call SyncThumbs. Arrow keys, popup edits, drag completion and
 * context-menu opening change nothing locally; they only run the matching ICommand with a payload
 * object. Mode decides whether the thumbs are shown and whether the context menu may open.
 */
namespace Vision.Wpf.Controls {
    using System;
    using System.Linq;
    using Microsoft.Xaml.Behaviors;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;

    [TemplatePart(Name = "PART_MinThumb", Type = typeof(Thumb))]
    [TemplatePart(Name = "PART_MaxThumb", Type = typeof(Thumb))]
    [TemplatePart(Name = "PART_ContainerCanvas", Type = typeof(Canvas))]
    [TemplatePart(Name = "PART_ControlGrid", Type = typeof(Grid))]
    public class ChannelBar : Control {
        /// <summary>
        /// Gap that keeps Maximum strictly above Minimum. For example, setting Minimum to 50 while
        /// Maximum is 40 raises Maximum to 50.01.
        /// </summary>
        private const double Epsilon = 0.01;
        private const double DefaultMinimum = 0d;
        private const double DefaultMaximum = 100d;
        private const double DefaultStepFrequency = 1d;

        private Thumb m_minThumb;
        private Thumb m_maxThumb;
        private Canvas m_containerCanvas;
        private Grid m_grid;
        /// <summary>
        /// Pointer Y inside the canvas when a drag starts. Together with m_thumbStartPosition, it
        /// lets each drag step be computed from absolute positions rather than accumulated deltas.
        /// </summary>
        private double m_mouseDownPosition;
        private double m_thumbStartPosition;
        /// <summary>
        /// Stays false until OnApplyTemplate has run VerifyValues. Until then the Minimum, Maximum,
        /// RangeStart and RangeEnd callbacks return without clamping or syncing.
        /// </summary>
        private bool m_valuesAssigned;
        /// <summary>
        /// Marks which thumb is being dragged, and MouseMoved reads these flags to pick the thumb.
        /// Both flags are cleared on drag completion, and the flag that is set is cleared on
        /// pointer release.
        /// </summary>
        private bool m_mouseManipulatingMin;
        private bool m_mouseManipulatingMax;
        /// <summary>
        /// Set at the end of OnApplyTemplate. Before that, OnModeChange ignores changes, so it
        /// never reaches thumbs that have not been fetched yet.
        /// </summary>
        private bool m_initialized;

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(nameof(Minimum), typeof(double), typeof(ChannelBar), new PropertyMetadata(DefaultMinimum, MinimumChangedCallback));
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(nameof(Maximum), typeof(double), typeof(ChannelBar), new PropertyMetadata(DefaultMaximum, MaximumChangedCallback ));
        /// <summary>
        /// The defaults 0 and DefaultMaximum make the initial range cover the whole default scale.
        /// </summary>
        public static readonly DependencyProperty RangeStartProperty =
        DependencyProperty.Register(nameof(RangeStart), typeof(double), typeof(ChannelBar), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender, RangeStartChangedCallback));
        public static readonly DependencyProperty RangeEndProperty =
        DependencyProperty.Register(nameof(RangeEnd), typeof(double), typeof(ChannelBar), new FrameworkPropertyMetadata(DefaultMaximum, FrameworkPropertyMetadataOptions.AffectsRender, RangeEndChangedCallback));
        public static readonly DependencyProperty TickFrequencyProperty = DependencyProperty.Register(nameof(TickFrequency), typeof(double), typeof(ChannelBar), new PropertyMetadata(DefaultStepFrequency));
        public static readonly DependencyProperty DragHeightProperty = DependencyProperty.Register(nameof(DragHeight), typeof(double), typeof(ChannelBar));
        /// <summary>
        /// The "{0}" default is a composite format. FormatValue treats any format containing "{"
        /// this way and any other string as a numeric format for double.ToString.
        /// </summary>
        public static readonly DependencyProperty ToolTipStringFormatProperty = DependencyProperty.Register(nameof(ToolTipStringFormat), typeof(string), typeof(ChannelBar), new PropertyMetadata("{0}", ToolTipFormatChangedCallback));
        public static readonly DependencyProperty BackgroundBrushProperty = DependencyProperty.Register(nameof(BackgroundBrush), typeof(Brush), typeof(ChannelBar), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty ChannelTooltipProperty = DependencyProperty.Register(nameof(ChannelTooltip), typeof(string), typeof(ChannelBar));

        public static readonly DependencyProperty DragCompletedCommandProperty = DependencyProperty.Register(nameof(DragCompletedCommand), typeof(ICommand), typeof(ChannelBar), new PropertyMetadata(null));
        public static readonly DependencyProperty ContextMenuOpeningCommandProperty = DependencyProperty.Register(nameof(ContextMenuOpeningCommand), typeof(ICommand), typeof(ChannelBar), new PropertyMetadata(null));
        public static readonly DependencyProperty PopupValueChangedCommandProperty = DependencyProperty.Register(nameof(PopupValueChangedCommand), typeof(ICommand), typeof(ChannelBar), new PropertyMetadata(null));
        public static readonly DependencyProperty ValueChangingCommandProperty = DependencyProperty.Register(nameof(ValueChangingCommand), typeof(ICommand), typeof(ChannelBar), new PropertyMetadata(null));
        public static readonly DependencyProperty ArrowKeyReleasedCommandProperty = DependencyProperty.Register(nameof(ArrowKeyReleasedCommand), typeof(ICommand), typeof(ChannelBar), new PropertyMetadata(null));

        public static readonly DependencyProperty ModeProperty = DependencyProperty.Register(nameof(Mode), typeof(ChannelBarMode), typeof(ChannelBar), new PropertyMetadata(ChannelBarMode.Active, OnModeChange));

        /// <summary>
        /// Registered without metadata, so until OnModelChangeExecute first sets it, the value is
        /// default(Visibility), which is Visible.
        /// </summary>
        public static readonly DependencyProperty DisabledRectangleVisibilityProperty = DependencyProperty.Register(nameof(DisabledRectangleVisibility), typeof(Visibility), typeof(ChannelBar), null);
        /// <summary>
        /// False keeps the 3/13 canvas margins, and true removes them, both in OnApplyTemplate and
        /// in DisableMarginsChangedCallback.
        /// </summary>
        public static readonly DependencyProperty DisableMarginsProperty = DependencyProperty.Register(nameof(DisableMargins), typeof(bool), typeof(ChannelBar), new PropertyMetadata(false, DisableMarginsChangedCallback));

        static ChannelBar()
        {
            // Makes WPF look up this control's template by its own type in the theme resources.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ChannelBar), new FrameworkPropertyMetadata(typeof(ChannelBar)));
        }

        #region Dependency properties

        public double Minimum
        {
            get => (double)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public double Maximum
        {
            get => (double)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        public Visibility DisabledRectangleVisibility
        {
            get => (Visibility)GetValue(DisabledRectangleVisibilityProperty);
            set => SetValue(DisabledRectangleVisibilityProperty, value);
        }

        public bool DisableMargins
        {
            get => (bool)GetValue(DisableMarginsProperty);
            set => SetValue(DisableMarginsProperty, value);
        }

        public double RangeStart
        {
            get => (double)GetValue(RangeStartProperty);
            set => SetValue(RangeStartProperty, value);
        }

        public double RangeEnd
        {
            get => (double)GetValue(RangeEndProperty);
            set => SetValue(RangeEndProperty, value);
        }

        public double TickFrequency
        {
            get => (double)GetValue(TickFrequencyProperty);
            set => SetValue(TickFrequencyProperty, value);
        }

        public string ToolTipStringFormat
        {
            get => (string)GetValue(ToolTipStringFormatProperty);
            set => SetValue(ToolTipStringFormatProperty, value);
        }

        public Brush BackgroundBrush
        {
            get => (Brush)GetValue(BackgroundBrushProperty);
            set => SetValue(BackgroundBrushProperty, value);
        }

        public ICommand DragCompletedCommand
        {
            get => (ICommand)GetValue(DragCompletedCommandProperty);
            set => SetValue(DragCompletedCommandProperty, value);
        }

        public ICommand ContextMenuOpeningCommand
        {
            get => (ICommand)GetValue(ContextMenuOpeningCommandProperty);
            set => SetValue(ContextMenuOpeningCommandProperty, value);
        }

        public ICommand PopupValueChangedCommand
        {
            get => (ICommand)GetValue(PopupValueChangedCommandProperty);
            set => SetValue(PopupValueChangedCommandProperty, value);
        }

        public ICommand ValueChangingCommand
        {
            get => (ICommand)GetValue(ValueChangingCommandProperty);
            set => SetValue(ValueChangingCommandProperty, value);
        }

        public ICommand ArrowKeyReleasedCommand
        {
            get => (ICommand)GetValue(ArrowKeyReleasedCommandProperty);
            set => SetValue(ArrowKeyReleasedCommandProperty, value);
        }

        /// <summary>
        /// Written from the canvas ActualHeight each time the canvas is resized.
        /// </summary>
        public double DragHeight
        {
            get => (double)GetValue(DragHeightProperty);
            set => SetValue(DragHeightProperty, value);
        }

        public string ChannelTooltip
        {
            get => (string)GetValue(ChannelTooltipProperty);
            set => SetValue(ChannelTooltipProperty, value);
        }

        public ChannelBarMode Mode
        {
            get => (ChannelBarMode)GetValue(ModeProperty);
            set => SetValue(ModeProperty, value);
        }
        #endregion

        /// <summary>
        /// Reacts only when the mode really changes and only after the template has been applied;
        /// the initial mode is applied from OnApplyTemplate instead.
        /// </summary>
        private static void OnModeChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ChannelBarMode oldValue = (ChannelBarMode)e.OldValue;
            ChannelBarMode newValue = (ChannelBarMode)e.NewValue;
            ChannelBar ChannelBarChanged = (ChannelBar)d;

            if(newValue != oldValue && ChannelBarChanged.m_initialized)
            {
                // Mode switch updates
                OnModelChangeExecute(ChannelBarChanged);

            }
        }

        /// <summary>
        /// Disabled shows the overlay rectangle and collapses both thumbs. Active and Readonly hide
        /// the overlay and place the thumbs, and any other mode hides the overlay and collapses the
        /// thumbs.
        /// </summary>
        private static void OnModelChangeExecute(ChannelBar channelBar)
        {
            if(channelBar.Mode == ChannelBarMode.Disabled)
            {
                channelBar.DisabledRectangleVisibility = Visibility.Visible;
                channelBar.HideThumbs();
            }
            else
            {
                channelBar.DisabledRectangleVisibility = Visibility.Collapsed;
                if(channelBar.ShouldThumbsBeHidden())
                {
                    channelBar.HideThumbs();
                }
                else
                {
                    channelBar.ShowThumbs();
                }
            }
        }

        #region Overridden methods

        /// <summary>
        /// Every template part is dereferenced without a null check, so the template must supply
        /// all four parts.
        /// </summary>
        public override void OnApplyTemplate()
        {
            m_minThumb = GetTemplateChild("PART_MinThumb") as Thumb;
            m_maxThumb = GetTemplateChild("PART_MaxThumb") as Thumb;
            m_containerCanvas = GetTemplateChild("PART_ContainerCanvas") as Canvas;
            m_grid = GetTemplateChild("PART_ControlGrid") as Grid;

            // remove before checking values
            m_minThumb.DragCompleted -= Thumb_DragCompleted;
            m_minThumb.DragDelta -= MinThumb_DragDelta;
            m_minThumb.DragStarted -= MinThumb_DragStarted;
            // remove before checking values
            m_maxThumb.DragCompleted -= Thumb_DragCompleted;
            m_maxThumb.DragDelta -= MaxThumb_DragDelta;
            m_maxThumb.DragStarted -= MaxThumb_DragStarted;
            // remove before checking values
            m_containerCanvas.SizeChanged -= ContainerCanvas_SizeChanged;
            m_containerCanvas.Loaded -= ContainerCanvas_Loaded;
            m_containerCanvas.MouseLeftButtonUp -= ContainerCanvas_PointerReleased;

            m_grid.ContextMenuOpening -= ContextMenu_Opening;

            // Runs while m_valuesAssigned is still false, so the corrections it makes do not start
            // callback clamping or thumb syncing.
            VerifyValues();
            m_valuesAssigned = true;

            m_minThumb.DragCompleted += Thumb_DragCompleted;
            m_minThumb.DragDelta += MinThumb_DragDelta;
            m_minThumb.DragStarted += MinThumb_DragStarted;
            // Tooltips are filled here because the RangeStart and RangeEnd callbacks skipped that
            // work before the template existed.
            UpdateToolTip(m_minThumb, RangeStart);
            m_maxThumb.DragCompleted += Thumb_DragCompleted;
            m_maxThumb.DragDelta += MaxThumb_DragDelta;
            m_maxThumb.DragStarted += MaxThumb_DragStarted;
            UpdateToolTip(m_maxThumb, RangeEnd);
            m_containerCanvas.SizeChanged += ContainerCanvas_SizeChanged;
            m_containerCanvas.Loaded += ContainerCanvas_Loaded;

            m_containerCanvas.MouseUp += ContainerCanvas_PointerReleased;
            // Set background
            m_containerCanvas.Background = Brushes.Transparent;
            m_containerCanvas.Margin = (DisableMargins) switch { 
            true => new Thickness(0.00, 0.00, 0.00, 0.00),
            false => new Thickness(3.00, 13.00, 3.00, 13.00)
            };
            

            m_grid.ContextMenuOpening+=ContextMenu_Opening;

            
            // The starting visual state follows IsEnabled, and the false argument applies it
            // without transitions.
            VisualStateManager.GoToState(this, (IsEnabled) switch
            {
                true => "Normal",
                false => "Disabled"
            }, false);

            
            // Mode changes were ignored until now, so the current mode is applied explicitly once
            // the flag allows later changes to be handled.
            m_initialized = true;
            OnModelChangeExecute(this);
            
            base.OnApplyTemplate();
        }

        /// <summary>
        /// Returns true for every mode other than Active and Readonly.
        /// </summary>
        private bool ShouldThumbsBeHidden()
        {
            return Mode switch
            {
                ChannelBarMode.Active => false,
                ChannelBarMode.Readonly => false,
                _ => true
            };
        }
        

        private void HideThumbs()
        {
            m_minThumb.Visibility = Visibility.Collapsed;
            m_maxThumb.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Uses the same value-to-pixel mapping as SyncThumbs but only updates visibility and does
        /// not move the thumbs. For example, with Minimum 0, Maximum 100, RangeStart 25 and a
        /// canvas height of 200, the min top is 25/100*200 = 50.
        /// </summary>
        private void ShowThumbs()
        {
            // Uncollapse thumb
            var minThumbValue = (RangeStart - Minimum) / (Maximum - Minimum) * m_containerCanvas.ActualHeight;
            var maxThumbValue = (RangeEnd - Minimum) / (Maximum - Minimum) * m_containerCanvas.ActualHeight;
            ShowThumbsInRange(minThumbValue, maxThumbValue);
        }

        #endregion

        #region Commands

        /// <summary>
        /// Only Up (Increase) and Down (Decrease) are forwarded, and any other key returns without
        /// running the command. No value is changed here; the command handler decides the new
        /// value.
        /// </summary>
        internal void ArrowKeyPressed(Key arrowKey, Thumb thumb)
        {
            ValueChangeAction action;
            switch (arrowKey)
            {
                case Key.Up:
                    action = ValueChangeAction.Increase;
                    break;
                case Key.Down:
                    action = ValueChangeAction.Decrease;
                    break;
                default:
                    return;
            }
            // The thumb is identified by its template part name, so any thumb not named
            // PART_MinThumb is reported as Max.
            ValueChangingCommand?.Execute(new ValueChangedActionInfo { Thumb = (thumb.Name == "PART_MinThumb") ? ChannelBarThumb.Min : ChannelBarThumb.Max, ValueChangeAction = action });
        }

        internal void ArrowKeyReleased() {
            ArrowKeyReleasedCommand?.Execute(null);
        }

        internal void ApplyPopupValue(double value, Thumb thumb) {
            PopupValueChangedCommand?.Execute(new PopupValueChangedInfo { Thumb = (thumb.Name == "PART_MinThumb") ? ChannelBarThumb.Min : ChannelBarThumb.Max, Value = value });
        }

        /// <summary>
        /// In Disabled and Readonly the menu is suppressed by marking the event handled. In other
        /// modes the sender and the event args are passed to the command.
        /// </summary>
        private void ContextMenu_Opening(object sender, RoutedEventArgs e) {
            if(this.Mode == ChannelBarMode.Disabled || this.Mode == ChannelBarMode.Readonly)
            {
                e.Handled = true;
                return;
            }
            ContextMenuOpeningCommand?.Execute(new ContextMenuOpeningInfo { Sender = sender, Args = e });
        }

        #endregion

        #region Value dependency callbacks

        /// <summary>
        /// Places the thumbs once the canvas has been laid out and has a height.
        /// </summary>
        private void ContainerCanvas_Loaded(object sender, RoutedEventArgs e)
        {
            SyncThumbs();
        }

        /// <summary>
        /// If the new Minimum exceeds Maximum, Maximum is pushed to minimum + Epsilon, which
        /// re-enters MaximumChangedCallback with a consistent pair. RangeStart and RangeEnd are not
        /// re-clamped here; a value left outside the new scale only makes its thumb collapse in
        /// ShowThumbsInRange.
        /// </summary>
        private static void MinimumChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is ChannelBar channelBar) || !channelBar.m_valuesAssigned)
            {
                return;
            }

            double minimum = (double)e.NewValue;
            double oldMinimum = (double)e.OldValue;

            if (channelBar.Maximum < minimum)
            {
                channelBar.Maximum = minimum + Epsilon;
            }

            if (minimum != oldMinimum)
            {
                channelBar.SyncThumbs();
            }
        }

        /// <summary>
        /// Mirrors MinimumChangedCallback. For example, with Minimum 60, setting Maximum to 50
        /// lowers Minimum to 49.99.
        /// </summary>
        private static void MaximumChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is ChannelBar channelBar) || !channelBar.m_valuesAssigned)
            {
                return;
            }

            double maximum = (double)e.NewValue;
            double oldMaximum = (double)e.OldValue;

            if (channelBar.Minimum > maximum)
            {
                channelBar.Minimum = maximum - Epsilon;
            }

            if (maximum != oldMaximum)
            {
                channelBar.SyncThumbs();
            }
        }

        /// <summary>
        /// A value outside [Minimum, Maximum] is corrected by setting RangeStart again, which
        /// re-enters this callback with the in-range value. Ordering against RangeEnd is not
        /// checked here; the drag limits in MouseMoved and VerifyValues handle that.
        /// </summary>
        private static void RangeStartChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is ChannelBar channelBar))
            {
                return;

            }

            if (!channelBar.m_valuesAssigned)
            {
                return;
            }

            double value = (double)e.NewValue;

            if (channelBar.m_valuesAssigned)
            {
                if (value < channelBar.Minimum)
                {
                    channelBar.RangeStart = channelBar.Minimum;
                }
                else if (value > channelBar.Maximum)
                {
                    channelBar.RangeStart = channelBar.Maximum;
                }
            }

            channelBar.UpdateToolTip(channelBar.m_minThumb, value);
            channelBar.SyncThumbs();
        }


        /// <summary>
        /// Same clamping as RangeStartChangedCallback, applied to RangeEnd and the max thumb.
        /// </summary>
        private static void RangeEndChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is ChannelBar channelBar))
            {
                return;
            }

            if (!channelBar.m_valuesAssigned)
            {
                return;
            }

            double value = (double)e.NewValue;

            if (channelBar.m_valuesAssigned)
            {
                if (value < channelBar.Minimum)
                {
                    channelBar.RangeEnd = channelBar.Minimum;
                }
                else if (value > channelBar.Maximum)
                {
                    channelBar.RangeEnd = channelBar.Maximum;
                }
            }

            channelBar.UpdateToolTip(channelBar.m_maxThumb, value);
            channelBar.SyncThumbs();
        }

        /// <summary>
        /// Refreshes both tooltips. Before the template is applied the thumbs are null, and
        /// UpdateToolTip skips them.
        /// </summary>
        private static void ToolTipFormatChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ChannelBar channelBar)
            {
                channelBar.UpdateToolTip(channelBar.m_minThumb, channelBar.RangeStart);
                channelBar.UpdateToolTip(channelBar.m_maxThumb, channelBar.RangeEnd);
            }
        }

        /// <summary>
        /// Acts only once the canvas exists; before that, OnApplyTemplate applies the margins
        /// itself. A new value that is not true gets the 3/13 margins.
        /// </summary>
        private static void DisableMarginsChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            bool? isDisabled = e.NewValue as bool?;

            ChannelBar channelBar = d as ChannelBar;
            if (channelBar != null && channelBar.m_containerCanvas != null)
            {
                if (isDisabled == true)
                {
                    channelBar.m_containerCanvas.Margin = new Thickness(0.00, 0.00, 0.00, 0.00);
                }
                else
                {
                    channelBar.m_containerCanvas.Margin = new Thickness(3.00, 13.00, 3.00, 13.00);
                }
            }
        }


        #endregion

        #region Mouse events

        /// <summary>
        /// Ignores the event's own delta and uses the absolute pointer position instead. For
        /// example, a thumb top of 40 at drag start, a pointer at 45 then, and a pointer now at 60
        /// give a position of 40 + 60 - 45 = 55.
        /// </summary>
        private void MinThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            double newTop = Mouse.GetPosition(m_containerCanvas).Y;
            double nextPos = m_thumbStartPosition + newTop - m_mouseDownPosition;

            MouseMoved(nextPos);
        }

        /// <summary>
        /// Same computation as the min thumb; MouseMoved uses the manipulation flags to decide
        /// which range value changes.
        /// </summary>
        private void MaxThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            double newTop = Mouse.GetPosition(m_containerCanvas).Y;
            double nextPos = m_thumbStartPosition + newTop - m_mouseDownPosition;

            MouseMoved(nextPos);
        }

        /// <summary>
        /// The flag must be set before MouseMoved runs so that drag steps are routed to RangeStart.
        /// </summary>
        private void MinThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            m_mouseManipulatingMin = true;

            Thumb_DragStarted(m_minThumb);
        }

        private void MaxThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            m_mouseManipulatingMax = true;

            Thumb_DragStarted(m_maxThumb);
        }

        /// <summary>
        /// Clears both flags and returns to the Normal state. The command runs, with the drag args
        /// as payload, only when the drag ended with a nonzero vertical change.
        /// </summary>
        private void Thumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            m_mouseManipulatingMin = false;
            m_mouseManipulatingMax = false;
            ReleaseMouseCapture();
            VisualStateManager.GoToState(this, "Normal", true);

            if (e.VerticalChange != 0)
            {
                DragCompletedCommand?.Execute(e);
            }
        }

        /// <summary>
        /// Clamps the pixel position to [min, max] and then maps it linearly onto the value scale.
        /// For example, with Minimum 0, Maximum 100, height 200, limits 0..200 and nextPos 250, the
        /// position is clamped to 200 and the value is 100.
        /// </summary>
        private double DragThumb(Thumb thumb, double min, double max, double nextPos)
        {
            nextPos = Math.Max(min, nextPos);
            nextPos = Math.Min(max, nextPos);

            var newValue = Minimum + (nextPos / m_containerCanvas.ActualHeight * (Maximum - Minimum));
            return newValue;
        }

        /// <summary>
        /// Takes keyboard focus if focus is not already inside the control, then records the
        /// pointer and thumb anchors that the DragDelta handlers measure from.
        /// </summary>
        private void Thumb_DragStarted(Thumb thumb)
        {
            if (!IsKeyboardFocusWithin)
            {
                Focus();
            }

            m_mouseDownPosition = Mouse.GetPosition(m_containerCanvas).Y;
            m_thumbStartPosition = Canvas.GetTop(thumb);
        }

        /// <summary>
        /// Re-places the thumbs for the new height, because their tops are scaled to ActualHeight.
        /// </summary>
        private void ContainerCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SyncThumbs();
            DragHeight = m_containerCanvas.ActualHeight;
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// Runs once from OnApplyTemplate. If Minimum exceeds Maximum, Minimum is lowered to
        /// Maximum. Equal bounds get Maximum += Epsilon (for example 100/100 becomes 100/100.01). A
        /// RangeStart above RangeEnd is lowered to RangeEnd.
        /// </summary>
        private void VerifyValues()
        {
            // Check for illegal values
            if (Minimum > Maximum)
            {
                Minimum = Maximum;
                Maximum = Maximum;
            }

            // Set an epsilon value so the range control knows it's in a valid state.
            if (Minimum == Maximum)
            {
                Maximum += Epsilon;
            }

            if (RangeEnd < RangeStart)
            {
                RangeStart = RangeEnd;
            }
        }

        /// <summary>
        /// Returns early before the template is applied or when the span is zero, which would
        /// otherwise divide by zero.
        /// </summary>
        private void SyncThumbs(bool fromMinKeyDown = false, bool fromMaxKeyDown = false)
        {
            if (m_containerCanvas == null || Maximum - Minimum == 0)
            {
                return;
            }

            // Linear mapping of values to pixels. For example, with Minimum 0, Maximum 50, height
            // 300 and RangeEnd 20, the max top is 20/50*300 = 120.
            var minThumbValue = (RangeStart - Minimum) / (Maximum - Minimum) * m_containerCanvas.ActualHeight;
            var maxThumbValue = (RangeEnd - Minimum) / (Maximum - Minimum) * m_containerCanvas.ActualHeight;

            
            Canvas.SetTop(m_minThumb, minThumbValue);

            Canvas.SetTop(m_maxThumb, maxThumbValue);
            

            ShowThumbsInRange(minThumbValue, maxThumbValue);

            // if keyboard event hit
            if (fromMinKeyDown | fromMaxKeyDown)
            {
                DragThumb(fromMinKeyDown ? m_minThumb : m_maxThumb,
                    fromMinKeyDown ? 0 : Canvas.GetLeft(m_minThumb),
                    fromMinKeyDown ?
                        Canvas.GetLeft(m_maxThumb) : m_containerCanvas.ActualHeight,
                    fromMinKeyDown ? minThumbValue : maxThumbValue);
            }
        }

        /// <summary>
        /// A thumb stays visible only while its top lies within 0..ActualHeight. For example, with
        /// Minimum 30, Maximum 100, height 140 and RangeStart 20, the top is -20 and the min thumb
        /// collapses. Modes other than Active and Readonly leave visibility untouched, so thumbs
        /// hidden for Disabled stay hidden.
        /// </summary>
        private void ShowThumbsInRange(double relativeTop, double relativeBottom)
        {
            var minThumbIsInView = (relativeTop >= 0 && relativeTop <= m_containerCanvas.ActualHeight);
            var maxThumbIsInView = (relativeBottom >= 0 && relativeBottom <= m_containerCanvas.ActualHeight);


            // Mode active controls thumb visibility
            if (Mode switch {
                    ChannelBarMode.Active => true,
                    ChannelBarMode.Readonly => true,
                    _ => false
                })
            {
                m_minThumb.Visibility = minThumbIsInView ? Visibility.Visible : Visibility.Collapsed;
                m_maxThumb.Visibility = maxThumbIsInView ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Null thumbs are ignored. A missing tooltip is created on first use; the
        /// ChannelBarThumbTooltip constructor assigns itself to thumb.ToolTip, so the cast below
        /// finds it.
        /// </summary>
        private void UpdateToolTip(Thumb thumb, double value)
        {
            if (thumb != null)
            {
                try
                {
                    if (thumb.ToolTip == null)
                    {
                        new ChannelBarThumbTooltip(thumb);
                    }

                    ((ChannelBarThumbTooltip)thumb.ToolTip).Content = FormatValue(value);
                }
                catch
                {
                    thumb.ToolTip = value.ToString();
                }
            }
        }

        /// <summary>
        /// A format containing "{" goes through string.Format; otherwise it is passed to
        /// double.ToString. For example, "F2" turns 12.5 into "12.50". Both paths use the current
        /// culture.
        /// </summary>
        internal string FormatValue(double value)
        {
            return (ToolTipStringFormat != null && ToolTipStringFormat.Contains("{"))
                ? string.Format(ToolTipStringFormat, value)
                : value.ToString(ToolTipStringFormat);
        }

        #endregion

        /// <summary>
        /// Clears whichever manipulation flag is set, turns canvas hit testing back on and releases
        /// the canvas mouse capture.
        /// </summary>
        private void ContainerCanvas_PointerReleased(object sender, MouseButtonEventArgs e)
        {
            if (m_mouseManipulatingMin)
            {
                m_mouseManipulatingMin = false;
                m_containerCanvas.IsHitTestVisible = true;
            }
            else if (m_mouseManipulatingMax)
            {
                m_mouseManipulatingMax = false;
                m_containerCanvas.IsHitTestVisible = true;
            }


            m_containerCanvas.ReleaseMouseCapture();
        }

        /// <summary>
        /// The min thumb is limited to pixels 0 up to the max thumb's top, and the max thumb to the
        /// min thumb's top up to the canvas height, so the thumbs cannot cross.
        /// </summary>
        private void MouseMoved(double position)
        {
            if (m_mouseManipulatingMin)
            {
                var newValue = DragThumb(m_minThumb, 0, Canvas.GetTop(m_maxThumb), position);
                //Validates that the minimum thumb is not below the control Minimum
                if(newValue < Minimum) { RangeStart = Minimum; } 
                else {  RangeStart = newValue; }
            }
            else if (m_mouseManipulatingMax)
            {
                var newValue = DragThumb(m_maxThumb, Canvas.GetTop(m_minThumb), m_containerCanvas.ActualHeight, position);
                //Validates that the maximum thumb is not above the control Maximum
                if (newValue > Maximum) { RangeEnd = Maximum; }
                else { RangeEnd = newValue; }
            }
        }
    }
}
