using System.Drawing;

namespace calnera.browser.drawing
{
    /// <summary>
    /// Something drawn on a layer of a viewer: its bounds, colours and visibility. A change marks
    /// the figure's area invalid in its layer; update() has the layer repaint what is invalid.
    /// </summary>
    public abstract partial class Figure
    {
        private Rectangle m_bounds;
        private bool m_visible = true;
        private Color m_foregroundColor = Color.Black;
        private Color m_backgroundColor = Color.White;

        /// <summary>The layer the figure was added to, or null.</summary>
        public Layer Layer { get; internal set; }

        public Rectangle Bounds
        {
            get { return m_bounds; }
        }

        public virtual Color ForegroundColor
        {
            get { return m_foregroundColor; }
            set
            {
                m_foregroundColor = value;
                Invalidate();
            }
        }

        public virtual Color BackgroundColor
        {
            get { return m_backgroundColor; }
            set
            {
                m_backgroundColor = value;
                Invalidate();
            }
        }

        /// <summary>An invisible figure paints nothing; showing or hiding it invalidates its area.</summary>
        public virtual bool Visible
        {
            get { return m_visible; }
            set
            {
                if (m_visible != value)
                {
                    m_visible = value;
                    Layer?.invalidate(getPaintBounds());
                }
            }
        }

        /// <summary>Moves or resizes the figure: the old and the new area become invalid.</summary>
        public virtual void setBounds(Rectangle bounds)
        {
            Invalidate();
            m_bounds = bounds;
            Invalidate();
        }

        public void setSize(int width, int height)
        {
            setBounds(new Rectangle(m_bounds.X, m_bounds.Y, width, height));
        }

        public void setLocation(Point location)
        {
            setBounds(new Rectangle(location, m_bounds.Size));
        }

        /// <summary>The area the figure paints in: its bounds, one pixel wider for pens drawn on the edge.</summary>
        public virtual Rectangle getPaintBounds()
        {
            Rectangle bounds = m_bounds;
            bounds.Inflate(1, 1);
            return bounds;
        }

        /// <summary>Marks the figure's area invalid in its layer (while it is visible).</summary>
        public virtual void Invalidate()
        {
            if (m_visible)
                Layer?.invalidate(getPaintBounds());
        }

        /// <summary>Has the layer repaint what is invalid.</summary>
        public virtual void update()
        {
            Layer?.update();
        }

        public virtual bool Contains(Point location)
        {
            return m_bounds.Contains(location);
        }

        public virtual bool intersects(Rectangle rectangle)
        {
            return getPaintBounds().IntersectsWith(rectangle);
        }

        /// <summary>Paints the figure when it is visible and its area meets the clip rectangle.</summary>
        public virtual void paint(Graphics graphics, Rectangle clipRectangle)
        {
            if (m_visible && intersects(clipRectangle))
                paintFigure(graphics, clipRectangle);
        }

        /// <summary>Draws the figure; a figure drawn wholly by its subclass leaves nothing to draw here.</summary>
        protected virtual void paintFigure(Graphics graphics, Rectangle clipRectangle)
        {
        }
    }
}
