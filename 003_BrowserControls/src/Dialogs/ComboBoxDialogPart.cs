using System.Windows.Forms;

namespace BrowserControls.Dialogs
{
  /// <summary>
  /// A labelled combo box; a change of the selection raises Validating.
  /// </summary>
  public class ComboBoxDialogPart : LabelDialogPart
  {
    public ComboBoxDialogPart()
      : base()
    {
      m_comboBox = new ComboBox();
      m_comboBox.Anchor = AnchorStyles.Left | AnchorStyles.Right;
      m_comboBox.SelectedIndexChanged += RaiseValidating;
      m_comboBox.TextChanged += RaiseValidating;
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

    public override void FillTableLayout( TableLayoutPanel parent, int row, StatusDialogLayoutInfo layoutInfo )
    {
      base.FillTableLayout( parent, row, layoutInfo );
      AddFillControl( parent, m_comboBox, layoutInfo.StartCenter, row, layoutInfo.StartRight );
    }

    protected override void OnEnabledChanged( bool value )
    {
      base.OnEnabledChanged( value );
      m_comboBox.Enabled = value;
    }

    public string Text
    {
      get { return m_comboBox.Text; }
      set { m_comboBox.Text = value; }
    }

    public ComboBox ComboBox { get { return m_comboBox; } }

    private ComboBox m_comboBox;
  }
}
