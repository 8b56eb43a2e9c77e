/*
 * Adds a stretching text box after the label part's controls. Every text edit raises Validating so
 * the owner can recompute the status.
 */
using System;
using System.Windows.Forms;

namespace BrowserControls.Dialogs
{
  public class TextBoxDialogPart : LabelDialogPart
  {
    public TextBoxDialogPart()
      : base()
    {
      m_textBox = new TextBox();
      m_textBox.Anchor = AnchorStyles.Left | AnchorStyles.Right;
      m_textBox.TextChanged += RaiseValidating;
    }

    public override StatusDialogLayoutInfo LayoutInfo
    {
      get
      {
        StatusDialogLayoutInfo info = base.LayoutInfo;
        // One more center column than the base needs, for the text box.
        info.CenterColumns += 1;
        return info;
      }
    }

    public override void FillTableLayout(TableLayoutPanel parent, int row, StatusDialogLayoutInfo layoutInfo)
    {
      // Use base layout for LabelDialogPart.
      base.FillTableLayout( parent, row, layoutInfo );
      // The text box spans all center columns, from StartCenter up to StartRight.
      AddFillControl( parent, m_textBox, layoutInfo.StartCenter, row, layoutInfo.StartRight );
    }

    protected override void OnEnabledChanged( bool value )
    {
      base.OnEnabledChanged( value );
      m_textBox.Enabled = value;
    }

    public String Text
    {
      get { return m_textBox.Text; }
      set { m_textBox.Text = value; }
    }

    public TextBox TextBox { get { return m_textBox; } }

    private TextBox m_textBox;
  }
}
