/*
 * Draws a circle described by a center and a radius on top of the inherited ellipse drawing.
 * Changing either property recomputes the square that encloses the circle and passes it to
 * setBounds. The outline is white and the fill is a translucent color derived from that white.
 */
using System.Drawing;
using calnera.browser.drawing;
using calnera.browser.util;

namespace calnera.objecttrackeditor.tools
{
    class CircleFigure : Ellipse
    {
        private int m_radius;
        private Point m_center = Point.Empty;

        public static Color DefaultColor = Color.White;
        /// <summary>
        /// Static fields initialize in textual order, so DefaultColor is already set when this fill
        /// color is built from it with alpha 90.
        /// </summary>
        public static Color DefaultFillColor = Color.FromArgb(90, DefaultColor.ChangeColorBrightness(-0.2f));


        public CircleFigure()
        {
            ForegroundColor = DefaultColor;
            BackgroundColor = DefaultFillColor;
            Fill = true;
            LineStyle = System.Drawing.Drawing2D.DashStyle.Solid;
        }

        public int Radius
        {
            get { return m_radius; }
            set 
            {
                // Bounds are recomputed only when the value actually changes, so assigning the
                // same radius again does not call setBounds.
                if (m_radius != value)
                {
                    m_radius = value;
                    setBounds(GetBoundsCore());
                }
            }
        }

        public Point Center
        {
            get { return m_center; }
            set 
            {
                if (m_center != value)
                {
                    m_center = value;
                    setBounds(GetBoundsCore());
                }
            }
        }

        private Rectangle GetBoundsCore()
        {
            // The enclosing square runs from the center minus the radius to twice the radius wide;
            // for example, center (100,50) with radius 10 gives Rectangle(90,40,20,20).
            return new Rectangle(m_center.X - m_radius, m_center.Y - m_radius, 2 * m_radius, 2 * m_radius);
        }
    }
}
