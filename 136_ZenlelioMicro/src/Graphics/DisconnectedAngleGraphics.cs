using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Reflection;
using static Zenlelio.Micro.Graphics.GeometryHelper;
using static System.Math;

namespace Zenlelio.Micro.Graphics;

/// <summary>
/// Represents an angle represented by two non-connected lines.
/// </summary>
[Zenlelio.Micro.Reflection.GraphicElement("DisconnectedAngleGraphics", "Overlay", "Zenlelio.Micro.ResourcePool;Zenlelio.Micro.Resources.Icons.OverlayDisconnectedAngle", FeatureGroup.Angle, FeatureGroup.Image)]
public class DisconnectedAngleGraphics : AngleGraphics
{
    /// <summary>The category name to be used with localized strings</summary>
    [LocalizationKeyConstant(GroupKey = "GraphicElement")]
    private const string TheCategory = nameof(Graphics.DisconnectedAngleGraphics);

    /// <summary>
    /// Below this many degrees the two lines are treated as nearly parallel, and the arc is
    /// replaced by a straight connector with inward arrows.
    /// </summary>
    private const double MinAngleDegree = 1;
    /// <summary>
    /// Above this many degrees the lines are treated as nearly opposite, and the same
    /// straight-connector drawing is used with arrows from the normal-based helper.
    /// </summary>
    private const double MaxAngleDegree = 179;
    private MarkerGraphics vertex;

    /// <summary>Initializes a new instance of the <see cref="DisconnectedAngleGraphics"/> class.</summary>
    public DisconnectedAngleGraphics()
        : base(nameof(DisconnectedAngleGraphics))
    {
        this.AngleType = ConnectionType.Disconnected;

        // The first vertex is the midpoint of the two lines' first points, because no intersection
        // is computed yet; it is replaced once the line coordinates change.
        this.Vertex = new MarkerGraphics
        {
            X = (this.FirstLine.X1 + this.SecondLine.X1) / 2.0,
            Y = (this.FirstLine.Y1 + this.SecondLine.Y1) / 2.0,
        };
    }

    /// <summary>Gets or sets the vertex of the angle.</summary>
    public MarkerGraphics Vertex
    {
        get => this.vertex;
        set
        {
            if (!ReferenceEquals(this.vertex, value))
            {
                if (this.vertex != null)
                {
                    this.vertex.PropertyChanged -= OnElementPropertyChanged;
                }
                else
                {
                    // This branch runs only on the first assignment, when no vertex was set
                    // before, and clears the marker's own labels. A null value here would throw,
                    // so the first assignment must not be null.
                    value.TextCollection.Clear();
                }

                this.vertex = value;

                if (this.vertex != null)
                {
                    this.vertex.PropertyChanged += OnElementPropertyChanged;
                }

                // Geometry is raised as well, because the vertex position feeds the arc and the
                // connector drawing.
                this.OnPropertyChanged(nameof(Geometry));
                this.OnVisualPropertyChanged(nameof(Vertex));
            }
        }
    }

    #region Protected/Internal methods

    /// <inheritdoc />
    public override void ScaleImageTransform(double scale)
    {
        base.ScaleImageTransform(scale);
        // The marker size scales with the image so the vertex marker keeps the same size relative
        // to the picture.
        this.MarkerSize *= scale;
        // The vertex is always the intersection of the two lines, so it is recomputed from the
        // scaled lines rather than being scaled on its own.
        this.RecalculateVertex();
    }

    protected override Point GetVertex()
    {
        // NaN marks "no vertex", so callers can test with double.IsNaN instead of checking for
        // null.
        return this.Vertex == null ? new Point(double.NaN, double.NaN) : new Point(this.Vertex.X, this.Vertex.Y);
    }

