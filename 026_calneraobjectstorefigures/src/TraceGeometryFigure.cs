using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace calnera.objectstore.figures
{
    /// <summary>
    /// One coloured part of a trace drawn from its geometries (region masks, polygons, …): drawn as
    /// an outline, or filled when OutlineFigure is off; FadingAlpha fades parts away from the plane.
    /// </summary>
    class TraceGeometryFigure
    {
        readonly ShapeCollection m_shapes;

        public TraceGeometryFigure(IDrawingShape[] shapes, Color color)
        {
            m_shapes = new ShapeCollection(shapes);
            Color = color;
        }

        public Color Color { get; }

        public float FadingAlpha { get; set; } = 1f;

        /// <summary>Drawn as an outline (true) or filled (false).</summary>
        public bool OutlineFigure { get; set; } = true;

        /// <summary>The part is the trace's outline: it gives the trace's selection and hit-test path.</summary>
        public bool IsUsedAsOutline { get; set; }

        public Rectangle Bounds => m_shapes.Bounds;

        public GraphicsPath Path => m_shapes.Path;

        public void Transform(Transform transform)
        {
            m_shapes.Transform(transform);
        }

        Color DrawingColor => TraceObjectLineFigure.GetAlphaColor(Color, FadingAlpha * Color.A / 255f);

        public void Paint(Graphics graphics, float lineWidth)
        {
            GraphicsPath path = m_shapes.Path;
            if (path == null || path.PointCount == 0 || Color.A == 0)
                return;
            if (OutlineFigure)
            {
                using (var pen = new Pen(DrawingColor, lineWidth) { LineJoin = LineJoin.Round })
                    graphics.DrawPath(pen, path);
            }
            else
            {
                using (var brush = new SolidBrush(DrawingColor))
                    graphics.FillPath(brush, path);
            }
        }
    }

    /// <summary>
    /// A trace drawn from the geometries of its parts: background parts first, then the parts and
    /// their outlines; the outline parts (or, without them, all parts) make the selection path.
    /// </summary>
    class TraceObjectGeometryFigure : DrawingObjectFigure
    {
        readonly TraceGeometryFigure[] m_geometries;
        readonly TraceGeometryFigure[] m_outlines;
        readonly TraceGeometryFigure[] m_backgrounds;

        /// <param name="geometryBounds">the trace's bounds in the image: the figure covers them at least</param>
        public TraceObjectGeometryFigure(long traceId, Rectangle geometryBounds,
            TraceGeometryFigure[] geometries, TraceGeometryFigure[] outlines, TraceGeometryFigure[] backgrounds)
            : base(traceId, null, geometryBounds, true)
        {
            m_geometries = geometries ?? new TraceGeometryFigure[0];
            m_outlines = outlines ?? new TraceGeometryFigure[0];
            m_backgrounds = backgrounds ?? new TraceGeometryFigure[0];
        }

        IEnumerable<TraceGeometryFigure> AllParts => m_backgrounds.Concat(m_geometries).Concat(m_outlines);

        public override void Transform(Transform transform)
        {
            Rectangle objectBounds = m_customBounds.IsEmpty ? Rectangle.Empty : transform.TransformRectangle(m_customBounds);
            foreach (TraceGeometryFigure part in AllParts)
            {
                part.Transform(transform);
                Rectangle bounds = part.Bounds;
                if (bounds.Width <= 0 || bounds.Height <= 0)
                    continue;
                objectBounds = objectBounds.IsEmpty ? bounds : Rectangle.Union(objectBounds, bounds);
            }
            ObjectBounds = objectBounds;
        }

        protected override void fillShape(Graphics graphics, Rectangle clipRectangle)
        {
            foreach (TraceGeometryFigure part in m_backgrounds.Concat(m_geometries).Where(p => !p.OutlineFigure))
                part.Paint(graphics, ObjectOutlineWidth);
        }

        protected override void outlineShape(Graphics graphics, Rectangle clipRectangle)
        {
            GraphicsPath selectionPath = GetSelectionPath();
            if (Selected && selectionPath != null)
            {
                if (SelectionStyle.HasFlag(SelectionStyle.OutlineShadow))
                    drawOutlineShadow(graphics, selectionPath, ObjectOutlineWidth);
                if (SelectionStyle.HasFlag(SelectionStyle.Halo))
                    drawHalo(graphics, selectionPath);
            }

            foreach (TraceGeometryFigure part in AllParts.Where(p => p.OutlineFigure))
                part.Paint(graphics, ObjectOutlineWidth);
            foreach (TraceGeometryFigure part in m_outlines.Where(p => !p.OutlineFigure))
                part.Paint(graphics, ObjectOutlineWidth);

            if ((SelectionStyle & SelectionStyle.BoundingBox) == SelectionStyle.BoundingBox)
                DrawSelectionBorder(graphics);
        }

        GraphicsPath GetSelectionPath()
        {
            IEnumerable<TraceGeometryFigure> parts = m_outlines.Any(p => p.IsUsedAsOutline)
                ? m_outlines.Where(p => p.IsUsedAsOutline)
                : m_geometries.Concat(m_outlines);
            var path = new GraphicsPath();
            foreach (TraceGeometryFigure part in parts)
                if (part.Path != null && part.Path.PointCount > 0)
                    path.AddPath(part.Path, false);
            return path.PointCount > 0 ? path : null;
        }

        public override GraphicsPath GetOutlinePath()
        {
            return GetSelectionPath();
        }

        public override bool Contains(Point location)
        {
            if (!Bounds.Contains(location))
                return false;
            GraphicsPath path = GetSelectionPath();
            return path != null && path.IsVisible(location);
        }

        public override bool intersects(Rectangle rectangle)
        {
            return Bounds.IntersectsWith(rectangle);
        }
    }
}
