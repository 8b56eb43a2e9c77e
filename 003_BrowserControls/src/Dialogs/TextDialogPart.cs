/*
 * Shows an auto-sized text label next to the part's status indicator, enabled and disabled with
 * the part.
 */
using System;
using System.Windows.Forms;

namespace BrowserControls.Dialogs
{
  public class TextDialogPart : LabelDialogPart
  {
    public TextDialogPart()
      : base()
    {
      m_text = new Label();
      m_text.AutoSize = true;
      m_text.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
    }

    public override StatusDialogLayoutInfo LayoutInfo
    {
      get
      {
        StatusDialogLayoutInfo info = base.LayoutInfo;
        info.CenterColumns += 1;
        return info;
      }
    }

    public override void FillTableLayout(TableLayoutPanel parent, int row, StatusDialogLayoutInfo layoutInfo)
    {
      // The base FillTableLayout is not called, so only the status indicator and this text label
      // are placed. The label spans the left and center blocks, from StartLeft up to StartRight.
      AddStatusLabel( parent, row );
      AddFillControl( parent, m_text, layoutInfo.StartLeft, row, layoutInfo.StartRight );
    }

    protected override void OnEnabledChanged( bool value )
    {
      base.OnEnabledChanged( value );
      m_text.Enabled = value;
    }

    public String Text
    {
      get { return m_text.Text; }
      set { m_text.Text = value; }
    }

    public Label TextLabel { get { return m_text; } }

    private Label m_text;
  }
}
