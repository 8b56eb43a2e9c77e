using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Layout;

namespace BrowserControls
{
  /// <summary>
  /// A container that allows child controls to appear
  /// vertically one after the next.
  /// </summary>
  /// <remarks>
  /// This control won't manage the window overflow correctly.
  /// </remarks>
  public class VerticalFlowPanel : Panel
  {
    public VerticalFlowPanel()
    {
      // Repaint the whole panel on resize and draw off-screen, to reduce flicker.
      ResizeRedraw = true;
      DoubleBuffered = true;
      this.AutoScroll = true;

      // Setup the dummy control that'll be first in the window.
      // We use this to force layout the 'real' controls correctly
      // in the VerticalFlowPanel.
      m_dummyControl = new Control();
      m_dummyControl.Margin = new Padding( 0 );
      m_dummyControl.Visible = true;
      // The dummy control and the insert mark are added before any item, so Controls holds two
      // non-item controls and Count - 2 is the number of items.
      this.Controls.Add( m_dummyControl );

      // The 'insert mark' control is a shaded area of the panel where
      // we're suggesting that an added or dragged child should be placed.
      m_insertMarkIndex = -1;
      m_insertMark = new VerticalFlowLayout.VerticalFlowPanelInsertMark();
      m_insertMark.Visible = false;
      this.Controls.Add( m_insertMark );
      m_itemsCollection = new VerticalFlowLayout.FlowPanelItemsCollection( this );
    }
    public override LayoutEngine LayoutEngine
    {
      get
      {
        return VerticalFlowLayout.VerticalFlowPanelLayoutEngine.Instance;
      }
    }
    /// <summary>
    /// Gets or sets whether the container automatically shows scroll bars if it determines
    /// that its children will not all fit.
    /// </summary>
    /// <remarks>
    /// This value is explicitly set to true.
    /// </remarks>
    [
    Browsable( false ),
    DefaultValue(true)
    ]
    public override bool AutoScroll
    {
      get
      {
        return base.AutoScroll;
      }

      set
      {
        base.AutoScroll = value;
      }
    }

    [Browsable(false)]
    public VerticalFlowLayout.FlowPanelItemsCollection Items
    {
      get { return m_itemsCollection; }
    }

    /// <summary>
    /// Gets or sets the insertion point for adding items to the flow panel.
    /// </summary>
    [Browsable( false )]
    public int InsertMarkIndex
    {
      get { return m_insertMarkIndex; }
      set
      {
        int index = value;

        // Clamp to the range -1 .. Count - 2. With 5 items (Controls.Count 7), a request for 9
        // becomes 5, and anything below -1 becomes -1.
        if ( index > this.Controls.Count - 2 )
        {
          index = this.Controls.Count - 2;
        }

        if ( index < -1 )
        {
          index = -1;
        }

        // If nothing has changed, don't do anything.
        if (index == m_insertMarkIndex)
        {
          return;
        }

        // If the new index is reset (-1), hide the 'insert mark' window.
        if ( index == -1 )
        { 
          m_insertMarkIndex = -1;
          m_insertMark.Visible = false;
        }
        else
        if ( m_insertMarkIndex == -1 )
        {
          // Else if the old index was -1, show the mark, and re-layout
          // to put it in the right position.
          m_insertMarkIndex = index;
          // Changing Visible makes the panel lay out again, which places the mark.
          m_insertMark.Visible = true;
        }
        else
        {
          // Else (both old and new are >= 0), re-layout the panel.
          m_insertMarkIndex = index;
          this.PerformLayout( );
        }
      }
    }

    protected override void OnControlAdded( ControlEventArgs e )
    {
      // The margin is zeroed before the base raises ControlAdded, so the layout never sees gaps
      // between children.
      e.Control.Margin = new Padding( 0 );
      base.OnControlAdded( e );
    }
    protected override void OnControlRemoved( ControlEventArgs e )
    {
      base.OnControlRemoved( e );
      // Pull the mark index back within the number of items that remain.
      m_insertMarkIndex = Math.Min( this.Controls.Count - 2, m_insertMarkIndex );
    }


    //This ensures that the panel does not scroll to an active control when that control is
    //invalidated. In other words, as far as VerticalFlowPanel is concerned, the scroll
    //location never changes on its own - it is always set programmatically.
    [SuppressMessage( "Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "activeControl" )]
    protected override Point ScrollToControl( Control activeControl )
    {
      // Returning the current position means that focusing a child never scrolls the panel.
      return this.AutoScrollPosition;
    }

    private VerticalFlowLayout.FlowPanelItemsCollection m_itemsCollection;
    private Control m_dummyControl;
    private Control m_insertMark;
    private int m_insertMarkIndex;
  }
}
