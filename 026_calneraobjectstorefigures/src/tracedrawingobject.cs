/*
 * Projects trace points from data space to the screen and draws a trace as ellipse nodes and
 * polyline edges, with optional fading by each point's Alpha and colour gradients along edges.
 * TracePoint2D keeps the data coordinates and caches the screen position and radius that its
 * Transform computes. Node and edge figures re-run Transform on their points and rebuild their
 * cached Bounds from the new screen extents. The points are mutable objects, so a point that is
 * shared between figures is recomputed by each of them. TraceObjectLineFigure transforms every
 * node and edge, merges their bounds into ObjectBounds, draws edges before nodes inside the clip,
 * and hit-tests against a widened outline path.
 */
using System;
using System.Linq;
using System.Drawing;
using calnera.objectstore.styles;
using System.Collections.Generic;


using System.Drawing.Drawing2D;


namespace calnera.objectstore.figures
{
    /// <summary>
    /// metrics for projection of a 3D trace point onto the 2D canvas
    /// </summary>
    class TracePoint2D
    {
        /// <summary>
        /// When true, the screen radius is Radius taken unscaled; otherwise it is Radius scaled by
        /// the transform. Only nodes whose point has this set are resized by nodeScaling when
        /// drawn.
        /// </summary>
        public bool Centroid; 

        // point coordinates from feature data
        public double X;
        public double Y;

        // radius of spot for diameter feature
        // or constant default radius otherwise
        public double Radius;

        // point coordinates transformed to physical screen
        public int XOnScreen;
        /// <summary>
        /// Screen values are valid only for the last transform applied; they do not change until
        /// Transform runs again.
        /// </summary>
        public int YOnScreen;

        // radius of spot on physical screen
        public int RadiusOnScreen;

        // alpha blending for 2D<->3D transition
        public float Alpha;

        public int MinXOnScreen
        {
            get { return XOnScreen - RadiusOnScreen; }
        }
        public int MaxXOnScreen
        {
            get { return XOnScreen + RadiusOnScreen; }
        }
        public int MinYOnScreen
        {
            get { return YOnScreen - RadiusOnScreen; }
        }
        public int MaxYOnScreen
        {
            get { return YOnScreen + RadiusOnScreen; }
        }

        public Point ToPoint()
        {
            return new Point(XOnScreen, YOnScreen);
        }

        public Rectangle ToRect()
        {
            // The width and height are 2 * RadiusOnScreen + 1, so the centre pixel is included:
            // centre 10 with radius 3 gives X = 7 and width 7.
            return new Rectangle(MinXOnScreen, MinYOnScreen,
                MaxXOnScreen - MinXOnScreen + 1, MaxYOnScreen - MinYOnScreen + 1);
        }

        public Rectangle ToSupportRect()
        {
            // Supporting-point circles use a fixed default radius instead of RadiusOnScreen, and
            // measure 2 * radius with no extra pixel, unlike ToRect.
            int radius = ObjectStyleDefaults.TraceSupportingPointDefaultRadius;
            return new Rectangle(XOnScreen - radius, YOnScreen - radius, radius * 2, radius * 2); 
        }

        public TracePoint2D(double x, double y, double radius, float alpha)
        {
            X = x;
            Y = y;
            Radius = radius;
            Alpha = alpha; 

            // Centroid is still false at this point, so the first screen radius is scaled; setting
            // Centroid afterwards takes effect only at the next Transform.
            Transform(new Transform());
        }

        public void Transform(Transform transform)
        {
            // Three points are mapped: the point itself, its diagonal neighbour (for a
            // pixel-centre midpoint), and the point shifted by Radius along X (to measure the
            // scaled radius).
            PointD[] t_point = new PointD[] { new PointD(X, Y),
                                              new PointD(X + 1.0, Y + 1.0),  
                                              new PointD(X + Radius, Y) };
            transform.TransformPoints(t_point);

            // The casts truncate: with a scale of 2, X = 3 maps to 6 and 8, giving 7.
            XOnScreen = (int)((t_point[0].X + t_point[1].X) / 2.0);
            YOnScreen = (int)((t_point[0].Y + t_point[1].Y) / 2.0);
            if(Centroid)
            {
                RadiusOnScreen = (int)Radius;
            }
            else
            {
                // The screen radius is the X distance between the mapped centre and the mapped
                // radius point: Radius 4 at scale 2 gives 8.
                RadiusOnScreen = (int)(t_point[2].X - t_point[0].X);
            }
        }

