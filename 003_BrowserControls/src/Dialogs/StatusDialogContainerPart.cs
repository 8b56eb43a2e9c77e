using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace BrowserControls.Dialogs
{
  /// <summary>
  /// Part built from other parts laid out in consecutive rows; it relays their status changes to
  /// its own listeners.
  /// </summary>
  public abstract class StatusDialogContainerPart : StatusDialogPart
  {
    public StatusDialogContainerPart()
      : base()
    {
    }

    public IList<IStatusDialogPart> InternalParts { get { return m_internalParts; } }

    public event EventHandler ContainedPartsChanged;

    protected void OnContainedPartsChanged()
    {
      if( ContainedPartsChanged != null )
        ContainedPartsChanged( this, EventArgs.Empty );
    }

    protected void AddInternalPart( IStatusDialogPart part )
    {
      m_internalParts.Add( part );
      part.StatusChanged += HandleInternalPartStatusChanged;
    }

    protected void RemoveInternalPart( IStatusDialogPart part )
    {
      // Removing a part that is not in the list does nothing.
      if( m_internalParts.Contains( part ) )
      {
        part.StatusChanged -= HandleInternalPartStatusChanged;
        m_internalParts.Remove( part );
      }
    }

    protected void ClearInternalParts()
    {
      foreach( IStatusDialogPart part in m_internalParts )
      {
        part.StatusChanged -= HandleInternalPartStatusChanged;
      }
      m_internalParts.Clear();
    }

    private void HandleInternalPartStatusChanged(object sender, EventArgs e)
    {
      var senderPart = sender as IStatusDialogPart;
      if( senderPart == null )
        return;

      // Simply relay the status change
      RaiseStatusUpdate( senderPart, senderPart.Status );

      // Find the part with the highest alert status
      IStatusDialogPart worstPart = senderPart;
      // Status types compare by enum value, so a higher value counts as worse; on a tie the sender
      // is kept.
      foreach( var part in m_internalParts.Where( x=> ( x.Status != null ) ) )
      {
        if( part.Status != null && ( worstPart.Status == null || part.Status.Type > worstPart.Status.Type ) )
          worstPart = part;
      }

      // The second raise leaves the container's Status at the worst part's status; no duplicate
      // raise when the sender is already worst.
      if( worstPart != senderPart )
        RaiseStatusUpdate( worstPart, worstPart.Status );
    }

    /// <summary>
    /// This base implementation of LayoutInfo iterates over all internal parts
    /// and accumulates the maximum number of columns for each panel. For the
    /// vertical layout (amount of rows), we simply add all the rows (because it
    /// would otherwise have to take the sum of rows for each column individually,
    /// which is much more effort).
    /// </summary>
    public override StatusDialogLayoutInfo LayoutInfo
    {
      get
      {
        StatusDialogLayoutInfo layout = new StatusDialogLayoutInfo();
        foreach( IStatusDialogPart part in m_internalParts )
        {
          layout.Merge( part.LayoutInfo );
        }
        return layout;
      }
    }

    public override void FillTableLayout( TableLayoutPanel parent, int row, StatusDialogLayoutInfo fullLayoutInfo )
    {
      int rowOffset = 0;

      foreach( IStatusDialogPart part in m_internalParts )
      {
        part.FillTableLayout( parent, row + rowOffset, fullLayoutInfo );
        // Each part advances by its own row count, matching the rows summed by Merge.
        rowOffset += part.LayoutInfo.Rows;
      }
    }

    private List<IStatusDialogPart> m_internalParts = new List<IStatusDialogPart>();
  }
}
