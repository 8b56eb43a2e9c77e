/*
 * Draws a spot outline from a GraphicsPath, filling and stroking that path with the brush and pen
 * the base class creates. The bounds passed in are used as given and are not derived from the
 * path. A null path draws nothing. SetAlpha changes the opacity of the fill and the outline
 * together.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using calnera.browser.drawing;
using calnera.browser.util;

namespace calnera.objecttrackeditor.tools
{
    public class SpotGeometryFigure : Shape
    {
        public static Color DefaultColor = Color.LightGray;
        public static Color DefaultFillColor = Color.FromArgb(50, DefaultColor.ChangeColorBrightness(-0.2f));

        private GraphicsPath m_path;

        public SpotGeometryFigure(GraphicsPath path, Rectangle bounds)
        {
            m_path = path;

            // Bounds come from the caller and must match the path, because the path is never
            // measured here.
            setBounds(bounds);

            ForegroundColor = DefaultColor;
            BackgroundColor = DefaultFillColor;
            Fill = true;
            LineStyle = System.Drawing.Drawing2D.DashStyle.Solid;
            CustomLineStylePattern = new float[] { 2.0f, 2.0f };
            LineWidth = 1;
        }

        /// <summary>
        /// The fill takes the given alpha and the outline is 100 higher, capped at 255; alpha 50
        /// gives 150 and alpha 200 gives 255. Color.FromArgb throws ArgumentException for values
        /// outside 0 to 255.
        /// </summary>
        public void SetAlpha(int alpha)
        {
            BackgroundColor = Color.FromArgb(alpha, BackgroundColor);
            ForegroundColor = Color.FromArgb(Math.Min(255, alpha + 100), ForegroundColor);
        }

        protected override void fillShape(Graphics graphics, Rectangle clipRectangle)
        {
            if (m_path != null)
            {
                using (Brush brush = createBrush())
                {
                    graphics.FillPath(brush, m_path);
                }
            }
        }

        protected override void outlineShape(Graphics graphics, Rectangle clipRectangle)
        {
            if (m_path != null)
            {
                using (Pen pen = createPen())
                {
                    graphics.DrawPath(pen, m_path);
                }
            }
        }
    }
}