        public Color GetAlphaColor(Color color, float alpha = 1.0f)
        {
            // The point's own Alpha is multiplied by the extra factor: 0.5 times 0.5 gives 0.25,
            // which becomes an alpha byte of 63.
            return TraceObjectLineFigure.GetAlphaColor(color, Alpha * alpha);
        }
    }

    /// <summary>
    /// figure for 3D trace points
    /// </summary>
    class TraceNodeFigure
    {
        public TracePoint2D Position;
        public Color Color;
        
        public Rectangle Bounds;

        public TraceNodeFigure(TracePoint2D position, Color color)
        {
            Position = position;
            Color = color;

            Transform(new Transform());
        }

        /// <summary>
        /// The result equals Position.ToRect(); the min/max seeding mirrors the loop in
        /// TraceEdgeFigure.Transform for a single point.
        /// </summary>
        public void Transform(Transform transform)
        {
            int minX = Int32.MaxValue;
            int minY = Int32.MaxValue;
            int maxX = Int32.MinValue;
            int maxY = Int32.MinValue;

            {
                // This updates the shared TracePoint2D in place.
                Position.Transform(transform);

                minX = Math.Min(minX, Position.MinXOnScreen);
                maxX = Math.Max(maxX, Position.MaxXOnScreen);
                minY = Math.Min(minY, Position.MinYOnScreen);
                maxY = Math.Max(maxY, Position.MaxYOnScreen);
            }

            Bounds = new Rectangle(minX, minY, maxX - minX + 1, maxY - minY + 1);
        }

        internal void OutlineShape(Graphics graphics, Rectangle clipRectangle, bool fadeOutInZ,
            float lineWidth, float nodeScaling, Pen selectionPen = null)
        {
            // Fully transparent nodes are skipped entirely when fading is on.
            if (fadeOutInZ && Position.Alpha == 0.0f)
            {
                return;
            }

            Color color = Color;
            if (fadeOutInZ)
            {
                color = Position.GetAlphaColor(Color);
            }

            using (Pen pen = new Pen(color, lineWidth))
            {
                Rectangle bounds = Bounds;
                // Resizing keeps the centre fixed: bounds (10,10,7,7) with scaling 1.5 give cx =
                // 13 and wx = ceil(10.5) = 11, so the result is (8,8,11,11).
                if (Position.Centroid && nodeScaling != 1.0f)
                {
                    int cx = Bounds.X + (Bounds.Width / 2);
                    int cy = Bounds.Y + (Bounds.Height / 2);
                    int wx = (int)Math.Ceiling(Bounds.Width * nodeScaling);
                    int wy = (int)Math.Ceiling(Bounds.Height * nodeScaling);
                    bounds = new Rectangle(cx - wx / 2, cy - wy / 2, wx, wy);
                }
                if (selectionPen != null)
                {
                    // The halo is inflated by SelectionHaloWidth on every side and drawn first, so
                    // the node ellipse sits on top of it.
                    graphics.DrawEllipse(selectionPen, Rectangle.Inflate(bounds, 
                        TraceObjectLineFigure.SelectionHaloWidth, TraceObjectLineFigure.SelectionHaloWidth));
                }

                graphics.DrawEllipse(pen, bounds);
            }
        }

        public GraphicsPath ToPath()
        {
            GraphicsPath path = new GraphicsPath();

            path.AddRectangle(Position.ToRect());

            return path;
        }
    }

    /// <summary>
    /// figure for 3D trace line segments
    /// </summary>
    class TraceEdgeFigure
    {
        public TracePoint2D[] SupportingPoints;
        public Color StartColor;
        public Color EndColor;
        public bool Directed;

        public Rectangle Bounds;

        public TraceEdgeFigure(TracePoint2D[] supportingPoints, Color startColor, Color endColor, bool directed)
        {
            SupportingPoints = supportingPoints;
            StartColor = startColor;
            EndColor = endColor;
            Directed = directed;

            Transform(new Transform());
        }

        public void Transform(Transform transform)
        {
            // With no points the previous Bounds value is kept unchanged.
            if (SupportingPoints == null || SupportingPoints.Length == 0)
            {
                return;
            }

            int minX = Int32.MaxValue;
            int minY = Int32.MaxValue;
            int maxX = Int32.MinValue;
            int maxY = Int32.MinValue;

            foreach (TracePoint2D supportingPoint in SupportingPoints)
            {
                supportingPoint.Transform(transform);
                minX = Math.Min(minX, supportingPoint.MinXOnScreen);
                maxX = Math.Max(maxX, supportingPoint.MaxXOnScreen);
                minY = Math.Min(minY, supportingPoint.MinYOnScreen);
                maxY = Math.Max(maxY, supportingPoint.MaxYOnScreen);
            }

            Bounds = new Rectangle(minX, minY, maxX - minX + 1, maxY - minY + 1);
        }

