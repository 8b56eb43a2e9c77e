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
        private bool m_outline = true;
        private float m_lineWidth = 1;
        private DashStyle m_lineStyle = DashStyle.Solid;
        private float[] m_customLineStylePattern;
        private string m_text = string.Empty;
        private bool m_drawTextShadow;

        public bool Fill
        {
            get { return m_fill; }
            set
            {
                m_fill = value;
                Invalidate();
            }
        }

        /// <summary>Whether the outline is drawn (it is unless switched off).</summary>
        public bool Outline
        {
            get { return m_outline; }
            set
            {
                m_outline = value;
                Invalidate();
            }
        }

        public float LineWidth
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

        /// <summary>A label drawn beside the shape (e.g. a measured value); empty for none.</summary>
        public string Text
        {
            get { return m_text; }
            set
            {
                m_text = value ?? string.Empty;
                Invalidate();
            }
        }

        /// <summary>Whether the label gets a dark shadow, so it stays readable on bright images.</summary>
        public bool DrawTextShadow
        {
            get { return m_drawTextShadow; }
            set
            {
                m_drawTextShadow = value;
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

        /// <summary>The area painted: the bounds, widened by the line width, and the label.</summary>
        public override Rectangle getPaintBounds()
        {
            Rectangle bounds = Bounds;
            int grow = (int)System.Math.Ceiling(m_lineWidth / 2) + 1;
            bounds.Inflate(grow, grow);
            if (m_text.Length > 0)
                bounds = Rectangle.Union(bounds, GetTextBounds());
            return bounds;
        }

        /// <summary>Where the label stands: below the right end of the bounds.</summary>
        protected Rectangle GetTextBounds()
        {
            if (m_text.Length == 0)
                return Rectangle.Empty;
            Size size = System.Windows.Forms.TextRenderer.MeasureText(m_text, SystemFonts.DefaultFont);
            return new Rectangle(Bounds.Right + 2, Bounds.Bottom + 2, size.Width + 1, size.Height + 1);
        }

        /// <summary>Draws the label in the foreground colour, with its shadow when asked for.</summary>
        protected void DrawText(Graphics graphics)
        {
            if (m_text.Length == 0)
                return;
            Point at = GetTextBounds().Location;
            Font font = SystemFonts.DefaultFont;
            if (m_drawTextShadow)
            {
                using (Brush shadow = new SolidBrush(Color.FromArgb(160, Color.Black)))
                    graphics.DrawString(m_text, font, shadow, at.X + 1, at.Y + 1);
            }
            using (Brush brush = new SolidBrush(ForegroundColor))
                graphics.DrawString(m_text, font, brush, at.X, at.Y);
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
            if (m_outline)
                outlineShape(graphics, clipRectangle);
        }

        /// <summary>Hands the shape's brush and its bounds to the fill call (nothing for empty bounds).</summary>
        protected void fillBounds(System.Action<Brush, Rectangle> fill)
        {
            Rectangle r = Bounds;
            if (r.Width > 0 && r.Height > 0)
            {
                using (Brush brush = createBrush())
                    fill(brush, r);
            }
        }

        /// <summary>Hands the shape's pen and its bounds to the drawing call (nothing for empty bounds).</summary>
        protected void outlineBounds(System.Action<Pen, Rectangle> draw)
        {
            Rectangle r = Bounds;
            if (r.Width > 0 && r.Height > 0)
            {
                using (Pen pen = createPen())
                    draw(pen, r);
            }
        }

        protected abstract void fillShape(Graphics graphics, Rectangle clipRectangle);

        protected abstract void outlineShape(Graphics graphics, Rectangle clipRectangle);
    }
}
