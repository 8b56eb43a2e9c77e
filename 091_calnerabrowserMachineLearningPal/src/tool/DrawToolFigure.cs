/*
 * Shows a region mask as a drawable shape. The mask is traced into polygons with holes, mapped to
 * view coordinates through an optional TransformationHelper, and cached in a GraphicsPath that
 * fillShape and outlineShape paint. Setting RegionMask or Transform, or translating, rebuilds that
 * path and the shape's bounds. Selected and Type only change the colours, dash style and line
 * width. Hit tests run on the mask itself, after view rectangles are converted to stack
 * coordinates.
 */
using calnera.browser.drawing;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Threading;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;

namespace calnera.browser.MachineLearningPalette.tool
{
    internal class DrawToolFigure : Shape
    {
        GraphicsPath m_path;
        bool m_selected;
        FigureType m_type;
        TransformationHelper m_transform;
        /// <summary>
        /// This is the figure's geometry in stack coordinates; the view-space path is always
        /// derived from it.
        /// </summary>
        RegionMask m_regionMask = RegionMask.Empty;

        public DrawToolFigure()
        {
            CustomLineStylePattern = new float[] { 2, 4 };
            Fill = true;
            UpdateVisuals();
        }

        /// <summary>
        /// The copy takes colours, fill, dash pattern, location, mask and transform, but not
        /// Selected or Type. The RegionMask setter leaves the copy as FigureType.Normal.
        /// </summary>
        public DrawToolFigure(DrawToolFigure other)
        {
            if (other == null)
                throw new ArgumentNullException();
            CustomLineStylePattern = other.CustomLineStylePattern;
            Fill = other.Fill;
            ForegroundColor = other.ForegroundColor;
            BackgroundColor = other.BackgroundColor;
            // RegionMask is set before Transform, so the path is first built without a transform.
            // It is rebuilt when the Transform setter sees a different value.
            RegionMask = RegionMaskOperations.Copy(other.RegionMask);
            setLocation(other.Location);
            Transform = other.Transform;
            UpdateVisuals();
        }

        public bool Selected
        {
            get => m_selected;
            set
            {
                if (m_selected != value)
                {
                    m_selected = value;
                    UpdateVisuals();
                    Invalidate();
                }
            }
        }

        public FigureType Type
        {
            get => m_type;
            set
            {
                if (m_type != value)
                {
                    m_type = value;
                    UpdateVisuals();
                    Invalidate();
                }
            }
        }

        public TransformationHelper Transform
        {
            get => m_transform;
            set
            {
                // The transform is compared by reference. Changing ZoomX or the offsets on the
                // same TransformationHelper instance does not rebuild the path; only assigning
                // another instance, or null, does.
                if (m_transform != value)
                {
                    m_transform = value;
                    UpdatePath(m_regionMask);
                }
            }
        }

        /// <summary>
        /// Selection overrides type, so a selected figure uses the selection colours. Otherwise
        /// Proposal figures get the proposal colours and all others get the edit colours. Only
        /// Normal figures draw a solid line, and only Proposal figures use width 1.
        /// </summary>
        void UpdateVisuals()
        {
            ForegroundColor = m_selected ? DrawToolColors.SelectionColor : m_type == FigureType.Proposal ? DrawToolColors.ProposalColor : DrawToolColors.EditObjectColor;
            BackgroundColor = m_selected ? DrawToolColors.SelectionFillColor : m_type == FigureType.Proposal ? DrawToolColors.ProposalFillColor : DrawToolColors.EditObjectFillColor;
            LineStyle = m_type == FigureType.Normal ? DashStyle.Solid : DashStyle.Custom;
            LineWidth = m_type == FigureType.Proposal ? 1.0f : 2.0f;
        }

        /// <summary>
        /// Setting a mask rebuilds the path even when the same instance is assigned, and it turns
        /// the figure into a Normal one.
        /// </summary>
        public RegionMask RegionMask
        {
            get => m_regionMask;
            set
            {
                m_regionMask = value;
                UpdatePath(m_regionMask);
                Type = FigureType.Normal;
            }
        }

