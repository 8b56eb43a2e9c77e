using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace calnera.data.transformation.control.interaction
{
    public partial class SliderTextBoxControl : UserControl
    {
        /// <summary>
        /// A double value gets scaled to be an integer for the slider component. 1000 means scale to thousands, i.e. x000.
        /// </summary>
        private const double doubleScaling = 1000;

        /// <summary>
        /// Selects whether the slider holds the value directly or scaled by doubleScaling; every
        /// getter below divides by the scaling only when this is set.
        /// </summary>
        private bool m_isDouble = false;
        /// <summary>
        /// Set while this control writes to the slider or textbox itself, so the echoed slider
        /// events and textbox Leave handler do not re-enter or raise events.
        /// </summary>
        private bool m_isUpdating = false;

        public event EventHandler ValueChanged;
        public event EventHandler ValueChanging;

        public bool IsDouble
        {
            get
            {
                return m_isDouble;
            }

            set
            {
                if (value == m_isDouble) return;
                // Re-applies the current range and value under the new mode, so the slider
                // integers are rescaled, e.g. Value 2 becomes slider value 2000 when switching to
                // double.
                setValue(Minimum, Maximum, Value, value);
            }
        }

        public double Minimum
        {
            get
            {
                // The slider stores thousandths in double mode, so a slider minimum of -1500 reads
                // back as -1.5.
                return m_isDouble ? m_sliderControl.Minimum / doubleScaling : m_sliderControl.Minimum;
            }

            set
            {
                if (Minimum == value) return;
                setValue(value, Maximum, Value, IsDouble);
            }
        }

        public double Maximum
        {
            get
            {
                return m_isDouble ? m_sliderControl.Maximum / doubleScaling : m_sliderControl.Maximum;
            }

            set
            {
                if (Maximum == value) return;
                setValue(Minimum, value, Value, IsDouble);
            }
        }

        public double Value
        {
            get
            {
                return m_isDouble ? m_sliderControl.Value / doubleScaling : m_sliderControl.Value;
            }

            set
            {
                // Setting an equal value is ignored, so no slider write and no textbox refresh
                // happen.
                if (Value == value) return;
                setValue(Minimum, Maximum, value, IsDouble);
            }
        }

        public double DefaultValue
        {
            get
            {
                return m_defaultValue;
            }

            set
            {
                m_defaultValue = value;
            }
        }
        /// <summary>
        /// NaN marks "not yet set"; the first setValue call then takes its value as the reset
        /// target.
        /// </summary>
        double m_defaultValue = double.NaN;

        public SliderTextBoxControl()
        {
            InitializeComponent();
            m_textBgColor = m_textBox.BackColor;
            // Editing of the slider is switched off here, after the designer enabled it, so typed
            // input goes only through the textbox.
            m_sliderControl.IsEditEnabled = false;
        }

        public string Label
        {
            get
            {
                return m_label.Text;
            }

            set
            {
                m_label.Text = value;
            }
        }

        public int LabelWidth
        {
            get
            {
                if (m_label.AutoSize)
                {
                    return 0;
                }
                else
                {
                    return m_label.Size.Width;
                }
            }

            set
            {
                if (value > 0)
                {
                    m_label.AutoSize = false;
                    m_label.Size = new Size(value, m_label.Size.Height);
                    m_label.MaximumSize = new Size(value, m_label.Size.Height);
                }
                else
                {
                    m_label.AutoSize = true;
                }                
            }
        }

        /// <summary>
        /// Rewrites range, value and mode without raising ValueChanged or ValueChanging, since
        /// m_isUpdating is held for the whole call. Values are rounded to the slider's integer
        /// grid, e.g. 0.12345 in double mode is stored as 123 and reads back as 0.123.
        /// </summary>
        public void setValue(double minimum, double maximum, double value, bool isDouble)
        {
            m_isUpdating = true;

            m_isDouble = isDouble;
            // DefaultValue is captured only once; later calls leave it unchanged unless it is set
            // explicitly.
            if (Double.IsNaN(DefaultValue))
            {
                DefaultValue = value;
            }

            if (isDouble)
            {
                m_sliderControl.Minimum = (int)Math.Round(doubleScaling * minimum);
                m_sliderControl.Maximum = (int)Math.Round(doubleScaling * maximum);
                m_sliderControl.Value = (int)Math.Round(doubleScaling * value);
            }
            else
            {
                m_sliderControl.Minimum = (int)Math.Round(minimum);
                m_sliderControl.Maximum = (int)Math.Round(maximum);
                m_sliderControl.Value = (int)Math.Round(value);
            }

            int currSliderRange = m_sliderControl.Maximum - m_sliderControl.Minimum;
            // Small ranges get a tick per step; larger ranges get about ten ticks, e.g. a range of
            // 0..5000 gives TickFrequency 500.
            if (currSliderRange < 20)
            {
                m_sliderControl.TickFrequency = 1;
            }
            else
            {                
                m_sliderControl.TickFrequency = currSliderRange / 10;
            }

            m_textBox.Text = string.Format("{0}", Value);

            m_isUpdating = false;
        }

        /// <summary>
        /// Notifies any subscribers that the Value Changed event occurred.
        /// </summary>
        private void invokeValueChanged()
        {
            EventHandler handler = ValueChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Notifies any subscribers that the Value Changing event occurred.
        /// </summary>
        private void invokeValueChanging()
        {
            EventHandler handler = ValueChanging;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Called while slider control's value is changing. Updates textbox with new value of 
        /// slidercontrol if textbox is currently not being updated. Also, invokes
        /// ValueChanging event.
        /// </summary>
        /// <param name="sender">Object that raised the event</param>
        /// <param name="e">Event params</param>
        private void onSliderControlValueChanging(object sender, EventArgs e)
        {
            // Skips slider notifications caused by this control's own writes, so only user
            // dragging updates the text and raises ValueChanging.
            if (!m_isUpdating)
            {
                m_isUpdating = true;
                m_textBox.Text = string.Format("{0}", Value);
                m_isUpdating = false;
                
                invokeValueChanging();
            }
        }

        /// <summary>
        /// Called if slider control's value changed. Updates textbox with new value of 
        /// slidercontrol if textbox is currently not being updated. Also, invokes
        /// ValueChanged event.
        /// </summary>
        /// <param name="sender">Object that raised the event</param>
        /// <param name="e">Event params</param>
        private void onSliderControlValueChanged(object sender, EventArgs e)
        {            
            if (!m_isUpdating)
            {
                m_isUpdating = true;
                m_textBox.Text = string.Format("{0}", Value);
                m_isUpdating = false;

                invokeValueChanged();
            }
        }

        /// <summary>
        /// Called if the user presses a key in the textbox. Calls onTextBoxChanged whenever <Enter> was pressed.
        /// </summary>
        /// <param name="sender">Object that raised the event</param>
        /// <param name="e">Event params</param>
        private void onTextBoxKeyDown(object sender, KeyEventArgs e)
        {            
            if (Keys.Enter == e.KeyCode)
            {
                onTextBoxChanged(sender, e);
            }
        }

        /// <summary>
        /// Called if the textbox was left or Enter was pressed. Updates the slider value if a valid number could be parsed.
        /// </summary>
        /// <param name="sender">Object that raised the event</param>
        /// <param name="e">Event params</param>
        private void onTextBoxChanged(object sender, EventArgs e)
        {
            // Ignores the Leave that can occur while the control itself is writing the text.
            if (m_isUpdating) return;

            double newValue;
            if (double.TryParse(m_textBox.Text, out newValue))
            {
                if (m_isDouble)
                {
                    // Typed text is in user units; scaling it first lets it be compared with the
                    // slider's integer bounds, e.g. "0.25" becomes 250.
                    newValue *= doubleScaling;
                }

                bool outOfRange = false;

                // Out-of-range input is clamped to the nearest bound, and the text is rewritten so
                // it shows the clamped value rather than what was typed.
                if (newValue > m_sliderControl.Maximum)
                {
                    newValue = m_sliderControl.Maximum;
                    outOfRange = true;
                }
                else if (newValue < m_sliderControl.Minimum)
                {
                    newValue = m_sliderControl.Minimum;
                    outOfRange = true;
                }

                int newIntValue = (int)Math.Round(newValue);

                // Compared before writing, so pressing Enter on an unchanged value raises no
                // ValueChanged.
                bool valueChanged = (m_sliderControl.Value != newIntValue);

                m_isUpdating = true;
                    m_sliderControl.Value = newIntValue;
                    if (outOfRange)
                    {
                        m_textBox.Text = string.Format("{0}", Value);
                    }
                m_isUpdating = false;

                if (valueChanged)
                {
                    invokeValueChanged();
                }
            }
            else
            {
                // Unparsable text is replaced by the current value, so the field never keeps
                // invalid input.
                m_textBox.Text = string.Format("{0}", Value);
            }
        }

        /// <summary>
        /// Called whenever the mouse cursor hovers over the textbox or it gains focus. Highlights the textbox.
        /// </summary>
        /// <param name="sender">Object that raised the event</param>
        /// <param name="e">Event params</param>
        private void onTextBoxMouseOver(object sender, EventArgs e)
        {
            highlightTextbox();
        }

        /// <summary>
        /// Called whenever the mouse cursor leaves the textbox. Removes highlight on textbox, if it
        /// is not focused.
        /// </summary>
        /// <param name="sender">Object that raised the event</param>
        /// <param name="e">Event params</param>
        private void onTextBoxMouseLeave(object sender, EventArgs e)
        {
            // A focused textbox stays highlighted when the mouse leaves.
            if (!m_textBox.Focused)
            {
                unhighlightTextbox();
            }
        }

        /// <summary>
        /// Highlights the textbox using a white background.
        /// </summary>
        private void highlightTextbox()
        {
            m_textBox.BackColor = Color.White;
        }

        /// <summary>
        /// Removes highlighting of the textbox using the background color that was valid at the
        /// creation of the control.
        /// </summary>
        private void unhighlightTextbox()
        {
            m_textBox.BackColor = m_textBgColor;
        }

        /// <summary>
        /// Called whenever the reset button was clicked. Brings to slider/textbox back to the
        /// default value. Invokes ValueChanged event if the value had to be adjusted.
        /// </summary>
        /// <param name="sender">Object that raised the event</param>
        /// <param name="e">Event params</param>
        private void onResetButtonClicked(object sender, EventArgs e)
        {            
            // DefaultValue is in user units and must be scaled like the typed value; if it is
            // still NaN, the result of the cast is not a meaningful slider value.
            int resetValue = (int)Math.Round(m_isDouble ? DefaultValue * doubleScaling : DefaultValue);
            if (m_sliderControl.Value != resetValue)
            {                
                m_isUpdating = true;
                    m_sliderControl.Value = resetValue;
                    m_textBox.Text = string.Format("{0}", Value);
                m_isUpdating = false;

                invokeValueChanged();
            }
        }
    }
}
