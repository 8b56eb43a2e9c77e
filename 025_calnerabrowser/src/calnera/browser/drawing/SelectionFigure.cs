using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace calnera.browser.drawing
{
    /// <summary>
    /// The rubber band of a selection: the rectangle between two corner points, drawn dashed and
    /// unfilled unless set otherwise.
    /// </summary>
    public class SelectionFigure : Shape
    {
        public SelectionFigure()
        {
            LineStyle = DashStyle.Dash;
        }

        /// <summary>The top left corner; setting it moves the rectangle and keeps its size.</summary>
        public new Point Location
        {
            get { return Bounds.Location; }
            set { setBounds(new Rectangle(value, Bounds.Size)); }
        }

        public Size Size
        {
            get { return Bounds.Size; }
        }

        /// <summary>Spans the rectangle between the two corners, in whatever order they are given.</summary>
        public void setBounds(Point corner1, Point corner2)
        {
            setBounds(Rectangle.FromLTRB(Math.Min(corner1.X, corner2.X), Math.Min(corner1.Y, corner2.Y),
                Math.Max(corner1.X, corner2.X), Math.Max(corner1.Y, corner2.Y)));
        }

        protected override void fillShape(Graphics graphics, Rectangle clipRectangle)
        {
            fillBounds((brush, r) => graphics.FillRectangle(brush, r));
        }

        protected override void outlineShape(Graphics graphics, Rectangle clipRectangle)
        {
            outlineBounds((pen, r) => graphics.DrawRectangle(pen, r.X, r.Y, r.Width - 1, r.Height - 1));
        }
    }
}
