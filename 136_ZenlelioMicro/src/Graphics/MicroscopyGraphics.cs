/*
 * Defines overlay graphic elements. Four of them are thin subclasses that only set a category or
 * connection type on inherited arrow, Bezier, polygon and angle elements. CoordinateSystemGraphics
 * derives an origin and two axis angles from the inherited caliper lines whenever a "Geometry"
 * property change is raised. At render time it styles those lines as arrows and places X and Y
 * labels near their ends. CropGraphics keeps a rectangle in four fields and builds its drawing,
 * handles, hit testing, persistence and transforms from them. CrossHairsGraphics draws a circle
 * and a cross whose arm half-length is cached as radius times ratio, optionally counter-scaled
 * against the view scale.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.Generic;
using System.Linq;

using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Graphics
{
  #region ClosedArrowGraphics

  /// <summary>
  /// The closed arrow graphics class.
  /// </summary>
  [GraphicElement(nameof(ClosedArrowGraphics), "Overlay")]
  public class ClosedArrowGraphics : ArrowGraphics
  {
    /// <summary>
    /// The attribute places this category string in the "GraphicElement" localization key group;
    /// the constructor assigns it to Category.
    /// </summary>
    [LocalizationKeyConstant(GroupKey = "GraphicElement")]
    private const string TheCategory = "ClosedArrowGraphics";

    /// <summary>
    /// Initializes a new instance of the <see cref="ClosedArrowGraphics"/> class.
    /// </summary>
    public ClosedArrowGraphics()
    {
      // Apart from the icon name below, the category is the only thing this class changes from the
      // inherited arrow element.
      Category = TheCategory;
    }

    /// <summary>
    /// Called when [icon name core].
    /// </summary>
    /// <returns></returns>
    protected override string GetIconNameCore()
    {
      // Returned as the icon name in place of the inherited one.
      return "OverlayClosedArrow";
    }
  }

  #endregion ClosedArrowGraphics

  #region ClosedBezierGraphics

  /// <summary>
  /// Closed Bezier element: a BezierGraphics whose only own behaviour is the category assigned in
  /// the constructor.
  /// </summary>
  [GraphicElement(nameof(ClosedBezierGraphics), "Overlay")]
  public class ClosedBezierGraphics : BezierGraphics
  {
    [LocalizationKeyConstant(GroupKey = "GraphicElement")]
    private const string TheCategory = "ClosedBezierGraphics";

    /// <summary>
    /// Initializes a new instance of the <see cref="ClosedBezierGraphics"/> class.
    /// </summary>
    public ClosedBezierGraphics()
    {
      Category = TheCategory;
    }
  }

  #endregion ClosedBezierGraphics

  #region ClosedPolylineGraphics

  /// <summary>
  /// Represents a closed polyline graphic element.
  /// </summary>
  /// <remarks>A closed polyline is defined by a sequence of connected <see cref="Point"/> objects, where the
  /// last point connects back to the first, forming a closed shape.</remarks>
  [GraphicElement(nameof(ClosedPolylineGraphics), "Overlay")]
  public class ClosedPolylineGraphics : PolygonGraphics
  {
    [LocalizationKeyConstant(GroupKey = "GraphicElement")]
    private const string TheCategory = "ClosedPolylineGraphics";

    /// <summary>
    /// Initializes a new instance of the <see cref="ClosedPolylineGraphics"/> class.
    /// </summary>
    public ClosedPolylineGraphics()
    {
      // Drawing and editing come from PolygonGraphics; only the category label is set here.
      Category = TheCategory;
    }
  }

  #endregion ClosedPolylineGraphics

  #region ConnectedAngleGraphics

  /// <summary>
  /// Represents an angle graphic element whose two legs are connected.
  /// </summary>
  /// <remarks>The <see cref="ConnectedAngleGraphics"/> class is used to draw and manipulate graphical
  /// representations of connected angles.</remarks>
  [GraphicElement(nameof(ConnectedAngleGraphics), "Overlay", "Zenlelio.Micro.ResourcePool;Zenlelio.Micro.Resources.Icons.OverlayAngle", FeatureGroup.Angle, FeatureGroup.Image)]
  public class ConnectedAngleGraphics : AngleGraphics
  {
    [LocalizationKeyConstant(GroupKey = "GraphicElement")]
    private const string TheCategory = "ConnectedAngleGraphics";

    /// <summary>
    /// Initializes a new instance of the <see cref="ConnectedAngleGraphics"/> class.
    /// </summary>
    public ConnectedAngleGraphics() : base(nameof(ConnectedAngleGraphics))
    {
      // Selects the connected variant of the inherited angle element. Unlike the other classes
      // here, the attribute above also supplies a resource icon path and feature groups.
      AngleType = ConnectionType.Connected;
    }
  }

  #endregion ConnectedAngleGraphics

  #region CoordinateSystemGraphics

  /// <summary>
  /// Coordinate system overlay built on the caliper's lines. BaseLine1 acts as the X axis and
  /// NormalLine as the Y axis, and NormalLine's first point is the origin.
  /// </summary>
  [GraphicElement(nameof(CoordinateSystemGraphics), "Overlay")]
  public class CoordinateSystemGraphics : CaliperGraphics
  {
    [LocalizationKeyConstant(GroupKey = "GraphicElement")]
    private const string TheCategory = "CoordinateSystemGraphics";

    /// <summary>
    /// Origin and orientations are derived state, overwritten from the caliper lines each time a
    /// Geometry change is raised.
    /// </summary>
    private Point origin;
    /// <summary>
    /// Both orientations are signed degrees from the global +X direction, as returned by
    /// Vector.AngleBetween, so they lie between -180 and 180.
    /// </summary>
    private double orientationX;
    private double orientationY;

    /// <summary>
    /// Initializes a new instance of the <see cref="CoordinateSystemGraphics"/> class.
    /// </summary>
    public CoordinateSystemGraphics() : base(nameof(CoordinateSystemGraphics))
    {
      // Declares text and line features. FontSize 24 is also the size used to measure the axis
      // labels in GetAxisNamePosition.
      SetMetadata(new GraphicElementMetadata(GraphicElementMetadata.GraphicElementFeatures.HasText | GraphicElementMetadata.GraphicElementFeatures.HasLines));
      FontSize = 24;
    }

    /// <summary>
    /// Gets or sets the point representing the origin of the object.
    /// </summary>
    public Point Origin
    {
      get { return origin; }
      set
      {
        // The equality check means no visual property change is raised when the recomputed origin
        // is the same as before.
        if (origin != value)
        {
          origin = value;
          OnVisualPropertyChanged(nameof(Origin));
        }
      }
    }

    /// <summary>
    /// Gets or sets the orientation of the X-axis in degrees.
    /// </summary>
    public double OrientationX
    {
      get { return orientationX; }
      protected set
      {
        if (orientationX != value)
        {
          orientationX = value;
          OnVisualPropertyChanged(nameof(OrientationX));
        }
      }
    }

    /// <summary>
    /// Gets or sets the orientation of the Y-axis in degrees.
    /// </summary>
    public double OrientationY
    {
      get { return orientationY; }
      protected set
      {
        if (orientationY != value)
        {
          orientationY = value;
          OnVisualPropertyChanged(nameof(OrientationY));
        }
      }
    }

    /// <summary>
    /// Called when [render core].
    /// </summary>
    /// <param name="drawingContext">The drawing context.</param>
    /// <param name="renderContext">The render context.</param>
    protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
    {
      // Axis styling and label positions are refreshed on every render, before the base draws the
      // lines, because label size depends on the current PixelsPerDip.
      SetAxisTexts(renderContext.PixelsPerDip);
      base.RenderCore(drawingContext, renderContext);
    }

    /// <summary>
    /// Raises the <see cref="PropertyChanged"/> event.
    /// </summary>
    /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
    protected override void OnPropertyChanged(PropertyChangedEventArgs e)
    {
      base.OnPropertyChanged(e);

      // Origin and orientations are recomputed only for a change named Geometry; any other
      // property change leaves them as they were.
      if (e.PropertyName == "Geometry")
      {
        SetCoordinateSystem();
      }
    }

    private void SetCoordinateSystem()
    {
      // The three steps read the lines independently; each one skips itself if its line is null
      // and keeps the previous value.
      SetOrigin();
      SetAxisX();
      SetAxisY();
    }

    private void SetOrigin()
    {
      if (NormalLine != null)
      {
        // Origin is NormalLine's first point, mapped through the element rotation when one is set,
        // so it is expressed in rotated (view) coordinates.
        Point point = new Point(NormalLine.X1, NormalLine.Y1);

        if (Rotation != 0)
        {
          Transform rotateTransform = GetRotateTransform(false);
          point = rotateTransform.Transform(point);
        }

        Origin = point;
      }
    }

    private void SetAxisX()
    {
      if (BaseLine1 != null)
      {
        // The reference is the global horizontal, so a rotation of the whole element is included
        // in the measured angle.
        Vector gloablUnitHoriziontalVector = new Vector(1, 0);
        Point pointA = new Point(BaseLine1.X1, BaseLine1.Y1);
        Point pointB = new Point(BaseLine1.X2, BaseLine1.Y2);

        if (Rotation != 0)
        {
          Transform rotateTransform = GetRotateTransform(false);
          pointA = rotateTransform.Transform(pointA);
          pointB = rotateTransform.Transform(pointB);
        }

        // Example: a line from (0,0) to (0,10) gives AngleBetween((1,0),(0,10)) = 90. In WPF's
        // y-down coordinates that axis points down the screen.
        Vector lineVector = new Vector(pointB.X - pointA.X, pointB.Y - pointA.Y);
        OrientationX = Vector.AngleBetween(gloablUnitHoriziontalVector, lineVector);
      }
    }

    private void SetAxisY()
    {
      if (NormalLine != null)
      {
        // The Y axis is also measured against the global horizontal, not against the X axis.
        // OrientationY is therefore NormalLine's own absolute angle, for example 90 for a
        // straight-down line.
        Vector gloablUnitHoriziontalVector = new Vector(1, 0);
        Point pointA = new Point(NormalLine.X1, NormalLine.Y1);
        Point pointB = new Point(NormalLine.X2, NormalLine.Y2);

        if (Rotation != 0)
        {
          Transform rotateTransform = GetRotateTransform(false);
          pointA = rotateTransform.Transform(pointA);
          pointB = rotateTransform.Transform(pointB);
        }

        Vector lineVector = new Vector(pointB.X - pointA.X, pointB.Y - pointA.Y);
        OrientationY = Vector.AngleBetween(gloablUnitHoriziontalVector, lineVector);
      }
    }

    /// <summary>
    /// Places an axis label near the axis end. The end point is swung about the first point by the
    /// angle one text height subtends at the line length, then the result is centred on that point.
    /// </summary>
    private Point GetAxisNamePosition(LineGraphics axisLine, double axisOrientation, double pixelsPerDip)
    {
      // The letter X is measured for both axes, so both labels get the same box size.
      FormattedText axisText = new FormattedText("X", System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                                                new Typeface(FontFamily, FontStyle, FontWeight, FontStretch), FontSize, Foreground, pixelsPerDip);

      Point pointA = new Point(axisLine.X1, axisLine.Y1), pointB = new Point(axisLine.X2, axisLine.Y2);

      Transform rotateTransform = null;
      if (Rotation != 0)
      {
        rotateTransform = GetRotateTransform(false);
        pointA = rotateTransform.Transform(pointA);
        pointB = rotateTransform.Transform(pointB);
      }

      // Fallback used only for a zero-length line: just left of and above the end point.
      Point axisNamePoint = new Point(pointB.X - axisText.Width - 5, pointB.Y - axisText.Height * 2);
      double delta_angle = 0.0;

      double lineLength = Point.Subtract(pointB, pointA).Length;
      if (lineLength != 0)
      {
        // Example: text height 20 and line length 200 give atan(0.1) * 180 / pi ≈ 5.71 degrees.
        delta_angle = System.Math.Atan(axisText.Height / lineLength) * 180 / System.Math.PI;

        // Normalizes a negative orientation into 0 to 360, so -90 becomes 270.
        double angle = axisOrientation >= 0 ? axisOrientation : axisOrientation + 360;
        // With y pointing down, subtracting delta for right-pointing axes and adding it for
        // left-pointing ones both move the label to the upper side of a near-horizontal axis. Axes
        // at 90 or 270 get their label to the left.
        if (angle >= 90 && angle < 270)
        {
          angle += delta_angle;
        }
        else
        {
          angle -= delta_angle;
        }
        angle = angle * System.Math.PI / 180;

        // The point lies one line length from pointA at the tilted angle, which is the end point
        // rotated by delta. It is then shifted by half the text width and height so the label is
        // centred there.
        axisNamePoint = new Point(lineLength * System.Math.Cos(angle) + pointA.X - axisText.Width / 2, lineLength * System.Math.Sin(angle) + pointA.Y - axisText.Height / 2);
      }

      if (rotateTransform != null)
      {
        // Mapped back by the inverse rotation, so the position is expressed in the same unrotated
        // coordinates as the line's own points.
        axisNamePoint = rotateTransform.Inverse.Transform(axisNamePoint);
      }

      return axisNamePoint;
    }

    private void SetAxisTexts(double pixelsPerDip)
    {
      // Both axis lines are restyled on every render, so style changes on this element reach them
      // on the next draw.
      SetAxisRenderProperties(BaseLine1);
      SetAxisRenderProperties(NormalLine);

      SetAxisText(BaseLine1, OrientationX, "Axis_X", "X", pixelsPerDip);
      SetAxisText(NormalLine, OrientationY, "Axis_Y", "Y", pixelsPerDip);
    }

    private void SetAxisRenderProperties(LineGraphics axisLine)
    {
      if (axisLine != null)
      {
        // Copies this element's render properties onto the axis line, then overrides its endings
        // to an open arrow at the second point and a flat start.
        axisLine.CopyRenderPropertiesFrom(this, false);
        axisLine.LineEndStyle = LineEndingsStyle.OpenArrow;
        axisLine.LineBeginStyle = LineEndingsStyle.Flat;
      }
    }

    private void SetAxisText(LineGraphics axisLine, double orientation, string name, string textFormat, double pixelsPerDip)
    {
      // A missing line, or one whose drawing is not finished, gets no label.
      if (axisLine == null || !axisLine.IsDrawingFinished)
      {
        return;
      }

      // The label is looked up by name ("Axis_X" or "Axis_Y"), so repeated renders reuse one text
      // item instead of adding duplicates.
      GraphicElementText textItem = axisLine.TextCollection.GetTextElement(name);
      if (textItem == null)
      {
        textItem = new GraphicElementText(name, axisLine, textFormat);
        axisLine.TextCollection.Add(textItem);
      }

      // Format, position type and position are reset on every call, so edits to the existing text
      // item do not persist across renders.
      textItem.TextFormat = textFormat;
      textItem.PositionType = GraphicElementText.TextPositionType.AbsoluteViewPosition;
      Point axisNamePosition = GetAxisNamePosition(axisLine, orientation, pixelsPerDip);
      textItem.SetAbsoluteTextPosition(axisNamePosition.X, axisNamePosition.Y, 0);
    }
  }
  #endregion CoordinateSystemGraphics

  /// <summary>
  /// Rectangular crop frame whose geometry is only the left, top, width and height fields. When
  /// rotation is enabled it also draws extended centre lines, a row of red arrows and a rotate hit
  /// area.
  /// </summary>
  public class CropGraphics : GraphicElement
  {
    /// <summary>
    /// The icon name
    /// </summary>
    internal const string IconNameString = "OverlayRectangle";

    #region enum CropManipulationMode

    /// <summary>
    /// The editable node
    /// </summary>
    public enum CropManipulationMode
    {
      None = 0,
      Move,
      ScaleProportional,
      ScaleNonProportional,
      Rotate,
    }

    #endregion enum CropManipulationMode

    #region Graphic item properties

    [LocalizationKeyConstant(GroupKey = "GraphicElement")]
    private const string TheCategory = "CropGraphics";

    private double left;
    private double top;
    private double width;
    private double height;

    /// <summary>
    /// Frame limits are plain stored values; unlike the geometry properties, setting them raises no
    /// change notification.
    /// </summary>
    private Rect maxFrameRect = new Rect();
    private Size minFrameSize;
    private double maxFrameRectRotation;

    public CropManipulationMode CurrentManipulationMode { get; set; }

    public double Left
    {
      get { return left; }
      set
      {
        // Each geometry setter raises a Geometry property change first, then a visual change named
        // after the property.
        if(left != value)
        {
          left = value;
          OnPropertyChanged("Geometry");
          OnVisualPropertyChanged("Left");
        }
      }
    }

    public double Top
    {
      get { return top; }
      set
      {
        if(top != value)
        {
          top = value;
          OnPropertyChanged("Geometry");
          OnVisualPropertyChanged("Top");
        }
      }
    }

    public double Width
    {
      get { return width; }
      set
      {
        // Negative values are ignored and the old value stays. Example: setting -5 when width is
        // 10 keeps 10.
        if (value >= 0 && width != value)
        {
          width = value;
          OnPropertyChanged("Geometry");
          OnVisualPropertyChanged("Width");
        }
      }
    }

    public double Height
    {
      get { return height; }
      set
      {
        if (value >= 0 && height != value)
        {
          height = value;
          OnPropertyChanged("Geometry");
          OnVisualPropertyChanged("Height");
        }
      }
    }

    public Rect Rect
    {
      // Built fresh on every read from the four fields, without rotation.
      get { return new Rect(left, top, width, height); }
    }

    public Size MinFrameSize
    {
      get { return minFrameSize; }
      set { minFrameSize = value; }
    }

    public Rect MaxFrameRect
    {
      get { return maxFrameRect; }
      set { maxFrameRect = value; }
    }
    public double MaxFrameRectRotation
    {
      get { return maxFrameRectRotation; }
      set { maxFrameRectRotation = value; }
    }

    #endregion Graphic item properties

    #region Construction/Destruction

    public CropGraphics() : this(nameof(CropGraphics))
    {
    }

    protected CropGraphics(string category) : base(category)
    {
      SetMetadata(new GraphicElementMetadata(GraphicElementMetadata.GraphicElementFeatures.HasLines |
                                             GraphicElementMetadata.GraphicElementFeatures.HasFill |
                                             GraphicElementMetadata.GraphicElementFeatures.HasText |
                                             GraphicElementMetadata.GraphicElementFeatures.HasAnnotation));
    }

    #endregion Construction/Destruction

    #region Methods

    /// <summary>
    /// Sets the rectangle.
    /// </summary>
    /// <param name="newLeft">The left.</param>
    /// <param name="newTop">The top.</param>
    /// <param name="newWidth">The width.</param>
    /// <param name="newHeight">The height.</param>
    public virtual void SetRectangle(double newLeft, double newTop, double newWidth, double newHeight)
    {
      // Writes the fields directly, bypassing the setters. Each changed field raises its own
      // property name, and one visual "Geometry" change is raised at the end only if something
      // changed.
      bool isChanged = false;

      // Comparing with Double.Epsilon means practically any difference counts as a change.
      if(Math.Abs(left - newLeft) > Double.Epsilon)
      {
        left = newLeft;
        isChanged = true;
        OnPropertyChanged("Left");
      }

      if(Math.Abs(top - newTop) > Double.Epsilon)
      {
        top = newTop;
        isChanged = true;
        OnPropertyChanged("Top");
      }

      // A negative width is skipped on its own, while left, top and height may still be updated in
      // the same call.
      if(newWidth >= 0 && Math.Abs(width - newWidth) > Double.Epsilon)
      {
        width = newWidth;
        isChanged = true;
        OnPropertyChanged("Width");
      }

      if(newHeight >= 0 &&  Math.Abs(height - newHeight) > Double.Epsilon)
      {
        height = newHeight;
        isChanged = true;
        OnPropertyChanged("Height");
      }

      if(isChanged)
      {
        OnVisualPropertyChanged("Geometry");
      }
    }

    protected override void LoadFromXmlCore(IXStorage st)
    {
      // A missing Geometry element leaves all values unchanged, and each missing value defaults to
      // the current one. Because the setters are used, every loaded value raises notifications and
      // a stored negative size is dropped.
      IXStorage geometryStorage = st.GetElement("Geometry");
      if (geometryStorage != null)
      {
        Left = geometryStorage.GetElementValue("Left", Left);
        Top = geometryStorage.GetElementValue("Top", Top);
        Width = geometryStorage.GetElementValue("Width", Width);
        Height = geometryStorage.GetElementValue("Height", Height);
      }
    }

    protected override void SaveToXmlCore(IXStorage st)
    {
      // Element names mirror LoadFromXmlCore, so saved files load back into the same four values.
      IXStorage geometryStorage = st.OpenElement("Geometry");
      if (geometryStorage != null)
      {
        geometryStorage.AddElementValue("Left", Left);
        geometryStorage.AddElementValue("Top", Top);
        geometryStorage.AddElementValue("Width", Width);
        geometryStorage.AddElementValue("Height", Height);
      }
    }

    protected override void TransformCore(Transform transform)
    {
      if (transform == null)
        return;

      // Both corners are transformed and the smaller coordinates taken, so a flip still gives
      // non-negative sizes. Example: corners (10,10) and (30,20) scaled by -1 in X become (-10,10)
      // and (-30,20), giving left -30 and width 20.
      if (transform is ScaleTransform) // in this case the Transform is a Scaling
      {
        Point leftTopPoint = transform.Transform(new Point(Left, Top));
        Point rightBottomPoint = transform.Transform(new Point(Left + Width, Top + Height));

        SetRectangle((leftTopPoint.X < rightBottomPoint.X) ? leftTopPoint.X : rightBottomPoint.X,
                     (leftTopPoint.Y < rightBottomPoint.Y) ? leftTopPoint.Y : rightBottomPoint.Y,
                     Math.Abs(rightBottomPoint.X - leftTopPoint.X),
                     Math.Abs(rightBottomPoint.Y - leftTopPoint.Y));
      }
      else if (transform is RotateTransform) // in this case the Transform is rotating
      {
        // The frame is not reshaped by a rotation. Its centre is moved by the transform, width and
        // height are kept, and the angle is added to Rotation.
        Point rotationCenter = transform.Transform(new Point(CenterX, CenterY));
        SetRectangle(rotationCenter.X - Width / 2, rotationCenter.Y - Height / 2, Width, Height);
        Rotation += (transform as RotateTransform).Angle;
      }
      else // in this case the Transform is a shifting
      {
        // Any other transform type is treated as a shift: only the top-left corner is mapped and
        // the size is kept.
        Point p = transform.Transform(new Point(Left, Top));
        SetRectangle(p.X, p.Y, Width, Height);
      }
    }

    /// <summary>
    /// Called when [render core].
    /// </summary>
    /// <param name="drawingContext">The drawing context.</param>
    /// <param name="renderContext">The render context.</param>
    protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
    {
      if (drawingContext == null)
        return;

      Rect rect = new Rect(left, top, width, height);

      drawingContext.DrawRectangle(GetFillBrush(), GetLinePen(renderContext), rect);

      // With rotation enabled, the centre lines reach half the frame size beyond each edge.
      // Example: width 100 gives a horizontal line from left - 50 to left + 150.
      double extendedWidth = width / 2;
      double extendedHeight = height / 2;
      if (!IsRotationEnable)
      {
        extendedWidth = 0;
        extendedHeight = 0;
      }

      // horizontal line
      var lineGeometryH = CreateLineGeometry(left - extendedWidth, top + height / 2.0,
                                              left + width + extendedWidth, top + height / 2.0);

      // vertical line
      var lineGeometryV = CreateLineGeometry(left + width / 2.0, top - extendedHeight,
                                             left + width / 2.0, top + height + extendedHeight);

      // The hairline pen width is divided by renderContext.Scale, so it gets thinner as Scale
      // grows.
      drawingContext.DrawGeometry(GetFillBrush(), GetLinePen(HairlineThickness / renderContext.Scale), lineGeometryH);
      drawingContext.DrawGeometry(GetFillBrush(), GetLinePen(HairlineThickness / renderContext.Scale), lineGeometryV);

      if (IsRotationEnable)
      {
        var arrowGraphics = CreateArrowGraphics(renderContext.Scale);
        // Arrows are drawn in red only when rotation is enabled, using the same scaled hairline
        // pen.
        drawingContext.DrawGeometry(Brushes.Red, GetLinePen(HairlineThickness / renderContext.Scale), arrowGraphics);
      }
    }

    protected override void RenderAdornerLayerCore(DrawingContext drawingContext, RenderContext renderContext)
    {
      if (drawingContext == null)
        return;

      HandleCollection handles = GetHandles();
      if (handles != null)
      {
        Brush handleBrush = SharedResources.HandleBrush;
        Pen handlePen = GetHandlePen(renderContext);

        foreach (var handle in handles)
        {
          // Handles whose context is Rotate or Move are hit areas only and are not drawn. The
          // scale and centre handles are drawn.
          OperationType operation = (OperationType)handle.OwnerContext;
          if (operation == OperationType.Rotate)
          {
            continue;
          }

          if (operation == OperationType.Move)
          {
            continue;
          }
          handle.Render(drawingContext, handleBrush, handlePen);
        }
      }
    }

    protected override HandleCollection GetHandlesCore()
    {
      HandleCollection handles = new HandleCollection();
      int i = 0;
      // Text handles are added first, numbered by their position in TextCollection.
      foreach (GraphicElementText element in TextCollection)
      {
        element.AddTextHandles(handles, i);
        i++;
      }

      handles.Add(new Handle(this, OperationType.ScaleLeftTop,
        CreateHandleGeometry(new Point(Left, Top), GeometryOrientation.TopLeft), GetRotatedCursor(Cursors.SizeNWSE)));
      handles.Add(new Handle(this, OperationType.ScaleTop,
        CreateHandleGeometry(new Point(Left + Width / 2, Top), GeometryOrientation.Top), GetRotatedCursor(Cursors.SizeNS)));
      handles.Add(new Handle(this, OperationType.ScaleRightTop,
        CreateHandleGeometry(new Point(Left + Width, Top), GeometryOrientation.TopRight), GetRotatedCursor(Cursors.SizeNESW)));
      handles.Add(new Handle(this, OperationType.ScaleLeft,
        CreateHandleGeometry(new Point(Left, Top + Height / 2), GeometryOrientation.Left), GetRotatedCursor(Cursors.SizeWE)));
      handles.Add(new Handle(this, OperationType.Center,
        CreateHandleGeometry(new Point(Left + Width / 2, Top + Height / 2), GeometryOrientation.Center), GraphicElement.MoveCursor));
      handles.Add(new Handle(this, OperationType.ScaleRight,
        CreateHandleGeometry(new Point(Left + Width, Top + Height / 2), GeometryOrientation.Right), GetRotatedCursor(Cursors.SizeWE)));
      handles.Add(new Handle(this, OperationType.ScaleBottom,
        CreateHandleGeometry(new Point(Left + Width / 2, Top + Height), GeometryOrientation.Bottom), GetRotatedCursor(Cursors.SizeNS)));
      handles.Add(new Handle(this, OperationType.ScaleRightBottom,
        CreateHandleGeometry(new Point(Left + Width, Top + Height), GeometryOrientation.BottomRight), GetRotatedCursor(Cursors.SizeNWSE)));
      handles.Add(new Handle(this, OperationType.ScaleLeftBottom,
        CreateHandleGeometry(new Point(Left, Top + Height), GeometryOrientation.BottomLeft), GetRotatedCursor(Cursors.SizeNESW)));

      // The rotate hit area exists only when rotation is enabled, matching what RenderCore draws.
      if (IsRotationEnable)
      {
        handles.Add(new Handle(this, OperationType.Rotate, CreateRotateHandleGeometry(), GetRotationHoverCursor()));
      }

      // The Move handle covers the whole frame rectangle, so the interior acts as a drag area.
      handles.Add(new Handle(this, OperationType.Move,
        new RectangleGeometry(new Rect(Left, Top, Width, Height)), GraphicElement.MoveCursor));

      return handles;
    }

    protected override bool IntersectsRectCore(Utilities.RotatedRect rect)
    {
      var geometry = GetGeometry();
      if (geometry != null)
      {
        RectangleGeometry rectGeometry = rect.ToGeometry();
        // The frame geometry is rotated into view space before testing, to match the rotated query
        // rectangle.
        if (NeedsRotateTransform)
        {
          geometry = GeometryHelper.GetTransformedGeometry(geometry, GetRotateTransform(false));
        }

        // A hit is found when any corner of the query rectangle lies inside the frame, or when
        // FillContainsWithDetail reports any overlap other than Empty.
        if (rect.RotatedQuadPoints.Any(p => geometry.FillContains(p)))
        {
          return true;
        }
        var intersectionDetail = rectGeometry.FillContainsWithDetail(geometry);
        if (intersectionDetail != IntersectionDetail.Empty)
        {
          return true;
        }
      }
      return false;
    }

    protected override void InitCore(Point startPoint)
    {
      // Starts as a 1×1 rectangle at the start point. The fields are set directly, so only the
      // four property names are raised and no Geometry change is raised.
      left = startPoint.X;
      top = startPoint.Y;
      width = 1;
      height = 1;

      OnPropertyChanged("Top");
      OnPropertyChanged("Left");
      OnPropertyChanged("Width");
      OnPropertyChanged("Height");
    }

    protected override string GetIconNameCore()
    {
      return IconNameString;
    }

    protected override Geometry GetGeometryCore()
    {
      return new RectangleGeometry(new Rect(left, top, width, height));
    }

    protected override double GetBoundsCenterXCore()
    {
      return left + width / 2.0;
    }

    protected override double GetBoundsCenterYCore()
    {
      return top + height / 2.0;
    }

    protected override double GetBoundsHeightCore()
    {
      return height;
    }

    protected override double GetBoundsWidthCore()
    {
      return width;
    }

    protected override Rect GetBoundsCore()
    {
      return new Rect(left, top, width, height);
    }

    protected override void CopyGeometryFromCore(GraphicElement sourceElement)
    {
      // Geometry is copied only from a CropGraphics source; any other source leaves this
      // frame unchanged.
      CropGraphics srcRect = sourceElement as CropGraphics;
      if (srcRect != null)
      {
        // Copied through the fields, so the four names are raised but not the Geometry or visual
        // changes the setters would raise.
        left = srcRect.Left;
        top = srcRect.Top;
        width = srcRect.Width;
        height = srcRect.Height;

        OnPropertyChanged("Top");
        OnPropertyChanged("Left");
        OnPropertyChanged("Width");
        OnPropertyChanged("Height");
      }
    }

    protected override void AdjustElementSizeAndCenterCore(double cX, double cY, double w, double h)
    {
      // The mode is Move only while SetRectangle runs, so handlers of the notifications it raises
      // see Move, and it is reset to None afterwards.
      CurrentManipulationMode = CropManipulationMode.Move;
      // Converts a centre and size to a top-left corner. Example: centre (50,40) and size 20×10
      // give left 40 and top 35.
      SetRectangle(cX - w / 2, cY - h / 2, w, h); ;
      CurrentManipulationMode = CropManipulationMode.None;
    }

    protected override IList<Point> GetPointsCore()
    {
      // Five points: the four corners clockwise from top-left in y-down coordinates, then top-left
      // again to close the outline.
      List<Point> points = new List<Point>();
      points.Add(new Point(Left,Top));
      points.Add(new Point(Left + Width, Top));
      points.Add(new Point(Left + Width, Top + Height));
      points.Add(new Point(Left, Top + Height));
      points.Add(new Point(Left, Top));

      return points;
    }

    /// <summary>
    /// Creates the arrow graphics.
    /// </summary>
    /// <param name="scale">The scale.</param>
    /// <returns></returns>
    private Geometry CreateArrowGraphics(double scale)
    {
      // Frames shorter than 4 units get an empty group and show no arrows.
      if (height < 4)
      {
        return new GeometryGroup();
      }

      // Arrow length, spacing and offset grow with the frame. Example: width 200 and height 100
      // give length 6, spacing 15 and offset 1.
      var parameter = new
      {
        arrowLength = 1 + height * 0.05,
        arrowSingleSize = 3 + width * 0.06,
        horzOffset = height*0.01          //a little offset from the frame
      };

      // The count is forced even. Continuing the example, floor(200/15) = 13 is reduced to 12. A
      // count of 0 makes the space infinite, but the loop then runs zero times.
      int horzArrowNumber = (int)Math.Floor(width / parameter.arrowSingleSize);
      if (horzArrowNumber % 2 != 0)
        horzArrowNumber--;

      // Continuing the example, 200 / 12 ≈ 16.67 units between arrow slots.
      double horzArrowSpace = width / horzArrowNumber;

      GeometryGroup group = new GeometryGroup();

      // Slots 1 to count-1 are used. The middle slot, where (i+1)*2 equals the count, is skipped
      // because the vertical centre line crosses the top edge there. With 12, ten arrows remain.
      for (int i = 0; i < horzArrowNumber - 1; i++)
      {
        if ((i + 1) * 2 != horzArrowNumber)
        {
          double startX = left + (i + 1) * horzArrowSpace;
          double startY = top + parameter.horzOffset;
          double endY = startY + parameter.arrowLength;
          var arrowLine = new LineGeometry
          {
            StartPoint = new Point(startX, startY),
            EndPoint = new Point(startX, endY)
          };

          // For a line pointing down, Atan2(negative, 0) is -π/2, so π/2 is passed.
          // CreateLineEndingGeometry returns the shortened start point through the ref argument.
          double angle = Math.Atan2(startY - endY, 0);
          Point newStartPoint = new Point(0, 0);
          var ending = CreateLineEndingGeometry(arrowLine.StartPoint, angle + Math.PI, LineEndingsStyle.OpenArrow, ref newStartPoint, scale);
          arrowLine.StartPoint = newStartPoint;

          group.Children.Add(arrowLine);
          group.Children.Add(ending);
        }
      }
      return group;
    }

    private LineGeometry CreateLineGeometry(double startX, double startY, double endX, double endY)
    {
      return new LineGeometry(new Point(startX, startY), new Point(endX, endY));
    }

    private Geometry CreateRotateHandleGeometry()
    {
      GeometryGroup geometries = new GeometryGroup();

      // Two 16-unit bands along the extended centre lines, each twice the frame size. They cover
      // the same span RenderCore draws when rotation is enabled.
      var geometryH = new RectangleGeometry(new Rect(left - width / 2.0, top + height / 2.0 - 8, width * 2, 16));
      var geometryV = new RectangleGeometry(new Rect(left + width / 2.0 - 8, top - height / 2.0, 16, height * 2));
      geometries.Children.Add(geometryH);
      geometries.Children.Add(geometryV);

      return geometries;
    }
    #endregion Methods
  }

  #region CrossHairsGraphics

  /// <summary>
  /// Cross-hair marker: an optional circle of Radius around the centre, plus horizontal and
  /// vertical arms reaching crossSize from it.
  /// </summary>
  [GraphicElement(nameof(CrossHairsGraphics), "Overlay")]
  public class CrossHairsGraphics : GraphicElement
  {
    #region Graphic item properties

    [LocalizationKeyConstant(GroupKey = "GraphicElement")]
    private const string TheCategory = "CrossHairsGraphics";

    private double centerX;
    private double centerY;
    private double radius;
    /// <summary>
    /// crossSize is cached and kept equal to radius × ratio by the Radius and Ratio setters, the
    /// constructor and CopyGeometryFromCore.
    /// </summary>
    private double ratio = 2;
    private double crossSize;
    private bool isSizeZoomable;
    private bool isCircleVisible = true;

    public double CenterX
    {
      get { return centerX; }
      set
      {
        if (centerX != value)
        {
          centerX = value;
          OnVisualPropertyChanged("CenterX");
        }
      }
    }

    public double CenterY
    {
      get { return centerY; }
      set
      {
        if (centerY != value)
        {
          centerY = value;
          OnVisualPropertyChanged("CenterY");
        }
      }
    }

    public double Radius
    {
      get { return radius; }
      set
      {
        // A negative radius is ignored. Example: radius 10 with ratio 2 gives arms reaching 20
        // from the centre, twice the circle's radius.
        if (value >= 0 && radius != value)
        {
          radius = value;
          crossSize = radius * ratio;
          OnVisualPropertyChanged("Radius");
        }
      }
    }

    public double Ratio
    {
      get { return ratio; }
      set
      {
        // The ratio must be positive; zero or negative values are ignored.
        if (value > 0.0 && ratio != value)
        {
          ratio = value;
          crossSize = radius * ratio;
          OnVisualPropertyChanged("Ratio");
        }
      }
    }
    
    public bool IsSizeZoomable
    {
      get { return isSizeZoomable; }
      set
      {
        if (isSizeZoomable != value)
        {
          isSizeZoomable = value;
          OnVisualPropertyChanged("IsSizeZoomable");
        }
      }
    }

    public bool IsCircleVisible
    {
      get { return isCircleVisible; }
      set
      {
        if (isCircleVisible != value)
        {
          isCircleVisible = value;
          OnVisualPropertyChanged("IsCircleVisible");
        }
      }
    }
    #endregion Graphic item properties

    #region Construction/Destruction

    /// <summary>
    /// Initializes a new instance of the <see cref="CrossHairsGraphics"/> class.
    /// </summary>
    public CrossHairsGraphics()
      : base(nameof(CrossHairsGraphics))
    {
      SetMetadata(new GraphicElementMetadata(GraphicElementMetadata.GraphicElementFeatures.HasLines |
                                             GraphicElementMetadata.GraphicElementFeatures.HasFill));

      // The default radius is half the DefaultSize width, so with ratio 2 the cross spans twice
      // that width end to end.
      radius = DefaultSize.Width * 0.5;
      crossSize = radius * ratio;
    }

    #endregion Construction/Destruction

    #region Methods
    /// <summary>
    /// Called when [render core].
    /// </summary>
    /// <param name="drawingContext">The drawing context.</param>
    /// <param name="renderContext">The render context.</param>
    protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
    {
      Geometry geometry = GetGeometry();
      // Nothing is drawn when no geometry is available.
      if (geometry == null)
        return;

      // Shall the image zoom influence the visual effect of frames
      if (!StrokeZoomWithImage)
      {
        // Shall the fixed visual effect be maintained for resizing a frame when zooming into image
        if (!IsSizeZoomable)
        {
          // Scaling by 1/Scale about the centre counteracts renderContext.Scale. The pen is
          // applied inside that transform, so its thickness is scaled along with the shape.
          ScaleTransform scaleTransform = new ScaleTransform(1 / (renderContext.Scale), 1 / (renderContext.Scale), centerX, centerY);

          drawingContext.PushTransform(scaleTransform);
          // A zero stroke thickness falls back to the hairline thickness.
          drawingContext.DrawGeometry(GetFillBrush(), GetLinePen(StrokeThickness == 0 ? HairlineThickness : StrokeThickness), geometry);
          drawingContext.Pop();
        }
        else
        {
          // With a zoomable size, the geometry is drawn in element units with the pen from the
          // render context.
          drawingContext.DrawGeometry(GetFillBrush(), GetLinePen(renderContext), geometry);
        }
        return;
      }

      // From here the stroke is meant to zoom with the image.
      if (!IsSizeZoomable)
      {
        ScaleTransform scaleTransform = new ScaleTransform(1 / (renderContext.Scale), 1 / (renderContext.Scale), centerX, centerY);

        drawingContext.PushTransform(scaleTransform);
        double thickness = StrokeThickness == 0 ? HairlineThickness : StrokeThickness;
        // Multiplying by Scale cancels the 1/Scale transform on the pen. Example: thickness 1 at
        // Scale 2 gives pen 2, which the transform brings back to 1 in element units.
        thickness *= renderContext.Scale;
        drawingContext.DrawGeometry(GetFillBrush(), GetLinePen(thickness), geometry);
        drawingContext.Pop();
      }
      else
      {
        drawingContext.DrawGeometry(GetFillBrush(), GetLinePen(renderContext), geometry);
      }
    }

    protected override HandleCollection GetHandlesCore()
    {
      // The Move handle is a circle of radius crossSize, covering the full cross even when the
      // circle is hidden.
      Rect handleRect = new Rect(CenterX - crossSize, CenterY - crossSize, 2 * crossSize, 2 * crossSize);

      HandleCollection handles = new HandleCollection();
      handles.Add(new Handle(this, OperationType.Move, new EllipseGeometry(handleRect), GraphicElement.MoveCursor));

      return handles;
    }

    protected override void InitCore(Point startPoint)
    {
      // Only the centre is set from the start point; radius and ratio keep their current values.
      CenterX = startPoint.X;
      CenterY = startPoint.Y;
    }

    protected override string GetIconNameCore()
    {
      return "OverlayCross";
    }

    protected override Geometry GetGeometryCore()
    {
      GeometryGroup geometryGroup = new GeometryGroup();

      if(isCircleVisible)
      {
        // The circle is optional; the two arms are always added.
        geometryGroup.Children.Add(new EllipseGeometry(new Point(CenterX, CenterY), Radius, Radius));
      }
      geometryGroup.Children.Add(new LineGeometry(new Point(CenterX - crossSize, CenterY), new Point(CenterX + crossSize, CenterY)));
      geometryGroup.Children.Add(new LineGeometry(new Point(CenterX, CenterY - crossSize), new Point(CenterX, CenterY + crossSize)));
      // Freezing makes the returned group unmodifiable.
      geometryGroup.Freeze();

      return geometryGroup;
    }

    protected override void CopyGeometryFromCore(GraphicElement sourceElement)
    {
      CrossHairsGraphics srcCircle = sourceElement as CrossHairsGraphics;
      if (srcCircle != null)
      {
        // Fields are set directly, so no change notifications are raised. A source of any other
        // type leaves this element unchanged.
        centerX = srcCircle.CenterX;
        centerY = srcCircle.CenterY;
        // crossSize is recomputed here, so it stays equal to radius times ratio.
        radius = srcCircle.Radius;
        ratio = srcCircle.Ratio;
        crossSize = radius * ratio;
      }
    }

    #endregion Methods
  }

  #endregion CrossHairsGraphics
}
