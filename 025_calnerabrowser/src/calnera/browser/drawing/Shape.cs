using System.Drawing;
using System.Drawing.Drawing2D;

namespace calnera.browser.drawing
{
    /// <summary>
    /// A figure with an outline drawn in the foreground colour (line width and style) and, when
    /// Fill is set, filled with the background colour.
    /// </summary>
    public abstract class Shape : Figure
    {
        private bool m_fill;
        private int m_lineWidth = 1;
        private DashStyle m_lineStyle = DashStyle.Solid;
        private float[] m_customLineStylePattern;

        public bool Fill
        {
            get { return m_fill; }
            set
            {
                m_fill = value;
                Invalidate();
            }
        }

        public int LineWidth
        {
            get { return m_lineWidth; }
            set
            {
                m_lineWidth = value;
                Invalidate();
            }
        }

        public DashStyle LineStyle
        {
            get { return m_lineStyle; }
            set
            {
                m_lineStyle = value;
                Invalidate();
            }
        }

        /// <summary>Dash and gap lengths of a custom line style; null for the line style.</summary>
        public float[] CustomLineStylePattern
        {
            get { return m_customLineStylePattern; }
            set
            {
                m_customLineStylePattern = value;
                Invalidate();
            }
        }

        public Point Location
        {
            get { return Bounds.Location; }
        }

        /// <summary>Moves the shape by dx, dy.</summary>
        public virtual void translate(int dx, int dy)
        {
            Rectangle bounds = Bounds;
            bounds.Offset(dx, dy);
            setBounds(bounds);
        }

        /// <summary>The area painted: the bounds, widened by the line width.</summary>
        public override Rectangle getPaintBounds()
        {
            Rectangle bounds = Bounds;
            int grow = m_lineWidth / 2 + 1;
            bounds.Inflate(grow, grow);
            return bounds;
        }

        protected Brush createBrush()
        {
            return new SolidBrush(BackgroundColor);
        }

        protected Pen createPen()
        {
            Pen pen = new Pen(ForegroundColor, m_lineWidth);
            if (m_customLineStylePattern != null && m_customLineStylePattern.Length > 0)
                pen.DashPattern = m_customLineStylePattern;
            else
                pen.DashStyle = m_lineStyle;
            return pen;
        }

        protected override void paintFigure(Graphics graphics, Rectangle clipRectangle)
        {
            if (m_fill)
                fillShape(graphics, clipRectangle);
            outlineShape(graphics, clipRectangle);
        }

        protected abstract void fillShape(Graphics graphics, Rectangle clipRectangle);

        protected abstract void outlineShape(Graphics graphics, Rectangle clipRectangle);
    }
}
