using System.Windows.Forms;

namespace BrowserControls.Dialogs
{
  /// <summary>
  /// Hosts any control as one dialog row. Without ShowLabel the control fills the whole row;
  /// with ShowLabel the Name label stands in the left column and the control in the center
  /// columns.
  /// </summary>
  public class ControlDialogPart : LabelDialogPart
  {
    public ControlDialogPart( Control control )
      : base()
    {
      m_control = control;
    }

    public bool ShowLabel { get; set; }

    public override StatusDialogLayoutInfo LayoutInfo
    {
      get
      {
        StatusDialogLayoutInfo info = base.LayoutInfo;
        if( !ShowLabel )
          info.LeftColumns = 0;
        info.CenterColumns += 1;
        return info;
      }
    }

    public override void FillTableLayout( TableLayoutPanel parent, int row, StatusDialogLayoutInfo layoutInfo )
    {
      if( ShowLabel )
      {
        base.FillTableLayout( parent, row, layoutInfo );
        AddFillControl( parent, m_control, layoutInfo.StartCenter, row );
      }
      else
      {
        AddStatusLabel( parent, row );
        AddFillControl( parent, m_control, layoutInfo.StartLeft, row );
      }
    }

    protected override void OnEnabledChanged( bool value )
    {
      base.OnEnabledChanged( value );
      m_control.Enabled = value;
    }

    public Control Control { get { return m_control; } }

    private readonly Control m_control;
  }
}
