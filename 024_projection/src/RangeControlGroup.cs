/*
 * Keeps a slider and one or two text boxes in step and turns their changes into a single
 * RangeChanged event. While a thumb is dragged, the Changing handlers copy the slider's values
 * into the text boxes. The Changed handlers, and the public setters, report changes through
 * NotifyRangeChanged. Text typed into a box is checked when the box loses focus or Enter is
 * pressed, and is then written to the slider. Every programmatic change runs between an increment
 * of m_suspendRangeChanged and EndUpdate, so changes made inside it are only recorded, and
 * EndUpdate raises one event once the counter is back to zero.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using BrowserControls;

namespace projection
{
    /// <summary>
    /// implements the slider and updates the values in the text box on change and validates user input and updates the slider and notify the range change
    /// </summary>
    internal class RangeControlGroup
    {
        /// <summary>
        /// Two-box form: the left box shows LeftValue (or Value in single mode) and the right box
        /// shows RightValue.
        /// </summary>
        public RangeControlGroup(Label label, SliderControl rangeSlider, TextBox leftValueTextbox, TextBox rightValueTextbox)
        {
            init(label, rangeSlider, leftValueTextbox, rightValueTextbox);
        }

        /// <summary>
        /// One-box form: m_rightValue stays null, so every later use of it that is guarded by a
        /// null check is skipped.
        /// </summary>
        public RangeControlGroup(Label label, SliderControl slider, TextBox valueTextbox)
        {
            init(label, slider, valueTextbox, null);
        }

        /// <summary>
        /// Raised with EventArgs.Empty after a user edit, or once at the end of a suspended update
        /// that recorded a change.
        /// </summary>
        public event EventHandler RangeChanged;

        /// <summary>
        /// if the value is true, the slider will have thumb for a single value
        /// if the value is false, it will have two thumps to select a value range
        /// it changes the slider and the range slider up or down
        /// </summary>
        public bool SingleMode
        {
            get
            {
                var ret = m_slider.Type == SliderControl.SliderType.Single;
                GC.KeepAlive(this);
                return ret;
            }

            set
            {
                // Returning early here avoids rewriting the slider and the boxes when the mode
                // does not change.
                if (SingleMode == value)
                    return;

                // Suspends notification; every path below reaches EndUpdate, which undoes this.
                Interlocked.Increment(ref m_suspendRangeChanged);
                GC.KeepAlive(this);

                if (value)
                {
                    var left = m_slider.LeftValue;

                    // The range is widened to Minimum..Maximum, and the old left thumb becomes the
                    // single value. For example, a range of 20..60 on a 0..100 slider becomes
                    // Value 20, and the disabled right box shows 100.
                    m_slider.Type = SliderControl.SliderType.Single;
                    m_slider.LeftValue = m_slider.Minimum;
                    m_slider.RightValue = m_slider.Maximum;
                    m_slider.Value = left;


                    var v = m_slider.Value;
                    m_leftValue.Text = v.ToString();

                    // In single mode the right box cannot be edited and only shows the slider's
                    // Maximum.
                    if (m_rightValue != null)
                    {
                        m_rightValue.Enabled = false;

                        v = m_slider.Maximum;
                        m_rightValue.Text = v.ToString();
                    }
                }
                else
                {
                    // LeftValue and RightValue are read back from the slider after the type
                    // changes, so the boxes show whatever the slider now holds.
                    m_slider.Type = SliderControl.SliderType.Range;

                    var left = m_slider.LeftValue;
                    m_leftValue.Text = left.ToString();

                    if (m_rightValue != null)
                    {
                        m_rightValue.Enabled = true;

                        var v = m_slider.RightValue;
                        m_rightValue.Text = v.ToString();
                    }
                    // Forces the slider to repaint with two thumbs.
                    m_slider.Invalidate();
                }
                EndUpdate();
            }
        }

        public RangeControlGroupValues Values
        {
            get
            {
                // A snapshot of all five slider values, whatever the mode, so a caller can store
                // it and restore it later through the setter.
                var ret = new RangeControlGroupValues
                {
                    Minimum = m_slider.Minimum,
                    Maximum = m_slider.Maximum,
                    Value = m_slider.Value,
                    LeftValue = m_slider.LeftValue,
                    RightValue = m_slider.RightValue
                };

                GC.KeepAlive(this);
                return ret;
            }

            set
            {
                Interlocked.Increment(ref m_suspendRangeChanged);
                GC.KeepAlive(this);

                // The bounds are written before the values so that the values are applied against
                // the new limits.
                m_slider.Minimum = value.Minimum;
                m_slider.Maximum = value.Maximum;

                // Only the values that belong to the current mode are restored; the others in the
                // snapshot are ignored.
                if (SingleMode)
                {
                    m_slider.Value = value.Value;
                    var v = m_slider.Value;
                    m_leftValue.Text = v.ToString();

                    if (m_rightValue != null)
                    {
                        v = m_slider.Maximum;
                        m_rightValue.Text = v.ToString();
                        
                    }
                }
                else
                {
                    m_slider.LeftValue = value.LeftValue;
                    m_slider.RightValue = value.RightValue;

                    var left = m_slider.LeftValue;
                    m_leftValue.Text = left.ToString();

                    var v = m_slider.RightValue;
                    m_rightValue.Text = v.ToString();
                }

                EndUpdate();
            }
        }

        /// <summary>
        /// RangeValue
        /// </summary>
        public Range RangeValue
        {
            get
            {
                // In single mode Start and End are both the one value, so a Value of 40 is
                // returned as 40..40.
                if (SingleMode)
                {
                    var v2 = m_slider.Value;

                    Range v;
                    v.Start = m_slider.Value;
                    v.End = v2;

                    var ret = v;
                    GC.KeepAlive(this);
                    return ret;
                }
                else
                {
                    var right = m_slider.RightValue;

                    Range v;
                    v.Start = m_slider.LeftValue;
                    v.End = right;

                    var ret = v;
                    GC.KeepAlive(this);
                    return ret;
                }
            }

            // Like the other setters, this one suspends notification, so slider events only
            // record the change and EndUpdate sends at most one RangeChanged.
            set
            {
                Interlocked.Increment(ref m_suspendRangeChanged);

                // In single mode only value.Start is used and value.End is ignored.
                if (SingleMode)
                {
                    m_slider.Value = value.Start;

                    var left = m_slider.Value;
                    m_leftValue.Text = left.ToString();
                }
                else
                {
                    var start = value.Start;
                    m_slider.LeftValue = start;

                    var end = value.End;
                    m_slider.RightValue = end;

                    var left = start;
                    m_leftValue.Text = left.ToString();

                    var right = end;
                    m_rightValue.Text = right.ToString();
                }

                GC.KeepAlive(this);
                EndUpdate();
            }
        }

        /// <summary>
        /// Changes only the bounds, then refreshes the boxes from the values the slider reports
        /// afterwards.
        /// </summary>
        public void setMinMax(int minimum, int maximum)
        {
            Interlocked.Increment(ref m_suspendRangeChanged);
            GC.KeepAlive(this);

            m_slider.Minimum = minimum;
            m_slider.Maximum = maximum;

            if (SingleMode)
            {
                var left = m_slider.Value;
                m_leftValue.Text = left.ToString();

                if (m_rightValue != null)
                {
                    var v = m_slider.Maximum;
                    m_rightValue.Text = v.ToString();
                }
            }
            else
            {
                var left = m_slider.LeftValue;
                m_leftValue.Text = left.ToString();

                var right = m_slider.RightValue;
                m_rightValue.Text = right.ToString();
            }

            EndUpdate();
        }


        /// <summary>
        /// Slider
        /// </summary>
        public SliderControl Slider
        {
            get
            {
                return m_slider;
            }
        }

        /// <summary>
        /// Label
        /// </summary>
        public Label Label
        {
            get
            {
                return m_label;
            }
        }

        /// <summary>
        /// Compares references against the four controls; a null argument returns false before it
        /// can match an absent right box.
        /// </summary>
        public bool Contains(object control)
        {
            if (control == null)
                return false;

            return control == m_slider ||
                   control == m_leftValue ||
                   control == m_rightValue ||
                   control == m_label;
        }

        public void SetMaxRange()
        {
            Interlocked.Increment(ref m_suspendRangeChanged);
            GC.KeepAlive(this);

            // Acts only in the two-box form; otherwise it just balances the counter, and no event
            // is raised.
            if (m_rightValue != null)
            {
                m_slider.LeftValue = m_slider.Minimum;
                m_slider.RightValue = m_slider.Maximum;

                var left = m_slider.LeftValue;
                m_leftValue.Text = left.ToString();

                var right = m_slider.RightValue;
                m_rightValue.Text = right.ToString();
            }
            EndUpdate();
        }

        public void SetValue(int value)
        {
            Interlocked.Increment(ref m_suspendRangeChanged);
            GC.KeepAlive(this);

            // The box is filled from the slider's Value as read back after the write, not from the
            // argument.
            m_slider.Value = value;

            var v = m_slider.Value;
            m_leftValue.Text = v.ToString();

            EndUpdate();
        }

        private void init(Label label, SliderControl rangeSlider, TextBox leftValueTextbox, TextBox rightValueTextbox)
        {
            // Starts the counter at one so that wiring the handlers cannot raise RangeChanged;
            // EndUpdate below brings it back to zero.
            m_suspendRangeChanged = 0;
            Interlocked.Increment(ref m_suspendRangeChanged);
            GC.KeepAlive(this);

            m_slider = rangeSlider;
            m_leftValue = leftValueTextbox;
            m_rightValue = rightValueTextbox;
            m_label = label;

            // The Changing events only refresh the text, while the Changed events feed
            // NotifyRangeChanged.
            m_slider.ValueChanged += handleSliderValueChanged;
            m_slider.ValueChanging += handleSliderValueChanging;
            m_slider.RangeChanged += handleSliderRangeChanged;
            m_slider.RangeChanging += handleSliderRangeChanging;

            var valueChangedHandler = new EventHandler(handleTextValueChanged);
            var keyEventHandler = new KeyPressEventHandler(handleTextboxKeyPressed);

            // A value typed in a box is committed on focus loss, or on Enter through
            // handleTextboxKeyPressed.
            m_leftValue.LostFocus += valueChangedHandler;
            m_leftValue.KeyPress += keyEventHandler;
            m_leftValue.AcceptsReturn = true;

            if (m_rightValue != null)
            {
                m_rightValue.LostFocus += valueChangedHandler;
                m_rightValue.KeyPress += keyEventHandler;
                m_rightValue.AcceptsReturn = true;
            }

            EndUpdate();
        }

        private void handleSliderValueChanging(object sender, EventArgs e)
        {
            // Live update during a drag; no event is raised until the slider reports ValueChanged.
            if (SingleMode)
            {
                var value = m_slider.Value;
                m_leftValue.Text = value.ToString();
            }

            GC.KeepAlive(this);
        }

        private void handleSliderRangeChanging(object sender, RangeEventArgs args)
        {
            if (!SingleMode)
            {
                var left = m_slider.LeftValue;
                m_leftValue.Text = left.ToString();

                if (m_rightValue != null)
                {
                    var right = m_slider.RightValue;
                    m_rightValue.Text = right.ToString();
                }

            }

            GC.KeepAlive(this);
        }

        private void handleSliderValueChanged(object sender, EventArgs e)
        {
            // Each Changed handler acts only in its own mode, so an event of the other slider type
            // is ignored.
            if (SingleMode)
            {
                NotifyRangeChanged();
            }
        }

        private void handleSliderRangeChanged(object sender, RangeEventArgs args)
        {
            if (!SingleMode)
            {
                NotifyRangeChanged();
            }
        }

        /// <summary>
        /// handleTextValueChanged
        /// </summary>
        private void handleTextValueChanged(object sender, EventArgs e)
        {
            // Shared by both boxes and by the Enter key handler, so the sender decides which box
            // is being committed.
            var textBox = sender as TextBox;
            if (textBox == null)
                return;

            int value;
            if (!int.TryParse(textBox.Text, out value))
            {
                textBox.BackColor = ErrorColor;

                GC.KeepAlive(this);
                return;
            }

            // A value outside the bounds is marked but not applied; with bounds 0..100, typing 150
            // turns the box ErrorColor and the slider keeps its value.
            if (value < m_slider.Minimum || value > m_slider.Maximum)                
            {
                textBox.BackColor = ErrorColor;

                GC.KeepAlive(this);
                return;
            }

            textBox.ResetBackColor();

            Interlocked.Increment(ref m_suspendRangeChanged);
            GC.KeepAlive(this);
            {
                // Any box other than the left one is treated as the right box. A value equal to
                // the current one is not written, so it adds no notification.
                if (textBox == m_leftValue)
                {
                    if (SingleMode)
                    {
                        if (m_slider.Value != value)
                        {
                            m_slider.Value = value;
                        }
                    }
                    else
                    {
                        if (m_slider.LeftValue != value)
                        {
                            m_slider.LeftValue = value;

                            // After the left thumb moves, the other box is refreshed from the
                            // slider so that both boxes show the slider's state.
                            var right = m_slider.RightValue;
                            m_rightValue.Text = right.ToString();
                        }
                    }
                }
                else
                {
                    // Right box in range mode; in single mode this box is disabled.
                    if (m_slider.RightValue != value)
                    {
                        m_slider.RightValue = value;

                        var left = m_slider.LeftValue;
                        m_leftValue.Text = left.ToString();
                    }
                }
            }
            EndUpdate();
        }

        private void handleTextboxKeyPressed(object sender, KeyPressEventArgs args)
        {
            // Enter commits the text as a focus loss would, and Handled stops further handling of
            // the key.
            if (args.KeyChar == (char)Keys.Enter)
            {
                handleTextValueChanged(sender, args);
                args.Handled = true;
            }

            GC.KeepAlive(this);
        }

        private void BeginUpdate()
        {
            Interlocked.Increment(ref m_suspendRangeChanged);
            GC.KeepAlive(this);
        }

        private void EndUpdate()
        {
            // Decrement returns the new count, so only the outermost EndUpdate can fire, and only
            // if a change was recorded while suspended.
            if (Interlocked.Decrement(ref m_suspendRangeChanged) == 0)
            {
                if (m_rangeChanged)
                    NotifyRangeChanged();
            }
        }

        private void NotifyRangeChanged()
        {
            // When not suspended, the flag is cleared and the event raised; when suspended, the
            // flag is set so that EndUpdate raises it later.
            if (m_suspendRangeChanged == 0)
            {
                m_rangeChanged = false;

                if (RangeChanged != null)
                    RangeChanged(this, EventArgs.Empty);
            }
            else
            {
                m_rangeChanged = true;
            }
        }

        private SliderControl m_slider;
        private TextBox m_leftValue;
        /// <summary>
        /// Null for a group built with the one-box constructor.
        /// </summary>
        private TextBox m_rightValue;
        private Label m_label;
        /// <summary>
        /// Nesting depth of suspended updates; RangeChanged is raised only while it is zero.
        /// </summary>
        private int m_suspendRangeChanged;
        /// <summary>
        /// Set when a notification arrived while suspended; cleared when the event is raised.
        /// </summary>
        private bool m_rangeChanged;
        /// <summary>
        /// Background given to a box whose text is not an integer or lies outside the slider's
        /// bounds.
        /// </summary>
        private static readonly Color ErrorColor = Color.FromArgb(0xFF, 0xC9, 0xC9);

    }
}
