/*
 * Tool strip renderers that draw no border on the strip itself; only drop-down strips get the base
 * border. InputItemToolStripRenderer also uses a color table whose gradient starts at the system
 * control color. It paints drop-down buttons that are neither hovered nor pressed as a flat fill
 * with a thin menu border.
 */
using System.Drawing;
using System.Windows.Forms;

namespace calnera.analysisui.settings
{
  internal class InputItemColorTable : ProfessionalColorTable
  {
    public override Color ToolStripGradientBegin => SystemColors.Control;
  }

  /// <summary>
  /// A subclass of ToolStripProfessionalRenderer that only renders borders for DropDownButtons
  /// </summary>
  public class InputItemToolStripRenderer : ToolStripProfessionalRenderer
  {
    public InputItemToolStripRenderer() : base(new InputItemColorTable()) {
      this.RoundedEdges = false;
    }

    /// <summary>
    /// An idle button is filled with its own back color and outlined with a one-pixel pen; Width-1
    /// and Height-1 keep the outline inside the item bounds. Selected or pressed buttons use the
    /// base rendering.
    /// </summary>
    protected override void OnRenderDropDownButtonBackground(ToolStripItemRenderEventArgs e)
    {
      if (!e.Item.Selected && !e.Item.Pressed)
      {
        Rectangle itemRectangle = new Rectangle(Point.Empty, e.Item.Size);
        using (var brush = new SolidBrush(e.Item.BackColor))
          e.Graphics.FillRectangle(brush, itemRectangle);

        using (var pen = new Pen(this.ColorTable.MenuBorder))
          e.Graphics.DrawRectangle(pen, 0, 0, itemRectangle.Width - 1, itemRectangle.Height - 1);
      }
      else
      {
        base.OnRenderDropDownButtonBackground(e);
      }
    }

    protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e) {
      if (e.ToolStrip.IsDropDown)
        base.OnRenderToolStripBorder(e);
    }
  }

  /// <summary>
  /// A subclass of ToolStripProfessionalRenderer that does not render borders
  /// </summary>
  public class CleanToolStripRenderer : ToolStripProfessionalRenderer
  {
    /// <summary>
    /// Uses the default professional color table, unlike InputItemToolStripRenderer.
    /// </summary>
    public CleanToolStripRenderer() {
      this.RoundedEdges = false;
    }

    protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e) {
      if (e.ToolStrip.IsDropDown)
        base.OnRenderToolStripBorder(e);
    }
  }
}