        /// <summary>
        /// Linearly interpolates each channel from StartColor to EndColor: R 0 to 200 at amount
        /// 0.25 gives 50, truncated to a byte. Both return paths then replace the alpha byte,
        /// either with the point's Alpha times alpha or with alpha alone.
        /// </summary>
        Color Blend(double amount, TracePoint2D point, float alpha, bool fadeOutInZ)
        {
            Color color;
            if (amount <= 0.0)
            {
                color = StartColor;
            }
            else if (amount >= 1.0)
            {
                color = EndColor;
            }
            else
            {
                byte R = (byte)(((double)EndColor.R) * amount
                    + ((double)StartColor.R) * (1.0 - amount));
                byte G = (byte)(((double)EndColor.G) * amount
                    + ((double)StartColor.G) * (1.0 - amount));
                byte B = (byte)(((double)EndColor.B) * amount
                    + ((double)StartColor.B) * (1.0 - amount));
                byte A = (byte)(((double)EndColor.A) * amount
                    + ((double)StartColor.A) * (1.0 - amount));
                color = Color.FromArgb(A, R, G, B);
            }

            if (fadeOutInZ)
            {
                return point.GetAlphaColor(color, alpha);
            }
            else
            {
                return TraceObjectLineFigure.GetAlphaColor(color, alpha);
            }
        }

        internal void OutlineShape(Graphics graphics, Rectangle clipRectangle, bool fadeOutInZ, 
            float lineWidth, float supportingPointLineWidth, bool showSupportingPoints, Pen selectionPen = null)
        {
            // At least two points are needed to form a segment.
            if (SupportingPoints == null || SupportingPoints.Length <= 1)
            {
                return;
            }

            // Fading or two different colours require drawing segment by segment with a gradient
            // brush; otherwise a single DrawLines call below is enough.
            if (fadeOutInZ || StartColor != EndColor)
            {
                // With 5 points the step is 0.25, so the point at index i gets amount i * step,
                // from 0 up to 1.
                double step = 1.0 / (double)(SupportingPoints.Length - 1);
                double amount = 0.0;

                TracePoint2D lastSupportingPoint = SupportingPoints[0];
                Point lastPoint = lastSupportingPoint.ToPoint();
                Color lastColor = Blend(amount, lastSupportingPoint, 1.0f, fadeOutInZ);
                foreach (TracePoint2D supportingPoint in SupportingPoints.Skip(1))
                {
                    amount += step;
                    Point point = supportingPoint.ToPoint();
                    Color color = Blend(amount, supportingPoint, 1.0f, fadeOutInZ);
                    // A segment is drawn only if at least one end is not fully transparent.
                    if (lastColor.A > 0 || color.A > 0)
                    {
                        // Zero-length segments are skipped; the brush runs from one end point to
                        // the other.
                        if (lastPoint.X != point.X || lastPoint.Y != point.Y)
                        {
                            using (Brush brush = BrushUtils.CreateBrush(lastPoint, point, lastColor, color))
                            using (Pen pen = new Pen(brush, lineWidth) { LineJoin = LineJoin.Round })
                            {
                                if (selectionPen != null)
                                {
                                    // The selection pen is drawn first and is wider, so it shows
                                    // as a halo around the coloured line.
                                    graphics.DrawLine(selectionPen, lastPoint, point);
                                }
                                graphics.DrawLine(pen, lastPoint, point);
                            }
                        }
                    }
                    lastSupportingPoint = supportingPoint;
                    lastPoint = point;
                    lastColor = color;
                }

                //
                // draw the supporting points without blending
                // for fixed colors
                //
                if (showSupportingPoints)
                {
                    // Only the inner points are circled here, and amount restarts at 0 for the
                    // first inner point. With 5 points the three inner circles get amounts 0, 0.25
                    // and 0.5, one step behind the line gradient at those points.
                    amount = 0.0;
                    foreach (TracePoint2D supportingPoint in SupportingPoints.Skip(1).Take(SupportingPoints.Length - 2))
                    {
                        // The caller passes its navigation scale as supportingPointLineWidth.
                        using (Pen pen = new Pen(Blend(amount, supportingPoint, 1.0f, fadeOutInZ), supportingPointLineWidth))
                        {
                            if (selectionPen != null)
                            {
                                graphics.DrawEllipse(selectionPen, Rectangle.Inflate(supportingPoint.ToSupportRect(), 
                                    TraceObjectLineFigure.SelectionHaloWidth, TraceObjectLineFigure.SelectionHaloWidth));
                            }
                            graphics.DrawEllipse(pen, supportingPoint.ToSupportRect());
                        }

                        amount += step;
                    }
                }
            }
            else
            {
                // This branch runs only when fading is off and both colours are equal, so EndColor
                // is the single colour.
                using (Pen pen = new Pen(EndColor, lineWidth))
                {
                    if (selectionPen != null)
                    {
                        graphics.DrawLines(selectionPen, SupportingPoints.Select(point => point.ToPoint()).ToArray());
                    }
                    graphics.DrawLines(pen, SupportingPoints.Select(point => point.ToPoint()).ToArray());

                    //
                    // draw the supporting points with single color
                    //
                    if (showSupportingPoints)
                    {
                        // Unlike the gradient branch, every point, including the two end points,
                        // gets a supporting circle here.
                        foreach (TracePoint2D supportingPoint in SupportingPoints)
                        {
                            if (selectionPen != null)
                            {
                                graphics.DrawEllipse(selectionPen, Rectangle.Inflate(supportingPoint.ToSupportRect(), 
                                    TraceObjectLineFigure.SelectionHaloWidth, TraceObjectLineFigure.SelectionHaloWidth));
                            }
                            graphics.DrawEllipse(pen, supportingPoint.ToSupportRect());
                        }
                    }
                }
            }
        }

