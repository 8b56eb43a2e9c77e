/*
 * Provides a labelled row with a NumericUpDown in one extra center column. Each value change
 * raises validation of the part, and Value and IntValue read the control directly.
 */
using System.Windows.Forms;

namespace BrowserControls.Dialogs;

public class NumericUpDownDialogPart : LabelDialogPart
{
    public NumericUpDownDialogPart()
    {
        m_numericUpDown = new() { Anchor = AnchorStyles.Left };
        // Programmatic sets of Value that change it also raise validation.
        m_numericUpDown.ValueChanged += RaiseValidating;
    }

    private NumericUpDown m_numericUpDown;

    public override StatusDialogLayoutInfo LayoutInfo
    {
        get
        {
            var result = base.LayoutInfo;
            result.CenterColumns += 1;
            return result;
        }
    }

    public override void FillTableLayout(TableLayoutPanel parent, int row, StatusDialogLayoutInfo layoutInfo)
    {
        base.FillTableLayout(parent, row, layoutInfo);
        AddFillControl(parent, m_numericUpDown, layoutInfo.StartCenter, row, layoutInfo.StartRight);
    }

    protected override void OnEnabledChanged(bool value)
    {
        base.OnEnabledChanged(value);
        m_numericUpDown.Enabled = value;
    }

    public decimal Value
    {
        get => m_numericUpDown.Value;
        // WinForms throws ArgumentOutOfRangeException for values outside Minimum..Maximum.
        set => m_numericUpDown.Value = value;
    }

    /// <summary>
    /// decimal.ToInt32 truncates toward zero: 2.7 gives 2 and -2.7 gives -2.
    /// </summary>
    public int IntValue => decimal.ToInt32(m_numericUpDown.Value);

    public NumericUpDown NumericUpDown => m_numericUpDown;
}
