using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Resources;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Graphics
{
  /// <summary>
  /// Encapsulates a polygonal region for graphic objects.
  /// </summary>
  [GraphicElement("PolygonGraphics",
                  "Overlay",
                  @"Zenlelio.Micro.ResourcePool;Zenlelio.Micro.Resources.Icons.OverlayClosedPolyline",
                  FeatureGroup.Region2d,
                  FeatureGroup.Image)]
  public class PolygonGraphics : GraphicElement
  {
    /// <summary>
    /// Vertex handles are numbered from this value upward, one per point in order, so vertex i has
    /// handle id StartIndexPointHandle + i. Ids 1 to 8 are the resize handles, 9 is rotation and 0
    /// is the body or add-point handle, so vertex ids must start above 9.
    /// </summary>
    public const int StartIndexPointHandle = 10;

    // Special handle for raising Edit Points mode
    //
    public const int EditModeSwitchHandle = -3;

    internal const string IconNameString = @"OverlayClosedPolyline";

    [LocalizationKeyConstant(GroupKey = "GraphicElement")]
    private const string TheCategory = @"PolygonGraphics";

    /// <summary>
    /// Shared by every instance and loaded lazily the first time edit-points handles are built. It
    /// stays null if the cursor resource can't be found.
    /// </summary>
    private static Cursor penToolAddPointCursor;

    private ObservablePointCollection points;
    private bool closed = true;
    private bool editPointsMode;
    private bool deletePointsMode;

    private double resizeHandleSize = 5;
    /// <summary>
    /// Captured on the thread that constructs the shape. GetGeometry only caches a geometry built
    /// on this thread.
    /// </summary>
    private System.Windows.Threading.Dispatcher creationDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
    private bool closable = true;
    /// <summary>
    /// Holds a geometry only after drawing has finished. It is cleared whenever points change or
    /// SetModified runs, so it never outlives the vertex list it was built from.
    /// </summary>
    private System.Windows.Media.Geometry cachedGeometry;

    public PolygonGraphics()
      : this("PolygonGraphics")
    {
    }

    protected PolygonGraphics(string category)
      : base(category)
    {
      SetMetadata(new GraphicElementMetadata(
                    GraphicElementMetadata.GraphicElementFeatures.HasLines |
                    GraphicElementMetadata.GraphicElementFeatures.HasFill |
                    GraphicElementMetadata.GraphicElementFeatures.HasText |
                    GraphicElementMetadata.GraphicElementFeatures.HasAnnotation));
    }
    
    /// <summary>
    /// Gets or sets the points that define the polygon.
    /// </summary>
    public ObservablePointCollection Points
    {
      get
      {
        // Created on first read, so Points is never null through this getter even after the setter
        // was given null.
        if (points == null)
        {
          points = new ObservablePointCollection();
          points.CollectionChanged += OnPointsCollectionChanged;
        }

        return points;
      }

      set
      {
        if (points != value)
        {
          // Unhook the old collection so edits to it no longer clear the cache or raise change
          // events here.
          if (points != null)
          {
            points.CollectionChanged -= OnPointsCollectionChanged;
          }

          points = value;
          cachedGeometry = null;

          if (points != null)
          {
            points.CollectionChanged += OnPointsCollectionChanged;
          }

          // Swapping the whole collection doesn't fire CollectionChanged, so the change is
          // announced here instead.
          OnPropertyChanged("Geometry");
          OnVisualPropertyChanged("Points");
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the polygon is closed or open. 
    /// </summary>
    public bool Closed
    {
      get
      {
        return closed;
      }
      set
      {
        // No change check, so assigning the same value still raises CanEnableAnalysis.
        closed = value;
        cachedGeometry = null;

        OnPropertyChanged("CanEnableAnalysis");
      }
    }
    
    /// <summary>
    /// Gets or sets whether the polygon can be converted from an open one to a closed one.
    /// </summary>
    public bool Closable
    {
      get
      {
        return closable;
      }

      set
      {
        closable = value;
      }
    }
    
    /// <summary>
    /// Gets or sets the size of the resizing handles.
    /// </summary>
    public double ResizeHandleSize
    {
      get
      {
        return resizeHandleSize;
      }

      set
      {
        if (resizeHandleSize != value)
        {
          resizeHandleSize = value;
          OnPropertyChanged("ResizeHandleSize");
        }
      }
    }

    /// <summary>
    /// Gets or sets whether the polygon is in Delete Points mode 
    /// in which the user can delete a vertex.
    /// </summary>
    public bool IsDeletePointMode
    {
      get
      {
        return deletePointsMode;
      }

      set
      {
        deletePointsMode = value;
      }
    }

    /// <summary>
    /// Gets if the polygon is in Edit Points Mode or not.
    /// In Edit Points Mode, the graphic element will display Low-Level Handles
    /// at each point instead of regular high-level handles.
    /// </summary>
    public bool IsEditPointsMode
    {
      get
      {
        return editPointsMode;
      }
    }

    /// <summary>
    /// Gets if the shape can be analyzed. Only closed ones can be.
    /// </summary>
    public override bool CanEnableAnalysis
    {
      get
      {
        return Closed;
      }
    }

    /// <summary>
    /// Gets if the drawing can be finished. Determined by the number of points.
    /// </summary>
    public override bool CanFinishDrawing
    {
      get
      {
        // LeastPointsCount is virtual: three for a polygon and two for a polyline.
        return Points.Count >= LeastPointsCount;
      }
    }

    /// <summary>
    /// Gets the least number of points needed to define the shape.
    /// </summary>
    public virtual int LeastPointsCount
    {
      get
      {
        return 3;
      }
    }

    /// <summary>
    /// Gets the dispatcher on which the shape was created.
    /// </summary>
    protected System.Windows.Threading.Dispatcher CreationDispatcher
    {
      get
      {
        return creationDispatcher;
      }
    }

    /// <summary>
    /// Gets the geometry of the polygon when filled and closed.
    /// </summary>
    /// <returns>PathGeometry of the channel.</returns>
    public Geometry GetGeometry(bool filled, bool isClosed)
    {
      // Once cached, the filled and isClosed arguments are ignored and the cached geometry is
      // returned as is. Callers asking for another variant while a cache exists get the cached
      // one.
      if (cachedGeometry != null)
      {
        return cachedGeometry;
      }

      Geometry geo = CreateGeometryCore(filled, isClosed);

      // Nothing is cached while the shape is still being drawn, because points keep changing.
      // Geometry built on a thread other than the creation thread is also not kept.
      if (IsDrawingFinished)
      {
        if (CreationDispatcher.CheckAccess())
        {
          cachedGeometry = geo;
        }
      }

      return geo;
    }

    /// <summary>
    /// Gets the geometry of a segment defined in terms of this element's local unrotated coordinates.
    /// </summary>
    /// <param name="startPoint">The segment start.</param>
    /// <param name="endPoint">The segment end.</param>
    /// <returns>The geometry for the specified segment.</returns>
    public Geometry GetSegmentGeometry(System.Windows.Point startPoint, System.Windows.Point endPoint)
    {
      return GetSegmentGeometryCore(startPoint, endPoint);
    }

    /// <summary>
    /// Scales the graphic's coordinates from display units (device independent pixels) 
    /// to image pixels (when the graphic was modified interactively)
    /// </summary>
    /// <param name="scale"></param>
    public override void ScaleImageTransform(double scale)
    {
      // Rebuilds the collection rather than editing it in place, so the setter raises Geometry
      // once instead of once per point. For example, (10, 20) at scale 2 becomes (20, 40).
      base.ScaleImageTransform(scale);

      var scaledPoints = new List<System.Windows.Point>();

      for (int i = 0; i < Points.Count; i++)
      {
        scaledPoints.Add(new System.Windows.Point(Points[i].X * scale, Points[i].Y * scale));
      }

      Points = new ObservablePointCollection(scaledPoints);
    }

    public override IEnumerable<ParameterDescription> GetParameterDescriptions(string context)
    {
      var parameters = new List<ParameterDescription>();

        // expose some necessary properties
        // geometric properties parameters

      string id = ClassId.ToString();
      string name = string.Format("{0} {1} {2}", context, Name, ClassId);
      ParameterDescriptionItems items = new ParameterDescriptionItems(name);

      // Taken from GetPoints, which repeats the first vertex when the shape is closed. The extra
      // point doesn't change the box.
      System.Windows.Rect boundrect = GetBoundRect();

      items.Add(new ParameterDescriptionItem("Left", boundrect.Left));
      items.Add(new ParameterDescriptionItem("Top", boundrect.Top));
      items.Add(new ParameterDescriptionItem("Width", boundrect.Width));
      items.Add(new ParameterDescriptionItem("Height", boundrect.Height));
      // Angle is the element's Rotation. Left, Top, Width and Height describe the unrotated local
      // box.
      items.Add(new ParameterDescriptionItem("Angle", this.Rotation));

      GraphicElement.AddParameter(parameters, id, name, items);

      return parameters;
    }

    /// <summary>
    /// Save out geometry to an XML stream.
    /// </summary>
    /// <param name="st"></param>
    public void SaveGeometryToXml(IXStorage st)
    {
      using (new TimingSection(typeof(PolygonGraphics), 
             1, 
             "SaveGeometryToXml", "Polygon"))
      {
        IXStorage geometry = st.OpenElement("Geometry");
        geometry.SetElementValue("Points", Zenlelio.Micro.Utilities.PropertyConverter.GetInvariantStringFromPointCollection(Points));
      }
    }

    /// <summary>
    /// Loads geometry from an XML stream.
    /// </summary>
    /// <param name="st"></param>
    public void LoadGeometryFromXml(IXStorage st)
    {
      using (new TimingSection(typeof(PolygonGraphics),
        2,
        "LoadGeometryFromXml", "Polygon"))
      {
        IXStorage geometry = st.GetElement("Geometry");
        if (geometry != null)
        {
          // An absent Points value is read as an empty string. The current Points is passed to the
          // converter along with it.
          Points = Zenlelio.Micro.Utilities.PropertyConverter.GetPointCollectionFromInvariantString(
            geometry.GetElementValue("Points", string.Empty), Points);
        }
      }
    }

    /// <summary>
    /// Gets whether the graphic can be part of an animated overlay.
    /// </summary>
    /// <returns>True if the graphic can be part of an animation, False otherwise.</returns>
    public override bool SupportsAnimation()
    {
      return true;
    }

    /// <summary>
    /// Loads values from the xml stream.
    /// </summary>
    /// <param name="st"></param>
    protected override void LoadFromXmlCore(IXStorage st)
    {
      base.LoadFromXmlCore(st);

      LoadGeometryFromXml(st);
    }

    /// <summary>
    /// Save out the values into an xml stream.
    /// </summary>
    /// <param name="st"></param>
    protected override void SaveToXmlCore(IXStorage st)
    {
      base.SaveToXmlCore(st);

      SaveGeometryToXml(st);
    }

    /// <summary>
    /// Transforms the shape coordinates according to the transform. 
    /// </summary>
    /// <param name="transform">A transform object that specifies the transform to apply.</param>
    protected override void TransformCore(Transform transform)
    {
      // A null transform leaves the points and the modified state untouched.
      if (transform == null)
      {
        return;
      }

      var newPoints = new List<System.Windows.Point>();

      for (int i = 0; i < Points.Count; ++i)
      {
        newPoints.Add(transform.Transform(Points[i]));
      }

      Points = new ObservablePointCollection(newPoints);

      // Marks the shape modified, which also drops the cached geometry.
      SetModified();
    }

    /// <summary>
    /// Renders the shape.
    /// </summary>
    /// <param name="drawingContext"></param>
    /// <param name="renderContext"></param>
    protected override void 
    RenderCore (System.Windows.Media.DrawingContext drawingContext, RenderContext renderContext)
    {
      using (new TimingSection(typeof(PolygonGraphics), 
             3,
             "RenderCore", "RenderCore"))
      {
        // Works on a copy so the arrow ends can move the first and last vertices without touching
        // the stored points.
        var points = new List<System.Windows.Point>(Points);
        int pointsLength = points.Count;

        // Only open lines with at least two points get arrow ends. Closed shapes, and open ones
        // with a single point, use the plain geometry.
        if (closed == false && points.Count > 1)
        {// create arrow shape if closed property is false
          System.Windows.Point[] PointsArray = new System.Windows.Point[pointsLength];
          points.CopyTo(PointsArray, 0);

          StreamGeometry streamGeometry = new StreamGeometry();
         
          System.Windows.Point startPoint = new System.Windows.Point(PointsArray[0].X, PointsArray[0].Y);
          // The angle points from the second vertex toward the first, outward along the first
          // segment. For example, first (0, 0) and second (10, 0) give atan2(0, -10) + π = 2π,
          // pointing along +x.
          double nAngle = Math.Atan2((startPoint.Y) - PointsArray[1].Y, startPoint.X - PointsArray[1].X) + Math.PI;
          // The ref parameter gives back where the line should stop, so the stroke doesn't run
          // through the arrowhead.
          var LineBeginGeometry = CreateLineEndingGeometry(startPoint, nAngle, LineBeginStyle, ref startPoint, renderContext.Scale);

          System.Windows.Point endPoint = new System.Windows.Point(PointsArray[pointsLength - 1].X, PointsArray[pointsLength - 1].Y);
          nAngle = Math.Atan2((endPoint.Y) - PointsArray[pointsLength - 2].Y, endPoint.X - PointsArray[pointsLength - 2].X) + Math.PI;
          var LineEndingGeometry = CreateLineEndingGeometry(endPoint, nAngle, LineEndStyle, ref endPoint, renderContext.Scale);

          if (LineBeginGeometry != null)
          {
            drawingContext.DrawGeometry(Stroke, GetLinePen(renderContext), LineBeginGeometry);
            // The endpoint is pulled back only when an ending was actually drawn. With no style,
            // the original vertex stays.
            PointsArray[0] = startPoint;
          }

          if (LineEndingGeometry != null)
          {
            drawingContext.DrawGeometry(Stroke, GetLinePen(renderContext), LineEndingGeometry);
            PointsArray[pointsLength - 1] = endPoint;
          }

          using (StreamGeometryContext ctx = streamGeometry.Open())
          {
            // closed is always false here, so the figure is neither filled nor closed.
            ctx.BeginFigure(PointsArray[0], closed, closed);
            // PolyLineTo also gets the first point again, which adds a zero-length first segment.
            ctx.PolyLineTo(PointsArray, true, true);
          }

          streamGeometry.Freeze();

          drawingContext.DrawGeometry(GetFillBrush(), GetLinePen(renderContext), streamGeometry);
        }
        else
        {
          drawingContext.DrawGeometry(GetFillBrush(), GetLinePen(renderContext), GetGeometry());
        }
      }      
    }

    /// <summary>
    /// Render the Adorner layer of graphic.
    /// </summary>
    /// <param name="drawingContext"></param>
    /// <param name="renderContext"></param>
    protected override void 
    RenderAdornerLayerCore (System.Windows.Media.DrawingContext drawingContext, RenderContext renderContext)
    {
      using (new TimingSection(typeof(PolygonGraphics),
             4, 
             "RenderAdornerLayerCore", "RenderAdornerLayerCore"))
      {
        if (Points == null || Points.Count < 1)
        {
          return;
        }

        var handles = GetHandles();

        if (handles != null)
        {
          Brush handleBrush = SharedResources.HandleBrush;
          Pen handlePen = GetHandlePen(renderContext);

          foreach (Handle handle in handles)
          {
            var index = (int)handle.OwnerContext;
            // Id 0 is the body or add-point hit area. It takes part in hit testing but is never
            // drawn.
            if (index != 0)
            {
              handle.Render(drawingContext, handleBrush, handlePen);
            }
          }
        }
      }
    }

    /// <summary>
    /// Gets the handles in this graphic.
    /// </summary>
    /// <returns>An array of handles.</returns>
    protected override HandleCollection GetHandlesCore()
    {
      if (Points == null || Points.Count < 1)
      {
        return null;
      }

      var handles = new HandleCollection();

      if (IsEditPointsMode)
      {
        // The switch handle sits on the first vertex and only appears above the minimum point
        // count.
        if (Points.Count > LeastPointsCount)
        {
          var editModeSwitchHandle = GraphicElement.HandleFactory.CreateHandle(this,
                                     EditModeSwitchHandle, Points[0], GeometryOrientation.Invalid, Cursors.Hand);
          if (editModeSwitchHandle != null)
          {
            handles.Add(editModeSwitchHandle);
          }
        }

        // Add low-level handle at each vertex
        Cursor cursor = IsDeletePointMode ? Cursors.Hand : MoveCursor;
        int index = StartIndexPointHandle;
        foreach (var pt in Points)
        {
          var handle = GraphicElement.HandleFactory.CreateHandle(
            this, index, pt, GeometryOrientation.Point, cursor);

          if (handle != null)
          {
            handles.Add(handle);
          }

          index += 1;
        }

        //
        // create add point handles
        //

        GeometryGroup handleGeometry = new GeometryGroup();

        System.Windows.Point point1 = Points[0];

        for (int j = 1; j < Points.Count; j++)
        {
          System.Windows.Point point2 = Points[j];
          Geometry lineGeo = GetSegmentGeometry(point1, point2);

          if (lineGeo != null)
          {
            // Each segment is widened to twice the handle size so clicking near an edge hits the
            // add-point area.
            lineGeo = lineGeo.GetWidenedPathGeometry(new Pen(this.Stroke, this.HandleSize * 2));
            handleGeometry.Children.Add(lineGeo);
          }

          point1 = point2;
        }

        // A closed shape also gets the closing edge from the last vertex back to the first.
        if (Closed)
        {
          Geometry lineGeo = GetSegmentGeometry(point1, Points[0]);

          if (lineGeo != null)
          {
            lineGeo = lineGeo.GetWidenedPathGeometry(new Pen(this.Stroke, this.HandleSize * 2));
            handleGeometry.Children.Add(lineGeo);
          }
        }

        if (penToolAddPointCursor == null)
        {
          StreamResourceInfo sr = Application.GetResourceStream(new Uri(@"/Zenlelio.Micro.Imaging;component/Graphics/PenToolAddPoint.cur", UriKind.Relative));

          if (sr != null)
          {
            penToolAddPointCursor = new Cursor(sr.Stream);
          }
        }

        // No add-point area is offered while deleting points.
        if (IsDeletePointMode == false)
        {
          handles.Add(new Handle(this, 0, handleGeometry, penToolAddPointCursor));
        }
      }
      else if (IsDrawingFinished == false)
      {
        // create handles for each point during drawing
        int index = StartIndexPointHandle;
        foreach (var pt in Points)
        {
          var handle = GraphicElement.HandleFactory.CreateHandle(
            this, index, pt, GeometryOrientation.Point, MoveCursor);
          if (handle != null)
          {
            handles.Add(handle);
          }

          index += 1;
        }
      }
      else
      {
        // Text handles are numbered from 0 by text index. Their numbering is kept apart from the
        // ids of this shape's own handles.
        int index = 0;
        foreach (GraphicElementText text in this.TextCollection)
        {
          text.AddTextHandles(handles, index);
          index++;
        }
        // Rotation uses id 9, just below the first vertex id.
        if (IsRotationEnable)
          handles.Add(GetRotationHandle(9));

        Rect bounds = this.Bounds;
        IHandleFactory handleFactory = GraphicElement.HandleFactory;
        var newHandles = new Handle[]
          {
            // add handle by the order of TopLeft, TopMiddle, TopRight, LeftMiddle, RightMiddle, BottomLeft, BottomMiddle and BottomRight
            // order is significant; we need to keep consistent with IPolyline.Resize because we have no persist for Handle
            handleFactory.CreateHandle(this, 1, bounds.TopLeft,
              GeometryOrientation.TopLeft, GetRotatedCursor(Cursors.SizeNWSE)),
            handleFactory.CreateHandle(this, 2, new System.Windows.Point(bounds.Left + bounds.Width/2, bounds.Top),
              GeometryOrientation.Top, GetRotatedCursor(Cursors.SizeNS)),
            handleFactory.CreateHandle(this, 3, bounds.TopRight,
              GeometryOrientation.TopRight, GetRotatedCursor(Cursors.SizeNESW)),
            handleFactory.CreateHandle(this, 4, new System.Windows.Point(bounds.Left, bounds.Top + bounds.Height/2),
              GeometryOrientation.Left, GetRotatedCursor(Cursors.SizeWE)),
            handleFactory.CreateHandle(this, 5, new System.Windows.Point(bounds.Right, bounds.Top + bounds.Height/2),
              GeometryOrientation.Right, GetRotatedCursor(Cursors.SizeWE)),
            handleFactory.CreateHandle(this, 6, bounds.BottomLeft,
              GeometryOrientation.BottomLeft, GetRotatedCursor(Cursors.SizeNESW)),
            handleFactory.CreateHandle(this, 7, new System.Windows.Point(bounds.Left + bounds.Width/2, bounds.Bottom),
              GeometryOrientation.Bottom, GetRotatedCursor(Cursors.SizeNS)),
            handleFactory.CreateHandle(this, 8, bounds.BottomRight,
              GeometryOrientation.BottomRight, GetRotatedCursor(Cursors.SizeNWSE)),
          };

        foreach (var handle in newHandles)
        {
          if (handle != null)
          {
            handles.Add(handle);
          }
        }

        Geometry geo;

        // Open lines are hit-tested through a filled-but-open geometry built fresh, so clicks
        // inside the outline still grab the shape. Closed shapes reuse the possibly cached
        // geometry.
        if (this.Closed)
        {
          geo = GetGeometry();
        }
        else
        {
          geo = CreateGeometryCore(true, this.Closed);
        }
        if (geo != null)
        {
          handles.Add(new Handle(this, 0, geo, MoveCursor));
        }

        if (Points.Count > 0)
        {
          var editModeSwitchHandle = GraphicElement.HandleFactory.CreateHandle(this, EditModeSwitchHandle,
              bounds.BottomLeft, GeometryOrientation.Invalid, Cursors.Hand);
          if (editModeSwitchHandle != null)
          {
            handles.Add(editModeSwitchHandle);
          }
        }

      }
      return handles;
    }

    /// <summary>
    /// Check if the graphic intersects with the given normal rectangle or rotated rectangle.
    /// </summary>
    /// <param name="rect">Rectangle to be checked.</param>
    /// <returns>True if the objects intersect, False otherwise.</returns>
    protected override bool IntersectsRectCore(Zenlelio.Micro.Utilities.RotatedRect rect)
    {
      using (new TimingSection(typeof(PolygonGraphics),
             5, 
             "IntersectsRectCore", "IntersectsRectCore"))
      {
        Geometry renderGeometry = GetGeometry();
        if (renderGeometry != null)
        {
          RectangleGeometry rectBounds = rect.ToGeometry();

          // Open polylines are not capable (broken bugs in FillContainsWithDetail())
          // of detecting intersections even if the lines at least touch the selectRect.
          // So widen the geometry to a closed shape for the purpose of intersection detection.
          // 
          if (Closed == false)
          {
            // Widening gives the open line an area as thick as two handle sizes, so FillContains
            // can hit it.
            renderGeometry = renderGeometry.GetWidenedPathGeometry(new Pen(Stroke, HandleSize * 2));
          }

          // Stored points are unrotated, so rotation is applied before comparing with the
          // selection rectangle.
          if (NeedsRotateTransform)
          {
            renderGeometry = GeometryHelper.GetTransformedGeometry(renderGeometry, GetRotateTransform(false));
          }

          // check if the rotated quad is contained by the polylines/polygon.
          if (rect.RotatedQuadPoints.Any(p => renderGeometry.FillContains(p)))
          {
            return true;
          }

          IntersectionDetail detail = rectBounds.FillContainsWithDetail(renderGeometry);

          if (detail != IntersectionDetail.Empty)
          {
            return true;
          }
        }

        return false;
      }
    }

    /// <summary>
    /// Initializes the graphic.
    /// </summary>
    /// <param name="startPoint">The startPoint of the graphic.</param>
    protected override void InitCore(System.Windows.Point startPoint)
    {
      Points.Add(startPoint);
    }

    /// <summary>
    /// Gets the name of the icon.
    /// </summary>
    /// <returns>The name of the icon.</returns>
    protected override string GetIconNameCore()
    {
      return IconNameString;
    }

    /// <summary>
    /// Gets the geometry that specifies the shape of the graphic.
    /// </summary>
    /// <returns>A geometry that specifies the shape of the graphic.</returns>
    protected override Geometry GetGeometryCore()
    {
      // Open shapes are neither filled nor closed.
      return GetGeometry(Closed, Closed);
    }

    /// <summary>
    /// Copies the shape from source element.
    /// </summary>
    /// <param name="sourceElement">The source element.</param>
    protected override void CopyGeometryFromCore(GraphicElement sourceElement)
    {
      var source = sourceElement as PolygonGraphics;

      if (source != null)
      {
        Closed = source.Closed;
        Closable = source.Closable;

        Points = new ObservablePointCollection(source.Points);
      }
    }

    /// <summary>
    /// Creates the geometry.
    /// </summary>
    /// <param name="filled">Indicates whether the geometry is filled.</param>
    /// <param name="isClosed">Indicates whether the geometry is closed.</param>
    /// <returns>Geometry of the channel.</returns>
    protected virtual Geometry CreateGeometryCore(bool filled, bool isClosed)
    {
      // Fewer than one point gives null, and callers treat null as having no geometry.
      if (Points == null || Points.Count < 1)
      {
        return null;
      }

      StreamGeometry streamGeometry = new StreamGeometry();

      using (StreamGeometryContext geometryContext = streamGeometry.Open())
      {
        geometryContext.BeginFigure(Points[0], filled, isClosed);
        // Points[0] is passed again after BeginFigure, which adds a zero-length first segment.
        geometryContext.PolyLineTo(Points, true, true);
      }

      // Frozen so it can be cached and shared safely across renders.
      streamGeometry.Freeze();

      return streamGeometry;
    }

    /// <summary>
    /// Gets the geometry of a segment defined in terms of this element's local unrotated coordinates.
    /// </summary>
    /// <param name="startPoint">The segment start.</param>
    /// <param name="endPoint">The segment end.</param>
    /// <returns>The geometry for the specified segment.</returns>
    protected virtual Geometry GetSegmentGeometryCore(System.Windows.Point startPoint, System.Windows.Point endPoint)
    {
      return new LineGeometry(startPoint, endPoint);
    }

    /// <summary>
    /// Gets the points defining the graphic.
    /// </summary>
    /// <returns>The points defining the graphic</returns>
    protected override IList<System.Windows.Point> GetPointsCore()
    {
      // Right now, the render code renders all closed shapes relying on the Closed
      // property; while measure code (in derived class) uses Geometry.GetArea(),
      // which requires closed streamGeometry. So, need to close a geometry to get
      // right values; otherwise, Geometry.GetArea() won't work with open polygon.
      // Close a PolygonGraphics is cheap as GetPoints() isn't used by the rendering code.
      var points = new List<System.Windows.Point>(Points);
      // An empty closed shape stays empty; it doesn't get a duplicate vertex.
      if (Closed && Points.Count > 0) // Close the figure
      {
        points.Add(points[0]);
      }
      return points;
    }

    protected override bool SupportEditPointsModeCore()
    {
      return true;
    }

    protected override void SetEditPointsModeCore(bool isEditPointsMode)
    {
      editPointsMode = isEditPointsMode;

      // Leaving edit mode also leaves delete mode, so delete mode never outlasts edit mode.
      if (isEditPointsMode == false)
      {
        IsDeletePointMode = false;
      }
    }

    /// <summary>
    /// Sets the modified.
    /// </summary>
    protected override void SetModifiedCore()
    {
      // Cleared before the base call so anything it triggers rebuilds the geometry from current
      // points.
      this.cachedGeometry = null;
      base.SetModifiedCore();
    }

    private static System.Windows.Rect CalculateBoundingRectangle(System.Windows.Point[] points)
    {
      int PointCount = points.Length;
      // No points give Rect.Empty, not a zero-size box at the origin.
      if (PointCount < 1)
      {
        return System.Windows.Rect.Empty;
      }
      double minX, minY, maxX, maxY;
      minX = maxX = points[0].X;
      minY = maxY = points[0].Y;
      for (int i = 1; i < PointCount; i++)
      {
        // Extract the components of the point.
        double x = points[i].X;
        double y = points[i].Y;
        if (minY > y)
        {
          minY = y;
        }
        if (maxY < y)
        {
          maxY = y;
        }
        if (minX > x)
        {
          minX = x;
        }
        if (maxX < x)
        {
          maxX = x;
        }
      } // for
      // A single point gives a zero-size box at that point, for example (3, 4, 0, 0).
      return new System.Windows.Rect(minX, minY, maxX - minX, maxY - minY);
    } //CalculateBoundingRectangle()

    private System.Windows.Rect GetBoundRect()
    {
      // get the points.
      System.Windows.Point[] pts = GetPoints().ToArray<System.Windows.Point>();

      System.Windows.Rect rect = CalculateBoundingRectangle(pts);

      return rect;
    }

    /// <summary>
    /// Called it after the points collection on a graphic changes.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnPointsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
      // Any add, remove, move or replace invalidates the cache even after drawing is finished.
      cachedGeometry = null;
      OnVisualPropertyChanged("Geometry");
    }
  }
}
