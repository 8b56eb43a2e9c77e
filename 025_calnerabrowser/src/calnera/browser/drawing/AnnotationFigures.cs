using System;
using System.Drawing;
using System.Linq;

namespace calnera.browser.drawing
{
    /// <summary>An ellipse drawn in its bounds.</summary>
    public class Ellipse : Shape
    {
        protected override void fillShape(Graphics graphics, Rectangle clipRectangle)
        {
            fillBounds((brush, r) => graphics.FillEllipse(brush, r));
        }

        protected override void outlineShape(Graphics graphics, Rectangle clipRectangle)
        {
            outlineBounds((pen, r) => graphics.DrawEllipse(pen, r));
        }
    }

    /// <summary>An ellipse annotation: an ellipse with the id of its annotation (an object figure of it).</summary>
    public class EllipseAnnotationFigure : ObjectFigure
    {
        public EllipseAnnotationFigure(long id)
            : base(id, false)
        {
            Id = id;
        }

        public long Id { get; }

        protected override void fillShape(Graphics graphics, Rectangle clipRectangle)
        {
            fillBounds((brush, r) => graphics.FillEllipse(brush, r));
        }

        protected override void outlineShape(Graphics graphics, Rectangle clipRectangle)
        {
            outlineBounds((pen, r) => graphics.DrawEllipse(pen, r));
        }
    }

    /// <summary>
    /// A line through points, closed to a polygon when Closed is set (and then fillable); the
    /// first and last point can be marked. Its bounds are the box around the points.
    /// </summary>
    public partial class PolylineAnnotationFigure : ObjectFigure
    {
        /// <summary>Half the size of the square marking the first and last point.</summary>
        public const int EndPointMarkerSize = 3;

        private Point[] m_points = new Point[0];
        private bool m_closed;
        private bool m_drawStartEndPoints = true;

        public PolylineAnnotationFigure(long id)
            : base(id, false)
        {
            Id = id;
        }

        public long Id { get; }

        public Point[] Points
        {
            get { return m_points; }
            set
            {
                m_points = value ?? new Point[0];
                setBounds(BoundsOf(m_points));
            }
        }

        public bool Closed
        {
            get { return m_closed; }
            set
            {
                m_closed = value;
                Invalidate();
            }
        }

        public bool DrawStartEndPoints
        {
            get { return m_drawStartEndPoints; }
            set
            {
                m_drawStartEndPoints = value;
                Invalidate();
            }
        }

        public override void translate(int dx, int dy)
        {
            Points = m_points.Select(p => new Point(p.X + dx, p.Y + dy)).ToArray();
        }

        public override Rectangle getPaintBounds()
        {
            Rectangle bounds = base.getPaintBounds();
            if (m_drawStartEndPoints)
                bounds.Inflate(EndPointMarkerSize, EndPointMarkerSize);
            return bounds;
        }

        protected override void fillShape(Graphics graphics, Rectangle clipRectangle)
        {
            if (m_closed && m_points.Length > 2)
            {
                using (Brush brush = createBrush())
                    graphics.FillPolygon(brush, m_points);
            }
        }

        protected override void outlineShape(Graphics graphics, Rectangle clipRectangle)
        {
            if (m_points.Length < 2)
                return;
            using (Pen pen = createPen())
            {
                if (m_closed && m_points.Length > 2)
                    graphics.DrawPolygon(pen, m_points);
                else
                    graphics.DrawLines(pen, m_points);
            }
            if (m_drawStartEndPoints)
            {
                using (Brush brush = new SolidBrush(ForegroundColor))
                {
                    foreach (Point p in new[] { m_points[0], m_points[m_points.Length - 1] })
                        graphics.FillRectangle(brush, p.X - EndPointMarkerSize, p.Y - EndPointMarkerSize, 2 * EndPointMarkerSize + 1, 2 * EndPointMarkerSize + 1);
                }
            }
            DrawForcedPoints(graphics);
            DrawText(graphics);
        }

        private static Rectangle BoundsOf(Point[] points)
        {
            if (points.Length == 0)
                return Rectangle.Empty;
            int left = points.Min(p => p.X), top = points.Min(p => p.Y);
            return Rectangle.FromLTRB(left, top, points.Max(p => p.X) + 1, points.Max(p => p.Y) + 1);
        }
    }
}
