using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// "ClosedBezier" graphic element type
    /// </summary>
    [GraphicElement("BezierGraphics", "Overlay", "Zenlelio.Micro.ResourcePool;Zenlelio.Micro.Resources.Icons.OverlayClosedBezier", FeatureGroup.Region2d, FeatureGroup.Image)]
    public class BezierGraphics : PolygonGraphics
    {
        #region Fields

        private const double Tolerance = 0.1;

        [LocalizationKeyConstant(GroupKey = "GraphicElement")]
        private const string CategoryString = "BezierGraphics";

        private static readonly object SyncObject = new object();

        private Geometry approximatePolylineGeometry;

        private List<Point> lastPoints;

        private List<Point> curvePoints;

        private bool lastClosed;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="BezierGraphics"/> class.
        /// </summary>
        public BezierGraphics() : this(CategoryString)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BezierGraphics"/> class.
        /// </summary>
        protected BezierGraphics(string category)
            : base(category)
        {
            SetMetadata(new GraphicElementMetadata(
                            GraphicElementMetadata.GraphicElementFeatures.HasLines |
                            GraphicElementMetadata.GraphicElementFeatures.HasFill |
                            GraphicElementMetadata.GraphicElementFeatures.HasText |
                            GraphicElementMetadata.GraphicElementFeatures.HasAnnotation));
        }

        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// Gets the approximate polyline geometry.
        /// </summary>
        /// <value>The approximate polyline geometry.</value>
        /// <remarks>
        /// The apporiamate polyline is the accurate polyine of the curve within the given tolerance, which is a compromises between speed
        /// and accuracy.
        /// </remarks>
        public Geometry ApproximatePolylineGeometry
        {
            get { return approximatePolylineGeometry; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can enable analysis.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance can enable analysis; otherwise, <c>false</c>.
        /// </value>
        public override bool CanEnableAnalysis
        {
            get
            {
                return Closed;
            }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Indicates whether the object supports animation
        /// </summary>
        /// <returns></returns>
        public override bool SupportsAnimation()
        {
            return true;
        }
        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// Render function.
        /// </summary>
        /// <param name="drawingContext">The drawing context.</param>
        /// <param name="renderContext">RenderContext.</param>
        protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            using (TimingSection timingSection = new TimingSection(typeof(BezierGraphics), 2, "RenderCore", "RenderCore"))
            {
                // Open curves with at least two points need line endings; the two neighbouring
                // points give the end directions, so Points[1] and Points[pointCount - 2] exist
                // here.
                if (!Closed && Points.Count > 1)
                {
                    Geometry beginGeom, endGeom;
                    Point beginPoint = new Point(Points[0].X, Points[0].Y);
                    // The angle points from the second point towards the first, rotated by half a
                    // turn, so the ending faces outward along the curve.
                    double angle = Math.Atan2(beginPoint.Y - Points[1].Y, beginPoint.X - Points[1].X) + Math.PI;
                    beginGeom = this.CreateLineEndingGeometry(beginPoint, angle, LineBeginStyle, ref beginPoint, renderContext.Scale);

                    int pointCount = Points.Count;
                    Point endPoint = new Point(Points[pointCount - 1].X, Points[pointCount - 1].Y);
                    angle = Math.Atan2(endPoint.Y - Points[pointCount - 2].Y, endPoint.X - Points[pointCount - 2].X) + Math.PI;
                    endGeom = this.CreateLineEndingGeometry(endPoint, angle, LineEndStyle, ref endPoint, renderContext.Scale);

                    // The curve is built from a copy, so moving an end point to where its ending
                    // geometry attaches never changes the stored points.
                    Point[] finalPoints = new Point[pointCount];
                    Points.CopyTo(finalPoints, 0);

                    if (beginGeom != null)
                    {
                        drawingContext.DrawGeometry(this.Stroke, this.GetLinePen(renderContext), beginGeom);
                        // The end point is replaced only when an ending was drawn; without one the
                        // curve keeps its original end.
                        finalPoints[0] = beginPoint;
                    }

                    if (endGeom != null)
                    {
                        drawingContext.DrawGeometry(this.Stroke, this.GetLinePen(renderContext), endGeom);
                        finalPoints[pointCount - 1] = endPoint;
                    }

                    // Filled and closed both follow Closed, so in this branch the curve is always
                    // open and unfilled.
                    drawingContext.DrawGeometry(this.GetFillBrush(), this.GetLinePen(renderContext), GetGeometryFromPoints(finalPoints, this.Closed, this.Closed));
                }
                else
                {
                    drawingContext.DrawGeometry(this.GetFillBrush(), this.GetLinePen(renderContext), this.GetGeometry());
                }
            }
        }

        /// <summary>
        /// See <see cref="GraphicElement.GetIconNameCore"/>.
        /// </summary>
        /// <returns>See <see cref="GraphicElement.GetIconNameCore"/>.</returns>
        protected override string GetIconNameCore()
        {
            return "OverlayClosedBezier";
        }

        /// <summary>
        /// Returns the geometry of the element.
        /// </summary>
        /// <param name="filled">If true, the geometry is for fill; otherwise it is for stroking.</param>
        /// <param name="closed">If true, a closed geometry is returned if <paramref name = "filled"/> is also true;
        /// otherwise, return the geometry with the last and first points being the same.</param>
        /// <returns>
        /// The geometry of the element.
        /// </returns>
        protected override Geometry CreateGeometryCore(bool filled, bool closed)
        {
            using (TimingSection timingSection = new TimingSection(typeof(BezierGraphics), 1, "CreateGeometryCore", "CreateGeometryCore"))
            {
                Geometry geometry = GetGeometryFromPoints(Points, filled, closed);

                // Only calculate polyline approximated geometry in UI thread
                if (geometry != null && this.CreationDispatcher.CheckAccess())
                {
                    this.approximatePolylineGeometry = geometry.GetFlattenedPathGeometry(Tolerance, ToleranceType.Absolute);
                }

                return geometry;
            }
        }

        /// <summary>
        /// Returns the geometry of the segment for the given endPoints.
        /// </summary>
        /// <param name="startPoint">The first end point.</param>
        /// <param name="endPoint">The second end point.</param>
        /// <returns>
        /// The geometry of the path second.
        /// </returns>
        protected override Geometry GetSegmentGeometryCore(Point startPoint, Point endPoint)
        {
            // Only control points the element actually holds can be matched in the flattened path;
            // below three points the shape is a plain line, which the base handles.
            if (this.approximatePolylineGeometry == null ||
                !this.Points.Contains(startPoint) ||
                !this.Points.Contains(endPoint) ||
                this.Points.Count < 3)
            {
                return base.GetSegmentGeometryCore(startPoint, endPoint);
            }

            PathGeometry pathGeometry = this.approximatePolylineGeometry as PathGeometry;

            if (pathGeometry != null)
            {
                foreach (PathFigure pathFigure in pathGeometry.Figures)
                {
                    // Closed geometry
                    if (pathFigure.Segments.Count == this.Points.Count)
                    {
                        for (int i = 0; i < pathFigure.Segments.Count; i++)
                        {
                            PathSegment pathSegment = pathFigure.Segments[i];
                            if (pathSegment is PolyLineSegment)
                            {
                                PointCollection pointCollection = (pathSegment as PolyLineSegment).Points;

                                Geometry geometry = GetGeometryFromSegment(pointCollection, startPoint, endPoint);

                                if (geometry != null)
                                {
                                    return geometry;
                                }
                            }
                        }
                    }
                    // Open bezier geometry
                    else if (pathFigure.Segments.Count == 2 * this.Points.Count)
                    {
                        IList<Point> points = new List<Point>();
                        points.Add(pathFigure.StartPoint);

                        for (int i = 0; i < pathFigure.Segments.Count / 2; i++)
                        {
                            PolyLineSegment pathSegment = pathFigure.Segments[2 * i] as PolyLineSegment;

                            if (pathSegment != null)
                            {
                                foreach (var point in pathSegment.Points)
                                {
                                    points.Add(point);
                                }

                                LineSegment linesegment = pathFigure.Segments[2 * i + 1] as LineSegment;
                                if (linesegment != null)
                                {
                                    points.Add(linesegment.Point);
                                }

                                Geometry geometry = GetGeometryFromSegment(points, startPoint, endPoint);

                                if (geometry != null)
                                {
                                    return geometry;
                                }
                                else
                                {
                                    // The last line end is kept so the next piece starts where
                                    // this one stopped.
                                    points.Clear();
                                    if (linesegment != null)
                                    {
                                        points.Add(linesegment.Point);
                                    }
                                }
                            }
                        }
                    }
                    // Open geometry
                    else
                    {
                        IList<Point> pointCollection = new List<Point>();
                        pointCollection.Add(pathFigure.StartPoint);
                        for (int i = 0; i < pathFigure.Segments.Count; i++)
                        {
                            PathSegment pathSegment = pathFigure.Segments[i];
                            PolyLineSegment polyLineSegment = pathSegment as PolyLineSegment;

                            if (polyLineSegment != null)
                            {
                                foreach (var point in polyLineSegment.Points)
                                {
                                    pointCollection.Add(point);
                                }
                            }
                            else
                            {
                                LineSegment lineSegment = pathSegment as LineSegment;
                                if (lineSegment != null)
                                {
                                    pointCollection.Add(lineSegment.Point);
                                }
                            }
                        }

                        return GetGeometryFromSegment(pointCollection, startPoint, endPoint);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Copies a collection of Point structures from this instance to a compatible one-dimensional System.Array,
        /// starting at a particular System.Array index.
        /// </summary>
        /// <returns>
        /// The points of the polygon element. When the <see cref="IClippable.Closed" /> flag returns <see langword="true" />,
        /// the points are seen as a closed polygon, i.e. the first point as well as the last point should be part of the
        /// point list in that case.
        /// </returns>
        protected override IList<Point> GetPointsCore()
        {
            return this.GetBezierCurvePoints();
        }

        #endregion Protected Methods

        /// <summary>
        /// Gets the geometry from the points.
        /// </summary>
        /// <param name="points">The points.</param>
        /// <param name="filled">if set to <c>true</c> [filled].</param>
        /// <param name="closed">if set to <c>true</c> [closed].</param>
        /// <returns>The geometry.</returns>
        private static Geometry GetGeometryFromPoints(IList<Point> points, bool filled, bool closed)
        {
            // Fewer than two points give no geometry; exactly two give a straight line.
            if (points == null || points.Count < 2)
            {
                return null;
            }

            Geometry geometry;

            if (points.Count < 3)
            {
                geometry = new LineGeometry(points[0], points[1]);
            }
            else
            {
                IList<Point> allControlPoints = new List<Point>();
                if (closed)
                {
                    GeometryHelper.ComputeCloseBezierControlPoints(points, allControlPoints);
                }
                else
                {
                    GeometryHelper.ComputeOpenBezierControlPoints(points, allControlPoints);
                }

                if (allControlPoints.Count < 2)
                {
                    return null;
                }

                IList<Point> bezierPoints = new List<Point>();

                // With n points, an open curve uses 3n - 1 entries and a closed one 3n + 1; entry
                // 0 starts the figure, so the loop adds the rest. For n = 4 open, entries 1 to 10
                // are added.
                int numberOfControlPoints = 3 * points.Count - 1;
                if (closed)
                {
                    numberOfControlPoints = 3 * points.Count + 1;
                }

                for (int i = 1; i < numberOfControlPoints; ++i)
                {
                    bezierPoints.Add(allControlPoints[i]);
                }

                geometry = new StreamGeometry();
                using (StreamGeometryContext context = (geometry as StreamGeometry).Open())
                {
                    context.BeginFigure(allControlPoints[0], filled, closed);
                    context.PolyBezierTo(bezierPoints, isStroked: true, isSmoothJoin: true);
                }

                if (closed)
                {
                    (geometry as StreamGeometry).FillRule = FillRule.Nonzero;
                }

                // Freezing lets the geometry be shared across threads and cached by WPF.
                geometry.Freeze();
            }

            return geometry;
        }

        /// <summary>
        /// Gets the geometry of the segment for the given endPoints.
        /// </summary>
        /// <param name="points">The point collection.</param>
        /// <param name="startPoint">The first end point.</param>
        /// <param name="endPoint">The second end point.</param>
        /// <returns>
        /// The geometry of the path second.
        /// </returns>
        private static Geometry GetGeometryFromSegment(IList<Point> points, Point startPoint, Point endPoint)
        {
            if (points == null || points.Count < 2)
            {
                return null;
            }

            int startIndex = 0;
            int endIndex = 0;
            // The nearest flattened point is found for each end; both must lie within one unit,
            // otherwise no segment is returned.
            double minDistanceToStarPoint = Double.MaxValue;
            double minDistanceToEndPoint = Double.MaxValue;
            for (int i = 0; i < points.Count; i++)
            {
                double distanceToStarPoint = (Point.Subtract(startPoint, points[i])).Length;
                double distanceToEndPoint = (Point.Subtract(endPoint, points[i])).Length;
                if (minDistanceToStarPoint > distanceToStarPoint)
                {
                    minDistanceToStarPoint = distanceToStarPoint;
                    startIndex = i;
                }

                if (minDistanceToEndPoint > distanceToEndPoint)
                {
                    minDistanceToEndPoint = distanceToEndPoint;
                    endIndex = i;
                }
            }

            if (minDistanceToStarPoint < 1 && minDistanceToEndPoint < 1)
            {
                IList<Point> pointCollection = new List<Point>();

                // When the start comes after the end, the run wraps past the last point to the
                // front, stopping before the end index.
                if (startIndex < endIndex)
                {
                    for (int i = startIndex; i <= endIndex; ++i)
                    {
                        pointCollection.Add(points[i]);
                    }
                }
                else
                {
                    for (int i = startIndex; i < points.Count; ++i)
                    {
                        pointCollection.Add(points[i]);
                    }

                    for (int i = 0; i < endIndex; ++i)
                    {
                        pointCollection.Add(points[i]);
                    }
                }

                // A single point cannot form a line, so that case gives null.
                if (pointCollection.Count > 1)
                {
                    Geometry geometry = new StreamGeometry();
                    using (StreamGeometryContext context = (geometry as StreamGeometry).Open())
                    {
                        context.BeginFigure(pointCollection[0], isFilled: false, isClosed: false);
                        context.PolyLineTo(pointCollection, isStroked: true, isSmoothJoin: true);
                    }

                    geometry.Freeze();
                    return geometry;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the Bezier curve points of the element.
        /// </summary>
        /// <returns>
        /// The points that form the Bezier curve of the element.
        /// </returns>
        private List<Point> GetBezierCurvePoints()
        {
            // Below three points there is no curve, so a copy of the points is returned and the
            // cache is left untouched.
            if (this.Points.Count < 3)
            {
                return new List<Point>(this.Points);
            }

            // The lock is shared by all instances, so only one element recomputes its cache at a
            // time.
            lock (SyncObject)
            {
                // Store back Points if curvePoints is not already calculated or Points has been modified
                if (ArePointsChanged() || lastClosed != Closed)
                {
                    lastClosed = Closed;
                    lastPoints = new List<Point>();
                    foreach (Point point in this.Points)
                    {
                        lastPoints.Add(point);
                    }

                    curvePoints = GeometryHelper.ComputeBezierCurvePoints(this.Points, Closed, true, BezierGraphics.Tolerance);
                }
            }

            return curvePoints;
        }

        /// <summary>
        /// Arrays the points are changed.
        /// </summary>
        /// <returns>
        /// True if the points are cahnged.
        /// </returns>
        private bool ArePointsChanged()
        {
            // A missing copy or a different count always counts as a change; otherwise points are
            // compared one by one.
            if (lastPoints == null || lastPoints.Count != this.Points.Count)
            {
                return true;
            }

            for (int i = 0; i < this.Points.Count; ++i)
            {
                if (lastPoints[i] != this.Points[i])
                {
                    return true;
                }
            }

            return false;
        }
    }
}