        public GraphicsPath ToPath()
        {
            GraphicsPath path = new GraphicsPath();

            // An empty path is returned for fewer than two points; GetOutlinePath drops paths that
            // have no points.
            if (SupportingPoints == null || SupportingPoints.Length < 2)
            {
                return path;
            }

            Point[] points = SupportingPoints.Select(p => p.ToPoint()).ToArray();

            // The polyline is an open figure; each supporting point adds a closed square around
            // it.
            path.AddLines(points);

            foreach (TracePoint2D supportingPoint in SupportingPoints)
            {
                path.AddRectangle(supportingPoint.ToSupportRect());
            }

            return path;
        }
    }

    /// <summary>
    /// figure for a 3D trace made of nodes and edges
    /// </summary>
    class TraceObjectLineFigure : DrawingObjectFigure
    {
        #region line blending fields

        /// <summary>
        /// Either array may be null; every method here checks for that before use.
        /// </summary>
        private TraceNodeFigure[] m_nodes = null;
        private TraceEdgeFigure[] m_edges = null;

        #endregion

        internal static readonly int SelectionHaloWidth = 1;

        public static Color GetAlphaColor(Color color, float alpha)
        {
            // Alpha is scaled to 0..255 and clamped: 1.2 gives 306 and becomes 255, while -0.1
            // becomes 0. The colour's existing alpha is replaced.
            return Color.FromArgb(Math.Max(0, Math.Min(255, (int)(alpha * 255.0f))), color);
        }

        public bool FadeOutInZ
        {
            get;
            set;
        } = true;

        public bool ShowSupportingPoints
        {
            get;
            set;
        } = true;

        /// <summary>
        /// No shapes are passed to the base class; drawing and hit-testing go through the node and
        /// edge arrays.
        /// </summary>
        public TraceObjectLineFigure(long traceId,
            TraceNodeFigure[] nodes, TraceEdgeFigure[] edges)
            : base(traceId, null, true)
        {
            m_nodes = nodes;
            m_edges = edges;
        }

        public TraceLineWidth TraceLineWidth
        {
            get;
            set;
        }

        public override void Transform(Transform transform)
        {
            List<Rectangle> bounds = new List<Rectangle>();

            //
            // transform node figures and bounds
            //
            if (m_nodes != null)
            {
                foreach (TraceNodeFigure node in m_nodes)
                {
                    node.Transform(transform);
                    bounds.Add(node.Bounds);
                }
            }

            //
            // transform edge figures and bounds
            //
            if (m_edges != null)
            {
                foreach (TraceEdgeFigure edge in m_edges)
                {
                    edge.Transform(transform);
                    bounds.Add(edge.Bounds);
                }
            }

            //
            // create union of existing bounds 
            // to get total bounds
            //
            Rectangle objectBounds = Rectangle.Empty;
            // Only rectangles of positive size are merged. The first one seeds the union because a
            // union with Rectangle.Empty would stretch the bounds to include the origin.
            foreach (Rectangle bound in bounds.Where(b => b.Width > 0 && b.Height > 0))
            {
                if (objectBounds.IsEmpty)
                {
                    objectBounds = bound;
                }
                else
                {
                    objectBounds = Rectangle.Union(objectBounds, bound);
                }
            }

            // With no usable nodes or edges the object bounds stay Rectangle.Empty.
            ObjectBounds = objectBounds;
        }

