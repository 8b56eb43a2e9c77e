using System.Drawing;
using System.Windows.Forms;

namespace calnera.analysis.ui.settings
{
    public class SliderSplitButton : ToolStripSplitButton
    {
        /// <summary>
        /// Painted state only; it is independent of the ToolStrip selection and hot-tracking state.
        /// </summary>
        private bool m_checked;

        public SliderSplitButton()
        {
            // Opens the drop-down below and extending left, so a button near the right edge keeps
            // the slider on screen.
            DropDownDirection = ToolStripDropDownDirection.BelowLeft;
        }

        /// <summary>
        /// Gets or sets whether the control is checked or not.
        /// </summary>
        /// <remarks>
        /// There's no built-in support for a ToolStripButton that stays "pressed".
        /// The Checked property is used to indicate the checked state.
        /// </remarks>
        public bool Checked
        {
            get { return m_checked; }
            set
            {
                m_checked = value;
                // Repaint at once so the checked border appears or disappears without waiting for
                // hover.
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // Draw a border if the "button" has been checked.
            // Note that when the button is selected, the renderer will draw a border
            // so we only need this custom one when the button is Checked but not Selected / hot tracked!
            // ReSharper disable once InvertIf
            if (!Selected && Checked && !DropDown.Visible && Owner != null)
            {
                // Falls back to SystemColors.HotTrack when the owner uses a renderer with no
                // professional colour table.
                ToolStripProfessionalRenderer renderer = Owner .Renderer as ToolStripProfessionalRenderer;
                using (Pen pen = new Pen((renderer == null ? SystemColors.HotTrack : renderer.ColorTable.ButtonSelectedBorder)))
                {
                    // Adjust rectangle slightly so the border does not cross the drop-down button.
                    Rectangle bounds = ButtonBounds;
                    // Shrinking the height keeps the bottom edge inside ButtonBounds.
                    bounds.Height -= 1;

                    // DrawRectangle automatically adjusts the size of the rectangle being passed (due to how the Pen works).
                    e.Graphics.DrawRectangle(pen, bounds);
                }
            }
        }

        /// <summary>
        /// Replacing the default drop-down gives the slider the focus and capture handling it needs
        /// for dragging.
        /// </summary>
        protected override ToolStripDropDown CreateDefaultDropDown()
        {
            return new SliderSplitButtonDropDown();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Re-grab focus and mouse capture when the click leaves the drop-down open, so drags
            // keep reaching it.
            if (DropDown.Visible)
            {
                DropDown.Focus();
                DropDown.Capture = true;
            }
        }
    }
}
