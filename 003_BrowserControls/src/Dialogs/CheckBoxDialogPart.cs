using System.Windows.Forms;

namespace BrowserControls.Dialogs
{
  /// <summary>
  /// A check box row. By default the check box spans the label and center columns with its own
  /// Text; with SeparateLabel the Name label stands in the left column and the check box in the
  /// center columns. A change of the check state raises Validating.
  /// </summary>
  public class CheckBoxDialogPart : LabelDialogPart
  {
    public CheckBoxDialogPart()
      : base()
    {
      m_checkBox = new CheckBox();
      m_checkBox.Anchor = AnchorStyles.Left;
      m_checkBox.AutoSize = true;
      m_checkBox.CheckedChanged += RaiseValidating;
    }

    public bool SeparateLabel { get; set; }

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
      if( SeparateLabel )
      {
        base.FillTableLayout( parent, row, layoutInfo );
        AddFillControl( parent, m_checkBox, layoutInfo.StartCenter, row, layoutInfo.StartRight );
      }
      else
      {
        AddStatusLabel( parent, row );
        AddFillControl( parent, m_checkBox, layoutInfo.StartLeft, row, layoutInfo.StartRight );
      }
    }

    protected override void OnEnabledChanged( bool value )
    {
      base.OnEnabledChanged( value );
      m_checkBox.Enabled = value;
    }

    public string Text
    {
      get { return m_checkBox.Text; }
      set { m_checkBox.Text = value; }
    }

    public bool Checked
    {
      get { return m_checkBox.Checked; }
      set { m_checkBox.Checked = value; }
    }

    public CheckBox CheckBox { get { return m_checkBox; } }

    private CheckBox m_checkBox;
  }
}
