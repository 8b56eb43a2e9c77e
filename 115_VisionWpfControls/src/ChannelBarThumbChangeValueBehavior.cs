/*
 * Lets the user type an exact value for a ChannelBar thumb in a small popup. On attach it builds a
 * popup that hosts a SliderValueBox, hooks the thumb's mouse and key events, decides from the
 * thumb's name whether it is the min or max thumb, and walks up the visual tree to find the owning
 * ChannelBar. A digit key, a right click, or a left double click opens the popup with its text box
 * prefilled. Enter or the Apply button parses the text and passes it to
 * ChannelBar.ApplyPopupValue, Escape closes the popup, and Up/Down keys are forwarded to the
 * ChannelBar.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Xaml.Behaviors;

namespace Vision.Wpf.Controls
{
    /// <summary>
    /// Handles popup behavior for setting ChannelBar thumb value
    /// </summary>
    public class ChannelBarThumbChangeValueBehavior : Behavior<Thumb>
    {
        /// <summary>
        /// Looked up by FindName inside the popup content, so it must match the text box's name in
        /// SliderValueBox.
        /// </summary>
        private const string c_textBoxName = "SliderPopUp_TextBox";

        private Popup? m_popup;
        private Thumb m_thumb => AssociatedObject;  //shortcut
        private SliderValueBox? m_sliderValueContainer;

        /// <summary>
        /// Set on right button down and cleared on up or on mouse leave, so the popup opens only
        /// when the press and release both happen over the thumb.
        /// </summary>
        private bool m_rightPressed = false;
        /// <summary>
        /// A left double click waiting for its button release, which is when the popup opens.
        /// </summary>
        private MouseButtonEventArgs? m_lastDoubleClick;

        private ChannelBar? m_channelBar;
        /// <summary>
        /// Chooses whether RangeStart or RangeEnd prefills the text box.
        /// </summary>
        private ChannelBarThumb m_thumbPosition;
        protected override void OnAttached()
        {
            base.OnAttached();

            InitPopup();

            m_thumb.PreviewMouseDoubleClick += Thumb_PreviewMouseDoubleClick;
            m_thumb.PreviewMouseRightButtonDown += Thumb_PreviewMouseRightButtonDown;
            m_thumb.PreviewMouseRightButtonUp += Thumb_PreviewMouseRightButtonUp;
            m_thumb.PreviewMouseLeftButtonUp += Thumb_PreviewMouseLeftButtonUp;
            m_thumb.MouseLeave += Thumb_MouseLeave;

            m_thumb.KeyDown += Thumb_KeyDown;
            m_thumb.KeyUp += Thumb_KeyUp;

            // Any thumb not named PART_MinThumb is treated as the max thumb.
            m_thumbPosition = m_thumb.Name == "PART_MinThumb" ? ChannelBarThumb.Min : ChannelBarThumb.Max;

            // find ChannelBar
            DependencyObject? obj = m_thumb;    // start from thumb
            // If the walk reaches the root without finding a ChannelBar, m_channelBar stays null
            // and every ChannelBar call below is skipped through ?.
            while (obj is not null)
            {
                if (obj is ChannelBar ch_bar)
                {
                    m_channelBar = ch_bar;
                    break;
                }
                obj = VisualTreeHelper.GetParent(obj);
            }
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            m_thumb.PreviewMouseDoubleClick -= Thumb_PreviewMouseDoubleClick;
            m_thumb.PreviewMouseRightButtonDown -= Thumb_PreviewMouseRightButtonDown;
            m_thumb.PreviewMouseRightButtonUp -= Thumb_PreviewMouseRightButtonUp;
            m_thumb.PreviewMouseLeftButtonUp -= Thumb_PreviewMouseLeftButtonUp;
            m_thumb.MouseLeave -= Thumb_MouseLeave;

            m_thumb.KeyDown -= Thumb_KeyDown;
            m_thumb.KeyUp -= Thumb_KeyUp;

            m_channelBar = null;
            m_sliderValueContainer = null;
            m_popup = null;
        }

        private void Thumb_KeyDown(object sender, KeyEventArgs e)
        {
            // Returns before e.Handled is set, so Ctrl shortcuts still reach other handlers.
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
                return;

            // Top-row and numpad digits both seed the popup with that digit, e.g. NumPad7 gives
            // "7".
            if ((Key.D0 <= e.Key && e.Key <= Key.D9) || (Key.NumPad0 <= e.Key && e.Key <= Key.NumPad9))
            {
                OpenPopup(e.Key);
            }

            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                m_channelBar?.ArrowKeyPressed(e.Key, m_thumb);
            }

            // Every key without Ctrl is marked handled, including keys this method ignores.
            e.Handled = true;
        }

        private void Thumb_KeyUp(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
                return;

            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                m_channelBar?.ArrowKeyReleased();
            }

            e.Handled = true;
        }

        private void Thumb_MouseLeave(object sender, MouseEventArgs e)
        {
            // In WPF when both left and right buttons are pressed, the last one on top of Thumb always get the release event no matter where the mouse up happens
            m_rightPressed = false;
        }

        private void Thumb_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            m_rightPressed = true;
            e.Handled = true;
        }

        private void Thumb_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The popup opens only if the matching press also started on the thumb.
            if (m_rightPressed)
                OpenPopup();
            m_rightPressed = false;
            e.Handled = true;
        }

        private void Thumb_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // store the last double click event so that we can open popup on the up event, Because double click triggers mouse down / move / up between the two clicks
            if (e.ChangedButton == MouseButton.Left)
                m_lastDoubleClick = e;
            else
                m_lastDoubleClick = null;
            e.Handled = true;
        }

        private void Thumb_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Plain left releases are left unhandled, so normal thumb handling still receives
            // them.
            if (m_lastDoubleClick is not null)
            {
                OpenPopup();
                m_lastDoubleClick = null;
                e.Handled = true;
            }
        }

        private void OpenPopup(Key? initValue = null)
        {
            // A call while the popup is already open leaves the existing text untouched.
            if (m_popup is not null && !m_popup.IsOpen)
            {
                m_popup.IsOpen = true;

                var text_box = GetTextBox();
                if (text_box is not null)
                {
                    // A typed digit replaces the formatted range value. If no ChannelBar was
                    // found, the text becomes null.
                    if (m_thumbPosition == ChannelBarThumb.Min)
                        text_box.Text = initValue is not null ? KeyToDigitString(initValue.Value) :  m_channelBar?.FormatValue(m_channelBar.RangeStart);
                    else
                        text_box.Text = initValue is not null ? KeyToDigitString(initValue.Value) :  m_channelBar?.FormatValue(m_channelBar.RangeEnd);
                    
                    // With a seed digit the caret goes after it, so typing continues: "4" then "2"
                    // gives "42". Otherwise the whole value is selected, so typing replaces it.
                    if (initValue is not null)
                    {
                        text_box.CaretIndex = text_box.Text.Length;
                    }
                    else
                    {
                        text_box.SelectAll();
                    }

                    text_box.Focus();
                }
            }
        }

        private void InitPopup()
        {
            m_sliderValueContainer = new SliderValueBox();
            // Registered on the container, so KeyDown and Click events that bubble up from any
            // child, such as the text box or its buttons, arrive here.
            m_sliderValueContainer.AddHandler(UIElement.KeyDownEvent, new RoutedEventHandler(HandleKeyDown));
            m_sliderValueContainer.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(HandleButtonClick));

            // With StaysOpen false, a click outside closes the popup. It sits below the thumb,
            // shifted 20 units left and up.
            m_popup = new Popup
            {
                Child = m_sliderValueContainer,
                Placement = PlacementMode.Bottom,
                HorizontalOffset = -20.0d,
                VerticalOffset = -20.0d,
                PlacementTarget = m_thumb,
                StaysOpen = false,
            };

            m_popup.Focus();
        }

        private void HandleButtonClick(object sender, RoutedEventArgs e)
        {

            // Any button click closes the popup, but only ApplyBtn applies first. An Apply with
            // unparsable text therefore still closes the popup and discards the text.
            if (e.OriginalSource is Button button)
            {
                if (button.Name == "ApplyBtn")
                {
                    ApplyValue();
                }
            }

            m_popup.IsOpen = false;
            e.Handled = true;
        }

        private void HandleKeyDown(object sender, RoutedEventArgs e)
        {
            if (e is KeyEventArgs key_e)
            {
                // If the text does not parse, Enter leaves the popup open. Other keys go on to the
                // text box.
                if (key_e.Key == Key.Enter)
                {
                    ApplyValue();
                    e.Handled = true;
                }
                else if (key_e.Key == Key.Escape)
                {
                    m_popup.IsOpen = false;
                    e.Handled = true;
                }
            }
        }

        private void ApplyValue()
        {
            var text_box = GetTextBox();
            // Parsing uses the current culture. When it fails, nothing is applied and the popup is
            // not closed.
            if (text_box is not null && double.TryParse(text_box.Text, out var result))
            {
                m_channelBar?.ApplyPopupValue(result, m_thumb);
                m_popup.IsOpen = false;

                // Returns focus to the thumb, so digit and arrow keys reach it again.
                m_thumb.Focus();
            }
        }

        private TextBox? GetTextBox()
        {
            var node = m_popup.Child as FrameworkElement;
            var text_box = node.FindName(c_textBoxName) as TextBox;
            return text_box;
        }

        private static string KeyToDigitString(Key key)
        {
            // A digit is found by its offset from D0 or NumPad0, e.g. D5 - D0 = 5 gives "5". Any
            // other key falls back to its enum name.
            if (Key.D0 <= key && key <= Key.D9)
                return (key - Key.D0).ToString();
            if (Key.NumPad0 <= key && key <= Key.NumPad9)
                return (key - Key.NumPad0).ToString();
            return key.ToString();
        }
    }
}
