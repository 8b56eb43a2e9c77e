/*
 * Provides a labelled row with one radio button per constructor option inside a flow panel, plus
 * an optional caption label placed first in the panel. SelectedIndex mirrors the checked button: a
 * user click reaches it through HandleCheckedChanged, and setting it checks the button.
 * SelectedIndexChanged is raised once per real change. LongName moves the label onto its own row
 * with the buttons beneath, and FlowBreak decides whether each item ends its flow line.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace BrowserControls.Dialogs;

public class RadioGroupDialogPart : LabelDialogPart
{
    public RadioGroupDialogPart(params string[] options)
    {
        m_flowpanel = new()
        {
            AutoSize = true,
            Anchor = AnchorStyles.Left | AnchorStyles.Right,
            Margin = new Padding(0),
        };

        // Option order defines button indices for SelectedIndex. No options gives an empty array.
        m_radioButtons = options.Select(CreateOption).ToArray();
        foreach (var radioButton in m_radioButtons)
        {
            m_flowpanel.Controls.Add(radioButton);
            // m_flowBreak is still false here, so buttons start on one line until FlowBreak is
            // set.
            m_flowpanel.SetFlowBreak(radioButton, m_flowBreak);
        }
        
        // Keeps the label at the top of its cell when the panel wraps onto several lines.
        Label.Anchor |= AnchorStyles.Top;
        Label.Margin = new Padding(3, 5, 3, 5);
    }

    public override StatusDialogLayoutInfo LayoutInfo
    {
        get
        {
            // With LongName the label spans the full width of row one and the panel sits in the
            // center of row two.
            int rows = LongName ? 2 : 1;
            return new StatusDialogLayoutInfo
            {
                Rows = rows,
                LeftColumns = 1,
                CenterColumns = 1,
            };
        }
    }

    public override void FillTableLayout(TableLayoutPanel parent, int row, StatusDialogLayoutInfo layoutInfo)
    {
        if (LongName)
        {
            AddStatusLabel(parent, row);
            AddFillControl(parent, m_label, layoutInfo.StartLeft, row, layoutInfo.StartRight);
            AddFillControl(parent, m_flowpanel, layoutInfo.StartCenter, row+1, layoutInfo.StartRight);
                
        }
        else
        {
            base.FillTableLayout(parent, row, layoutInfo);
            AddFillControl(parent, m_flowpanel, layoutInfo.StartCenter, row, layoutInfo.StartRight);
        }
    }

    protected override void OnEnabledChanged(bool value)
    {
        base.OnEnabledChanged(value);
        foreach (var radioButton in m_radioButtons)
            radioButton.Enabled = value;
    }

    public string? Text
    {
        get 
        {
            return m_text?.Text;
        }
        set 
        {
            // A null or empty caption removes and disposes the caption label. Otherwise it is
            // created on demand.
            if (string.IsNullOrEmpty(value))
            {
                if (m_text is not null)
                {
                    m_flowpanel.Controls.Remove(m_text);
                    m_text.Dispose();
                    m_text = null;
                }
            } 
            else
            {
                if (m_text is null)
                {
                    m_text = new() { AutoSize = true, Anchor = AnchorStyles.Left};
                    m_flowpanel.Controls.Add(m_text);
                    // Index 0 keeps the caption ahead of every button in the flow.
                    m_flowpanel.Controls.SetChildIndex(m_text, 0);
                    m_flowpanel.SetFlowBreak(m_text, m_flowBreak);
                }
                m_text.Text = value;
            }
        }
    }

    public bool FlowBreak 
    { 
        get => m_flowBreak; 
        set 
        {
            // Returns early when unchanged, so flow breaks are only reapplied on a real change.
            if (m_flowBreak == value)
                return;

            m_flowBreak = value;

            if (m_text is not null)
                m_flowpanel.SetFlowBreak(m_text, value);

            foreach (var radioButton in m_radioButtons)
                m_flowpanel.SetFlowBreak(radioButton, m_flowBreak);
        }
    }

    public bool LongName { get; set; }

    public int SelectedIndex
    {
        get => m_selected;
        set
        {
            // Equal values return without raising the event. This is what stops the re-entry
            // described below from firing twice.
            if (m_selected == value)
                return;

            var oldSelected = m_selected;

            // Stored before checking the button: Checked = true fires HandleCheckedChanged, which
            // sets the same index again and returns at the equality test. WinForms unchecks the
            // other buttons sharing the panel.
            m_selected = value;
            // Only -1 needs an explicit uncheck, since no other button gets checked to clear the
            // old one.
            if (value == -1 && oldSelected is not -1)
                m_radioButtons[oldSelected].Checked = false;

            if (value is not -1)
                m_radioButtons[value].Checked = true;

            OnSelectedIndexChanged();
        }
    }

    public event EventHandler? SelectedIndexChanged;
    
    public RadioButton[] Buttons => m_radioButtons;
    
    
    // private

    private bool m_flowBreak = false;
    private int m_selected = -1;

    private Label? m_text;
    private RadioButton[] m_radioButtons;
    private FlowLayoutPanel m_flowpanel;

    private RadioButton CreateOption(string option)
    {
        RadioButton radioButton = new();
        radioButton.CheckedChanged += HandleCheckedChanged;
        radioButton.Anchor = AnchorStyles.Left;
        radioButton.Text = option;
        radioButton.AutoSize = true;
        return radioButton;
    }

    private void HandleCheckedChanged(object? sender, EventArgs e)
    {
        // Clicking button 2 fires this for the old button (now unchecked, ignored) and for button
        // 2 (checked), which sets SelectedIndex to 2 and raises the event once.
        int index = Array.IndexOf(m_radioButtons, sender);
        if(m_radioButtons[index].Checked)
            SelectedIndex = index;
    }

    private void OnSelectedIndexChanged()
    {
        if (SelectedIndexChanged is not null)
            SelectedIndexChanged(this, EventArgs.Empty);
    }
}
