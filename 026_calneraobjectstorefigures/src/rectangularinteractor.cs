/*
 * Defines shapes that each add an outline to a GraphicsPath, report integer bounds and return a
 * transformed copy: boxes or ellipses with an optional rotation, polylines with node markers, and
 * square, cross and sub-pixel point markers. ShapeCollection keeps the untransformed shapes. On
 * each Transform it builds transformed copies, merges them into one GraphicsPath and derives
 * Bounds from that path. Path is null and Bounds is empty until Transform has been called at least
 * once. Line3DObjectFigure wraps its shapes in such a collection and hit-tests against a rectangle
 * instead of the path.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;
using calnera.browser;

namespace calnera.objectstore.figures
{
    class RectangularDrawingShape : IDrawingShape
    {
        public enum ShapeType
        {
            Rectangle,
            Ellipse
        }

        /// <summary>
        /// The corners are kept exactly as given and are not reordered, so the width and height
        /// computed in AddToPath come out negative when m_p2 lies left of or above m_p1.
        /// </summary>
        private Point m_p1, m_p2;
        /// <summary>
        /// The angle is in radians; AddToPath converts it to degrees with 180 / PI, so PI / 2
        /// becomes 90.
        /// </summary>
        private float m_angle = 0.0f;
        private Rectangle m_bounds;
        private ShapeType m_shapeType;

        public RectangularDrawingShape(ShapeType type, Point p1, Point p2)
        {
            m_shapeType = type;
            m_p1 = p1;
            m_p2 = p2;
            // Only m_bounds goes through RectUtil.Normalize; the corner points used for drawing
            // stay as passed in.
            m_bounds = Rectangle.FromLTRB(p1.X, p1.Y, p2.X, p2.Y);
            RectUtil.Normalize(ref m_bounds);
        }

        public RectangularDrawingShape(ShapeType type, calnera.objectstore.geometry.RotatedBoxGeometry geometry)
        {
            m_shapeType = type;
            m_p1 = new Point(geometry.Bounds.Bounds2D.X1, geometry.Bounds.Bounds2D.Y1);
            // One is added to X2/Y2, so m_p2 is exclusive: X1 = 10 and X2 = 19 give m_p2.X = 20
            // and a drawn width of 10. Note that the corners come from Bounds.Bounds2D while
            // m_bounds below comes from Bounds directly.
            m_p2 = new Point(geometry.Bounds.Bounds2D.X2 + 1, geometry.Bounds.Bounds2D.Y2 + 1);
            m_angle = (float)geometry.Rotation;
            m_bounds = Rectangle.FromLTRB(geometry.Bounds.X1, geometry.Bounds.Y1, geometry.Bounds.X2, geometry.Bounds.Y2);
            RectUtil.Normalize(ref m_bounds);
        }



        /// <summary>
        /// This constructor is used by the object initializer in Transform, which sets every field
        /// itself.
        /// </summary>
        private RectangularDrawingShape()
        { }

        #region IDrawingShape Members
        public void AddToPath(GraphicsPath path)
        {
            Rectangle unrotatedBounds = new Rectangle(m_p1.X,
                                                      m_p1.Y,
                                                      m_p2.X - m_p1.X,
                                                      m_p2.Y - m_p1.Y);

            // When the remainder of the angle by Math.PI is exactly zero (an angle of 0 in
            // particular), the shape is added directly. A box or ellipse turned by a half turn
            // about its own centre covers the same area.
            if ((m_angle % System.Math.PI) == 0)
            {
                AddToPathUnrotated(path, unrotatedBounds);
            }
            else
            {
                // The shape is built in its own path so that the rotation below affects only this
                // shape and not figures already in the caller's path; the caller's fill mode is
                // kept.
                GraphicsPath temporaryPath = new GraphicsPath(path.FillMode);
                AddToPathUnrotated(temporaryPath, unrotatedBounds);

                // rotation needed ...
                float centerX = m_p1.X + ((m_p2.X - m_p1.X) / 2.0f);
                // The pivot is the centre of the unrotated box: p1 (10,20) and p2 (30,60) give
                // (20,40).
                float centerY = m_p1.Y + ((m_p2.Y - m_p1.Y) / 2.0f);
                Matrix transformation = new System.Drawing.Drawing2D.Matrix();
                transformation.RotateAt((float)(m_angle / System.Math.PI * 180), new PointF(centerX, centerY));
                temporaryPath.Transform(transformation);
                // Passing false keeps the rotated figure separate from the last figure already in
                // the path.
                path.AddPath(temporaryPath, false);
            }
        }

        /// <summary>
        /// This method gets the provided bounds and renders a unrotated version
        /// of the graphic in the provided graphics path.
        /// </summary>
        protected void AddToPathUnrotated(GraphicsPath path, Rectangle unrotatedBounds)
        {
            // Only the two ShapeType values are handled; any other value adds nothing to the path.
            switch (m_shapeType)
            {
                case ShapeType.Rectangle:
                    path.AddRectangle(unrotatedBounds);
                    break;
                case ShapeType.Ellipse:
                    path.AddEllipse(unrotatedBounds);
                    break;
            }
        }

        /// <summary>
        /// The stored rectangle is returned as is; it is not recomputed from the rotated outline.
        /// </summary>
        public Rectangle GetBounds()
        {
            return m_bounds;
        }

        /// <summary>
        /// Transform shape and its bounds by given transform
        /// </summary>
        /// <param name="t">given transform</param>
        /// <returns>transformed shape</returns>
        public IDrawingShape Transform(Transform t)
        {
            // Both corners are mapped through the transform, while the angle is copied unchanged.
            Point[] points = new Point[] { m_p1, m_p2 };
            t.TransformPoints(points);
            // m_bounds is mapped through TransformRectangle on its own rather than being rebuilt
            // from the transformed corners.
            return new RectangularDrawingShape
            {
                m_shapeType = m_shapeType,
                m_p1 = points[0],
                m_p2 = points[1],
                m_angle = m_angle,
                m_bounds = t.TransformRectangle(m_bounds)

            };
        }
        #endregion
    }

    class LineDrawingShape : IDrawingShape
    {
        /// <summary>
        /// This is the half side of each node marker, so every marker is 8 by 8.
        /// </summary>
        private const int Radius = 4;

        private PointF[] m_contour;
        private RectangleF m_bounds;

        private LineDrawingShape()
        { }

        public LineDrawingShape(PointF[] contour)
        {
            m_contour = contour;
            // An empty contour leaves a zero-size rectangle at the origin.
            float minX = 0.0f, maxX = 0.0f, minY = 0.0f, maxY = 0.0f;

            if (contour.Length > 0)
            {
                minX = maxX = contour[0].X;
                minY = maxY = contour[0].Y;
            }

            // Element 0 already seeded the extremes. For example, (5,5) and (1,9) give the
            // rectangle with left 1, top 5, right 5 and bottom 9.
            for (int i = 1; i < contour.Length; i++)
            {
                minX = Math.Min(minX, contour[i].X);
                maxX = Math.Max(maxX, contour[i].X);
                minY = Math.Min(minY, contour[i].Y);
                maxY = Math.Max(maxY, contour[i].Y);
            }

            m_bounds = RectangleF.FromLTRB(minX, minY, maxX, maxY);
        }

        #region IDrawingShape Members

        public IDrawingShape Transform(Transform t)
        {
            // Copy clones the contour array; TransformPoints then rewrites the clone in place, so
            // this instance keeps its own points.
            LineDrawingShape ds = Copy();
            t.TransformPoints(ds.m_contour);
            // The new bounds are the old bounds transformed, not a fresh fit around the
            // transformed contour.
            ds.m_bounds = t.TransformRectangle(m_bounds);

            return ds;
        }

        public void AddToPath(System.Drawing.Drawing2D.GraphicsPath path)
        {
            if (m_contour == null)
            {
                return;
            }
            if (m_contour.Length == 0)
            {
                return;
            }

            // this is the start node
            path.AddEllipse(Rectangle.Round(new RectangleF(m_contour[0].X - Radius, m_contour[0].Y - Radius,
                                                                          2 * Radius, 2 * Radius)));

            // A single point gets only the start circle. Longer contours add a square at every
            // bend and at the end, then the connecting polyline.
            if (m_contour.Length == 1)
            {
                return;
            }
            // and these are the bend nodes
            for (int i = 1; i < m_contour.Length - 1; i++)
            {
                path.AddRectangle(Rectangle.Round(new RectangleF(m_contour[i].X - Radius, m_contour[i].Y - Radius,
                                                                              2 * Radius, 2 * Radius)));
            }
            // here is the end node
            path.AddRectangle(Rectangle.Round(new RectangleF(m_contour[m_contour.Length - 1].X - Radius, m_contour[m_contour.Length - 1].Y - Radius,
                                                                          2 * Radius, 2 * Radius)));
            // and these are the connections ...
            path.AddLines(m_contour);
        }

        /// <summary>
        /// Produces a shallow copy in which the contour array is duplicated, so in-place point
        /// transforms stay local to the copy.
        /// </summary>
        private LineDrawingShape Copy()
        {
            return new LineDrawingShape
            {
                m_contour = m_contour.CopyArray(),
                m_bounds = m_bounds
            };
        }

        public Rectangle GetBounds()
        {
            // Rectangle.Ceiling rounds X, Y, Width and Height up separately: (1.2, 3.5, 4.1, 2.0)
            // becomes (2, 4, 5, 2).
            return Rectangle.Ceiling(m_bounds);
        }
        #endregion
    }

    class MarkerShape : IDrawingShape
    {
        private const int Radius = 4;

        protected int m_x;
        protected int m_y;

        public MarkerShape(int x, int y)
        {
            m_x = x;
            m_y = y;
        }

        #region IDrawingShape Members

        public void AddToPath(System.Drawing.Drawing2D.GraphicsPath path)
        {
            // The square spans four units on each side of the point: (10,10) gives 6..14 on both
            // axes.
            path.AddRectangle(Rectangle.FromLTRB(m_x - Radius, m_y - Radius, m_x + Radius, m_y + Radius));
        }

        public virtual IDrawingShape Transform(Transform t)
        {
            // The pixel at (x,y) and its diagonal neighbour are both mapped, and their midpoint
            // becomes the new integer position. Under a scale of 2 with no offset, (3,3) and (4,4)
            // map to (6,6) and (8,8), giving (7,7); the integer division truncates.
            Point[] point = new Point[] { new Point(m_x, m_y), new Point(m_x + 1, m_y + 1) };
            t.TransformPoints(point);

            int x = (point[0].X + point[1].X) / 2;
            int y = (point[0].Y + point[1].Y) / 2;
            return new MarkerShape(x, y);
        }

        public Rectangle GetBounds()
        {
            return Rectangle.FromLTRB(m_x - Radius, m_y - Radius, m_x + Radius, m_y + Radius);
        }
        #endregion
    }

    class MultiMarkerShape : IDrawingShape
    {
        private const int Radius = 4;

        protected int m_x;
        protected int m_y;

        public MultiMarkerShape(int x, int y)
        {
            m_x = x;
            m_y = y;
        }

        #region IDrawingShape Members

        public void AddToPath(System.Drawing.Drawing2D.GraphicsPath path)
        {
            // add a 'rotated' square 
            path.AddLine(m_x - Radius, m_y - Radius, m_x + Radius, m_y + Radius);
            // Each diagonal is closed as its own figure, so the marker is two crossing segments
            // through the centre and not one connected outline.
            path.CloseFigure();
            path.AddLine(m_x + Radius, m_y - Radius, m_x - Radius, m_y + Radius);
            path.CloseFigure();
        }

        public virtual IDrawingShape Transform(Transform t)
        {
            // This uses the same pixel-centre midpoint rule as MarkerShape.Transform, and the
            // result is again truncated to integers.
            Point[] point = new Point[] { new Point(m_x, m_y), new Point(m_x + 1, m_y + 1) };
            t.TransformPoints(point);

            int x = (point[0].X + point[1].X) / 2;
            int y = (point[0].Y + point[1].Y) / 2;
            return new MultiMarkerShape(x, y);
        }

        public Rectangle GetBounds()
        {
            return Rectangle.FromLTRB(m_x - Radius, m_y - Radius, m_x + Radius, m_y + Radius);
        }
        #endregion
    }

    class SubPixelMarkerShape : IDrawingShape
    {
        private const int Radius = 4;

        protected double m_x;
        protected double m_y;

        public SubPixelMarkerShape(double x, double y)
        {
            m_x = x;
            m_y = y;
        }

        #region IDrawingShape Members

        public void AddToPath(System.Drawing.Drawing2D.GraphicsPath path)
        {
            // The square stays at fractional coordinates, so markers can sit between whole pixels.
            path.AddRectangle(RectangleF.FromLTRB((float)(m_x - Radius), (float)(m_y - Radius),
                (float)(m_x + Radius), (float)(m_y + Radius)));
        }

        public virtual IDrawingShape Transform(Transform t)
        {
            PointD[] point = new PointD[] { new PointD(m_x, m_y), new PointD(m_x + 1, m_y + 1) };
            // Doubles are averaged with / 2.0, so no precision is lost: (3,3) and (4,4) scaled by
            // 2 give exactly 7.0.
            t.TransformPoints(point);

            double x = (point[0].X + point[1].X) / 2.0;
            double y = (point[0].Y + point[1].Y) / 2.0;
            return new SubPixelMarkerShape(x, y);
        }

        public Rectangle GetBounds()
        {
            // Floor and Ceiling make the integer box fully enclose the fractional square: x = 2.5
            // gives left -2 and right 7.
            return Rectangle.FromLTRB((int)Math.Floor(m_x - (float)Radius),
                                      (int)Math.Floor(m_y - (float)Radius),
                                      (int)Math.Ceiling(m_x + (float)Radius),
                                      (int)Math.Ceiling(m_y + (float)Radius));
        }
        #endregion
    }

    internal class Line3DObjectFigure : DrawingObjectFigure
    {
        internal Line3DObjectFigure(long objectId, IDrawingShape[] source)
            : base(objectId, source, false)
        {
            // The inherited shape holder is replaced with a collection built from the same source
            // array.
            m_shapes = new ShapeCollection(source);
        }

        public override bool Contains(Point location)
        {
            // Any point inside the extended bounds rectangle counts as a hit, even where no
            // outline is drawn.
            return ExtendedObjectBounds.Contains(location);
        }
    }

    #region ShapeCollection

    class ShapeCollection
    {
        /// <summary>
        /// The collection owns this path and disposes it on every rebuild, so a Path reference
        /// obtained earlier becomes invalid after the next Transform.
        /// </summary>
        private GraphicsPath m_path;
        private IDrawingShape[] m_source;
        private IDrawingShape[] m_scaled;

        public ShapeCollection(IDrawingShape[] source)
        {
            // A null source becomes an empty array, so Transform then produces an empty path and
            // empty bounds.
            m_source = source ?? new IDrawingShape[0];
            m_scaled = new IDrawingShape[0];
        }

        public void Transform(Transform transform)
        {
            // The copies are always made from m_source, so successive transforms replace each
            // other instead of piling up.
            m_scaled = new IDrawingShape[m_source.Length];

            for(int c = 0;c < m_source.Length;c++)
            {
                m_scaled[c] = m_source[c].Transform(transform);
            }

            CreatePath();
        }

        void CreatePath()
        {
            if (m_path != null)
            {
                m_path.Dispose();
            }

            m_path = new GraphicsPath();

            Rectangle p;

            foreach (IDrawingShape scaled in m_scaled)
            {
                // A shape that throws is written to the trace output and skipped, and the
                // remaining shapes are still added.
                try
                {
                    scaled.AddToPath(m_path);
                }
                catch (Exception exp)
                {
                    System.Diagnostics.Trace.WriteLine(exp);
                }


            }

            //
            // get bounding box from path
            //

            p = Rectangle.Round(m_path.GetBounds());
            // Rectangle.IsEmpty holds only when X, Y, Width and Height are all zero. In that case
            // the bounds are rebuilt as the union of zero-size rectangles at the truncated path
            // points, so points (0,0) and (3,2) give (0,0,3,2).
            if (p.IsEmpty && m_path.PointCount > 0)
            {
                // build a rectangle enclosing all points
                PointF[] points = m_path.PathPoints;
                p = new Rectangle((int)points[0].X,
                                    (int)points[0].Y, 0, 0);
                foreach (PointF point in points.Skip(1))
                {
                    p = Rectangle.Union(p, new Rectangle((int)point.X,
                                    (int)point.Y, 0, 0));
                }
            }
            Bounds = p;
        }

        public Rectangle Bounds
        {
            get;
            set;
        }

        /// <summary>
        /// This stays null until the first call to Transform.
        /// </summary>
        public GraphicsPath Path
        {
            get { return m_path; }
        }
    }
    #endregion

}
