/*
 * Provides a dialog row for entering a width and height: a label followed by a flow panel with two
 * numeric boxes. The layout asks for one row, with a left column only when ShowLabel is set.
 * Enabling or disabling the part passes through to the panel.
 */
using BrowserControls.Dialogs;
using System.Drawing;
using System.Windows.Forms;

namespace calnera.eveviewer.highres;

internal class CustomResolutionDialogPart : LabelDialogPart
{
    private NumericUpDown m_x;
    private NumericUpDown m_y;
    private FlowLayoutPanel m_panel;

    public CustomResolutionDialogPart()
    {
        m_panel = new FlowLayoutPanel();
        m_x = new NumericUpDown();
        m_y = new NumericUpDown();
        m_panel.SuspendLayout();

        m_panel.Controls.Add(m_x);
        m_panel.Controls.Add(m_y);
        m_panel.ResumeLayout();

        m_panel.Anchor = AnchorStyles.Left | AnchorStyles.Right;
        m_panel.Margin = new Padding(0, 0, 0, 0);
        m_panel.AutoSize = true;

        // The label is shown by default; set ShowLabel before layout, since LayoutInfo and
        // FillTableLayout both read it.
        ShowLabel = true;
    }

    public override StatusDialogLayoutInfo LayoutInfo => new()
    {
        Rows = 1,
        LeftColumns = ShowLabel ? 1 : 0,
        CenterColumns = 1
    };

    public override void FillTableLayout(TableLayoutPanel parent, int row,
        StatusDialogLayoutInfo layoutInfo)
    {
        if (ShowLabel)
        {
            m_label.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            base.FillTableLayout(parent, row, layoutInfo);
            AddFillControl(parent, m_panel, layoutInfo.StartCenter, row, layoutInfo.StartRight);
        }
        else
        {
            AddStatusLabel(parent, row);
            // Without the label the panel starts in the left column, and the status label is added
            // separately.
            AddFillControl(parent, m_panel, layoutInfo.StartLeft, row, -1);
        }
    }

    protected override void OnEnabledChanged(bool value)
    {
        base.OnEnabledChanged(value);
        m_panel.Enabled = value;
    }

    public FlowLayoutPanel ContentPanel => m_panel;

    public NumericUpDown NumericX => m_x;

    public NumericUpDown NumericY => m_y;

    public void SetX(int min, int max, int value)
    {
        // Bounds are set before Value, so the new value is checked against the new range rather
        // than the old one.
        m_x.Minimum = min;
        m_x.Maximum = max;
        m_x.Value = value;
    }

    public void SetY(int min, int max, int value)
    {
        m_y.Minimum = min;
        m_y.Maximum = max;
        m_y.Value = value;
    }

    /// <summary>
    /// decimal.ToInt32 drops any fractional part toward zero.
    /// </summary>
    public Size GetXY() => new(decimal.ToInt32(m_x.Value), decimal.ToInt32(m_y.Value));

    public bool ShowLabel { get; set; }
}
