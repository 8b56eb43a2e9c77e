/*
 * Adds a button in the right column block after a text box part. The button is enabled and
 * disabled with the part, and its clicks are relayed through ButtonClick.
 */
using System;
using System.Windows.Forms;

namespace BrowserControls.Dialogs
{
  public class TextBoxButtonDialogPart : TextBoxDialogPart
  {
    public TextBoxButtonDialogPart()
      : base()
    {
      m_button = new Button();
      m_button.Anchor = AnchorStyles.Left;
      m_button.Click += OnButtonClick;
    }

    public event EventHandler ButtonClick;

    public override StatusDialogLayoutInfo LayoutInfo
    {
      get
      {
        StatusDialogLayoutInfo info = base.LayoutInfo;
        // The value is set rather than added, so this part needs exactly one right column whatever
        // the base reports.
        info.RightColumns = 1;
        return info;
      }
    }

    public override void FillTableLayout(TableLayoutPanel parent, int row, StatusDialogLayoutInfo layoutInfo)
    {
      // Use base layout for TextBoxDialogPart.
      base.FillTableLayout( parent, row, layoutInfo );
      // With no end column given, the button spans from StartRight to the table's last column.
      AddFillControl( parent, m_button, layoutInfo.StartRight, row );
    }

    protected override void OnEnabledChanged( bool value )
    {
      base.OnEnabledChanged( value );
      m_button.Enabled = value;
    }

    public Button Button { get { return m_button; } }

    public String ButtonText
    {
      get { return m_button.Text; }
      set { m_button.Text = value; }
    }

    protected virtual void OnButtonClick(object sender, EventArgs e)
    {
      // Subscribers get the Button as sender, not this part.
      if( ButtonClick != null )
        ButtonClick( sender, e );
    }

    private Button m_button;
  }
}
