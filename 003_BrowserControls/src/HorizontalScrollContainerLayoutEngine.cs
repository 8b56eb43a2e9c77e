using System;
using System.Windows.Forms;
using System.Drawing;
using System.Windows.Forms.Layout;

namespace BrowserControls
{
  /// <summary>
  /// A layout engine that works with <see cref="HorizontalScrollContainer"/> to provide
  /// a horizontal arrangement of child controls.
  /// </summary>
  /// <remarks>
  /// This class is instantiated and consumed by <see cref="HorizontalScrollContainer"/>,
  /// which uses it to provide horizontal child control layout, stretching to use the
  /// vertical space available.
  /// </remarks>
  internal class HorizontalScrollContainerLayoutEngine : LayoutEngine
  {
    /// <summary>
    /// Constructor
    /// </summary>
    private HorizontalScrollContainerLayoutEngine()
    { }

    /// <summary>
    /// Re-layout the child controls when the preferred size is requested.
    /// </summary>
    /// <param name="container">
    /// The <see cref="HorizontalScrollContainer"/> that is coordinating the layout
    /// of its child controls.
    /// </param>
    /// <param name="layoutEventArgs"></param>
    /// <returns></returns>
    public override bool Layout(Object container, 
                                LayoutEventArgs layoutEventArgs)
    {
      // Cast to a horizontal flow panel
      HorizontalScrollContainer parent = container as HorizontalScrollContainer;

      // Start by getting the child area.
      Size containerSize = parent.ClientSize;

      // If there's a horizontal scroll bar below us,
      // add its height back to the available height.
      if ( parent.HorizontalScroll.Visible )
      {
        // ClientSize already excludes a visible horizontal scroll bar. Add its height back so the
        // check below starts from the full height.
        containerSize.Height += SystemInformation.HorizontalScrollBarHeight;
      }

      // First, see how wide we'll be if the horizontal panel is there.
      Point position = Point.Empty;
      foreach (Control child in parent.Controls)
      {
        if (child.Visible)
        {
          // The sum of the visible children's widths is how wide the row will be.
          position.X += child.Width;
        }
      }

      // If that is more than the width, we will have a horizontal scroll bar
      // below us, which we'll have to take away from our height.
      if (position.X > containerSize.Width)
      {
        // The bar's height is reserved only when the row overflows. For example, a 300x200 area
        // with children 120 and 200 wide totals 320; with a 17-pixel bar, each child gets a height
        // of 183.
        containerSize.Height -= SystemInformation.HorizontalScrollBarHeight;
      }

      // Next, arrange the children, adjusting them to fit our maximum height.
      position = new Point(parent.AutoScrollPosition.X, 0);
      foreach (Control child in parent.Controls)
      {
        if (child.Visible)
        {
          // Figure out our position and size.
          Size childSize = child.Size;
          childSize.Height = containerSize.Height;

          // Update the child bounds.
          child.Bounds = new Rectangle(position, childSize);
          // Margins are zeroed so that the children sit flush against one another.
          child.Margin = new Padding(0);

          position.X += childSize.Width;
        }
      }

      // Tell the system that nothing further needs to be done
      // based on this.
      return false;
    }

    /// <summary>
    /// Gets the singleton instance for the <see cref="HorizontalScrollContainerLayoutEngine"/> class.
    /// </summary>
    /// <value>The instance of <see cref="HorizontalScrollContainerLayoutEngine"/>.</value>
    public readonly static LayoutEngine Instance = new HorizontalScrollContainerLayoutEngine();
  }
}
