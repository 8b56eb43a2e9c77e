using System;
using System.Drawing;

namespace calnera.browser.drawing
{
    /// <summary>
    /// A rectangle drawn on a layer: outlined in the foreground colour, filled with the background
    /// colour when Fill is set. Its edges and corners are grips for resizing.
    /// </summary>
    public class RectangleAnnotationFigure : Figure
    {
        /// <summary>How far (in pixels) from an edge the mouse still grips it.</summary>
        public const int GripTolerance = 3;

        private bool m_fill;

        public RectangleAnnotationFigure(long id)
        {
            Id = id;
        }

        public long Id { get; }

        public bool Fill
        {
            get { return m_fill; }
            set
            {
                m_fill = value;
                Invalidate();
            }
        }

        public Rectangle RectangleRegion
        {
            get { return Bounds; }
            set { setBounds(value); }
        }

        /// <summary>
        /// The place of the mouse: a corner or an edge when within the grip tolerance of it,
        /// inside, or outside.
        /// </summary>
        public virtual ObjectMouseCursor getMouseCursor(Point location)
        {
            Rectangle r = Bounds;
            Rectangle grip = r;
            grip.Inflate(GripTolerance, GripTolerance);
            if (r.Width <= 0 || r.Height <= 0 || !grip.Contains(location))
                return ObjectMouseCursor.OMC_OUTSIDE;
            bool left = Math.Abs(location.X - r.Left) <= GripTolerance;
            bool right = Math.Abs(location.X - r.Right) <= GripTolerance;
            bool top = Math.Abs(location.Y - r.Top) <= GripTolerance;
            bool bottom = Math.Abs(location.Y - r.Bottom) <= GripTolerance;
            if (top && left) return ObjectMouseCursor.OMC_TOP_LEFT;
            if (top && right) return ObjectMouseCursor.OMC_TOP_RIGHT;
            if (bottom && left) return ObjectMouseCursor.OMC_BOTTOM_LEFT;
            if (bottom && right) return ObjectMouseCursor.OMC_RIGHT_BOTTOM;
            if (left) return ObjectMouseCursor.OMC_LEFT_RIGHT;
            if (right) return ObjectMouseCursor.OMC_RIGHT;
            if (top) return ObjectMouseCursor.OMC_TOP_DOWN;
            if (bottom) return ObjectMouseCursor.OMC_DOWN;
            return ObjectMouseCursor.OMC_INSIDE;
        }

        protected override void paintFigure(Graphics graphics, Rectangle clipRectangle)
        {
            Rectangle r = Bounds;
            if (r.Width <= 0 || r.Height <= 0)
                return;
            if (m_fill)
            {
                using (SolidBrush brush = new SolidBrush(BackgroundColor))
                    graphics.FillRectangle(brush, r);
            }
            using (Pen pen = new Pen(ForegroundColor))
                graphics.DrawRectangle(pen, r.X, r.Y, r.Width - 1, r.Height - 1);
        }
    }
}
