using System;
using System.Windows.Forms;

namespace BrowserControls.Dialogs
{
  /// <summary>
  /// A labelled button in the center columns.
  /// </summary>
  public class ButtonDialogPart : LabelDialogPart
  {
    public ButtonDialogPart()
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
        info.CenterColumns += 1;
        return info;
      }
    }

    public override void FillTableLayout( TableLayoutPanel parent, int row, StatusDialogLayoutInfo layoutInfo )
    {
      base.FillTableLayout( parent, row, layoutInfo );
      AddFillControl( parent, m_button, layoutInfo.StartCenter, row, layoutInfo.StartRight );
    }

    protected override void OnEnabledChanged( bool value )
    {
      base.OnEnabledChanged( value );
      m_button.Enabled = value;
    }

    public Button Button { get { return m_button; } }

    public string ButtonText
    {
      get { return m_button.Text; }
      set { m_button.Text = value; }
    }

    protected virtual void OnButtonClick( object sender, EventArgs e )
    {
      if( ButtonClick != null )
        ButtonClick( sender, e );
    }

    private Button m_button;
  }
}
