/*
 * Pairs a range slider with an editable text box so a user can pick a left and right value of type
 * double, either by dragging handles or by typing "a - b", and keeps both views and the stored
 * values in step. setRange stores the bounds and both values, maps them onto the slider's integer
 * scale and rewrites the text, and every bound and value setter funnels into it. Slider drags go
 * through onSliderControlRangeChanging for preview text and RangeChanging, then
 * onSliderControlRangeChanged to commit and raise RangeChanged. Typed text and the reset button
 * convert back to slider units themselves, and m_isUpdating is set around each programmatic write
 * so the handlers ignore the events it causes.
 */
using System;
using System.Windows.Forms;

namespace calnera.data.transformation.control.interaction
{
    public partial class DualSliderTextBoxControl : UserControl
    {
        /// <summary>
        /// In high-resolution mode the slider runs from 0 to this many steps, and a value v sits at
        /// round(100000 * (v - Minimum) / span); e.g. Minimum 0, Maximum 2 and value 0.5 give
        /// slider position 25000.
        /// </summary>
        private const double HighResolutionScaling = 100000.0;

        private bool m_useHighResolution;
        /// <summary>
        /// Maximum minus Minimum as last set by setRange, forced to 1 when zero or negative so the
        /// high-resolution conversions never divide by zero.
        /// </summary>
        private double m_diff;
        /// <summary>
        /// Set by the RangeChanging handler for each handle the slider reports as moving, cleared
        /// on mouse-up or after a commit.
        /// </summary>
        private bool m_leftSliderHandleChanging;
        private bool m_rightSliderHandleChanging;
        /// <summary>
        /// True while the control writes to the slider or text box itself, so the event handlers
        /// return early instead of treating that write as user input.
        /// </summary>
        private bool m_isUpdating;

        public event EventHandler<BrowserControls.RangeEventArgs> RangeChanged;
        public event EventHandler<BrowserControls.RangeEventArgs> RangeChanging;

        /// <summary>
        /// Switching modes re-runs setRange with the current values so the slider is rescaled to
        /// the new units.
        /// </summary>
        public bool UseHighResolution 
        { 
            get { return m_useHighResolution; }
            set
            {
                if (value == m_useHighResolution)
                    return;

                setRange(Minimum, Maximum, LeftValue, RightValue, value);
            }
        }

        private double m_minimum = double.NaN;
        public double Minimum 
        { 
            get { return m_minimum; }
            set 
            {
                // The initial NaN never equals any value, so the first assignment to each bound or
                // value always reaches setRange.
                if (Minimum == value)
                    return;

                setRange(value, Maximum, LeftValue, RightValue, UseHighResolution);
            }
        }

        private double m_maximum = double.NaN;
        public double Maximum
        {
            get { return m_maximum; }
            set 
            {
                if (Maximum == value)
                    return;

                setRange(Minimum, value, LeftValue, RightValue, UseHighResolution);
            }
        }

        private double m_leftValue = double.NaN;
        public double LeftValue 
        { 
            get { return m_leftValue; }
            set
            {
                if (LeftValue == value)
                    return;

                setRange(Minimum, Maximum, value, RightValue, UseHighResolution);
            }
        }

        private double m_rightValue = double.NaN;
        public double RightValue 
        { 
            get { return m_rightValue; }
            set
            {
                if (RightValue == value)
                    return;

                setRange(Minimum, Maximum, LeftValue, value, UseHighResolution);
            }
        }

        /// <summary>
        /// Values the reset button restores; while NaN, the next setRange call captures its left
        /// and right values as the defaults.
        /// </summary>
        public double DefaultLeftValue { get; set; } = double.NaN;
        public double DefaultRightValue { get; set; } = double.NaN;
        
        private bool m_isZeroBased = true;
        /// <summary>
        /// When false, displayed and typed numbers are one higher than the stored values, e.g.
        /// stored 0 and 9 show as "1 - 10".
        /// </summary>
        public bool IsZeroBased
        {
            get { return m_isZeroBased; }
            set
            {
                if (m_isZeroBased == value)
                    return;

                m_isZeroBased = value;
                updateTextBox();
            }
        }

