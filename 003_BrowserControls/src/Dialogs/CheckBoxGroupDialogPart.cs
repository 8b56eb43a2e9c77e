using System.Collections.Generic;
using System.Windows.Forms;

namespace BrowserControls.Dialogs
{
  /// <summary>
  /// A labelled group of check boxes, one per value name, stacked in the center columns;
  /// Checked gives the indices of the checked values. A change of any check state raises
  /// Validating.
  /// </summary>
  public class CheckBoxGroupDialogPart : LabelDialogPart
  {
    public CheckBoxGroupDialogPart( IEnumerable<string> valueNames )
      : base()
    {
      m_panel = new FlowLayoutPanel();
      m_panel.FlowDirection = FlowDirection.TopDown;
      m_panel.WrapContents = false;
      m_panel.AutoSize = true;
      m_panel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
      m_panel.Anchor = AnchorStyles.Left | AnchorStyles.Right;
      m_panel.Margin = new Padding( 0 );

      foreach( string name in valueNames )
      {
        var checkBox = new CheckBox();
        checkBox.Text = name;
        checkBox.AutoSize = true;
        checkBox.CheckedChanged += RaiseValidating;
        m_checkBoxes.Add( checkBox );
        m_panel.Controls.Add( checkBox );
      }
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
      m_label.Anchor = AnchorStyles.Left | AnchorStyles.Top;
      AddFillControl( parent, m_panel, layoutInfo.StartCenter, row, layoutInfo.StartRight );
    }

    protected override void OnEnabledChanged( bool value )
    {
      base.OnEnabledChanged( value );
      m_panel.Enabled = value;
    }

    public int[] Checked
    {
      get
      {
        var result = new List<int>();
        for( int i = 0; i < m_checkBoxes.Count; i++ )
        {
          if( m_checkBoxes[i].Checked )
            result.Add( i );
        }
        return result.ToArray();
      }
    }

    public IList<CheckBox> CheckBoxes { get { return m_checkBoxes; } }

    private readonly FlowLayoutPanel m_panel;
    private readonly List<CheckBox> m_checkBoxes = new List<CheckBox>();
  }
}
