/*
 * Provides a labelled row that pairs a slider with a text box to edit one value between m_minimum
 * and m_maximum, either as a float or truncated to an integer when IsFloatValue is false. In float
 * mode the slider runs over fixed steps 0..5000, and ToSliderValue and FromSliderValue map
 * linearly between those steps and the real range. In integer mode the slider uses the range
 * directly. Dragging rewrites the text, and finishing a drag raises validation. Typed text is
 * filtered per key and committed on Enter or lost focus, which parses, clamps and writes back to
 * both controls. Call SetSliderValue to set the range, since it starts at 0..0.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace BrowserControls.Dialogs;

public class FloatSliderDialogPart : LabelDialogPart
{
    private TextBox m_text;
    private SliderControl m_slider;
    protected static readonly Color ErrorColor = Color.FromArgb(255, 201, 201);
    protected int m_updateCount;

    public FloatSliderDialogPart()
    {
        m_slider = new SliderControl
        {
            Anchor = AnchorStyles.Left | AnchorStyles.Right,
            Type = SliderControl.SliderType.Single,
            Height = 20,
            Minimum = 0,
            Maximum = 5000,
            TickFrequency = 500
        };
        m_slider.ValueChanging += HandleSliderValueChanging;
        m_slider.ValueChanged += HandleSliderValueChanged;


        m_text = new()
        {
            Anchor = AnchorStyles.Left | AnchorStyles.Right,
        };
        InitTextBox(m_text);

        // Fills the text box from the slider before any range is set. With minimum and maximum
        // still zero, FromSliderValue yields 0, so the box shows "0" and no unit.
        HandleSliderValueChanging(Slider, EventArgs.Empty);
    }
    
    /// <summary>
    /// Sets the unit that ValueToString appends and TryParse strips. It doesn't refresh the text
    /// already shown.
    /// </summary>
    public void SetSliderUnit(string unit)
    {
        m_unit = unit;
    }

    /// <summary>
    /// The range fields must be stored before ToSliderValue runs, because it maps through them.
    /// Example in float mode with range 0..1 and value 0.25: pos 0.25, so slider 1250 of 5000.
    /// </summary>
    public void SetSliderValue(float minimum, float maximum, float value)
    {
        if (IsFloatValue)
        {
            m_slider.Minimum = 0;
            m_slider.Maximum = 5000;
            m_slider.TickFrequency = 500;
        }
        else
        {
            m_slider.Minimum = (int)minimum;
            m_slider.Maximum = (int)maximum;
            // The cast applies to the span before the integer division, so a span of 25 gives
            // ticks every 2, and a span under 10 gives 0.
            m_slider.TickFrequency = (int)(maximum - minimum) / 10;
        }

        m_minimum = minimum;
        m_maximum = maximum;
        // In integer mode the value is truncated, e.g. 3.7 is stored as 3.
        m_value = IsFloatValue ? value : (int)value;
        m_slider.Value = ToSliderValue();
        m_text.Text = ValueToString();
    }

    // Properties

    public float Value => m_value;
    public bool IsFloatValue { get; set; }
    public SliderControl Slider => m_slider;
    public TextBox TextBox => m_text;

    private float m_minimum;
    private float m_maximum;
    private float m_value;
    private string m_unit = string.Empty;

    // StatusDialogPart overrides

    public override StatusDialogLayoutInfo LayoutInfo
    {
        get
        {
            var result = base.LayoutInfo;
            // Two center columns: the slider takes the first and the text box the last.
            result.CenterColumns = 2;
            return result;
        }
    }

    protected override void OnEnabledChanged(bool value)
    {
        base.OnEnabledChanged(value);
        m_slider.Enabled = value;
        m_text.Enabled = value;
    }

    public override void FillTableLayout(TableLayoutPanel parent, int row, StatusDialogLayoutInfo layoutInfo)
    {
        base.FillTableLayout(parent, row, layoutInfo);
        // The slider stretches up to StartRight - 1, leaving the final center column for the text
        // box. AddControl places the text box at the column AddFillControl returns.
        var column = AddFillControl(parent, m_slider, layoutInfo.StartCenter, row, layoutInfo.StartRight - 1);
        column = AddControl(parent, m_text, column, row);
    }

    // Event handlers

    protected bool TryParse(TextBox? textbox, out float value)
    {
        // A missing text box reports an error status but has nothing to tint.
        if (textbox is null)
        {
            value = 0;
            UpdateStatus(new Status { Type = StatusType.Error,  Message = "Invalid Value" });
            return false;
        }
        
        // Accepts a comma as the decimal separator and strips the unit before parsing invariantly,
        // e.g. "1,5mm" with unit "mm" becomes "1.5", which parses to 1.5.
        var text = textbox.Text.Replace(',', '.');

        if (!string.IsNullOrEmpty(m_unit))
        {
            text = text.Replace(m_unit, "");
        }

        if (!float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
        {
            textbox.BackColor = ErrorColor;
            UpdateStatus(new Status { Type = StatusType.Error, Message = "Invalid Value" });

            return false;
        }

        // Out-of-range input is clamped rather than rejected: with range 0..10, "12" yields 10 and
        // still succeeds.
        if (value < m_minimum)
            value = m_minimum;
        else if (value > m_maximum)
            value = m_maximum;

        textbox.ResetBackColor();
        UpdateStatus(null);
        
        return true;
    }
    
    /// <summary>
    /// Commits parsed text and rewrites both controls, so the box is normalized, e.g. "12" with
    /// range 0..10 and unit "mm" becomes "10mm".
    /// </summary>
    protected virtual void HandleTextChanged(object? sender, EventArgs e)
    {
        if (!TryParse(sender as TextBox, out var value))
            return;

        m_value = value;
        m_slider.Value = ToSliderValue();
        m_text.Text = ValueToString();
    }

    /// <summary>
    /// Lets through digits, signs, '.' and ',' (only in float mode), backspace and any key pressed
    /// with Ctrl held, such as paste. Enter commits the text. Every other key, Enter included, is
    /// swallowed.
    /// </summary>
    private void HandleTextBoxKeyPress(object? sender, KeyPressEventArgs e)
    {
        var keyChar = e.KeyChar;
        if (char.IsDigit(keyChar))
            return;

        if (keyChar is '+' or '-')
            return;

        if (IsFloatValue)
            if (keyChar is '.' or ',')
                return;

        if (keyChar == 0x08) // backspace
            return;

        if ((Control.ModifierKeys & Keys.Control) != 0) // paste
            return;

        if (keyChar == '\r')
            HandleTextChanged(sender, e);
            
        e.Handled = true;
    }

    private void HandleSliderValueChanged(object? sender, EventArgs e)
    {
        RaiseValidating(sender, e);
    }

    // Slider Handling

    private void HandleSliderValueChanging(object? sender, EventArgs e)
    {
        // While dragging, the value follows the slider, and any error left by typed text is
        // cleared.
        m_value = FromSliderValue();
        m_text.Text = ValueToString();
        m_text.ResetBackColor();
        UpdateStatus(null);
    }

    private int ToSliderValue()
    {
        // Linear map truncated toward zero, e.g. range 2..4 on a 0..5000 slider: value 3 gives pos
        // 0.5, so 2500.
        float fullWidth = m_maximum - m_minimum;
        float sliderWidth = m_slider.Maximum - m_slider.Minimum;
        float pos = (m_value - m_minimum) / fullWidth;
        return (int)(m_slider.Minimum + pos * sliderWidth);
    }

    private float FromSliderValue()
    {
        // Inverse map, e.g. slider 2500 of 0..5000 over range 2..4 gives 3. Integer mode truncates
        // the result.
        float fullWidth = m_maximum - m_minimum;
        float sliderWidth = m_slider.Maximum - m_slider.Minimum;
        float pos = (m_slider.Value - m_slider.Minimum) / sliderWidth;
        var result = m_minimum + pos * fullWidth;
        if (IsFloatValue)
            return result;
        return (int)result;
    }
    
    private string ValueToString()
    {
        // "G" gives the shortest round-trippable form. The unit follows with no space, e.g.
        // "0.25mm".
        if (IsFloatValue)
            return m_value.ToString("G") + m_unit;
        return ((int)m_value).ToString("D") + m_unit;
    }

    // Helper Methods
    protected void InitTextBox(TextBox textbox)
    {
        textbox.AcceptsReturn = true;
        // Typed values commit on lost focus as well as on Enter, so clicking away applies them.
        textbox.LostFocus += HandleTextChanged;
        textbox.KeyPress += HandleTextBoxKeyPress;
    }
}
