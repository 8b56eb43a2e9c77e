/*
 * A table panel that stacks status parts row by row and reduces their statuses to one worst
 * status. Parts are registered with AddPart or AddSeparator. CreatePartControls then merges their
 * layout infos into one column plan and has each part place its controls in its own rows. Each
 * StatusChanged from a part refreshes that part's indicator icon and tooltip, then recomputes
 * WorstStatus over the enabled parts, which raises WorstStatusChanged for the owning dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using BrowserControls.Properties;

namespace BrowserControls.Dialogs
{
  public class StatusDialogPanel : TableLayoutPanel
  {
    public StatusDialogPanel()
      : base()
    {
      // Zero delays show indicator tooltips at once, and AutoPopDelay keeps them up for 10000 ms.
      m_tooltips.AutomaticDelay = 0;
      m_tooltips.AutoPopDelay = 10000;
      m_tooltips.InitialDelay = 0;
      m_tooltips.ReshowDelay = 0;
    }

    public Status WorstStatus
    {
      get { return m_worstStatus; }
      protected set
      {
        m_worstStatus = value;
        OnWorstStatusChanged( EventArgs.Empty );
      }
    }

    public event EventHandler WorstStatusChanged;

    public string Header { get; set; }

    public string DefaultMessage { get; set; }

    public void AddPart( IStatusDialogPart part )
    {
      m_parts.Add( part );
      part.StatusChanged += HandlePartStatusChanged;
    }

    public void AddSeparator( string name )
    {
      // Separators are not subscribed to, so their status changes never trigger a recalculation.
      m_parts.Add( new SeparatorDialogPart() { Name = name } );
    }

    public void RemovePart( IStatusDialogPart part )
    {
      if( m_parts.Contains( part ) )
      {
        part.StatusChanged -= HandlePartStatusChanged;
        m_parts.Remove( part );
      }
    }

    protected virtual void OnWorstStatusChanged( EventArgs e )
    {
      if( WorstStatusChanged != null )
        WorstStatusChanged( this, e );
    }

    /// <summary>
    /// Rebuilds the whole table from scratch, so it can be called again after parts are added or
    /// removed; tooltips, controls and styles are cleared first.
    /// </summary>
    public void CreatePartControls()
    {
      // Remove tooltips from existing controls.
      m_tooltips.RemoveAll();

      this.SuspendLayout();
      Controls.Clear();
      ColumnStyles.Clear();
      RowStyles.Clear();

      // Combine layout info of all parts.
      StatusDialogLayoutInfo layout = new StatusDialogLayoutInfo();
      foreach( IStatusDialogPart part in m_parts )
      {
        layout.Merge( part.LayoutInfo );
      }

      // The table gets TotalColumns + 1 columns, matching the style list built below. A fill
      // control with no end column spans into that last column.
      ColumnCount = layout.TotalColumns + 1;
      RowCount = layout.Rows + 1;

      /* Add column layout. */
      var cols = ColumnStyles;

      // ... for the seperator markers.
      cols.Add( new ColumnStyle( SizeType.Absolute, 16f ) );

      // ... for the parts.
      for( int column = 0; column < layout.TotalColumns; column++ )
      {
        // This style lands at table index column + 1, so the stretching column is table column
        // StartCenter + CenterFillColumn. For example, LeftColumns 1 and CenterFillColumn 1
        // stretch table column 3, which is the range slider's column. All other columns size
        // automatically.
        if( column == ( layout.LeftColumns + layout.CenterFillColumn ) )
          cols.Add( new ColumnStyle( SizeType.Percent, 100f ) );
        else
          cols.Add( new ColumnStyle() );
      }

      /* Add row layout. */
      var rows = RowStyles;

      // ... for the parts.
      for( int row = 0; row < layout.Rows; row++ )
        rows.Add( new RowStyle() );

      // ... for the fill rows.
      rows.Add( new RowStyle( SizeType.Percent, 100f ) );

      // Fill each row with the part's controls, incrementing the row as appropriate.
      int currentRow = 0;
      foreach( IStatusDialogPart part in m_parts )
      {
        // Each part gets a block of consecutive rows starting where the previous part's rows end,
        // and the extra last row takes the leftover height.
        part.FillTableLayout( this, currentRow, layout );
        currentRow += part.LayoutInfo.Rows;
      }

      this.ResumeLayout( true );
    }

    private void HandlePartStatusChanged(object sender, EventArgs e)
    {
      // The sender is the part whose status changed. Container parts pass an inner part here, so
      // that inner part's indicator is the one updated.
      UpdateStatusIndicator( sender as IStatusDialogPart );

      // Calculate the worst status over all enabled parts.
      var statusList = new StatusList();
      // Disabled parts and parts without a status are left out of the calculation.
      foreach( var part in m_parts.Where( x => x.Enabled && ( x.Status != null ) ) )
      {
        statusList.Add( part.Status );
      }

      // Assigning always raises WorstStatusChanged, even when the value is unchanged.
      WorstStatus = statusList.Worst;
    }

    private void UpdateStatusIndicator( IStatusDialogPart part )
    {
      // Do nothing if the status type or indicator label are not set.
      if( part == null || part.StatusIndicator == null )
        return;

      var status = part.Status;
      var statusLabel = part.StatusIndicator;

      // A disabled part shows no icon or tooltip, even if it still holds a status.
      if( status == null || !part.Enabled )
      {
        statusLabel.Image = null;
        m_tooltips.SetToolTip( statusLabel, null );
        return;
      }

      switch( status.Type )
      {
        case StatusType.None:
          statusLabel.Image = null;
          m_tooltips.SetToolTip( statusLabel, null );
          break;
        case StatusType.Info:
          statusLabel.Image = InfoPanelResources.info;
          m_tooltips.SetToolTip( statusLabel, status.Message );
          break;
        case StatusType.Warning:
          statusLabel.Image = InfoPanelResources.warning_yellow;
          m_tooltips.SetToolTip( statusLabel, status.Message );
          break;
        case StatusType.Error:
          statusLabel.Image = InfoPanelResources.error_red;
          m_tooltips.SetToolTip( statusLabel, status.Message );
          break;
        // Any other type leaves the previous icon and tooltip in place.
        default:
          break;
      }
    }

    private Status m_worstStatus;
    private List<IStatusDialogPart> m_parts = new List<IStatusDialogPart>();
    private ToolTip m_tooltips = new ToolTip();
  }
}
