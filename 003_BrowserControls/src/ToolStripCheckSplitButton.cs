using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BrowserControls
{
    /// <summary>
    /// Represents a Windows toolbar button that can display both text and images.
    /// </summary>
    [DesignerCategory("Generic")]
    public class ToolStripCheckSplitButton : ToolStripSplitButton
    {
        /// <summary>
        /// Drawn only as an outline in OnPaint; it does not change the base button state.
        /// </summary>
        private bool m_checked;

        public bool Checked
        {
            get {
                return m_checked;
            }

            set {
                // Repaints only on a real change.
                if (m_checked != value) {
                    m_checked = value;
                    Invalidate();
                }
            }
        }

        #region Protected

        protected override void OnPaint(PaintEventArgs e)
        {
            // Paint with arrow, etc.
            base.OnPaint(e);

            // The outline is drawn after the base paint so that it sits on top of the hot or
            // pressed look.
            if (Enabled && Checked) {
                // Paint the highlight if we're checked and our drop down is not visible.
                if (!DropDown.Visible) {
                    ToolStripRenderer renderer = GetRenderer();

                    if (renderer != null) {
                        //There is no easy way to know whether we are suppose to paint pressed or hot,
                        //so instead we simply paint our selected rectangle after the other paint
                        //for button takes place
                        Rectangle rc = new Rectangle(Point.Empty, ButtonBounds.Size);
                        using (Pen pen = new Pen(GetCheckedColor(renderer))) {
                            // Height minus 1 keeps the bottom edge inside the bounds, since
                            // DrawRectangle draws one pixel wider and taller than the given size.
                            e.Graphics.DrawRectangle(pen, rc.X, rc.Y, rc.Width, rc.Height - 1);
                        }
                    }
                }
            }
        }
        #endregion

        #region Private

        /// <summary>
        /// Looks first at the owning strip and then at the parent; returns null when neither
        /// exists, and painting then skips the outline.
        /// </summary>
        private ToolStripRenderer GetRenderer()
        {
            // Check the owner item styles
            ToolStripRenderer renderer = Owner?.Renderer;

            // If we have no owner check the parent
            if (renderer == null) {
                ToolStrip parent = Parent;

                // if no parent then we can't do anything
                if (parent == null) {
                    return null;
                }

                renderer = parent.Renderer;
            }

            return renderer;
        }

        // Returns back color for our checked state.
        private Color GetCheckedColor(ToolStripRenderer renderer)
        {
            ToolStripProfessionalRenderer professionalRenderer = renderer as ToolStripProfessionalRenderer;
            if (professionalRenderer != null) {
                // With a professional renderer the outline uses its selected-border color,
                // matching hover borders.
                return professionalRenderer.ColorTable.ButtonSelectedBorder;
            } else {
                return SystemColors.Highlight;
            }
        }
        #endregion // Private
    }
}
