/*
 * Professional-style toolstrip renderer that skips the border only for strips whose exact runtime
 * type is BrowserToolStrip, not subclasses.
 */
using System.Windows.Forms;

using BrowserControls;

namespace calnera.eveviewer.palettes
{
    class BorderlessToolStripRenderer : ToolStripProfessionalRenderer
    {
        protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
        {
            if (e.ToolStrip.GetType() != typeof(BrowserToolStrip))
                base.OnRenderToolStripBorder(e);
        }
    }
}
