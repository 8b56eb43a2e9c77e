/*
 * Provides a row with a single radio button after the status label, stretched from the left column
 * to end column -1. There is no separate text label, so the button's own Text captions it.
 */
using System.Windows.Forms;

namespace BrowserControls.Dialogs;

public class RadioButtonDialogPart : StatusDialogPart
{
    public RadioButtonDialogPart()
    {
        m_radioButton = new();
        m_radioButton.Anchor = AnchorStyles.Left;
        // Caption shown until Text is assigned.
        m_radioButton.Text = "Option";
        m_radioButton.AutoSize = true;
    }

    private RadioButton m_radioButton;

    public override StatusDialogLayoutInfo LayoutInfo
    {
        get
        {
            // One row and one left column, with no center columns.
            return new StatusDialogLayoutInfo
            {
                Rows = 1,
                LeftColumns = 1,
            };
        }
    }

    public override void FillTableLayout(TableLayoutPanel parent, int row, StatusDialogLayoutInfo layoutInfo)
    {
        AddStatusLabel(parent, row);
        AddFillControl(parent, m_radioButton, layoutInfo.StartLeft, row, -1);
    }

    public string Text
    {
        get => m_radioButton.Text;
        set => m_radioButton.Text = value;
    }

    public RadioButton RadioButton => m_radioButton;
}
