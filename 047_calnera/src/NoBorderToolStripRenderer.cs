/*
 * Tool strip renderer that keeps the professional style but paints no border around the strip.
 */
#nullable disable warnings
#nullable enable annotations

using System.Windows.Forms;

internal class NoBorderToolStripRenderer : ToolStripProfessionalRenderer
{
  protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
  {
  }
}