        void UpdatePath(RegionMask mask)
        {
            if (m_path != null)
                m_path.Dispose();
            // Alternate fill mode lets hole polygons, which are added as separate figures of the
            // same path, render as gaps inside their contour.
            m_path = new GraphicsPath(FillMode.Alternate);
            var rectBounds = System.Drawing.Rectangle.Empty;
            if (mask != null)
            {
                // Holes are kept only at zoom ≤ 1 on both axes. When zoomed in on either axis,
                // ignoreHoles is true.
                var ignoreHoles = (m_transform != null) && ((m_transform.ZoomX > 1) || (m_transform.ZoomY > 1));
                foreach (var polygon in RegionMaskToPolygonBuilder.GetPolygons(mask, ignoreHoles, CancellationToken.None))
                {
                    // Contours with fewer than three points, or a null contour, are skipped and
                    // add nothing to the bounds.
                    if (polygon.Contour?.Count() > 2)
                    {
                        var contour = m_transform != null ? m_transform.TransformPointsToView(polygon.Contour).ToList() : polygon.Contour;
                        m_path.AddPolygon(ConvertPoints(contour));
                        if (polygon.Holes != null)
                        {
                            foreach (var hole in polygon.Holes)
                            {
                                if (hole.Count() > 2)
                                {
                                    var jole = m_transform != null ? m_transform.TransformPointsToView(hole).ToList() : hole;
                                    m_path.AddPolygon(ConvertPoints(jole));
                                }
                            }
                        }
                        // Bounds are gathered from the untransformed contour in stack coordinates
                        // and mapped to view once after the loop. A null mask, or one with no
                        // usable contour, leaves them as Rectangle.Empty.
                        var b = CalulateBounds(polygon.Contour);
                        if (rectBounds.IsEmpty)
                        {
                            rectBounds = b;
                        }
                        else
                        {
                            rectBounds = System.Drawing.Rectangle.Union(rectBounds, b);
                        }
                    }
                }
            }
            if (m_transform != null)
            {
                rectBounds = m_transform.TransformRectangleToView(rectBounds);
            }
            setBounds(rectBounds);
            Invalidate();
        }

        protected override void fillShape(Graphics graphics, Rectangle clipRectangle)
        {
            if (m_path != null)
            {
                using (Brush b = createBrush())
                    graphics.FillPath(b, m_path);
            }
        }

        protected override void outlineShape(Graphics graphics, Rectangle clipRectangle)
        {
            if (m_path != null)
            {
                using (Pen p = createPen())
                    graphics.DrawPath(p, m_path);
            }
        }

        /// <summary>
        /// dx and dy arrive in view pixels and are divided by the zoom. With ZoomX 4, a drag of 6
        /// view pixels moves the mask Math.Round(1.5) = 2 stack pixels, because Math.Round rounds
        /// halves to even. base.translate then receives these scaled values.
        /// </summary>
        public override void translate(int dx, int dy)
        {
            if (m_regionMask != null)
            {
                if (m_transform != null)
                {
                    dx = (int)Math.Round(dx / m_transform.ZoomX);
                    dy = (int)Math.Round(dy / m_transform.ZoomY);
                }
                m_regionMask = RegionMask.Translate(m_regionMask, dx, dy);
                UpdatePath(m_regionMask);
            }
            base.translate(dx, dy);
        }

        /// <summary>
        /// The rectangle is in view coordinates and is converted to stack coordinates to be
        /// compared with the mask. A null mask never intersects.
        /// </summary>
        public override bool intersects(Rectangle rect)
        {
            if (m_regionMask == null)
                return false;
            var bounds = new Bounds2D(rect.Left, rect.Top, rect.Right, rect.Bottom);
            if (m_transform != null)
                bounds = m_transform.TransformBoundsToStack(bounds);
            var mask = new RectangleRegionMask(bounds);
            return Intersects(mask);
        }

        public bool Intersects(RegionMask mask)
        {
            if (m_regionMask == null)
                return false;
            return RegionMaskOperations.Intersect(m_regionMask, mask);
        }

        /// <summary>
        /// Returns the smallest rectangle holding all the points, with width and height computed as
        /// max minus min. Points (1,2) and (4,7) give (1,2,3,5).
        /// </summary>
        static System.Drawing.Rectangle CalulateBounds(List<Point2D> points)
        {
            int minX = int.MaxValue;
            int minY = int.MaxValue;
            int maxX = int.MinValue;
            int maxY = int.MinValue;
            foreach (var pt in points)
            {
                if (pt.X < minX)
                    minX = pt.X;
                if (pt.X > maxX)
                    maxX = pt.X;
                if (pt.Y < minY)
                    minY = pt.Y;
                if (pt.Y > maxY)
                    maxY = pt.Y;
            }
            return new Rectangle(minX, minY, maxX - minX, maxY - minY);
        }

        static Point[] ConvertPoints(List<Point2D> source)
        {
            Point[] points = new Point[source.Count];
            for (int i = 0; i < source.Count; i++)
                points[i] = source[i];
            return points;
        }
    }
}
