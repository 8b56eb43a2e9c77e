/*
 * Paints the operation view's tool strips with their own color table and square corners. Only
 * drop-downs get a border. Images on the object-color menu items and buttons are drawn here rather
 * than by the base renderer. Close buttons get a red background, menu items keep the base
 * background, and all other buttons get a custom fill chosen from their pressed, checked, hovered
 * or back-color state.
 */
using System.Drawing;
using System.Windows.Forms;

namespace calnera.analysisui.controls
{
    /// <summary>
    /// <see cref="ToolStripProfessionalRenderer"/> for the <see cref="OperationViewPart"/>.
    /// </summary>
    internal class OperationViewPartToolStripRenderer : ToolStripProfessionalRenderer
    {
        /// <summary>
        /// Shared renderer, so strips can reuse one object instead of each creating its own.
        /// </summary>
        public static readonly OperationViewPartToolStripRenderer Instance = new OperationViewPartToolStripRenderer();

        public OperationViewPartToolStripRenderer() : base(new OperationViewPartColorTable())
        {
            // Turns off the rounded corners the professional renderer draws by default.
            this.RoundedEdges = false;   
        }

        protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
        {
            // Top-level strips get no border at all; drop-down menus keep the base border.
            if (e.ToolStrip is ToolStripDropDown)
            {
                base.OnRenderToolStripBorder(e);
            }
        }

        protected override void OnRenderItemImage(ToolStripItemImageRenderEventArgs e)
        {
            // For object-color items, the image is drawn by this method and the base image
            // rendering is skipped.
            if (e.Item is ObjectColorToolStripMenuItem || e.Item is ObjectColorToolStripButton)
            {
                var imageRect = e.ImageRectangle;
                var image = e.Image;

                if(imageRect != Rectangle.Empty && image != null)
                {
                    // With no scaling, the image's top-left block of the target's size is copied
                    // pixel for pixel, so an image larger than the target is cropped. Otherwise
                    // the whole image is stretched to fit the target rectangle.
                    if (e.Item.ImageScaling == ToolStripItemImageScaling.None)
                        e.Graphics.DrawImage(image, imageRect, new Rectangle(Point.Empty, imageRect.Size), GraphicsUnit.Pixel);
                    else
                        e.Graphics.DrawImage(image, imageRect);
                    return;
                }
            }
            else
            {
                base.OnRenderItemImage(e);
            }
        }

        protected override void OnRenderButtonBackground(ToolStripItemRenderEventArgs e)
        {
            // Close buttons are tested first, so they get the red palette whatever other type
            // checks they might also match.
            if (e.Item is CloseToolStripButton)
            {
                this.InternalRenderCloseButtonBackground(e, false);
                return;
            }

            if(e.Item is ToolStripMenuItem)
            {
                base.OnRenderButtonBackground(e);
                return;
            }

            // Every other item gets the custom fill and the hover or pressed border.
            this.InternalRenderButtonBackground(e, true);
        }

        /// <summary>
        /// States are tried in priority order: pressed, then checked, then hovered, then a back
        /// color that differs from the owner's. r starts at the origin because the fill covers the
        /// item's own bounds.
        /// </summary>
        private void InternalRenderButtonBackground(ToolStripItemRenderEventArgs e, bool useHotBorder)
        {
            Graphics g = e.Graphics;
            ToolStripButton button = e.Item as ToolStripButton;
            Rectangle r = new Rectangle(Point.Empty, button.Size);
            bool borderChanged = false;
            if (button.Selected)
            {
                Rectangle rectOuter = button.ContentRectangle;
            }
            if (button.Pressed)
            {
                using (SolidBrush b = new SolidBrush(base.ColorTable.ButtonPressedHighlight))
                {
                    g.FillRectangle(b, r);
                }
                borderChanged = useHotBorder;
            }
            else if (button.CheckState == CheckState.Checked)
            {
                // Checked buttons get a fixed blue fill and no border, even while hovered.
                using (SolidBrush b = new SolidBrush(Color.FromArgb(0, 153, 255)))
                {
                    g.FillRectangle(b, r);
                }
                borderChanged = false;
                if (button.Selected)
                {
                    // Hovering a checked button lays a black fill at alpha 64 of 255 over the
                    // blue, so it looks darker.
                    using (SolidBrush b = new SolidBrush(Color.FromArgb(64, 0, 0, 0)))
                    {
                        g.FillRectangle(b, r);
                    }
                }
            }
            else if (button.Selected)
            {
                using (SolidBrush b = new SolidBrush(base.ColorTable.ButtonSelectedHighlight))
                {
                    g.FillRectangle(b, r);
                }
                borderChanged = useHotBorder;
            }
            else if (button.Owner != null
                && button.BackColor != button.Owner.BackColor)
            {
                using (SolidBrush b = new SolidBrush(button.BackColor))
                {
                    g.FillRectangle(b, r);
                }
            }
            if (borderChanged)
            {
                using (Pen pen = new Pen(base.ColorTable.ButtonSelectedBorder))
                {
                    // DrawRectangle also draws the right and bottom edges, so width and height are
                    // reduced by one. For a 24x24 button the outline runs from 0,0 to 23,23.
                    g.DrawRectangle(pen, r.X, r.Y, r.Width - 1, r.Height - 1);
                }
            }
        }

        /// <summary>
        /// Works like the normal button fill, but in crimson when pressed and red when hovered, and
        /// with no checked state. It is only called with useHotBorder false, so the dark red border
        /// is never drawn from here.
        /// </summary>
        private void InternalRenderCloseButtonBackground(ToolStripItemRenderEventArgs e, bool useHotBorder)
        {
            Graphics g = e.Graphics;
            ToolStripItem button = e.Item;
            Rectangle r = new Rectangle(Point.Empty, button.Size);
            bool borderChanged = false;
            if (button.Selected)
            {
                Rectangle rectOuter = button.ContentRectangle;
            }
            if (button.Pressed)
            {
                using (var red = new SolidBrush(Color.Crimson))
                {
                    g.FillRectangle(red, r);
                }
                borderChanged = useHotBorder;
            }
            else if (button.Selected)
            {
                using (SolidBrush b = new SolidBrush(Color.Red))
                {
                    g.FillRectangle(b, r);
                }
                borderChanged = useHotBorder;
            }
            else if (button.Owner != null
                && button.BackColor != button.Owner.BackColor)
            {
                using (SolidBrush b = new SolidBrush(button.BackColor))
                {
                    g.FillRectangle(b, r);
                }
            }
            if (borderChanged)
            {
                using (Pen pen = new Pen(Color.DarkRed))
                {
                    g.DrawRectangle(pen, r.X, r.Y, r.Width - 1, r.Height - 1);
                }
            }
        }
    }
}
