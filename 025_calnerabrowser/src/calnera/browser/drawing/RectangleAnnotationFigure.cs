using System;
using System.Drawing;

namespace calnera.browser.drawing
{
    /// <summary>
    /// A rectangle drawn on a layer. Its edges and corners are grips for resizing.
    /// </summary>
    public class RectangleAnnotationFigure : ObjectFigure
    {
        /// <summary>How far (in pixels) from an edge the mouse still grips it.</summary>
        public const int GripTolerance = 3;

        public RectangleAnnotationFigure(long id)
            : base(id, false)
        {
            Id = id;
        }

        public long Id { get; }

        public Rectangle RectangleRegion
        {
            get { return Bounds; }
            set { setBounds(value); }
        }

        /// <summary>
        /// The place of the mouse: a corner or an edge when within the grip tolerance of it,
        /// inside, or outside.
        /// </summary>
        public override ObjectMouseCursor getMouseCursor(Point location)
        {
            return GetMouseCursor(Bounds, location, GripTolerance);
        }

        /// <summary>
        /// The place of the location on the rectangle: a corner or an edge when within the
        /// tolerance of it, inside, or outside.
        /// </summary>
        public static ObjectMouseCursor GetMouseCursor(Rectangle r, Point location, int tolerance)
        {
            if (r.Width <= 0 || r.Height <= 0
                || location.X < r.Left - tolerance || location.X > r.Right + tolerance
                || location.Y < r.Top - tolerance || location.Y > r.Bottom + tolerance)
                return ObjectMouseCursor.OMC_OUTSIDE;
            bool left = Math.Abs(location.X - r.Left) <= tolerance;
            bool right = Math.Abs(location.X - r.Right) <= tolerance;
            bool top = Math.Abs(location.Y - r.Top) <= tolerance;
            bool bottom = Math.Abs(location.Y - r.Bottom) <= tolerance;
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

        protected override void fillShape(Graphics graphics, Rectangle clipRectangle)
        {
            fillBounds((brush, r) => graphics.FillRectangle(brush, r));
        }

        protected override void outlineShape(Graphics graphics, Rectangle clipRectangle)
        {
            outlineBounds((pen, r) => graphics.DrawRectangle(pen, r.X, r.Y, r.Width - 1, r.Height - 1));
            DrawText(graphics);
        }
    }
}
