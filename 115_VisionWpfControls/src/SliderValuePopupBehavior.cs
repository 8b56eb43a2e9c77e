/*
 * Opens a small popup editor over a Slider after a left double-click, lets the user type a number,
 * and applies it on Enter or the ApplyBtn button. The double-click is only recorded in its preview
 * handler; the following left mouse-up opens the popup, fills its text box with the current value
 * and selects it. The popup and its SliderValueBox content are built once at attach time and
 * reused, and key and button events from the content reach this behavior through routed handlers.
 * Escape, any other button, or clicking outside closes the popup without applying.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using Microsoft.Xaml.Behaviors;

namespace Vision.Wpf.Controls
{
    [SuppressMessage("Style", "IDE1006:Benennungsstile", Justification = "<Pending>")]
    public class SliderValuePopupBehavior : Behavior<Slider>
    {
        /// <summary>
        /// Must match the x:Name of the text box inside SliderValueBox's XAML, since GetTextBox
        /// finds it by this name.
        /// </summary>
        const string textBoxName = "SliderPopUp_TextBox";
        private Popup popup;
        private SliderValueBox sliderValueContainer;
        Slider Slider => AssociatedObject;
        /// <summary>
        /// The only state linking the two mouse handlers: set by a left double-click, cleared after
        /// the next left mouse-up opens the popup.
        /// </summary>
        private MouseButtonEventArgs lastDoubleClick;


        protected override void OnAttached()
        {
            base.OnAttached();
            // Runs after base.OnAttached so AssociatedObject exists for the popup's
            // PlacementTarget, and before the mouse handlers, which use the popup.
            InitPopup();
            Slider.PreviewMouseDoubleClick += Slider_MouseDoubleClick;
            Slider.PreviewMouseUp += Slider_MouseUp;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            Slider.PreviewMouseDoubleClick -= Slider_MouseDoubleClick;
            Slider.PreviewMouseUp -= Slider_MouseUp;
            // Fresh delegates for the same instance and method compare equal, so these remove the
            // handlers added in InitPopup.
            sliderValueContainer.RemoveHandler(UIElement.KeyDownEvent, new RoutedEventHandler(HandleKeyDown));
            sliderValueContainer.RemoveHandler(ButtonBase.ClickEvent, new RoutedEventHandler(HandleButtonClick));
            popup = null;
            sliderValueContainer = null;
        }

        private void Slider_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A right or middle double-click clears any pending left one; marking it handled stops
            // the double-click from routing further.
            lastDoubleClick = e.ChangedButton == MouseButton.Left ? e : null;
            e.Handled = true;
        }

        private void Slider_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                // A single click finds no recorded double-click and passes through to the slider.
                if (lastDoubleClick != null)
                {
                    if (!popup.IsOpen)
                    {
                        popup.IsOpen = true;
                    }

                    var textBox = GetTextBox();
                    if(textBox is not null)
                    {
                        // Formatted with the current culture, which is also the culture
                        // double.TryParse uses in ApplyValue, so the shown value parses back.
                        textBox.Text = Slider.Value.ToString();
                        textBox.Focus();
                        textBox.SelectAll();
                    }       
                    
                    // Handling the release keeps the slider from acting on it, and clearing the
                    // flag means the next single click does not reopen the editor.
                    e.Handled = true;
                    lastDoubleClick = null;
                }        
            }
        }

        private void InitPopup()
        {
            sliderValueContainer = new SliderValueBox();

            sliderValueContainer.AddHandler(UIElement.KeyDownEvent, new RoutedEventHandler(HandleKeyDown));
            sliderValueContainer.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(HandleButtonClick));

            // Placement Mouse with -20 offsets puts the popup just up and left of the pointer;
            // StaysOpen false closes it when the user clicks elsewhere.
            popup = new Popup
            {
                Child = sliderValueContainer,
                Placement = PlacementMode.Mouse,
                HorizontalOffset = -20,
                VerticalOffset = -20,
                PlacementTarget = Slider,
                StaysOpen = false
            };
        }

        private void HandleButtonClick(object sender, RoutedEventArgs e)
        {
            // Clicks from any button in the content close the popup; only the one named ApplyBtn
            // applies the typed value first.
            if (e.OriginalSource is Button btn && btn.Name== "ApplyBtn")
            {
                ApplyValue();
            }
            popup.IsOpen = false;
            e.Handled = true;
        }

        private void HandleKeyDown(object sender, RoutedEventArgs e)
        {
            // The handler is registered as a RoutedEventHandler for KeyDownEvent, so the arguments
            // are cast back to KeyEventArgs.
            if (e is KeyEventArgs ke)
            {
                if (ke.Key == Key.Enter)
                {
                    // ApplyValue closes the popup only when the text parses, so Enter on invalid
                    // text leaves the editor open.
                    ApplyValue();
                    e.Handled = true;
                }
                else if (ke.Key == Key.Escape)
                {
                    popup.IsOpen = false;
                    e.Handled = true;
                }
            }
        }

        private void ApplyValue()
        {
            var txt = GetTextBox();
            if (txt is not null && double.TryParse(txt.Text, out var val))
            {
                if (Slider.IsSnapToTickEnabled)
                {
                    // Snaps down to the tick grid: with Minimum 0, TickFrequency 5 and input 12,
                    // floor(12 / 5) = 2 gives 10, not the nearer 10 or 15 by rounding.
                    val = Slider.Minimum + Math.Floor((val - Slider.Minimum) / Slider.TickFrequency) * Slider.TickFrequency;
                }
                Slider.Value = val;
                popup.IsOpen = false;
            }
        }

        private TextBox GetTextBox()
        {
            // FindName searches the content's XAML namescope and returns null when no element has
            // that name, which callers check.
            return (popup.Child as FrameworkElement).FindName(textBoxName) as TextBox;
        }
    }
}
