/*
 * Draws the marker the flow layout shows between items: a black bar 6 pixels high with an inward
 * bracket at each end, painted entirely by the control itself with no margin.
 */
using System.Drawing;
using System.Windows.Forms;

namespace BrowserControls.VerticalFlowLayout
{
    public class VerticalFlowPanelInsertMark : Control
    {
        public VerticalFlowPanelInsertMark()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
            Size = new Size(200, 6);
            Text = "InsertMark";
            Margin = new Padding(0);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // The bar is inset 1 pixel at the sides and 2 pixels at the top and bottom, leaving
            // room for the taller bracket lines.
            e.Graphics.FillRectangle(Brushes.Black, new Rectangle(1, 2, (int)Width - 2, (int)Height - 4));

            e.Graphics.DrawLine(Pens.Black, 1, 0, 1, (int)Height);
            e.Graphics.DrawLine(Pens.Black, 2, 1, 2, (int)Height - 2);

            e.Graphics.DrawLine(Pens.Black, (int)Width - 2, 0, (int)Width - 2, (int)Height);
            e.Graphics.DrawLine(Pens.Black, (int)Width - 3, 1, (int)Width - 3, (int)Height - 2);
        }
    }
}