        public string SliderToolTip
        {
            set
            {
                toolTip.SetToolTip(m_sliderControl, value);
                toolTip.SetToolTip(m_textBox, value);
            }
        }

        public DualSliderTextBoxControl()
        {
            InitializeComponent();

            m_textBgColor = m_textBox.BackColor;

            // lock slider edit because of nvs bugs in 4.2.0 and because of unit conversions
            m_sliderControl.IsEditEnabled = false;
        }

        public string Label
        {
            get { return m_label.Text; }
            set
            {
                m_label.Text = value;
                toolTip.SetToolTip(m_label, value);
            }
        }

        /// <summary>
        /// The getter reports 0 while the label auto-sizes; a positive width fixes the label at
        /// that width and caps MaximumSize to it, while zero or less switches auto-size back on.
        /// </summary>
        public int LabelWidth
        {
            get
            {
                if(m_label.AutoSize)
                    return 0;

                return m_label.Size.Width;
            }
            set
            {
                if (value > 0)
                {
                    m_label.AutoSize = false;
                    m_label.Size = new System.Drawing.Size(value, m_label.Size.Height);
                    m_label.MaximumSize = new System.Drawing.Size(value, m_label.Size.Height);
                }
                else
                {
                    m_label.AutoSize = true;
                }
            }
        }

        /// <summary>
        /// In high-resolution mode positions are scaled onto 0..100000; otherwise bounds and values
        /// are rounded to whole slider steps while LeftValue and RightValue keep the unrounded
        /// doubles. The control's own range events are not raised here, because the guarded
        /// handlers ignore what the slider reports.
        /// </summary>
        public void setRange(double minimum,
            double maximum,
            double leftValue,
            double rightValue,
            bool useHighResolution)
        {
            m_isUpdating = true;
            m_useHighResolution = useHighResolution;

            if (double.IsNaN(DefaultLeftValue))
                DefaultLeftValue = leftValue;

            if (double.IsNaN(DefaultRightValue))
                DefaultRightValue = rightValue;

            m_minimum = minimum;
            m_maximum = maximum;
            m_diff = m_maximum - m_minimum;
            if (m_diff <= 0)
                m_diff = 1;

            m_leftValue = leftValue;
            m_rightValue = rightValue;

            if (useHighResolution)
            {
                m_sliderControl.Minimum = 0;
                m_sliderControl.Maximum = (int)HighResolutionScaling;
                m_sliderControl.LeftValue = (int)Math.Round(HighResolutionScaling * (leftValue - minimum) / m_diff);
                m_sliderControl.RightValue = (int)Math.Round(HighResolutionScaling * (rightValue - minimum) / m_diff);
            }
            else
            {
                m_sliderControl.Minimum = (int)Math.Round(minimum);
                m_sliderControl.Maximum = (int)Math.Round(maximum);
                m_sliderControl.LeftValue = (int)Math.Round(leftValue);
                m_sliderControl.RightValue = (int)Math.Round(rightValue);
            }

            // show no more than 11 lines
            int diff = m_sliderControl.Maximum - m_sliderControl.Minimum;
            // One tick per step below 20 steps, otherwise a tenth of the span: a span of 100000
            // gives a tick every 10000, a span of 50 one every 5.
            if (diff < 20)
            {
                m_sliderControl.TickFrequency = 1;
            }
            else
            {
                m_sliderControl.TickFrequency = diff / 10;
            }

            updateTextBox();

            m_isUpdating = false;
        }

        private void updateTextBox()
        {
            updateTextBox(LeftValue, RightValue);
        }

