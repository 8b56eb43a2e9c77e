/*
 * Condensed tool strip with hidden grip, one-pixel padding and a plain renderer, whose DefaultSize
 * is read from a field that starts at 100 by 21.
 */
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace BrowserControls
{
    /// <summary>
    /// Condensed version of a ToolStrip.
    /// </summary>
    [DesignerCategory("Generic")]
    public class SmallToolStrip : BrowserToolStrip
    {
        private Size m_defaultSize;

        public SmallToolStrip()
        {
            m_defaultSize = new Size(100, 21);
            GripStyle = ToolStripGripStyle.Hidden;
            Padding = new Padding(1, 1, 1, 1); // Default is 1, 1, 1, 2
            Renderer = new PlainColorToolStripRenderer();
        }

        /// <summary>
        /// Only changes what DefaultSize returns afterwards; it does not resize the strip itself.
        /// </summary>
        public void SetDefaultSize(Size size)
        {
            m_defaultSize = size;
        }

        #region Protected - Overrides
        protected override Size DefaultSize
        {
            get {
                return m_defaultSize;
            }
        }
        #endregion
    }
}