    /// <inheritdoc />
    protected override void TransformCore(System.Windows.Media.Transform transform)
    {
        if (transform == null)
        {
            return;
        }

        base.TransformCore(transform);

        // transform also the vertex location!
        Point vertex = transform.Transform(new Point(this.Vertex.X, this.Vertex.Y));
        // This dereferences Vertex without a null check, so a vertex must exist before any
        // transform is applied.
        this.Vertex.X = vertex.X;
        this.Vertex.Y = vertex.Y;

        this.SetModified();
    }

    /// <inheritdoc />
    protected override HandleCollection ExtendGetHandlesCore(HandleCollection handles)
    {
        // text handles
        var i = 0;
        foreach (var text in this.TextCollection)
        {
            text.AddTextHandles(handles, i);
            ++i;
        }

        // vertex marker handles
        if (this.vertex != null)
        {
            var vertexHandles = this.vertex.GetHandles();
            foreach (var handle in vertexHandles)
            {
                var context = (int)handle.OwnerContext;
                // Only the marker's Center and Radius handles are exposed; its other handles are
                // left out of this element's handle set.
                if (context is (int)MarkerGraphics.HandleContext.Center or (int)MarkerGraphics.HandleContext.Radius)
                {
                    // Reparenting routes drags on these handles to this angle element instead of
                    // to the bare marker.
                    handle.OwnerParent = this;
                    handles.Add(handle);
                }
            }
        }

        return handles;
    }

    /// <inheritdoc/>
    protected override void UpdateHandlesCore(RenderContext renderContext)
    {
        if (this.vertex != null)
        {
            // The vertex handles are refreshed before the base handles, so the handles collected
            // from the marker are current in the same pass.
            this.vertex.UpdateHandles(renderContext);
        }

        base.UpdateHandlesCore(renderContext);
    }

    /// <inheritdoc />
    protected override void InitCore(Point startPoint)
    {
        // The vertex is placed at the start point before the base sets up the lines, because line
        // updates can call RecalculateVertex and overwrite it.
        this.Vertex.X = startPoint.X;
        this.Vertex.Y = startPoint.Y;
        base.InitCore(startPoint);
    }

    /// <inheritdoc/>
    protected override string GetIconNameCore()
    {
        return "OverlayDisconnectedAngle";
    }

    /// <inheritdoc />
    protected override void CopyGeometryFromCore(GraphicElement sourceElement)
    {
        var sourceAngleElement = sourceElement as DisconnectedAngleGraphics;
        if (sourceAngleElement != null && sourceAngleElement.Vertex != null)
        {
            if (this.Vertex == null)
            {
                // The target may have no vertex, for example after loading data without one, so
                // one is created before copying into it.
                this.Vertex = new MarkerGraphics();
            }

            this.Vertex.CopyGeometryFrom(sourceAngleElement.Vertex);
        }

        base.CopyGeometryFromCore(sourceElement);
    }

    /// <inheritdoc/>
    protected override IList<Point> GetPointsCore()
    {
        var points = base.GetPointsCore();
        // A marker is only added when the base gives no points at all; when the base returns a
        // list, that list is left unchanged.
        if (this.Vertex != null && points == null)
        {
            points = new List<Point> { new Point(this.Vertex.X, this.Vertex.Y) };
        }

        return points;
    }

    /// <inheritdoc/>
    protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only endpoint coordinate changes move the intersection; other property changes skip the
        // recalculation.
        if (e.PropertyName is nameof(LineGraphics.X1) or nameof(LineGraphics.Y1) or nameof(LineGraphics.X2) or nameof(LineGraphics.Y2))
        {
            // FirstLine and SecondLine may be null when this method is called
            // during base class initialization, before subclass properties are set.
            if (this.FirstLine == null || this.SecondLine == null)
            {
                return;
            }

            // The vertex is recomputed before the base handler runs, so the base sees the updated
            // vertex.
            this.RecalculateVertex();
        }

