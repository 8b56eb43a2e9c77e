/*
 * Paints a centred, word-wrapped white message across the view, inset by a padding, with "No data
 * available" as the default text; Activate sets the message and turns the extension on.
 */
using System;
using System.Windows.Forms;

namespace calnera.curvecontrol
{
    public class NoDataModel : ModelExtensionBase
    {
        public NoDataModel() 
        {
            Text = "No data available";
            Padding = new Padding(10);
        }

        public void Activate(String text)
        {
            Text = text;
            Active = true;
        }

        public String Text { get; set; }
        public Padding Padding { get; set; }

        public override void PaintExtension(PaintEventArgs e)
        {
            Viewport view = base.Base.Viewport;
            // The text box is the view inset by Padding: a 369 by 150 view with padding 10 gives a
            // 349 by 130 box at (10,10).
            System.Drawing.Rectangle area = new System.Drawing.Rectangle(
                Padding.Left,
                Padding.Top,
                (int)view.ViewSize.Width - Padding.Horizontal,
                (int)view.ViewSize.Height - Padding.Vertical);
            TextFormatFlags format =
                TextFormatFlags.WordBreak |
                TextFormatFlags.VerticalCenter |
                TextFormatFlags.HorizontalCenter;
            TextRenderer.DrawText(e.Graphics, Text,
                System.Drawing.SystemFonts.DefaultFont, area, System.Drawing.Color.White, format);
        }
           
    }
}
