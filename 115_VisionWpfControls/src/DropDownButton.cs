/*
 * Implements a content button that shows arbitrary content in a popup. Checking the templated
 * toggle opens the popup, and the popup closing unchecks the toggle again. OnApplyTemplate wires
 * both template parts, and the handlers keep the read-only IsDropDownOpen flag in step, raising
 * DropDownOpened and DropDownClosed from the popup's own events. The toggle is disabled while
 * open, so the drop-down closes through the popup itself, CloseDropDown, or a click on an element
 * marked with the attached CloseDropDownOnClick property. A class-level wheel handler swallows
 * mouse-wheel input while the drop-down is open.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Vision.Wpf.Controls
{
    [TemplatePart(Name = "PART_Popup", Type = typeof(TextBox))]
    [TemplatePart(Name = "PART_DropDownButton", Type = typeof(Popup))]
    public class DropDownButton : ContentControl
    {
        #region Constants
        private const string PART_Popup = "PART_Popup";
        private const string PART_DropDownButton = "PART_DropDownButton";
        #endregion

        #region Private fields

        /// <summary>
        /// The toggle from the template is kept so OnApplyTemplate can detach its handlers when the
        /// template is replaced.
        /// </summary>
        private ToggleButton dropDownButton;
        // The popup that will appear when the dropDownButton is checked.
        private Popup popup;

        #endregion

        #region Routed Events

        public static readonly RoutedEvent DropDownOpenedEvent = EventManager.RegisterRoutedEvent(
          "DropDownOpened", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DropDownButton));

        public event RoutedEventHandler DropDownOpened
        {
            add => AddHandler(DropDownOpenedEvent, value);
            remove => RemoveHandler(DropDownOpenedEvent, value);
        }

        public static readonly RoutedEvent DropDownClosedEvent = EventManager.RegisterRoutedEvent(
          "DropDownClosed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DropDownButton));

        public event RoutedEventHandler DropDownClosed
        {
            add => AddHandler(DropDownClosedEvent, value);
            remove => RemoveHandler(DropDownClosedEvent, value);
        }

        #endregion

        #region Attached dpt
        /// <summary>
        /// Set to true on a button inside the drop-down content to make its Click close the popup.
        /// The check reads the click's OriginalSource, so the property must sit on the element that
        /// raised Click.
        /// </summary>
        public static readonly DependencyProperty CloseDropDownOnClickProperty = DependencyProperty.RegisterAttached(
          "CloseDropDownOnClick", typeof(bool), typeof(DropDownButton), new PropertyMetadata(false));


        public static bool GetCloseDropDownOnClick(DependencyObject obj) => (bool)obj.GetValue(CloseDropDownOnClickProperty);
        public static void SetCloseDropDownOnClick(DependencyObject obj, bool value) => obj.SetValue(CloseDropDownOnClickProperty, value);
        #endregion

        #region Dependency Properties

        public static readonly DependencyProperty DropDownContentProperty = DependencyProperty.Register(
          "DropDownContent", typeof(FrameworkElement), typeof(DropDownButton), new FrameworkPropertyMetadata(null, DropDownContentChanged));


        // Using a DependencyProperty as the backing store for IsDropDownOpen.  This enables animation, styling, binding, etc...
        private static readonly DependencyPropertyKey IsDropDownOpenKey = DependencyProperty.RegisterReadOnly(
          "IsDropDownOpen", typeof(bool), typeof(DropDownButton), new PropertyMetadata((PropertyChangedCallback)null));
        public static readonly DependencyProperty IsDropDownOpenProperty = IsDropDownOpenKey.DependencyProperty;

        public FrameworkElement DropDownContent
        {
            get => (FrameworkElement)GetValue(DropDownContentProperty);
            set => SetValue(DropDownContentProperty, value);
        }
        /// <summary>
        /// Only this class and subclasses can set it, through the read-only key.
        /// ToggleButton_Checked, ToggleButton_Unchecked and Popup_Closed keep it matching the
        /// popup's state.
        /// </summary>
        public bool IsDropDownOpen
        {
            get => (bool)GetValue(IsDropDownOpenProperty);
            protected set => SetValue(IsDropDownOpenKey, value);
        }
        #endregion

        #region Constructors
        static DropDownButton()
        {

            DefaultStyleKeyProperty.OverrideMetadata(typeof(DropDownButton), new FrameworkPropertyMetadata(typeof(DropDownButton)));

            // The final true registers the handler for already-handled wheel events too, so
            // OnMouseWheel sees every wheel event routed through the button.
            EventManager.RegisterClassHandler(typeof(DropDownButton), Mouse.MouseWheelEvent, new MouseWheelEventHandler(OnMouseWheel), true);
        }
        #endregion

        #region Overrides of Control
        /// <summary>
        /// OnApplyTemplate override to attach event handlers to the toggle button
        /// and popup PARTs.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Detach from the previous parts first, so applying a new template does not leave
            // handlers on the old elements or add duplicates.
            if (dropDownButton != null)
            {
                dropDownButton.Checked -= new RoutedEventHandler(ToggleButton_Checked);
                dropDownButton.Unchecked -= new RoutedEventHandler(ToggleButton_Unchecked);
            }

            if (this.popup != null)
            {
                this.popup.Opened -= new System.EventHandler(Popup_Opened);
                this.popup.Closed -= new System.EventHandler(Popup_Closed);
            }

            if (GetTemplateChild(PART_DropDownButton) is ToggleButton button)
            {
                this.dropDownButton = button;
                button.Checked += new RoutedEventHandler(ToggleButton_Checked);
                button.Unchecked += new RoutedEventHandler(ToggleButton_Unchecked);
            }

            if (GetTemplateChild(PART_Popup) is Popup popup)
            {
                this.popup = popup;
                popup.Opened += new System.EventHandler(Popup_Opened);
                popup.Closed += new System.EventHandler(Popup_Closed);
                popup.PreviewMouseLeftButtonDown += (s, e) => {/* Prevents popup from closing, if the user clicks on the scroll bar */ if (s is Popup && Mouse.Captured != null) return; e.Handled = true; };
                // Any ButtonBase.Click bubbling out of the popup content arrives here. The popup
                // closes only when the originating element has CloseDropDownOnClick set to true.
                // The bool cast cannot fail because the property defaults to false.
                popup.AddHandler(System.Windows.Controls.Primitives.ButtonBase.ClickEvent, new RoutedEventHandler(delegate (object s, RoutedEventArgs e)
                {
                    if (e.OriginalSource is DependencyObject obj && (bool)obj.GetValue(CloseDropDownOnClickProperty))
                        popup.IsOpen = false;
                }));
            }
        }

        /// <summary>
        /// Both use the popup field set by OnApplyTemplate, so calling them before the template has
        /// been applied throws a NullReferenceException.
        /// </summary>
        internal void OpenDropDown() => popup.IsOpen = true;
        internal void CloseDropDown() => popup.IsOpen = false;

        /// <summary>
        /// Moves the content into this control's logical tree, removing the old element first.
        /// Inherited values such as DataContext and resource lookups then reach content shown in
        /// the popup.
        /// </summary>
        private static void DropDownContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DropDownButton dropDownButton = d as DropDownButton;
            if (e.OldValue != null) dropDownButton.RemoveLogicalChild(e.OldValue);
            if (e.NewValue != null) dropDownButton.AddLogicalChild(e.NewValue);
        }
        #endregion

        #region Event Handler

        private void Popup_Opened(object sender, System.EventArgs e)
        {
            RoutedEventArgs args = new RoutedEventArgs(DropDownOpenedEvent, this);
            RaiseEvent(args);
        }

        /// <summary>
        /// Runs however the popup closed. Unchecking the toggle re-enters ToggleButton_Unchecked,
        /// which sets IsOpen false again with no further effect. Re-enabling the toggle afterwards
        /// lets the user open the drop-down again.
        /// </summary>
        private void Popup_Closed(object sender, System.EventArgs e)
        {
            if (GetTemplateChild(PART_DropDownButton) is ToggleButton ToggleButton)
            {
                ToggleButton.IsChecked = false;
                IsDropDownOpen = false;
                ToggleButton.IsEnabled = true;
            }
            RoutedEventArgs args = new RoutedEventArgs(DropDownClosedEvent, this);
            RaiseEvent(args);
        }

        private void ToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            if (GetTemplateChild(PART_Popup) is Popup popup)
            {
                popup.IsOpen = false;
                IsDropDownOpen = false;
            }
        }

        /// <summary>
        /// Disabling the toggle while the popup is open keeps a second click from unchecking it;
        /// Popup_Closed enables it again.
        /// </summary>
        private void ToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            if (GetTemplateChild(PART_Popup) is Popup popup)
            {
                popup.IsOpen = true;
                IsDropDownOpen = true;
                if (GetTemplateChild(PART_DropDownButton) is ToggleButton p)
                    p.IsEnabled = false;
            }
        }

        /// <summary>
        /// While the drop-down is open, the wheel event is marked handled. Ancestors that skip
        /// handled events, such as a scrolling container, then do not react to wheel input over the
        /// control.
        /// </summary>
        private static void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (((DropDownButton)sender).IsDropDownOpen)
                e.Handled = true;
        }
        #endregion
    }
}
