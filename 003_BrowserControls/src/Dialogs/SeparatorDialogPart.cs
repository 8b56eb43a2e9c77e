/*
 * Provides a heading row that shows a Separator from the left column to end column -1, with no
 * status label. CreateLabel swaps in the Separator, so Name sets its heading text.
 */
using System.Windows.Forms;

namespace BrowserControls.Dialogs;

public class SeparatorDialogPart : LabelDialogPart
{
    public SeparatorDialogPart()
    {
    }

    public override void FillTableLayout(TableLayoutPanel parent, int row, StatusDialogLayoutInfo fullLayoutInfo)
    {
        AddFillControl(parent, m_label, fullLayoutInfo.StartLeft, row, -1);
    }

    protected override Label CreateLabel()
    {
        return new Separator { Anchor = AnchorStyles.Left | AnchorStyles.Right, AutoSize = true };
    }
}