        protected override void fillShape(Graphics graphics, Rectangle clipRectangle)
        {
            //
            // can't fill lines
            //
        }

        protected override void outlineShape(Graphics graphics, Rectangle clipRectangle)
        {
            // A TraceLineWidth value not matched below keeps these widths of 1.
            float lineWidth = 1f;
            float nodeWidth = 1f;
            float nodeScale = 1f;
            float navigationScale = 1f;

            // navigationScale does not affect nodes; it is passed to the edges as the line width
            // of the supporting-point circles.
            switch (TraceLineWidth)
            {
                case TraceLineWidth.Fine:
                    lineWidth = 1.3f;
                    nodeWidth = 1.3f;
                    nodeScale = 1f;
                    navigationScale = 1f;
                    break;
                case TraceLineWidth.Normal:
                    lineWidth = 2f;
                    nodeWidth = 2f;
                    nodeScale = 1f;
                    navigationScale = 1.5f;
                    break;
                case TraceLineWidth.Wide:
                    lineWidth = 3f;
                    nodeWidth = 3f;
                    nodeScale = 1f;
                    navigationScale = 2f;
                    break;
            }

            //
            // draw edges
            //
            if (m_edges != null)
            {
                // The selection pen is SelectionHaloWidth wider than the edge lines so it stays
                // visible around them; it is handed to the edges only while Selected is true.
                using (Pen selectionPen = new Pen(ObjectSelectionColor, lineWidth + SelectionHaloWidth) { LineJoin = LineJoin.Round })
                {
                    foreach (TraceEdgeFigure edgeFigure in m_edges)
                    {
                        // Edges whose cached bounds miss the clip rectangle are not drawn, so
                        // Transform must have run for these bounds to be current.
                        if (!clipRectangle.IntersectsWith(edgeFigure.Bounds))
                        {
                            continue;
                        }
                        edgeFigure.OutlineShape(graphics, clipRectangle, FadeOutInZ, lineWidth, navigationScale, ShowSupportingPoints, Selected ? selectionPen : null);
                    }
                }
            }

            //
            // draw nodes
            //
            if (m_nodes != null)
            {
                using (Pen selectionPen = new Pen(ObjectSelectionColor, nodeWidth + SelectionHaloWidth))
                {
                    foreach (TraceNodeFigure node in m_nodes)
                    {
                        if (!clipRectangle.IntersectsWith(node.Bounds))
                        {
                            continue;
                        }
                        node.OutlineShape(graphics, clipRectangle, FadeOutInZ, nodeWidth, nodeScale, Selected ? selectionPen : null);
                    }
                }
            }

            // The selection border is drawn last, over both edges and nodes.
            DrawSelectionBorder(graphics);
        }

        /// <summary>
        /// return path enclosing traces figures for navigation 
        /// </summary>
        public override GraphicsPath GetOutlinePath()
        {
            // Edge and node paths are merged into one path that serves as the hit area.
            GraphicsPath navigationPath = new GraphicsPath();

            //
            // add navigation path parts ...
            //
            if (m_edges != null)
            {
                // Edges with fewer than two points give empty paths and are left out.
                foreach (GraphicsPath edgePath in m_edges.Select(e => e.ToPath()).Where(ep => ep.PointCount > 0))
                {
                    navigationPath.AddPath(edgePath, false);
                }
            }
            if (m_nodes != null)
            {
                foreach (TraceNodeFigure node in m_nodes)
                {
                    navigationPath.AddPath(node.ToPath(), false);
                }
            }

            //
            // widen path
            //
            using (Pen pen = new Pen(Color.White, 1.0f))
            {
                // Widen turns the merged lines and squares into the outline of a 1-pixel stroke.
                // If nothing was added, null is returned instead of an empty path.
                navigationPath.Widen(pen);
                return navigationPath.PointCount > 0 ? navigationPath : null;
            }
        }

        /// <summary>
        /// returns true, if location is part of this shape
        /// </summary>
        public override bool Contains(Point location)
        {
            // The bounds test rejects distant points cheaply before the path is built.
            if (!Bounds.Contains(location))
            {
                return false;
            }

            using (Pen pen = new Pen(ObjectSelectionColor, 6.0f))
            {
                // The 6-pixel pen gives a click tolerance around the widened outline.
                return GetOutlinePath().IsOutlineVisible(location, pen);
            }
        }
    }
}
