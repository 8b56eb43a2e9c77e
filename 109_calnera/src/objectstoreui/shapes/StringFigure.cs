/*
 * Draws a text string as a shape whose bounds are estimated from its length. Setting Text resizes
 * the bounds, and both paint passes draw the text in red 12-point generic monospace at the shape
 * origin.
 */
using System.Drawing;
using calnera.browser.drawing;

namespace calnera.objectstoreui.shapes
{
    class StringFigure : Shape
    {
        private string text;

        /// <summary>
        /// Width is 8 per character and height 12, so "abc" gives a 24 by 12 rectangle at the
        /// origin; the value must not be null because its Length is read.
        /// </summary>
        public string Text
        {
            get { return text; }
            set {
                text = value;
                var width = text.Length * 8;
                Bounds = new Rectangle(0, 0, width, 12); 
            }
        }

        /// <summary>
        /// Hides the base property so assignments go through setBounds.
        /// </summary>
        new public Rectangle Bounds
        {
            get { return base.Bounds; }
            set { setBounds(value); }
        }

        protected override void fillShape(System.Drawing.Graphics graphics, System.Drawing.Rectangle clipRectangle)
        {
            using (var pen = createPen())
            {
                var font = new Font(FontFamily.GenericMonospace, 12);
                var brush = new SolidBrush(Color.Red);
                graphics.DrawString(Text, font, brush, new PointF(0,0));
            }
        }

        protected override void outlineShape(System.Drawing.Graphics graphics, System.Drawing.Rectangle clipRectangle)
        {
            using (var pen = createPen())
            {
                var font = new Font(FontFamily.GenericMonospace, 12);
                var brush = new SolidBrush(Color.Red);
                graphics.DrawString(Text, font, brush, new PointF(0, 0));
            }
        }
    }
}
