/*
 * Models a straight overlay line between two points, stored as four doubles, with default ends at
 * (0,0) and (1,1). The property setters and the bulk setters write those fields and raise change
 * notifications for the coordinates, "Geometry" and, in most paths, "Angle". Rendering builds the
 * line plus optional begin and end markers, and the end marker can be moved to a custom position
 * with an extra angle offset. PrepareRender repositions attached texts before each render,
 * reversing their direction for lines that point leftwards. Handles come from the visibleHandles
 * ids, and geometry is saved and loaded under an XML element named "Geometry".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using Nito.Comparers;

using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Graphics
{
    [GraphicElement("LineGraphics", "Overlay", "Zenlelio.Micro.ResourcePool;Zenlelio.Micro.Resources.Icons.OverlayLine", FeatureGroup.Line, FeatureGroup.Image)]
    [SimplyConnectedManifold(1)]
    public class LineGraphics : GraphicElement
    {
        /// <summary>
        /// Identifiers of the visible handles
        /// </summary>
        public List<int> VisibleHandles {
            // Returns the live list rather than a copy, so callers that add or remove ids change
            // which handles GetLineHandles builds and which ones the adorner layer renders.
            get { return visibleHandles; }
        }

        /// <summary>
        /// Angle to X axis.
        /// </summary>
        public double Angle {
            // Signed angle in degrees from the positive X axis to the start-to-end vector, e.g.
            // (0,0)-(0,1) gives 90; it is computed on each read and never stored.
            get { return Vector.AngleBetween(new Vector(1, 0), new Vector(X2 - X1, Y2 - Y1)); }
        }

        /// <summary>
        /// The X point 1.
        /// </summary>
        public double X1 {
            get { return x1; }
            set {
                // AreClose filters near-equal values, so assigning the current value raises no
                // notifications; on a real change Geometry, the coordinate (as a visual property)
                // and Angle are raised in that order.
                if (!DoubleUtility.AreClose(x1, value)) {
                    x1 = value;
                    OnPropertyChanged("Geometry");
                    OnVisualPropertyChanged("X1");
                    OnPropertyChanged("Angle");
                }
            }
        }

        /// <summary>
        /// The Y point 1.
        /// </summary>
        public double Y1 {
            get { return y1; }
            set {
                if (!DoubleUtility.AreClose(y1, value)) {
                    y1 = value;
                    OnPropertyChanged("Geometry");
                    OnVisualPropertyChanged("Y1");
                    OnPropertyChanged("Angle");
                }
            }
        }

        /// <summary>
        /// The X point 2.
        /// </summary>
        public double X2 {
            get { return x2; }
            set {
                if (!DoubleUtility.AreClose(x2, value)) {
                    x2 = value;
                    OnPropertyChanged("Geometry");
                    OnVisualPropertyChanged("X2");
                    OnPropertyChanged("Angle");
                }
            }
        }

        /// <summary>
        /// The Y point 2.
        /// </summary>
        public double Y2 {
            get { return y2; }
            set {
                if (!DoubleUtility.AreClose(y2, value)) {
                    y2 = value;
                    OnPropertyChanged("Geometry");
                    OnVisualPropertyChanged("Y2");
                    OnPropertyChanged("Angle");
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the text is flipped horizontally.
        /// </summary>
        public bool IsTextFlipped
        {
            // Reports flipped only while texts are element-aligned; with any other rotation
            // behavior it returns false even when the stored flag is set.
            get { return isTextFlipped && TextRotationBehavior == TextRotationBehavior.ElementAligned; }

            // Compares against the raw field, not the getter, so the notification tracks changes
            // of the stored flag regardless of TextRotationBehavior.
            private set
            {
                if (value != isTextFlipped)
                {
                    isTextFlipped = value;
                    OnThisPropertyChanged("IsTextFlipped");
                }
            }
        }

        [LocalizationKeyConstant(GroupKey = "GraphicElement")]
        private const string TheCategory = "LineGraphics";

        private double x1;
        private double y1;
        private double x2 = 1;
        private double y2 = 1;

        private bool isTextFlipped;
        /// <summary>
        /// Handle ids: 1 adds a start handle and 2 an end handle; 0 switches the move handle to a
        /// rotated center handle; in the adorner layer, handles with negative ids render even when
        /// they are not listed.
        /// </summary>
        private List<int> visibleHandles;

        /// <summary>
        /// While false, the two fields below are ignored, and the end marker sits on (X2, Y2) with
        /// no added angle offset.
        /// </summary>
        private bool isCustomLineEndingPositionEnabled;
        private Point customEndLineEndingPosition;
        /// <summary>
        /// Offset in radians added to the end marker's direction; only read through
        /// GetEndLineEndingAngleOffset.
        /// </summary>
        private double customEndLineEndingAngleOffset;

        private enum ArrowOrigin
        {
            Begin,
            End
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LineGraphics"/> class.
        /// </summary>
        public LineGraphics()
            : this(TheCategory)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="LineGraphics"/> class.
        /// </summary>
        /// <param name="category">The category.</param>
        protected LineGraphics(string category)
            : base(category)
        {
            // Runs for both constructors, so subclasses passing their own category still get the
            // line features, the default handle ids and outside element-aligned text.
            InitState();
        }

        /// <summary>
        /// Initializes the line.
        /// </summary>
        /// <param name="startPoint">The start point.</param>
        /// <param name="endPoint">The end point.</param>
        public void Init(Point startPoint, Point endPoint)
        {
            // Each assignment goes through its property setter, so up to four separate rounds of
            // Geometry/coordinate/Angle notifications can fire.
            X1 = startPoint.X;
            Y1 = startPoint.Y;
            X2 = endPoint.X;
            Y2 = endPoint.Y;
        }

        /// <summary>
        /// Sets the line endpoint.
        /// </summary>
        /// <remarks>Changing individual values has the advantage of raising a single notification per changed value.</remarks>
        /// <param name="x1">The new x1 value.</param>
        /// <param name="y1">The new y1 value.</param>
        /// <param name="x2">The new x2 value.</param>
        /// <param name="y2">The new y2 value.</param>
        public void SetLineStartAndEnd(
            double? x1,
            double? y1,
            double? x2,
            double? y2)
        {
            // A null argument keeps that coordinate. All fields are written before any event
            // fires, so a listener sees the final four values; e.g. (null, 5, null, null) with y1
            // = 0 raises Y1, Geometry and Angle once each.
            bool x1Changed = false;
            bool y1Changed = false;
            bool x2Changed = false;
            bool y2Changed = false;

            if (x1.HasValue && !DoubleUtility.AreClose(x1.Value, this.x1))
            {
                this.x1 = x1.Value;
                x1Changed = true;
            }

            if (y1.HasValue && !DoubleUtility.AreClose(y1.Value, this.y1))
            {
                this.y1 = y1.Value;
                y1Changed = true;
            }

            if (x2.HasValue && !DoubleUtility.AreClose(x2.Value, this.x2))
            {
                this.x2 = x2.Value;
                x2Changed = true;
            }

            if (y2.HasValue && !DoubleUtility.AreClose(y2.Value, this.y2))
            {
                this.y2 = y2.Value;
                y2Changed = true;
            }

            if (x1Changed)
            {
                OnPropertyChanged("X1");
            }

            if (y1Changed)
            {
                OnPropertyChanged("Y1");
            }

            if (x2Changed)
            {
                OnPropertyChanged("X2");
            }

            if (y2Changed)
            {
                OnPropertyChanged("Y2");
            }

            if (x1Changed || y1Changed || x2Changed || y2Changed)
            {
                OnVisualPropertyChanged("Geometry");
                OnPropertyChanged("Angle");
            }
        }

        /// <summary>
        /// Scales the image transform.
        /// </summary>
        /// <param name="scale">The scale.</param>
        public override void ScaleImageTransform(double scale)
        {
            // Scales both endpoints about the origin after the base class scales its own state,
            // e.g. scale 2 turns (1,1)-(3,1) into (2,2)-(6,2).
            base.ScaleImageTransform(scale);
            X1 *= scale;
            Y1 *= scale;
            X2 *= scale;
            Y2 *= scale;
        }

        /// <summary>
        /// Returns the length of the line.
        /// </summary>
        public double GetLength()
        {
            // Euclidean distance between the endpoints, e.g. (0,0)-(3,4) gives 5; zero when both
            // points coincide.
            Vector v = new Vector(X2 - X1, Y2 - Y1);
            return v.Length;
        }

        /// <summary>
        /// Sets a custom position for the line ending and the angle offset of the line ending.
        /// </summary>
        /// <param name="endLineEndingPosition">Position of the line ending</param>
        /// <param name="endLineEndingAngleOffset">Angle of the line ending in radians</param>
        public void SetCustomLineEnding(Point endLineEndingPosition, double endLineEndingAngleOffset)
        {
            // No notification is raised, so the new ending shows up only the next time the
            // geometry with endings is rebuilt.
            customEndLineEndingPosition = endLineEndingPosition;
            customEndLineEndingAngleOffset = endLineEndingAngleOffset;
            isCustomLineEndingPositionEnabled = true;
        }

        /// <summary>
        /// Sets the position of the line ending to its default behavior. The line will end with its coordinates of (x2, y2).
        /// </summary>
        public void SetDefaultLineEnding()
        {
            // The stored position and offset are left in place, but nothing reads them again until
            // SetCustomLineEnding overwrites them.
            isCustomLineEndingPositionEnabled = false;
        }

        /// <summary>
        /// Moves the custom line ending part of the line graphic by (dx, dy)
        /// </summary>
        /// <param name="dx">shift parallel to x-axis</param>
        /// <param name="dy">shift parallel to y-axis</param>
        public void MoveCustomLineEnding(double dx, double dy)
        {
            // With the default ending the marker already follows (X2, Y2), so there is no separate
            // position to move.
            if (!isCustomLineEndingPositionEnabled)
            {
                return;
            }

            customEndLineEndingPosition = new Point(customEndLineEndingPosition.X + dx, customEndLineEndingPosition.Y + dy);
        }

        /// <summary>
        /// Sets the geometry.
        /// </summary>
        /// <param name="newX1">The point1 x.</param>
        /// <param name="newY1">The point1 y.</param>
        /// <param name="newX2">The point2 x.</param>
        /// <param name="newY2">The point2 y.</param>
        /// <remarks>Use the Init method when initializing this graphic. This method is used to modify an existing line.</remarks>
        public virtual void SetLine(double newX1, double newY1, double newX2, double newY2)
        {

            // Differences are tested against double.Epsilon, so any nonzero change counts, unlike
            // the AreClose checks elsewhere. Each coordinate is announced right after its own
            // write, and only Geometry follows at the end, without Angle.
            bool changed = false;

            if (Math.Abs(x1 - newX1) > double.Epsilon)
            {
                x1 = newX1;
                changed = true;

                OnPropertyChanged("X1");
            }

            if (Math.Abs(y1 - newY1) > double.Epsilon)
            {
                y1 = newY1;
                changed = true;

                OnPropertyChanged("Y1");
            }

            if (Math.Abs(x2 - newX2) > double.Epsilon)
            {
                x2 = newX2;
                changed = true;

                OnPropertyChanged("X2");
            }

            if (Math.Abs(y2 - newY2) > double.Epsilon)
            {
                y2 = newY2;
                changed = true;

                OnPropertyChanged("Y2");
            }

            if (changed)
            {
                OnVisualPropertyChanged("Geometry");
            }
        }

        /// <summary>
        /// Sets the line graphics default size.
        /// </summary>
        public virtual void SetDefaultSize()
        {
            // Keeps the start point and direction and resets the length to DefaultSize.Width, e.g.
            // (0,0)-(0,10) is 90 degrees, or pi/2 in radians, so with a width of 50 the end
            // becomes about (0, 50).
            var v1 = new Vector(1, 0);
            var v2 = new Vector(X2 - X1, Y2 - Y1);
            double a1 = Vector.AngleBetween(v1, v2) * Math.PI / 180.0;
            X2 = X1 + DefaultSize.Width * Math.Cos(a1);
            Y2 = Y1 + DefaultSize.Width * Math.Sin(a1);
        }

        /// <summary>
        /// Rotates the element around its center.
        /// </summary>
        /// <param name="angle">The angle of rotation.</param>
        public void Rotate(double angle)
        {
            // Rotates about the element center reported by CenterX and CenterY; the angle is in
            // degrees.
            Rotate(angle, new Point(CenterX, CenterY));
        }

        /// <summary>
        /// Rotates the element around a specified point.
        /// </summary>
        /// <param name="angle">The angle of rotation.</param>
        /// <param name="center">The center point.</param>
        public void Rotate(double angle, Point center)
        {
            // Both endpoints are rotated about the same center and applied together through
            // SetLine, so the line keeps its length.
            Point p1 = new Point(X1, Y1);
            Point p2 = new Point(X2, Y2);

            Point tp1 = GraphicsHelper.RotatePointAngleInDegree(p1, center.X, center.Y, angle);
            Point tp2 = GraphicsHelper.RotatePointAngleInDegree(p2, center.X, center.Y, angle);
            SetLine(tp1.X, tp1.Y, tp2.X, tp2.Y);
        }

        /// <summary>
        /// Returns the point at line center.
        /// </summary>
        /// <param name="position">The relative position (not used).</param>
        /// <returns></returns>
        public override Point GetScreenAlignedTextAnchorPoint(RelativePosition position)
        {
            // The position argument is ignored; screen-aligned text always anchors at the element
            // center.
            return new Point(CenterX, CenterY);
        }

        /// <summary>
        /// Renders the graphic.
        /// </summary>
        /// <param name="drawingContext">The drawing context.</param>
        /// <param name="renderContext">The render context.</param>
        protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            // The stroke brush is passed both as fill and through the pen, so closed marker shapes
            // are filled in the line color.
            Geometry lineEndingsGeometry = GetGeometryWithLineEndings();

            if (lineEndingsGeometry != null)
            {
                drawingContext.DrawGeometry(Stroke, GetLinePen(renderContext), lineEndingsGeometry);
            }
        }

        /// <summary>
        /// Prepares the graphics for rendering.
        /// </summary>
        /// <param name="renderContext">The render context.</param>
        protected override void PrepareRender(RenderContext renderContext)
        {
            // Text placement depends on the current endpoints, stroke thickness and rotation, so
            // it is recalculated before each render.
            RecalculateTextPositions();
        }

        /// <summary>
        /// Renders the adorner layer.
        /// </summary>
        /// <param name="drawingContext">The drawing context.</param>
        /// <param name="renderContext">The render context.</param>
        protected override void RenderAdornerLayerCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            // The brush and pen are fetched once and reused for every handle.
            Brush handleBrush = SharedResources.HandleBrush;
            Pen handlePen = GetHandlePen(renderContext);
            var handles = GetHandles();
            foreach (Handle handle in handles)
            {
                var index = (int)handle.OwnerContext;
                // && binds tighter than ||, so a handle with a negative id always renders, while
                // any other handle renders only when its id is in visibleHandles.
                if (visibleHandles != null && visibleHandles.Contains(index) || index < 0)
                {
                    handle.Render(drawingContext, handleBrush, handlePen);
                }
            }
        }

        /// <summary>
        /// Gets the handles.
        /// </summary>
        /// <returns></returns>
        protected override HandleCollection GetHandlesCore()
        {
            // Returns null when VisibleHandles is null, because GetLineHandles exits early in that
            // case.
            HandleCollection handles = GetLineHandles(this, new Point(X1, Y1), new Point(X2, Y2), VisibleHandles);
            return handles;
        }

        /// <summary>
        /// Intersects with rect
        /// </summary>
        /// <param name="rect">The rect.</param>
        /// <returns></returns>
        protected override bool IntersectsRectCore(RotatedRect rect)
        {
            // Uses the plain line without markers, so arrow heads do not count toward the hit
            // test.
            Geometry lineGraphicGeometry = GetGeometry();
            RectangleGeometry rectGeometry = rect.ToGeometry();

            if (lineGraphicGeometry != null)
            {
                // A line shorter than 1e-6 in both directions is tested by its start point alone;
                // if that point lies outside the rect, the widened test below still runs.
                if (lineGraphicGeometry.Bounds.Width < 1e-6)
                {
                    if (lineGraphicGeometry.Bounds.Height < 1e-6 && rectGeometry.FillContains(new Point(X1, Y1)))
                    {
                        return true;
                    }
                }

                // Widens the line to twice the handle size so a selection rectangle near a thin
                // line still counts, then applies the element rotation before testing.
                Pen strokePen = new Pen(Stroke, HandleSize * 2);
                Geometry geW = lineGraphicGeometry.GetWidenedPathGeometry(strokePen);

                Transform rotTr = GetRotateTransform(false);
                geW = GeometryHelper.GetTransformedGeometry(geW, rotTr);
                IntersectionDetail id = rectGeometry.FillContainsWithDetail(geW);

                // Any overlap reported by FillContainsWithDetail, whether intersecting or fully
                // contained, counts as a hit.
                if (id != IntersectionDetail.Empty)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Initializes the specified start point.
        /// </summary>
        /// <param name="startPoint">The start point.</param>
        protected override void InitCore(Point startPoint)
        {
            // Starts as a 1x1 diagonal from the click point, e.g. (10,10) to (11,11), so the line
            // has a direction and nonzero length right away.
            X1 = startPoint.X;
            Y1 = startPoint.Y;
            X2 = startPoint.X + 1;
            Y2 = startPoint.Y + 1;
        }

        /// <summary>
        /// Gets the icon name.
        /// </summary>
        /// <returns></returns>
        protected override string GetIconNameCore()
        {
            return "OverlayLine";
        }

        /// <summary>
        /// Gets just the geometry (without line endings).
        /// </summary>
        /// <returns> The Geometry </returns>
        protected override System.Windows.Media.Geometry GetGeometryCore()
        {
            // Endpoints only, without the begin and end markers; IntersectsRectCore relies on this
            // plain form.
            var geometry = new LineGeometry(new Point(X1, Y1), new Point(X2, Y2));
            return geometry;
        }

        /// <summary>
        /// Gets the geometry with line endings.
        /// </summary>
        /// <returns>The Geometry.</returns>
        protected Geometry GetGeometryWithLineEndings()
        {
            Geometry finalGeometry;
            LineGeometry geometry = new LineGeometry();
            geometry.StartPoint = new Point(X1, Y1);
            geometry.EndPoint = new Point(X2, Y2);

            Geometry startLineEndingGeometry;
            Geometry endLineEndingGeometry;

            // Passed by ref so CreateLineEndingGeometry can move it; the moved value replaces the
            // drawn start only when a start marker is created.
            Point startPoint = new Point(X1, Y1);
            // The angle points from end to start, so the start marker gets angle + PI and the end
            // marker gets angle itself. The custom offset is added only to the end marker.
            double angle = Math.Atan2(Y1 - Y2, X1 - X2);

            // Example: for (0,0)-(10,0), Atan2(0, -10) is pi, so the start marker gets 2*pi and
            // the end marker gets pi, plus any custom offset.
            startLineEndingGeometry = CreateLineEndingGeometry(new Point(X1, Y1), angle + Math.PI, LineBeginStyle,  ref startPoint,  LastRenderScale);

            // The end marker is placed at the custom position when one is enabled, otherwise at
            // (X2, Y2).
            Point endLineEndingPosition = GetEndLineEndingPosition();

            endLineEndingGeometry = CreateLineEndingGeometry(new Point(endLineEndingPosition.X, endLineEndingPosition.Y), angle + GetEndLineEndingAngleOffset(), LineEndStyle, ref endLineEndingPosition, LastRenderScale);

            // When neither marker is produced, the bare line is returned without a group.
            if (startLineEndingGeometry != null || endLineEndingGeometry != null)
            {
                GeometryGroup lineAndEndingGeometry = new GeometryGroup();

                if (startLineEndingGeometry != null)
                {
                    lineAndEndingGeometry.Children.Add(startLineEndingGeometry);
                    // The line starts where CreateLineEndingGeometry left startPoint, not
                    // necessarily at (X1, Y1).
                    geometry.StartPoint = startPoint;
                }

                if (endLineEndingGeometry != null)
                {
                    lineAndEndingGeometry.Children.Add(endLineEndingGeometry);
                    // With a custom ending the line still ends at (X2, Y2), and any point adjusted
                    // for the marker is ignored; only with the default ending does the adjusted
                    // point replace the end.
                    if(!isCustomLineEndingPositionEnabled)
                    {
                        geometry.EndPoint = endLineEndingPosition;
                    }

                }

                // The line is added after the markers, so it is the last child of the group.
                lineAndEndingGeometry.Children.Add(geometry);
                finalGeometry = lineAndEndingGeometry;
            }
            else
            {
                finalGeometry = geometry;
            }

            return finalGeometry;
        }

        /// <summary>
        /// Copies the geometry from source element.
        /// </summary>
        /// <param name="sourceElement">The source element.</param>
        protected override void CopyGeometryFromCore(GraphicElement sourceElement)
        {
            // Fields are written directly, so copying raises no change notifications. A source
            // that is not a LineGraphics is ignored.
            LineGraphics source = sourceElement as LineGraphics;

            if (source != null)
            {
                x1 = source.X1;
                y1 = source.Y1;
                x2 = source.X2;
                y2 = source.Y2;

                // The ids are copied into a new list so the two elements do not share it; a null
                // list on the source leaves this element's list unchanged.
                if (source.visibleHandles != null)
                {
                    visibleHandles = new List<int>();

                    foreach (var handleId in source.visibleHandles)
                    {
                        visibleHandles.Add(handleId);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the points.
        /// </summary>
        /// <returns></returns>
        protected override IList<Point> GetPointsCore()
        {
            // Always two points, start first and end second.
            List<Point> points = new List<Point>();

            points.Add(new Point(X1, Y1));
            points.Add(new Point(X2, Y2));

            return points;
        }

        /// <summary>
        /// Called from AdjustHandleSize.
        /// If IsAutoShrinkHandle then handle size becomes smaller for tiny lines; otherwise the handle size is constant.
        /// </summary>
        protected override void AdjustHandleSizeCore(double scale)
        {
            if (IsAutoShrinkHandle)
            {
                // Uses the longer side of the bounds. E.g. a longest side of 8 at scale 1.5 gives
                // 12, so the handle size is 3; above 20 it is fixed at 5, and below 4 it is
                // clamped to 1.
                double length = Bounds.Width < Bounds.Height ? Bounds.Height : Bounds.Width;
                length *= scale;
                HandleSize = length > 20 ? 5 : length / 4 < 1 ? 1 : length / 4;
            }
            else
            {
                HandleSize = 5;
            }
        }

        /// <summary>
        /// Adjusts the element size and center.
        /// </summary>
        /// <param name="centerX">The center X.</param>
        /// <param name="centerY">The center Y.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        protected override void AdjustElementSizeAndCenterCore(double centerX, double centerY, double width, double height)
        {
            // Exact zero tests: a vertical line gets X1 shifted by width, and a horizontal one
            // gets Y2 shifted by height, before the base class resizes and recenters.
            if (Width == 0)
            {
                X1 += width;
            }

            if (Height == 0)
            {
                Y2 += height;
            }

            base.AdjustElementSizeAndCenterCore(centerX, centerY, width, height);
        }

        /// <summary>
        /// Rotates the element.
        /// </summary>
        /// <param name="angleInDegree">The angle in degree.</param>
        /// <returns></returns>
        protected override bool RotateElementCore(double angleInDegree)
        {
            // If the base class handles the rotation itself, the endpoints are left as they are.
            if (base.RotateElementCore(angleInDegree))
            {
                return true;
            }

            Point[] points = new Point[2];
            points[0] = new Point(X1, Y1);
            points[1] = new Point(X2, Y2);

            // Both endpoints are rotated in degrees about the element center, so the length is
            // kept; the method returns true in every case.
            var rotPoints = points.Select(p => GraphicsHelper.RotatePointAngleInDegree(p, CenterX, CenterY, angleInDegree)).ToArray();

            X1 = rotPoints[0].X;
            Y1 = rotPoints[0].Y;
            X2 = rotPoints[1].X;
            Y2 = rotPoints[1].Y;

            return true;
        }

        /// <summary>
        /// Transforms the geometry.
        /// </summary>
        /// <param name="transform">The transform.</param>
        /// <param name="referenceLine">The reference line.</param>
        protected override void TransformCore(Transform transform, LineGeometry referenceLine)
        {
            // Without a reference line the plain transform overload is used; with one, only a
            // ScaleTransform has any effect, and other transforms leave the line unchanged.
            if (referenceLine == null)
            {
                TransformCore(transform);
                return;
            }

            ScaleTransform scaleTransform = transform as ScaleTransform;

            if (scaleTransform != null)
            {
                Point p1 = new Point(X1, Y1);
                Point p2 = new Point(X2, Y2);

                Point start = referenceLine.StartPoint;
                Point end = referenceLine.EndPoint;

                Point normP1;
                Point normP2;
                // Each endpoint is mapped to a point relative to the reference line, and that
                // point becomes the center of its own scale below.
                GeometryHelper.NormalPoint(start, end, p1, out normP1);
                GeometryHelper.NormalPoint(start, end, p2, out normP2);

                // Two scale transforms with the same factors but different centers, one per
                // endpoint, so each end scales away from its own point on the reference line.
                ScaleTransform scaleAtNormP1 = new ScaleTransform(scaleTransform.ScaleX, scaleTransform.ScaleY, normP1.X, normP1.Y);
                ScaleTransform scaleAtNormP2 = new ScaleTransform(scaleTransform.ScaleX, scaleTransform.ScaleY, normP2.X, normP2.Y);

                Point p1Transformed = scaleAtNormP1.Transform(p1);
                Point p2Transformed = scaleAtNormP2.Transform(p2);

                X1 = p1Transformed.X;
                Y1 = p1Transformed.Y;
                X2 = p2Transformed.X;
                Y2 = p2Transformed.Y;
            }
        }

        /// <summary>
        /// Transforms the geometry.
        /// </summary>
        /// <param name="transform">The transform.</param>
        protected override void TransformCore(Transform transform)
        {
            // A null transform is a no-op; otherwise both endpoints are mapped, and each changed
            // coordinate raises notifications through its setter.
            if (transform == null)
            {
                return;
            }

            Point p1 = transform.Transform(new Point(X1, Y1));
            Point p2 = transform.Transform(new Point(X2, Y2));

            X1 = p1.X;
            Y1 = p1.Y;
            X2 = p2.X;
            Y2 = p2.Y;
        }

        /// <summary>
        /// Recalculates the text positions.
        /// </summary>
        protected void RecalculateTextPositions()
        {
            // Without texts there is nothing to place, and IsTextFlipped keeps its previous value.
            if (!TextCollection.Any())
            {
                return;
            }

            var v1 = new Vector(1, 0);
            var v2 = new Vector(X2 - X1, Y2 - Y1);
            double angle = Vector.AngleBetween(v1, v2);

            // A zero-length line yields NaN here; treating it as 0 keeps the flip test and text
            // rotation defined.
            if (double.IsNaN(angle))
            {
                angle = 0d;
            }

            double normalizedAngle = GraphicsHelper.NormalizeAngle(angle + AbsoluteRotation);
            // Texts are flipped when the line direction plus element rotation points left, e.g.
            // (10,0)-(0,0) at 180 degrees; the reversed vector then gives 0, so the text reads
            // left to right.
            IsTextFlipped = normalizedAngle < -90 || normalizedAngle >= 90;
            // Reads the getter, so with a rotation behavior other than element-aligned the angle
            // is never reversed, even though the stored flag was set above.
            if (IsTextFlipped)
            {
                v2 = new Vector(X1 - X2, Y1 - Y2);
                angle = Vector.AngleBetween(v1, v2);
                if (double.IsNaN(angle))
                {
                    angle = 0d;
                }
                normalizedAngle = GraphicsHelper.NormalizeAngle(angle + AbsoluteRotation);
            }

            // Rounded comparison
            angle = Math.Round(angle, 6);

            if (IsDisplayIdVisible)
            {
                GraphicElementText label = TextCollection.GetTextElement("Label");
                if (label != null)
                {
                    // Places the label at the bottom-left with a +4 offset for angles at or below
                    // 0, and at the bottom-right with -4 otherwise.
                    if (normalizedAngle <= 0)
                    {
                        label.RelativePosition = RelativePosition.BottomLeft;
                        label.OffsetX = 4;
                    }
                    else
                    {
                        label.RelativePosition = RelativePosition.BottomRight;
                        label.OffsetX = -4;
                    }
                }
            }

            // Fetched before the loop so its rotation can be set after all texts have received
            // their align bounds.
            GraphicElementText annotationText = TextCollection.GetTextElement("Annotation");
            
            // center position
            Point centerPosition = new Point((X1 + X2) / 2, (Y1 + Y2) / 2);

            // Calculate the bounds
            Rect bounds = new Rect(0, 0, GetLength(), GetScaledStrokeThickness(LastRenderScale));

            // Recenter
            Vector delta = centerPosition - bounds.Center();
            // The rect starts at the origin, so this shift centers it on the midpoint, e.g.
            // (0,0)-(10,0) with thickness 2 gives the rect (0,-1,10,2).
            bounds.Location += delta;

            foreach (GraphicElementText text in TextCollection)
            {
                // Texts named "Custom" get unrotated bounds; all others use the Angle property,
                // which is never reversed by the flip.
                double rotation = text.Name == "Custom" ? 0d : Angle;
                text.SetAlignBounds(bounds, rotation);
            }

            if (annotationText != null)
            {
                // Screen-aligned annotation stays at 0; in every other case it uses the local
                // angle, which is reversed when flipped and rounded to six decimals.
                switch (this.TextRotationBehavior)
                {
                    case TextRotationBehavior.ScreenAligned:
                        annotationText.TextRotation = 0;
                        break;
                    case TextRotationBehavior.ElementAligned:
                        annotationText.TextRotation = angle;
                        break;
                    default:
                        annotationText.TextRotation = angle;
                        break;
                }
            }
        }

        /// <summary>
        /// Loads the state from XML.
        /// </summary>
        /// <param name="st">The XML storage.</param>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            // The base state is loaded first. A missing "Geometry" element keeps all coordinates,
            // and each missing value falls back to its current field.
            base.LoadFromXmlCore(st);
            IXStorage el = st.GetElement("Geometry");
            if (el != null)
            {
                X1 = el.GetElementValue("X1", x1);
                Y1 = el.GetElementValue("Y1", y1);
                X2 = el.GetElementValue("X2", x2);
                Y2 = el.GetElementValue("Y2", y2);
            }
        }

        /// <summary>
        /// Saves the state to XML.
        /// </summary>
        /// <param name="st">The XML storage.</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            // Writes the same element and value names that LoadFromXmlCore reads, so saved lines
            // round-trip.
            base.SaveToXmlCore(st);
            IXStorage el = st.OpenElement("Geometry");
            el.SetElementValue("X1", X1);
            el.SetElementValue("Y1", Y1);
            el.SetElementValue("X2", X2);
            el.SetElementValue("Y2", Y2);
        }

        /// <summary>
        /// Initializes the state.
        /// </summary>
        private void InitState()
        {
            // Feature flags published through the metadata set below.
            GraphicElementMetadata.GraphicElementFeatures features = GraphicElementMetadata.GraphicElementFeatures.HasLines |
                GraphicElementMetadata.GraphicElementFeatures.HasText |
                GraphicElementMetadata.GraphicElementFeatures.HasLineBegin |
                GraphicElementMetadata.GraphicElementFeatures.HasLineEnd |
                GraphicElementMetadata.GraphicElementFeatures.HasMeasure |
                GraphicElementMetadata.GraphicElementFeatures.HasNoInsideAlignment |
                GraphicElementMetadata.GraphicElementFeatures.HasOnlyCenterAlignmentOnKeepHorizontal;

            SetMetadata(new GraphicElementMetadata(features));

            // allocate array for visible handles and fill it
            visibleHandles = new List<int>();
            // Ids 1 and 2 give start and end handles; 0 is absent, so the move handle is the
            // widened-line variant.
            visibleHandles.Add(1);
            visibleHandles.Add(2);
            visibleHandles.Add(5);
            // Rotation is turned off, and texts are aligned to the line and placed outside it.
            IsRotationEnable = false;
            this.TextRotationBehavior = TextRotationBehavior.ElementAligned;
            this.TextAlignmentMode = TextAlignmentMode.Outside;
        }

        /// <summary>
        /// Gets the line handles.
        /// </summary>
        private HandleCollection GetLineHandles(GraphicElement childElement, Point startPoint, Point endPoint, IList<int> visibleHandles)
        {
            // A null list yields a null collection rather than an empty one.
            if (visibleHandles == null)
            {
                return null;
            }

            HandleCollection handles = new HandleCollection();

            if (visibleHandles.Contains(1))
            {
                // Start and end point handles use ids 1 and 2 and the SizeAll cursor; a null
                // result from the factory is skipped.
                Handle h = HandleFactory.CreateHandle(childElement, 1, startPoint, GeometryOrientation.Point, Cursors.SizeAll);
                if (h != null)
                {
                    handles.Add(h);
                }
            }

            if (visibleHandles.Contains(2))
            {
                Handle h = HandleFactory.CreateHandle(childElement, 2, endPoint, GeometryOrientation.Point, Cursors.SizeAll);
                if (h != null)
                {
                    handles.Add(h);
                }
            }

            // Each text adds its own handles with a running index in collection order.
            int index = 0;
            foreach (var text in childElement.TextCollection)
            {
                text.AddTextHandles(handles, index);
                ++index;
            }

            if (visibleHandles.Contains(0))
            {
                // Calculate angle in range 0 - 180°
                Vector v2 = Point.Subtract(endPoint, startPoint);
                Vector v1 = new Vector(1, 0);
                double angle = Vector.AngleBetween(v1, v2);
                // AngleBetween gives a value in (-180, 180]; adding 180 to values at or below 0
                // folds it into (0, 180], so 0 becomes 180.
                angle = angle > 0 ? angle : (180 + angle);
                double rot = Rotation > 0 ? Rotation : (360 + Rotation);
                // Example: -45 folds to 135, Rotation 0 becomes 360, and (135 + 360) % 180 gives
                // 135.
                angle = (angle + rot) % 180d;

                Point center = new Point((startPoint.X + endPoint.X) / 2, (startPoint.Y + endPoint.Y) / 2);

                // Four 45-degree sectors around 0, 45, 90 and 135 degrees choose the orientation
                // and cursor; 135 falls in the last one, giving the NWSE cursor.
                if (angle > 180 - 22.5 || angle <= 22.5)
                {
                    handles.Add(CreateTransformedHandle(childElement, angle, center, GeometryOrientation.Top, Cursors.SizeNS));
                }
                else if (angle > 22.5 && angle <= 67.5)
                {
                    handles.Add(CreateTransformedHandle(childElement, angle, center, GeometryOrientation.Top, Cursors.SizeNESW));
                }
                else if (angle > 67.5 && angle <= 67.5 + 45)
                {
                    handles.Add(CreateTransformedHandle(childElement, angle, center, GeometryOrientation.Bottom, Cursors.SizeWE));
                }
                else if (angle > 180 - 22.5 - 45 && angle <= 180 - 22.5)
                {
                    handles.Add(CreateTransformedHandle(childElement, angle, center, GeometryOrientation.Bottom, Cursors.SizeNWSE));
                }
            }
            else
            {
                // Without id 0 a single move handle is created, covering the line widened to twice
                // the handle size.
                Geometry geometry = new LineGeometry(startPoint, endPoint);
                geometry = geometry.GetWidenedPathGeometry(new Pen(childElement.Stroke, HandleSize * 2));
                handles.Add(new Handle(childElement, 0, geometry, GraphicElement.MoveCursor));
            }

            return handles;
        }

        private Handle CreateTransformedHandle(GraphicElement childElement, double angle, Point center, GeometryOrientation orientation, Cursor cursor)
        {
            Geometry transformedGeometry = null;

            // Without element rotation the oriented handle is turned to match the line; with
            // rotation a point-shaped handle is used, unrotated.
            if (Rotation == 0)
            {
                transformedGeometry = CreateHandleGeometry(center, orientation);
                RotateTransform rotate = new RotateTransform(angle, center.X, center.Y);
                // The Transform is set on a clone, so the geometry returned by
                // CreateHandleGeometry is left untouched.
                transformedGeometry = transformedGeometry.Clone();
                transformedGeometry.Transform = rotate;
            }
            else
            {
                transformedGeometry = CreateHandleGeometry(center, GeometryOrientation.Point);
            }

            // Center handles share id 0 with the widened move handle.
            return new Handle(childElement, 0, transformedGeometry, cursor);
        }

        /// <summary>
        /// Used only by GetGeometryWithLineEndings to place the end marker.
        /// </summary>
        private Point GetEndLineEndingPosition()
        {
            if (!isCustomLineEndingPositionEnabled)
            {
                return new Point(X2, Y2);
            }

            return customEndLineEndingPosition;
        }

        /// <summary>
        /// Returns radians, added to the Atan2 angle of the end marker.
        /// </summary>
        private double GetEndLineEndingAngleOffset()
        {
            if (!isCustomLineEndingPositionEnabled)
            {
                return 0;
            }

            return customEndLineEndingAngleOffset;
        }
    }
}
