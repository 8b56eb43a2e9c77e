/*
 * Draws editing adorners for an element's key-frame animation and supplies its current-frame
 * transform. CurrentBounds gives the current frame and DocumentBounds the frame count for the
 * layer's animation dimension. Per-frame positions come from the element centre moved by the
 * animation's translation. They feed a dotted trajectory, crosses at key frames, optional ticks at
 * in-between frames, and translucent ghost copies of the element. The boolean properties choose
 * which of these are drawn and are read on every render call.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Imaging;



namespace Zenlelio.Micro.Graphics.Animation;



public class GraphicAnimationRenderHelper
{

    #region //  Instance Fields						

    private SubsetBounds currentBounds;
    private SubsetBounds documentBounds;
    private bool renderTrajectory;
    private bool renderTicks;
    private bool renderGhostFrames;
    private bool renderGhostFramesAll;

    #endregion // Instance Fields


    #region //  Class Lifecycle							

    public GraphicAnimationRenderHelper(SubsetBounds currentBounds, SubsetBounds documentBounds)
    {
        this.CurrentBounds = currentBounds;
        this.DocumentBounds = documentBounds;
    }

    #endregion //  Class Lifecycle
	

    #region //  Instance Properties						

    public SubsetBounds CurrentBounds
    {
        get { return this.currentBounds; }
        set { this.currentBounds = value; }
    }

    public SubsetBounds DocumentBounds
    {
        get { return this.documentBounds; }
        set { this.documentBounds = value; }
    }

    public bool RenderTrajectory
	{
		get { return renderTrajectory; }
		set { renderTrajectory = value; }
	}

    public bool RenderTicks
    {
        get { return renderTicks; }
        set { renderTicks = value; }
    }

    public bool RenderGhostFrames
	{
		get { return renderGhostFrames; }
		set { renderGhostFrames = value; }
	}

    public bool RenderGhostFramesAll
    {
        get { return renderGhostFramesAll; }
        set { renderGhostFramesAll = value; }
    }

    #endregion //  Instance Properties
	

	#region //  Instance Methods						

 	/// <summary>
 	/// Draws nothing unless animation is enabled and allowed on the layer, the element is selected
 	/// and supports animation, and its animation is key-frame data with keys in the layer's
 	/// dimension.
 	/// </summary>
 	public void RenderAnimationAdorners(GraphicLayer layer, DrawingContext drawingContext, RenderContext context, GraphicElement element)
    {
        if (!layer.IsAnimationEnabled || !layer.IsAnimationAllowed || !context.IsSelected || 
            !element.SupportsAnimation() || element.AnimationData == null)
        {
            return;
        }

        if (element.AnimationData.Animation is not GraphicAnimationKeyFrameTransform animationData ||
            !animationData.HasData(layer.AnimationDimension)) 
        {
            return;
        }

        // The frame count comes from the document bounds, while the current frame is the start of
        // the current bounds.
        int count = this.documentBounds.GetSize(layer.AnimationDimension);
        int currentFrame = this.currentBounds.GetStart(layer.AnimationDimension);

        if (renderTrajectory || renderGhostFrames || RenderGhostFramesAll)
        {
            PointCollection positions = [];
            PointCollection markerPos = [];
            Point centerPoint = new(element.CenterX, element.CenterY);

            // Positions stop at the last key. Example: 50 frames with a highest key of 20 give
            // positions for frames 0 to 20. Frame 0 is the unmoved centre, since it always gets
            // the identity.
            for (int i = 0; i < Math.Min(count, animationData.GetMaxKey(layer.AnimationDimension) + 1); i++)
            {
                Transform translateTransform = animationData.GetTranslateTransformAt(centerPoint, layer.AnimationDimension, i);
                Point companyDrawAt = translateTransform.Transform(centerPoint);
                positions.Add(companyDrawAt);

                bool showMarker = animationData.ContainsKey(layer.AnimationDimension, i);

                if (showMarker)
                    markerPos.Add(companyDrawAt);         
            }
            
            if (renderTrajectory)
            {
                PathSegment path;
                // In spline mode the curve is rebuilt from the key positions only. The last point
                // is repeated, as GetTranslateTransform does.
                if (animationData.Interpolation == KeyFrameInterpolationMode.Spline)
                {
                    if (markerPos.Count > 0)
                        markerPos.Add(markerPos[^1]);

                    Point[] points = markerPos.ToArray();
                    GraphicAnimationKeyFrameTransform.GetCurveControlPoints(points, out Point[] c1, out Point[] c2);

                    // Convert the bezier curve approximation  to actual bezier curve points format
                    PointCollection bezierPoints = [];
                    // The final segment, from the duplicated last point to itself, is skipped.
                    // Each remaining segment adds two control points and its end point. The figure
                    // starts at centerPoint, the frame-0 position.
                    for (int i = 0; i < c1.Length - 1; i++)
                    {
                        bezierPoints.Add(c1[i]);
                        bezierPoints.Add(c2[i]);
                        bezierPoints.Add(points[i + 1]);
                    }
                    path = new PolyBezierSegment(bezierPoints, true);
                }
                else
                    path = new PolyLineSegment(positions, true);

                PathFigure figure = new(centerPoint, new[] { path }, false);
                PathGeometry geometry = new(new[] { figure });

                // Dividing by the zoom scale keeps the on-screen width fixed. Example: scale 2
                // gives 0.9 units, which shows as 1.8.
                Pen pen = new(element.Stroke, 1.8 / context.Scale)
                {
                    DashStyle = SharedResources.GetDashStyle(LineDrawStyle.Dot)
                };
                // Constant mode uses a thinner pen with sparse dashes of 2 on and 8 off, in
                // multiples of the thickness.
                if (animationData.Interpolation == KeyFrameInterpolationMode.Constant)
                {
                     pen.Thickness = 1.2 / context.Scale;
                    pen.DashStyle = new DashStyle(new[] { 2.0, 8.0 }, 0);
                }
                pen.LineJoin = PenLineJoin.Round;
                pen.Freeze();
                
                drawingContext.DrawGeometry(null, pen, geometry);
                // The pen is frozen, so it is cloned before being changed into the solid pen used
                // for markers.
                pen = pen.Clone();
                pen.DashStyle = SharedResources.GetDashStyle(LineDrawStyle.Solid);
                pen.Thickness = 2.0 / context.Scale;
                pen.Freeze();

                // Crosses mark key frames. Ticks mark in-between frames only when enabled and not
                // in constant mode, where those positions coincide with a key's.
                for (int i = 0; i < positions.Count; i++)
                {
                    if (animationData.ContainsKey(layer.AnimationDimension, i))
                    {
                        Geometry geom = CreateXCrossGeometry(positions[i], context.Scale);
                        drawingContext.DrawGeometry(element.Stroke, pen, geom);
                    }
                    else if (renderTicks && animationData.Interpolation != KeyFrameInterpolationMode.Constant)
                    {
                        Geometry geom = CreateCircleGeometry(positions[i], context.Scale);
                        drawingContext.DrawGeometry(element.Stroke, pen, geom);
                    }
                }
            }
            
            // renderGhostFramesAll only takes effect together with renderGhostFrames. The current
            // frame is skipped because the element itself is drawn there.
            if (renderGhostFrames)
            {
                for (int i = 0; i < positions.Count; i++)
                {
                    if (i != currentFrame)
                    {
                        bool hasKeyframe = animationData.ContainsKey(layer.AnimationDimension, i);
                        if (hasKeyframe || (renderGhostFramesAll && animationData.Interpolation != KeyFrameInterpolationMode.Constant))
                        {
                            Transform transform = animationData.GetTransformAt(centerPoint, layer.AnimationDimension,
                                i, element.Rotation);
                            // The transform is pushed before the opacity, and the two Pops undo
                            // them in reverse order.
                            drawingContext.PushTransform(transform);
                            drawingContext.PushOpacity(hasKeyframe ? 0.4 : 0.2);
                            element.Render(drawingContext, context);
                            drawingContext.Pop();
                            drawingContext.Pop();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns null when the element is not animated in the layer's dimension. Unlike the adorners,
    /// it does not depend on selection.
    /// </summary>
    public Transform GetAnimationTransform(GraphicLayer layer, GraphicElement element)
    {
        if (!layer.IsAnimationEnabled || !layer.IsAnimationAllowed ||
            !element.SupportsAnimation() || element.AnimationData == null)
        {
            return null;
        }
        if (element.AnimationData.Animation is not GraphicAnimationKeyFrameTransform animationData ||
            !animationData.HasData(layer.AnimationDimension))
        {
            return null;
        }

        Point centerPoint = new(element.CenterX, element.CenterY);
        int currentIndex = this.currentBounds.GetStart(layer.AnimationDimension);
        Transform transform = animationData.GetTransformAt(centerPoint, layer.AnimationDimension,
            currentIndex, element.Rotation);
        return transform;
    }

    /// <summary>
    /// The circle has a radius of one screen unit at any zoom.
    /// </summary>
    private Geometry CreateCircleGeometry(Point pt, double scale)
    {
        double size = 1.0;
        size /= scale;
        return new EllipseGeometry(pt, size, size);
    }

    /// <summary>
    /// The cross is two diagonals spanning 8 screen units centred on pt. It is frozen before being
    /// returned.
    /// </summary>
    private Geometry CreateXCrossGeometry(Point pt, double scale)
    {
        double length = 8.0;
        length /= scale;
        Point p1 = pt;
        p1.X = pt.X - length / 2;
        p1.Y = pt.Y - length / 2;

        Point p2 = pt;
        p2.X = pt.X + length / 2;
        p2.Y = pt.Y - length / 2;

        Point p3 = pt;
        p3.X = pt.X - length / 2;
        p3.Y = pt.Y + length / 2;

        Point p4 = pt;
        p4.X = pt.X + length / 2;
        p4.Y = pt.Y + length / 2;

        GeometryGroup group = new();
        group.Children.Add(new LineGeometry(p1, p4));
        group.Children.Add(new LineGeometry(p2, p3));
        group.Freeze();
        return group;
    }
    #endregion // Instance Methods
}