        private void updateTextBox(double leftValue, double rightValue)
        {
            // floating point inaccuracy in non full range (0-X) might result in e.g. .999999--
            if (m_useHighResolution && m_diff > HighResolutionScaling)
            {
                // When the span exceeds 100000 one slider step covers more than one unit, so the
                // left end is rounded down and the right end up before display.
                leftValue = Math.Floor(leftValue);
                rightValue = Math.Ceiling(rightValue);
            }

            if (IsZeroBased)
            {
                m_textBox.Text = string.Format("{0} - {1}", leftValue, rightValue);
            }
            else
            {
                m_textBox.Text = string.Format("{0} - {1}", leftValue + 1, rightValue + 1);
            }
        }

        /// <summary>
        /// RangeChanged is skipped when neither side changed, whereas RangeChanging is always
        /// forwarded.
        /// </summary>
        private void invokeRangeChanged(bool left, bool right)
        {
            if (!left && !right)
                return;

            RangeChanged?.Invoke(this, new BrowserControls.RangeEventArgs(left, right));
        }

        private void invokeRangeChanging(bool left, bool right)
        {
            RangeChanging?.Invoke(this, new BrowserControls.RangeEventArgs(left, right));
        }

        /// <summary>
        /// Converts the live slider positions back to doubles for the text only, leaving the stored
        /// values untouched until the change is committed; e.g. position 25000 with Minimum 0 and
        /// span 2 shows 0.5.
        /// </summary>
        private void onSliderControlRangeChanging(object sender, BrowserControls.RangeEventArgs e)
        {
            if (m_isUpdating)
                return;

            if (e.Left)
                m_leftSliderHandleChanging = e.Left;

            if (e.Right)
                m_rightSliderHandleChanging = e.Right;

            double leftValue = m_sliderControl.LeftValue;
            double rightValue = m_sliderControl.RightValue;
            if (m_useHighResolution)
            {
                leftValue = m_sliderControl.LeftValue / HighResolutionScaling * m_diff + m_minimum;
                rightValue = m_sliderControl.RightValue / HighResolutionScaling * m_diff + m_minimum;
            }

            m_isUpdating = true;
            updateTextBox(leftValue, rightValue);
            m_isUpdating = false;

            invokeRangeChanging(e.Left, e.Right);
        }

        private void sliderReleased(object sender,
            MouseEventArgs e)
        {
            m_leftSliderHandleChanging = false;
            m_rightSliderHandleChanging = false;
        }

        private void onSliderControlRangeChanged(object sender, BrowserControls.RangeEventArgs e)
        {
            if (m_isUpdating)
                return;

            // Commits only a side that the changing handler flagged as being dragged; a change
            // report for sides with no flag is dropped.
            if ((!e.Left || !m_leftSliderHandleChanging) && (!e.Right || !m_rightSliderHandleChanging))
                return;

            m_isUpdating = true;
            if (m_useHighResolution)
            {
                m_leftValue = m_sliderControl.LeftValue / HighResolutionScaling * m_diff + m_minimum;
                m_rightValue = m_sliderControl.RightValue / HighResolutionScaling * m_diff + m_minimum;
            }
            else
            {
                // Without high resolution the slider positions are already in value units, so the
                // stored values become whole numbers.
                m_leftValue = m_sliderControl.LeftValue;
                m_rightValue = m_sliderControl.RightValue;
            }
            updateTextBox();
            m_isUpdating = false;

            invokeRangeChanged(e.Left, e.Right);

            m_leftSliderHandleChanging = false;
            m_rightSliderHandleChanging = false;
        }

        /// <summary>
        /// Enter commits the typed range the same way leaving the box does.
        /// </summary>
        private void onTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (Keys.Enter == e.KeyCode)
                onTextBoxChanged(sender, e);
        }

        private void onTextBoxMouseOver(object sender, EventArgs e)
        {
            highlightTextbox();
        }

        private void onTextBoxMouseLeave(object sender, EventArgs e)
        {
            // The highlight stays while the box has focus, so text being edited stays highlighted
            // after the pointer leaves.
            if (!m_textBox.Focused)
                unhighlightTextbox();
        }

        private System.Drawing.Color m_textBgColor;

        private void highlightTextbox()
        {
            m_textBox.BackColor = System.Drawing.Color.White;
        }

        private void unhighlightTextbox()
        {
            m_textBox.BackColor = m_textBgColor;
        }

