using System.Windows.Forms;
using System.Windows.Forms.Layout;

namespace BrowserControls
{
  /// <summary>
  /// A control container that allows panels (or other controls) to be arranged
  /// horizontally, always filling the available height.
  /// </summary>
  /// <remarks>
  /// This panel is different from the normal panel, which displays its children at their
  /// natural size - this panel stretches its panel children to fill the available vertical
  /// height.
  /// 
  /// This control is useful for building a spreadsheet-like display where the panels are
  /// free to display what they like, and this container will ensure that they are of a
  /// consistent height.
  /// </remarks>
  public class HorizontalScrollContainer : Panel
  {
    /// <summary>
    /// Constructor.
    /// </summary>
    public HorizontalScrollContainer()
    {
    }
    
    /// <summary>
    /// Gets the specific layout engine the horizontal flow panel uses to position panels.
    /// </summary>
    /// <value>
    /// The specific layout engine <see cref="HorizontalScrollContainerLayoutEngine"/> used
    /// by the horizontal flow panel.
    /// </value>
    public override LayoutEngine LayoutEngine
    {
      // One shared engine serves every container, since it keeps no per-container state. It places
      // children left to right at the full client height and keeps their widths.
      get { return HorizontalScrollContainerLayoutEngine.Instance; }
    }

  }
}
