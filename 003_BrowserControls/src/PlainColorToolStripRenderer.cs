using System.Drawing;
using System.Windows.Forms;

namespace BrowserControls
{
    /// <summary>
    /// Tool strip renderer that paints the strip in its plain BackColor, without the OS gradient
    /// and without the border line.
    /// </summary>
    public class PlainColorToolStripRenderer : ToolStripProfessionalRenderer
    {
        public PlainColorToolStripRenderer()
        {
            RoundedEdges = false;
        }

        protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
        {
            if (e.ToolStrip is ToolStripDropDown)
            {
                base.OnRenderToolStripBackground(e);
                return;
            }
            using (var brush = new SolidBrush(e.BackColor))
                e.Graphics.FillRectangle(brush, e.AffectedBounds);
        }

        protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
        {
            if (e.ToolStrip is ToolStripDropDown)
                base.OnRenderToolStripBorder(e);
        }
    }
}