        base.OnElementPropertyChanged(sender, e);
    }

    /// <inheritdoc/>
    protected override double GetMinAllowedRadius(Point vertex)
    {
        var firstLinePoint1 = new Point(this.FirstLine.X1, this.FirstLine.Y1);
        var firstLinePoint2 = new Point(this.FirstLine.X2, this.FirstLine.Y2);
        var secondLinePoint1 = new Point(this.SecondLine.X1, this.SecondLine.Y1);
        var secondLinePoint2 = new Point(this.SecondLine.X2, this.SecondLine.Y2);

        // If vertex is inside both of the lines, then the minimal radius is 0
        if (IsPointOnLineSegment(firstLinePoint1, firstLinePoint2, vertex) && IsPointOnLineSegment(secondLinePoint1, secondLinePoint2, vertex))
        {
            // When the vertex lies on both segments, the arc may shrink to nothing because each
            // arm already touches the vertex.
            return 0;
        }

        // Calculate the minimal radius as the distance from the vertex to the nearest end point of both lines
        var distanceToFirstLineEndPointNearestToVertex = Min(Point.Subtract(firstLinePoint1, vertex).Length, Point.Subtract(firstLinePoint2, vertex).Length);
        // Example: vertex endpoint distances of 3 and 8 on the first line and 5 and 2 on the
        // second give Max(3, 2) = 3.
        var distanceToSecondLineEndPointNearestToVertex = Min(Point.Subtract(secondLinePoint1, vertex).Length, Point.Subtract(secondLinePoint2, vertex).Length);

        // Moving the vertex into FirstLine's or SecondLine's segment must not produce a gap!
        return Max(distanceToFirstLineEndPointNearestToVertex, distanceToSecondLineEndPointNearestToVertex);
    }

    /// <inheritdoc/>
    protected override void LoadFromXmlCore(IXStorage st)
    {
        base.LoadFromXmlCore(st);

        var geometry = st.GetElement("Geometry");
        if (geometry != null)
        {
            // The lines are loaded before the vertex. Loading the lines triggers
            // RecalculateVertex, and the stored vertex then overrides that computed value.
            geometry.LoadElementData("FirstLine", this.FirstLine);
            geometry.LoadElementData("SecondLine", this.SecondLine);
            geometry.LoadElementData("Vertex", this.vertex);
        }

        // AngleType is set again after loading, so stored data cannot change the connection type.
        this.AngleType = ConnectionType.Disconnected;
    }

    /// <inheritdoc/>
    protected override void SaveToXmlCore(IXStorage st)
    {
        base.SaveToXmlCore(st);

        var geometry = st.OpenElement("Geometry");

        geometry.SaveElementData("FirstLine", this.FirstLine);
        geometry.SaveElementData("SecondLine", this.SecondLine);
        geometry.SaveElementData("Vertex", this.Vertex);
    }

    /// <inheritdoc />
    protected override void AdjustTextPositionCore()
    {
        // NOTE: AngleGraphics.AdjustTextPositionCore() is not used because it re-positions and resizes the text label.
    }

    /// <inheritdoc/>
    protected override Geometry GetArcGeometryWithLineEndings(RenderContext renderContext)
    {
        var angle = this.GetAngle();
        if (double.IsNaN(angle))
        {
            // When this method is called the first time (from constructor) the
            // angle property will not be initialized because lines are missing.
            // In that case we return null instead of a zero degree angle geometry.
            return null;
        }
        else if (Abs(angle) < MinAngleDegree)
        {
            // Both the small and large cases compare the absolute angle, so signed angles of
            // either orientation take the same path.
            return this.GetGeometryForSmallAngle(renderContext);
        }
        else if (Abs(angle) > MaxAngleDegree)
        {
            return this.GetGeometryForLargeAngle(renderContext);
        }

        return base.GetArcGeometryWithLineEndings(renderContext);
    }

    #endregion

    #region Private methods

    /// <summary>Gets the geometry for small angle.</summary>
    /// <param name="renderContext">The current rendering context.</param>
    /// <returns>The arc geometry with the line endings.</returns>
    private Geometry GetGeometryForSmallAngle(RenderContext renderContext)
    {
        return this.GetGeometryForExtremeAngle(renderContext, this.CreateArrowGeometriesForSmallAngle);
    }

    /// <summary>Gets the geometry for large angle.</summary>
    /// <param name="renderContext">The current rendering context.</param>
    /// <returns>The arc geometry with the line endings.</returns>
    private Geometry GetGeometryForLargeAngle(RenderContext renderContext)
    {
        return this.GetGeometryForExtremeAngle(renderContext, this.CreateArrowGeometriesForLargeAngle);
    }

    /// <summary>Gets the geometry for extreme angle.</summary>
    /// <param name="renderContext">The current rendering context.</param>
    /// <param name="createArrowGeometries">The function creating the arrow geometries.</param>
    /// <returns>The geometry for extreme angle.</returns>
    private Geometry GetGeometryForExtremeAngle(RenderContext renderContext, Func<Point, Point, RenderContext, (Geometry, Geometry)> createArrowGeometries)
    {
        // calculate arc parameters
        var text = this.GetAnnotationText();
        // The arc runs from a point on SecondLine to its perpendicular foot on FirstLine, so for
        // extreme angles it is drawn as a straight segment.
        var (start, end, center, radius) = this.GetArcParameters(text, this.GetArcStartPointForExtremeAngle);

        // calculate geometries for SecondLine and arc lines (with line endings)
        var arcGeometry = new LineGeometry(start, end);
        // This joins FirstLine to the arc end, so the measured connector never floats apart from
        // the first line.
        var connectionLineGeometry = CreateConnectionLineGeometry(this.FirstLine, end);
        var (startLineEndingGeometry, endLineEndingGeometry) = createArrowGeometries(start, end, renderContext);

        // prepare geometry
        var geometry = CombineGeometries(arcGeometry, connectionLineGeometry, startLineEndingGeometry, endLineEndingGeometry);

        // adjust text position
        Point newTextPos = center;
        // The label anchor is taken before the shift. Only the target for MoveTextPositionToArcTop
        // is moved 10 units along SecondLine's direction.
        center = this.MoveCenter(10, center);
        this.AdjustTextPositionForExtremeAngle(text, newTextPos, center, renderContext);

        return geometry;
    }

    /// <summary>For small angles the arrows need to be adjusted to be inside of the annotation.</summary>
    /// <param name="start">The arch/arc start point.</param>
    /// <param name="end">The arch/arc end point.</param>
    /// <param name="renderContext">The render context.</param>
    /// <returns>A pair of geometries.</returns>
    private (Geometry, Geometry) CreateArrowGeometriesForSmallAngle(Point start, Point end, RenderContext renderContext)
    {
        Point startAligned = start; // aligned before as well, use the variable as ref
        // Both arrowheads use the start-to-end direction, one flipped by PI, so they point toward
        // each other along the connector.
        var startAngle = Math.Atan2(start.Y - end.Y, start.X - end.X);
        Geometry startLineEndingGeometry = CreateLineEndingGeometry(start, this.HairlineThickness, startAngle + Math.PI, LineEndingsStyle.ClosedArrow, false, renderContext.Scale, ref startAligned);

        Point endAligned = end; // aligned before as well, use the variable as ref
        Geometry endLineEndingGeometry = CreateLineEndingGeometry(end, this.HairlineThickness, startAngle, LineEndingsStyle.ClosedArrow, false, renderContext.Scale, ref endAligned);
        return (startLineEndingGeometry, endLineEndingGeometry);
    }

    /// <summary>Creates the arrow geometries for large angle.</summary>
    /// <param name="start">The arch/arc start point.</param>
    /// <param name="end">The arch/arc end point.</param>
    /// <param name="renderContext">The render context.</param>
    /// <returns>A pair of geometries.</returns>
    private (Geometry, Geometry) CreateArrowGeometriesForLargeAngle(Point start, Point end, RenderContext renderContext)
    {
        // Only end1 is used. It is the end of a long normal at end, which gives the arrows a
        // direction perpendicular to the connector.
        NormalLine(start, end, 10000, out Point start1, out Point end1);

        // create line endings geometries
        return CreateArrowGeometries(start, end, end1, SweepDirection.Clockwise, renderContext.Scale);
    }

    /// <summary>Moves center point upwards.</summary>
    /// <param name="offset">The offset for movement.</param>
    /// <param name="center">The center point.</param>
    /// <returns>The projected point.</returns>
    private Point MoveCenter(double offset, Point center)
    {
        var lineDir = new Vector(this.SecondLine.X2 - this.SecondLine.X1, this.SecondLine.Y2 - this.SecondLine.Y1);
        // A zero-length SecondLine normalizes to NaN components, which makes the returned point
        // NaN.
        lineDir.Normalize();
        lineDir *= offset;
        return center + lineDir;
    }

    /// <summary>Gets the arc parameters.</summary>
    /// <param name="text">The text.</param>
    /// <param name="getStartPoint">The function to calculate the start point.</param>
    /// <returns>A tuple of the start point, end point, center and radius.</returns>
    private (Point, Point, Point, double) GetArcParameters(GraphicElementText text, Func<GraphicElementText, Point> getStartPoint)
    {
        Point start = getStartPoint(text);
        // The end point is the perpendicular foot on FirstLine's infinite line, so it can fall
        // outside the drawn segment.
        Point end = GetOrthogonalProjectionPointOnLine(new Point(this.FirstLine.X1, this.FirstLine.Y1), new Point(this.FirstLine.X2, this.FirstLine.Y2), start);

        // calculate arc parameters
        var center = new Point((start.X + end.X) * 0.5, (start.Y + end.Y) * 0.5);
        var radius = Point.Subtract(start, center).Length;
        return (start, end, center, radius);
    }

    /// <summary>Gets the arc start point for extreme angle.</summary>
    /// <param name="text">The text.</param>
    /// <returns>The projected point.</returns>
    private Point GetArcStartPointForExtremeAngle(GraphicElementText text)
    {
        var middle = new Point((this.SecondLine.X1 + this.SecondLine.X2) * 0.5, (this.SecondLine.Y1 + this.SecondLine.Y2) * 0.5);

        // need to position text first, otherwise it gets rendered at wrong position
        if (text == null)
        {
            // Without a text label, the middle of SecondLine is the default start of the arc.
            return middle;
        }

        var start = new Point(this.SecondLine.X1, this.SecondLine.Y1);
        var end = new Point(this.SecondLine.X2, this.SecondLine.Y2);
        // The start of the arc follows the label: the label handle is projected onto SecondLine's
        // infinite line.
        var projection = GetOrthogonalProjectionPointOnLine(start, end, text.TextPositionHandle);

        // make sure it's within SecondLine!
        return this.EnsureArcStartPointWithinSecondLIne(start, end, projection);
    }

    /// <summary>Ensures the arc start point is within second line.</summary>
    /// <param name="secondLineStart">The second line start.</param>
    /// <param name="secondLineEnd">The second line end.</param>
    /// <param name="projectionPoint">The projection point.</param>
    /// <returns>The projected point.</returns>
    private Point EnsureArcStartPointWithinSecondLIne(Point secondLineStart, Point secondLineEnd, Point projectionPoint)
    {
        if (IsPointOnLineSegment(secondLineStart, secondLineEnd, projectionPoint))
        {
            return projectionPoint;
        }
        else if (Point.Subtract(projectionPoint, secondLineStart).Length < Point.Subtract(projectionPoint, secondLineEnd).Length)
        {
            return secondLineStart;
        }

        return secondLineEnd;
    }

    /// <summary>Adjusts the text position for extreme angle.</summary>
    /// <param name="text">The text graphic element.</param>
    /// <param name="newTextPos">The new text position.</param>
    /// <param name="center">The center point.</param>
    /// <param name="renderContext">The current rendering context.</param>
    private void AdjustTextPositionForExtremeAngle(GraphicElementText text, Point newTextPos, Point center, RenderContext renderContext)
    {
        if (text == null)
        {
            return;
        }

        // first change the text position type to RelativePosition then adjust the position, when needed.
        text.PositionType = GraphicElementText.TextPositionType.RelativePosition;
        if (!this.IsTextRepositioningEnabled)
        {
            text.TextPositionHandle = newTextPos;

            var offsetReference = RelativePositionHelper.GetFromRect(this.RelativeTextPosition, this.Bounds);
            var offset = newTextPos - offsetReference;

            // adjust text offset to be horizontal aligned
            this.ChangeTextOffset(text, offset.X - (text.RenderedSize.Width / 2), offset.Y, renderContext, true);
        }

        // This runs even when repositioning is enabled, so the label always ends up at the top of
        // the arc.
        this.MoveTextPositionToArcTop(text, center);
    }

    /// <summary>Gets the intersection point of two lines.</summary>
    /// <param name="line1Point1">The first point of the first line.</param>
    /// <param name="line1Point2">The second point of the first line.</param>
    /// <param name="line2Point1">The first point of the second line.</param>
    /// <param name="line2Point2">The second point of the second line.</param>
    /// <returns>The intersection point of two lines.</returns>
    private Point GetIntersectionPoint(Point line1Point1, Point line1Point2, Point line2Point1, Point line2Point2)
    {
        // The parameters alone do not need these fields. This guard covers calls made while the
        // lines are still being constructed.
        if (this.FirstLine == null || this.SecondLine == null)
        {
            return new Point(double.NaN, double.NaN);
        }

        //line1: a1X + b1Y =c1
        double a1 = line1Point2.Y - line1Point1.Y;
        double b1 = line1Point1.X - line1Point2.X;
        double c1 = a1 * line1Point1.X + b1 * line1Point1.Y;

        //line2: a2X + b2Y=c2;
        double a2 = line2Point2.Y - line2Point1.Y;
        double b2 = line2Point1.X - line2Point2.X;
        double c2 = a2 * line2Point1.X + b2 * line2Point1.Y;

        // This is Cramer's rule on a1x + b1y = c1 and a2x + b2y = c2. Example: y = x and y = -x +
        // 2 give delta = 2 and the point (1, 1).
        double delta = a1 * b2 - a2 * b1;

        //if lines are parallel
        if (delta == 0)
        {
            // Parallel or degenerate lines have no single intersection, so the vertex becomes NaN.
            return new Point(double.NaN, double.NaN);
        }

        // Delta will never be zero here so we can disable warning.
#pragma warning disable S2219 // Double check that when using division to determine the x-coordinate that the denominator cannot be zero.
        return new Point(((b2 * c1) - (b1 * c2)) / delta, ((a1 * c2) - (a2 * c1)) / delta);
#pragma warning restore S2219
    }

    /// <summary>Recalculates the vertex.</summary>
    private void RecalculateVertex()
    {
        var p = this.GetIntersectionPoint(new Point(this.FirstLine.X1, this.FirstLine.Y1), new Point(this.FirstLine.X2, this.FirstLine.Y2), new Point(this.SecondLine.X1, this.SecondLine.Y1), new Point(this.SecondLine.X2, this.SecondLine.Y2));
        if (this.Vertex == null)
        {
            // The vertex is created on demand, because this can run before the constructor assigns
            // it.
            this.Vertex = new MarkerGraphics();
        }

        this.Vertex.X = p.X;
        this.Vertex.Y = p.Y;
    }

    #endregion
}