        /// <summary>
        /// Orders and clamps both parsed ends into Minimum..Maximum, stores them, moves the slider
        /// and rewrites the text in canonical form; e.g. with bounds 0 and 100, zero-based, "120 -
        /// 30" becomes 30 - 100. Unparsable text is replaced by the current range.
        /// </summary>
        private void onTextBoxChanged(object sender, EventArgs e)
        {
            if (m_isUpdating)
                return;

            double left;
            double right;
            if (tryParse(m_textBox.Text, out left, out right))
            {
                if (left > right)
                {
                    double swap = left;
                    left = right;
                    right = swap;
                }
                left = Math.Max(m_minimum, Math.Min(m_maximum, left));
                right = Math.Max(m_minimum, Math.Min(m_maximum, right));

                m_leftValue = left;
                m_rightValue = right;

                int leftValue, rightValue;
                if (UseHighResolution)
                {
                    leftValue = (int)Math.Round(HighResolutionScaling * (left - m_minimum) / m_diff);
                    rightValue = (int)Math.Round(HighResolutionScaling * (right - m_minimum) / m_diff);
                }
                else
                {
                    leftValue = (int)Math.Round(left);
                    rightValue = (int)Math.Round(right);
                }

                // Compared in slider units, so a typed change smaller than one step raises no
                // event even though the stored value changed.
                bool leftChanged = (m_sliderControl.LeftValue != leftValue);
                bool rightChanged = (m_sliderControl.RightValue != rightValue);

                m_isUpdating = true;
                m_sliderControl.LeftValue = leftValue;
                m_sliderControl.RightValue = rightValue;
                updateTextBox();
                m_isUpdating = false;

                invokeRangeChanged(leftChanged, rightChanged);
            }
            else // reset the text
            {
                updateTextBox(); 
            }
            unhighlightTextbox();
        }

        /// <summary>
        /// Restores DefaultLeftValue and DefaultRightValue, converts them to slider units as
        /// setRange does, and reports only the sides whose slider position moved.
        /// </summary>
        private void onResetButtonClicked(object sender, EventArgs e)
        {
            int leftValue = 0;
            int rightValue = 0;
            m_leftValue = DefaultLeftValue;
            m_rightValue = DefaultRightValue;

            if (UseHighResolution)
            {
                leftValue = (int)Math.Round(HighResolutionScaling * (LeftValue - m_minimum) / m_diff);
                rightValue = (int)Math.Round(HighResolutionScaling * (RightValue - m_minimum) / m_diff);
            }
            else
            {
                leftValue = (int)Math.Round(LeftValue);
                rightValue = (int)Math.Round(RightValue);
            }

            bool leftChanged = (m_sliderControl.LeftValue != leftValue);
            bool rightChanged = (m_sliderControl.RightValue != rightValue);

            m_isUpdating = true;
            m_sliderControl.LeftValue = leftValue;
            m_sliderControl.RightValue = rightValue;
            updateTextBox();
            m_isUpdating = false;

            invokeRangeChanged(leftChanged, rightChanged);
        }

        /// <summary>
        /// Splits at the first '-' after the first character, so a leading minus belongs to the
        /// left number: "-5 - 3" yields -5 and 3, and "2 - -3" yields 2 and -3. Text with no
        /// separator or nothing after it fails.
        /// </summary>
        private bool tryParse(string text, out double left, out double right)
        {
            left = 0;
            right = 0;

            if (string.IsNullOrWhiteSpace(text))
                return false;

            text = text.Replace(" ", string.Empty);

            int index = text.IndexOf('-', 1);
            if (index < 0 || index == text.Length - 1)
                return false;

            string leftStr = text.Substring(0, index);
            string rightStr = text.Substring(index + 1);

            if (!double.TryParse(leftStr, out left))
                return false;

            if (!double.TryParse(rightStr, out right))
                return false;

            if (!IsZeroBased)
            {
                left -= 1;
                right -= 1;
            }

            return true;
        }
    }
}
