/*
 * Implements a drop-down button split into a main part that raises Click and runs a command, and a
 * toggle part that opens a popup. OnApplyTemplate wires the template's toggle, popup and main
 * button to handlers. Checking the toggle opens the popup and disables the toggle; when the popup
 * closes, the toggle is unchecked and re-enabled and the drop-down closed event is raised.
 * Clicking the main button raises the bubbling Click event and then executes Command. Each Command
 * change moves a CanExecuteChanged subscription from the old command to the new one, and that
 * subscription keeps the main button's IsEnabled in step with CanExecute.
 */
namespace Vision.Wpf.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;

    [TemplatePart(Name = PART_Popup, Type = typeof(TextBox))]
    [TemplatePart(Name = PART_DropDownButton, Type = typeof(Popup))]
    [TemplatePart(Name = PART_Button, Type = typeof(Border))]
    public class SplitButton : DropDownButton, ICommandSource
    {
        #region Private Fields

        private const string PART_Popup = "PART_Popup";
        private const string PART_DropDownButton = "PART_DropDownButton";
        private const string PART_Button = "PART_ButtonBorder";
        /// <summary>
        /// Backing routed event for Click, registered in the static constructor with bubbling
        /// routing so ancestors can also handle a click on the main button.
        /// </summary>
        public static readonly RoutedEvent ClickEvent;
        public static readonly DependencyProperty CommandProperty;
        public static readonly DependencyProperty CommandParameterProperty;
        /// <summary>
        /// Passed as the target to a RoutedCommand on Execute and CanExecute; other ICommand types
        /// never see it.
        /// </summary>
        public static readonly DependencyProperty CommandTargetProperty = DependencyProperty.Register("CommandTarget", typeof(IInputElement), typeof(SplitButton), new PropertyMetadata(null));
        public static readonly DependencyProperty IsDropDownEnabledProperty;
        /// <summary>
        /// Holds the delegate subscribed to the current command's CanExecuteChanged, so the control
        /// keeps a reference to the exact handler it attached.
        /// </summary>
        private EventHandler canExecuteChangedHandler;

        #endregion

        #region Constructor
        static SplitButton()
        {
            ClickEvent = EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SplitButton));
            // CommandChanged runs on every Command change, including to or from null, and moves
            // the CanExecuteChanged subscription.
            CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(SplitButton), new PropertyMetadata((ICommand)null, CommandChanged));
            CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(SplitButton), new PropertyMetadata(0));
            IsDropDownEnabledProperty = DependencyProperty.Register("IsDropDownEnabled", typeof(bool), typeof(SplitButton), new PropertyMetadata(true));
            // Makes the default style lookup use SplitButton as its key, so the SplitButton style
            // and template apply instead of the base DropDownButton's.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SplitButton), new FrameworkPropertyMetadata(typeof(SplitButton)));
        }

        #endregion

        #region ICommandSource Members

        public event RoutedEventHandler Click
        {
            add => AddHandler(ClickEvent, value);
            remove => RemoveHandler(ClickEvent, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public IInputElement CommandTarget
        {
            get => (IInputElement)GetValue(CommandTargetProperty);
            set => SetValue(CommandTargetProperty, value);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Indicates whether the DropDown is enabled.
        /// </summary>
        public bool IsDropDownEnabled
        {
            get => (bool)GetValue(IsDropDownEnabledProperty);
            set => SetValue(IsDropDownEnabledProperty, value);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Looks up the three template parts by name and attaches handlers. A part that is missing
        /// or of another type is skipped without error, which leaves that behavior inactive.
        /// </summary>
        public override void OnApplyTemplate()
        {
            //Gets the reference of PART_DropDownButton, and attaches events.
            if (GetTemplateChild(PART_DropDownButton) is ToggleButton dropDownButton)
            {
                // The toggle's checked state drives the popup: Checked opens it and Unchecked
                // closes it.
                dropDownButton.Checked += Button_Checked;
                dropDownButton.Unchecked += Button_Unchecked;
            }

            //Gets the reference of PART_Popup, and attaches events
            Popup? popup = GetTemplateChild(PART_Popup) as Popup;
            if (popup != null)
            {
                // Opened and Closed turn popup visibility changes into the routed drop-down
                // events, and Closed also resets the toggle when the popup closes on its own.
                popup.Opened += Popup_Opened;
                popup.Closed += Popup_Closed;

                popup.PreviewMouseLeftButtonDown += Popup_PreviewMouseLeftButtonDown;
                // Any button click inside the popup bubbles to this handler. The popup closes only
                // when the clicked element has the inherited CloseDropDownOnClick attached
                // property set to true, so other buttons leave it open.
                popup.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler((s, e) =>
                {
                    if (e.OriginalSource is DependencyObject source
                        && source.GetValue(CloseDropDownOnClickProperty) is true)
                    {
                        // Setting IsOpen to false fires Popup_Closed, which unchecks and
                        // re-enables the toggle.
                        popup.IsOpen = false;
                    }
                }));
            }

            //Gets the reference of PART_ButtonBorder, and attaches events.
            if (GetTemplateChild(PART_Button) is Button mainButton)
            {
                // Weak subscription, so the main button's Click handler list does not keep this
                // control alive. The handler fires on the button's Click event.
                WeakEventManager<Button, RoutedEventArgs>.AddHandler(mainButton, "Click", MainButtonMouseLeftButtonUp);
            }
        }

        /// <summary>
        /// Gets called when command was changed.
        /// </summary>
        private static void CommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SplitButton)d).HookUpCommand((ICommand?)e.OldValue, (ICommand?)e.NewValue);
        }

        //When button on popup clicked, do not focus the control to await PreviewMouseUp.
        private void Popup_PreviewMouseLeftButtonDown(object? sender, MouseButtonEventArgs e)
        {
            // The press is marked handled, and so goes no further, in every case except when the
            // sender is a Popup and some element holds mouse capture.
            if (!(sender is Popup && Mouse.Captured != null))
            {
                e.Handled = true;
            }
        }

        //Raise RoutedEvent: DropDownOpenedEvent after popup opened.
        private void Popup_Opened(object? sender, EventArgs? e)
        {
            // DropDownOpenedEvent is inherited from the base DropDownButton; raising it with this
            // control as the source lets listeners on the split button react.
            RoutedEventArgs args = new(DropDownOpenedEvent, this);
            RaiseEvent(args);
        }

        //Raise RoutedEvent: DropDownClosedEvent after popup closed.
        private void Popup_Closed(object? sender, EventArgs? e)
        {
            //When popup closed, bring the auto behavior of main button.
            if (GetTemplateChild(PART_DropDownButton) is ToggleButton toggleButton)
            {
                // Unchecking raises Unchecked, so Button_Unchecked also runs and clears
                // IsDropDownOpen. Re-enabling undoes the disable done in Button_Checked, so the
                // drop-down can be opened again.
                toggleButton.IsChecked = false;
                IsDropDownOpen = false;
                toggleButton.IsEnabled = true;
            }
            RoutedEventArgs args = new(DropDownClosedEvent, this);
            RaiseEvent(args);
        }

        /// <summary>
        /// Closes the popup and clears IsDropDownOpen when the toggle is unchecked. It does nothing
        /// if the template has no popup part.
        /// </summary>
        private void Button_Unchecked(object? sender, RoutedEventArgs e)
        {
            //Close the popup
            if (GetTemplateChild(PART_Popup) is Popup popup)
            {
                popup.IsOpen = false;
                IsDropDownOpen = false;
            }
        }

        private void Button_Checked(object? sender, RoutedEventArgs e)
        {
            //Open the popup and disable the split button to prevent keep open this popup by light click on the same control.
            if (GetTemplateChild(PART_Popup) is Popup popup)
            {
                popup.IsOpen = true;
                IsDropDownOpen = true;
                if (GetTemplateChild(PART_DropDownButton) is ToggleButton toggleButton)
                {
                    // While the popup is open the toggle stays disabled, so a click on it cannot
                    // uncheck it; only Popup_Closed re-enables it.
                    toggleButton.IsEnabled = false;
                }
            }
        }

        private void MainButtonMouseLeftButtonUp(object? sender, RoutedEventArgs e)
        {
            //Call this method after the ClickEvent raised.
            RoutedEventArgs args = new(ClickEvent, this);
            // Click is raised before the command runs, so Click handlers run before Execute.
            RaiseEvent(args);
            ExecuteCommand();
        }

        /// <summary>
        /// With no command nothing runs. A RoutedCommand is executed against CommandTarget, and any
        /// other command receives only CommandParameter.
        /// </summary>
        private void ExecuteCommand()
        {
            if (Command != null)
            {
                if (Command is RoutedCommand routedCommand)
                {
                    routedCommand.Execute(CommandParameter, CommandTarget);
                }
                else
                {
                    Command.Execute(CommandParameter);
                }
            }
        }

        /// <summary>
        /// Detaches from the old command only when there was one, then attaches to the new one;
        /// AddCommand itself ignores a null new command.
        /// </summary>
        private void HookUpCommand(ICommand oldCommand, ICommand newCommand)
        {
            if (oldCommand != null)
            {
                RemoveCommand(oldCommand, newCommand);
            }
            AddCommand(oldCommand, newCommand);
        }

        private void RemoveCommand(ICommand oldCommand, ICommand newCommand)
        {
            // A new delegate for the same method on the same instance compares equal to the one
            // that was added, so this removal matches the earlier subscription.
            EventHandler handler = CanExecuteChanged;
            oldCommand.CanExecuteChanged -= handler;
        }

        private void AddCommand(ICommand oldCommand, ICommand newCommand)
        {
            EventHandler handler = new(CanExecuteChanged);
            // The field is updated even when newCommand is null.
            canExecuteChangedHandler = handler;
            if (newCommand != null)
            {
                newCommand.CanExecuteChanged += canExecuteChangedHandler;
            }
        }

        /// <summary>
        /// Recomputes the main button's IsEnabled from CanExecute each time the command signals a
        /// change. It returns early when the PART_ButtonBorder part is not a Button, for example
        /// before a template is applied. With no Command, the enabled state is left as it is.
        /// </summary>
        private void CanExecuteChanged(object? sender, EventArgs e)
        {
            if (GetTemplateChild(PART_Button) is not Button button)
            {
                return;
            }

            if (Command != null)
            {
                // A RoutedCommand is checked against CommandTarget, matching how ExecuteCommand
                // runs it.
                if (Command is RoutedCommand routedCommand)
                {
                    if (routedCommand.CanExecute(CommandParameter, CommandTarget))
                    {
                        button.IsEnabled = true;
                    }
                    else
                    {
                        button.IsEnabled = false;
                    }
                }
                else
                {
                    if (Command.CanExecute(CommandParameter))
                    {
                        button.IsEnabled = true;
                    }
                    else
                    {
                        button.IsEnabled = false;
                    }
                }
            }
        }

        #endregion
    }
}
