/*
 * Provides the base row for dialog parts: a status label, then a text label filling from the left
 * column up to the center. It is one row tall with one left column. Subclasses extend LayoutInfo
 * and add their controls after the base FillTableLayout. CreateLabel runs inside this constructor,
 * so overrides can't rely on fields set by derived constructors.
 */
using System.Windows.Forms;

namespace BrowserControls.Dialogs;

public class LabelDialogPart : StatusDialogPart
{
    public LabelDialogPart()
    {
        m_label = CreateLabel();
    }

    public override StatusDialogLayoutInfo LayoutInfo
    {
        get
        {
            var result = new StatusDialogLayoutInfo();
            result.LeftColumns = 1;
            result.Rows = 1;
            return result;
        }
    }

    public override void FillTableLayout(TableLayoutPanel parent, int row, StatusDialogLayoutInfo info)
    {
        AddStatusLabel(parent, row);
        AddFillControl(parent, m_label, info.StartLeft, row, LayoutInfo.StartCenter);
    }
    
    protected override void OnEnabledChanged(bool value)
    {
        base.OnEnabledChanged(value);
        m_label.Enabled = value;
    }

    public string Name
    {
        get => m_label.Text;
        set => m_label.Text = value;
    }
    public Label Label => m_label;

    protected Label m_label;

    protected virtual Label CreateLabel()
    {
        var result = new Label { Anchor = AnchorStyles.Left, AutoSize = true };
        return result;
    }
}
