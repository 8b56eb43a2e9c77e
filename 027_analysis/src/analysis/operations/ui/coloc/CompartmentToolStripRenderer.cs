/*
 * Custom ToolStrip renderer that changes how the item named "m_modeButton" is drawn and passes
 * every other item to InputItemToolStripRenderer unchanged. That button's image is drawn one pixel
 * in from each edge. Its background is a flat fill with a border along the top, left and bottom,
 * coloured from the ColorTable's pressed or selected entries while hovered and from MenuBorder and
 * the item's own BackColor otherwise.
 */
using calnera.analysisui.settings;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace analysis.operations.ui.coloc
{
    internal class CompartmentToolStripRenderer : InputItemToolStripRenderer
    {
        protected override void OnRenderItemImage(ToolStripItemImageRenderEventArgs e)
        {
            if(e.Item.Name == "m_modeButton")
            {
                // For a 24x22 item, Inflate(-1, -1) gives the rectangle (1,1) to 22x20.
                var imageRect = new Rectangle(Point.Empty, e.Item.Size);
                imageRect.Inflate(-1, -1);
                base.OnRenderItemImage(new ToolStripItemImageRenderEventArgs(e.Graphics, e.Item, imageRect));
            }
            else
            {
                base.OnRenderItemImage(e);
            }
        }

        protected override void OnRenderButtonBackground(ToolStripItemRenderEventArgs e)
        {
            if(e.Item.Name == "m_modeButton")
            {
                Color borderColor, backgroundColor;
                // Pressed colours are used only while the item is also selected; an unselected
                // item always uses MenuBorder and its BackColor.
                if (e.Item.Selected)
                {
                    if (e.Item.Pressed)
                    {
                        borderColor = this.ColorTable.ButtonPressedBorder;
                        backgroundColor = this.ColorTable.ButtonPressedGradientBegin;
                    }
                    else
                    {
                        borderColor = this.ColorTable.ButtonSelectedBorder;
                        backgroundColor = this.ColorTable.ButtonSelectedGradientBegin;
                    }
                }
                else
                {
                    borderColor = this.ColorTable.MenuBorder;
                    backgroundColor = e.Item.BackColor;
                }
                var rect = new Rectangle(Point.Empty, e.Item.Size);
                using (Brush background = new SolidBrush(backgroundColor))
                {
                    e.Graphics.FillRectangle(background, rect);
                }
                using (var border = new Pen(borderColor))
                {
                    // Line ends are inclusive, so the last pixel column and row are Width-1 and
                    // Height-1. For a 20-pixel-wide item that is column 19.
                    int right = rect.Width - 1;
                    int bottom = rect.Height - 1;
                    // Draw line "up, left, down".
                    e.Graphics.DrawLine(border, 0, 0, right, 0);
                    e.Graphics.DrawLine(border, 0, 0, 0, bottom);
                    e.Graphics.DrawLine(border, 0, bottom, right, bottom); 
                }
            }
            else
            {
                base.OnRenderButtonBackground(e);
            }
        }
    }
}
