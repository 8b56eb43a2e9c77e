/*
 * Provides a labelled row pairing an integer slider with a text box. Dragging writes the slider
 * value into the box, and finishing a drag raises validation. Typing is committed on Enter or lost
 * focus. Committed text is parsed as a whole number or a decimal, clamped to the slider's
 * Minimum..Maximum, then written to both controls. SetSliderValue sets the range and value
 * directly, with no scaling.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BrowserControls.Dialogs;

public class SliderDialogPart : LabelDialogPart
{
    private TextBox m_text;
    private SliderControl m_slider;
    protected static readonly Color ErrorColor = Color.FromArgb(255, 201, 201);
    protected int m_updateCount;

    public SliderDialogPart()
    {
        m_slider = new SliderControl
        {
            Anchor = AnchorStyles.Left | AnchorStyles.Right,
            Type = SliderControl.SliderType.Single,
            Height = 20,
        };
        m_slider.ValueChanging += HandleSliderValueChanging;
        m_slider.ValueChanged += HandleSliderValueChanged;


        m_text = new()
        {
            Anchor = AnchorStyles.Left | AnchorStyles.Right,
        };
        InitTextBox(m_text);

        // Shows the slider's starting value in the text box.
        HandleSliderValueChanging(Slider, EventArgs.Empty);
    }

    public override StatusDialogLayoutInfo LayoutInfo
    {
        get
        {
            var result = base.LayoutInfo;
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
        // The slider stretches up to StartRight - 1. The text box goes into the column
        // AddFillControl returns.
        var column = AddFillControl(parent, m_slider, layoutInfo.StartCenter, row, layoutInfo.StartRight - 1);
        column = AddControl(parent, m_text, column, row);
    }

    public void SetSliderValue(int minimum, int maximum, int value)
    {
        m_slider.Minimum = minimum;
        m_slider.Maximum = maximum;
        m_slider.Value = value;
        m_text.Text = value.ToString();
    }

    public SliderControl Slider => m_slider;
    public TextBox TextBox => m_text;

    protected void InitTextBox(TextBox textbox)
    {
        textbox.AcceptsReturn = true;
        textbox.LostFocus += HandleTextChanged;
        textbox.KeyPress += HandleTextBoxKeyPress;
    }

    protected bool TryParse(TextBox? textbox, out int value)
    {
        // A missing text box fails without tinting or a status.
        if (textbox is null)
        {
            value = 0;
            return false;
        }

        // Tries a whole number first, in the current culture. Decimal text like "12.9" falls
        // through to the decimal parse and is truncated to 12.
        if (!long.TryParse(textbox.Text, out long longValue))
        {
            // try decimal as well (example "400.0")
            if (decimal.TryParse(textbox.Text, out decimal decimalValue))
            {
                // Saturates values outside long's range before the cast, which would otherwise
                // throw OverflowException.
                if (decimalValue > long.MaxValue)
                    longValue = long.MaxValue;
                else if (decimalValue < long.MinValue)
                    longValue = long.MinValue;
                else
                    longValue = (long)decimalValue;
            }
            else
            {
                textbox.BackColor = ErrorColor;
                UpdateStatus(new Status { Type = StatusType.Error,  Message = "Invalid Value" });

                value = 0;
                return false;
            }
        }

        // Clamps to the slider bounds, e.g. range 0..100 and text "250" gives 100, reported as
        // success.
        value = (int)Math.Clamp(longValue, m_slider.Minimum, m_slider.Maximum);

        textbox.ResetBackColor();
        UpdateStatus(null);
        
        return true;
    }
    
    protected virtual void HandleTextChanged(object? sender, EventArgs e)
    {
        if (!TryParse(sender as TextBox, out int value))
            return;

        m_slider.Value = value;
        // Rewrites the box with the clamped value, so "400.0" becomes "400".
        m_text.Text = value.ToString();
    }

    /// <summary>
    /// Only digits, backspace and Ctrl-held keys get through, so signs and decimal points reach the
    /// box only by pasting. Enter commits and is swallowed.
    /// </summary>
    private void HandleTextBoxKeyPress(object? sender, KeyPressEventArgs e)
    {
        var keyChar = e.KeyChar;
        if (char.IsDigit(keyChar))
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

    private void HandleSliderValueChanging(object? sender, EventArgs e)
    {
        // Dragging clears any error tint and status left by typed text.
        m_text.Text = m_slider.Value.ToString();
        m_text.ResetBackColor();
        UpdateStatus(null);
    }
}
