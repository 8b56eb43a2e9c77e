using System.Drawing;
using System.Windows.Forms;

namespace BrowserControls
{
    /// <summary>
    /// Same as ToolStrip but does not keep the color shades set by the OS.
    /// </summary>
    public class PlainColorToolStrip : BrowserToolStrip
    {
        /// <summary>
        /// The system control color replaces the gradient shading the OS would set.
        /// </summary>
        public PlainColorToolStrip()
        {
            BackColor = SystemColors.Control;
            GripStyle = ToolStripGripStyle.Hidden;
            // Removing the vertical padding makes the strip flatter than a stock ToolStrip.
            Padding = new Padding(1, 0, 1, 0); // Default is 1, 1, 1, 2
            Renderer = new PlainColorToolStripRenderer();
        }
    }
}
