/*
 * Base for dialog parts. It holds a part's current status, its lazily created status-indicator
 * label and its enabled flag, and gives subclasses helpers to place controls in the shared table.
 * Subclasses report results with UpdateStatus, which raises StatusChanged for the panel. When
 * their input changes they call RaiseValidating so Validating handlers can compute a new status.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace BrowserControls.Dialogs
{
  public abstract class StatusDialogPart : IStatusDialogPart
  {
    protected StatusDialogPart()
      : base()
    {
    }

    public abstract StatusDialogLayoutInfo LayoutInfo { get; }

    public abstract void FillTableLayout(
        TableLayoutPanel parent,
        int row,
        StatusDialogLayoutInfo fullLayoutInfo );

    public Status Status { get { return m_status; } }

    public event EventHandler StatusChanged;

    public Label StatusIndicator { get { return m_statusLabel; } }

    public event CancelEventHandler Validating;

    public bool Enabled
    {
      get { return m_enabled; }
      set
      {
        if( m_enabled != value )
        {
          m_enabled = value;
          OnEnabledChanged( m_enabled );
        }
      }
    }

    /// <summary>
    /// Enabling asks handlers to revalidate. Disabling clears the status, which raises
    /// StatusChanged so the panel drops this part from its worst status.
    /// </summary>
    protected virtual void OnEnabledChanged( bool value )
    {
      if( value )
        RaiseValidating(null, null);
      else UpdateStatus( null );
    }

    /// <summary>
    /// The sender and args are ignored, and the signature lets this method be hooked straight to
    /// events such as TextBox.TextChanged. Validating handlers receive this part and a fresh,
    /// non-cancelled CancelEventArgs.
    /// </summary>
    protected void RaiseValidating(object sender, EventArgs e)
    {
      var args = new CancelEventArgs( false );
      OnValidating( args );
    }

    protected virtual void OnValidating( CancelEventArgs e )
    {
      if( Validating != null )
        Validating( this, e );
    }

    public virtual void UpdateStatus( Status status )
    {
      RaiseStatusUpdate( this, status );
    }

    internal void RaiseStatusUpdate( object sender, Status status )
    {
      // The status is always stored on this part, but the event carries the given sender;
      // container parts use this to report an inner part's status.
      m_status = status;
      if( StatusChanged != null )
        StatusChanged( sender, EventArgs.Empty );
    }

    protected int AddControl( TableLayoutPanel parent, Control control, int column, int row )
    {
      parent.Controls.Add( control, column, row );
      return column + 1;
    }

    /// <summary>
    /// The control spans from column up to but not including fillColumn, and fillColumn is returned
    /// as the next free column. For example, column 2 and fillColumn 5 span 3 columns. The default
    /// of -1 spans to the table's last column.
    /// </summary>
    protected int AddFillControl( TableLayoutPanel parent, Control control, int column, int row, int fillColumn = -1 )
    {
      if( fillColumn == -1 )
        fillColumn = parent.ColumnCount;

      parent.Controls.Add( control, column, row );
      parent.SetColumnSpan( control, fillColumn - column );
      return fillColumn;
    }

    protected void AddStatusLabel( TableLayoutPanel parent, int row )
    {
      // The label is created once and reused on every rebuild, so the StatusIndicator reference
      // stays the same across CreatePartControls calls.
      if( m_statusLabel == null )
      {
        m_statusLabel = new Label();
        m_statusLabel.Anchor = AnchorStyles.Left;
        m_statusLabel.Padding = new Padding( 0 );
        m_statusLabel.Margin = new Padding( 0 );
        m_statusLabel.Size = new System.Drawing.Size( 16, 16 );
      }

      parent.Controls.Add( m_statusLabel, 0, row );
    }

    private Status m_status;
    private Label m_statusLabel;
    private bool m_enabled = true;
  }
}
