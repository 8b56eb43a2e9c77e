using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// Represents a graphic element which consists of an arc (as its geometry) and two lines which link start and end of the arc.
    /// </summary>
    public class AngleGraphics : GraphicElement
    {
        [LocalizationKeyConstant(GroupKey = "GraphicElement")]
        private const string TheCategory = nameof(AngleGraphics);

        #region Fields

        /// <summary>
        /// NaN marks that no arc midpoint has been recorded yet.
        /// </summary>
        private System.Windows.Point lastReferenceTextPosition = new System.Windows.Point(double.NaN, double.NaN);

        const double Precision = 1e-3;

        #endregion Fields

        #region Ctors

            /// <summary>
            /// Initializes a new instance of a <see cref="AngleGraphics"/>.
            /// </summary>
            public AngleGraphics() : this(TheCategory)
            {
            }

            /// <summary>
            /// Initializes a new instance of a <see cref="AngleGraphics"/>.
            /// </summary>
            protected AngleGraphics(string category)
              : base(category)
            {
                this.InitState ();
            }

        #endregion Ctors

        #region Properties

            /// <summary>
            /// The angle type
            /// </summary>
            public ConnectionType AngleType
            {
                get
                {
                    return this.angleType;
                }
                set
                {
                    this.angleType = value;
                }
            }

            /// <summary>
            /// Gets or sets the first <see cref="LineGraphics"/>.
            /// </summary>
            public LineGraphics FirstLine
            {
                get
                {
                    return this.firstLine;
                }
                set
                {
                    if (!Object.ReferenceEquals(this.firstLine, value))
                    {
                        if (this.firstLine != null)
                        {
                            // The handler is detached first, so a replaced line no longer forwards
                            // geometry changes.
                            this.firstLine.PropertyChanged -= this.OnElementPropertyChanged;
                        }
                        else
                        {
                            // When no line was attached before, the incoming line's own texts are
                            // cleared, so only this element's label is shown.
                            value.TextCollection.Clear ();
                        }
                        this.firstLine = value;
                        if (this.firstLine != null)
                        {
                            // use OnElementPropertyChange to know when the line has changed
                            this.firstLine.PropertyChanged += this.OnElementPropertyChanged;
                        }
                        // reinit handles
                        this.OnPropertyChanged ("Geometry");

                        this.OnVisualPropertyChanged ("FirstLine");
                    }
                }
            }

            /// <summary>
            /// Gets or sets the second <see cref="LineGraphics"/>.
            /// </summary>
            public LineGraphics SecondLine
            {
                get
                {
                    return this.secondLine;
                }
                set
                {
                    if (!Object.ReferenceEquals(this.secondLine, value))
                    {
                        if (this.secondLine != null)
                        {
                            this.secondLine.PropertyChanged -= this.OnElementPropertyChanged;
                        }
                        else
                        {
                            value.TextCollection.Clear ();
                        }

                        this.secondLine = value;
                        if (this.secondLine != null)
                        {
                            // use OnElementPropertyChange to know when the line has changed
                            this.secondLine.PropertyChanged += this.OnElementPropertyChanged;
                        }
                        // reinit handles
                        this.OnPropertyChanged("Geometry");

                        this.OnVisualPropertyChanged("SecondLine");
                    }
                }
            }

            /// <summary>
            /// Gets a value that indicates whether the graphic element is created directly or not.
            /// </summary>
            public bool IsDirectlyCreated { get; set; }

            /// <summary>
            /// Gets a value indicating whether text repositioning is enabled, defaults to true;
            /// otherwise, the overlay text does not change its position.
            /// </summary>
            public bool IsTextRepositioningEnabled { get; set; }

            /// <summary>
            /// The radius of the arc.
            /// </summary>
            public double? Radius { get; set; }
        #endregion Properties

        #region Methods

            #region Public Methods

            /// <inheritdoc />
            public override bool RotateElement(double angleInDegree, Point center)
            {
                // The && operator short-circuits: if the first line refuses to rotate, the second
                // is left untouched and false is returned.
                return this.FirstLine.RotateElement(angleInDegree, center) &&
                      this.SecondLine.RotateElement(angleInDegree, center);
            }

            /// <inheritdoc />
            public override void ScaleImageTransform(double scale)
            {
                base.ScaleImageTransform(scale);
                // The child lines get the same scale as the element itself, so their rendering
                // stays consistent with it.
                this.FirstLine.ScaleImageTransform(scale);
                this.SecondLine.ScaleImageTransform(scale);
            }

            #endregion

            #region Protected Methods

            /// <inheritdoc />
            protected override void TransformCore (System.Windows.Media.Transform transform)
            {
                if (null == transform)
                {
                  return;
                }
                // Transform the points
                Point pt = transform.Transform(new Point(this.FirstLine.X1, this.FirstLine.Y1));
                this.FirstLine.X1 = pt.X;
                this.FirstLine.Y1 = pt.Y;

                pt = transform.Transform(new Point(this.FirstLine.X2, this.FirstLine.Y2));
                this.FirstLine.X2 = pt.X;
                this.FirstLine.Y2 = pt.Y;

                pt = transform.Transform(new Point(this.SecondLine.X1, this.SecondLine.Y1));
                this.SecondLine.X1 = pt.X;
                this.SecondLine.Y1 = pt.Y;

                pt = transform.Transform(new Point(this.SecondLine.X2, this.SecondLine.Y2));
                this.SecondLine.X2 = pt.X;
                this.SecondLine.Y2 = pt.Y;

                // The lines' own setters already raise geometry changes. This marks the angle
                // element itself as modified.
                base.SetModified();
            }

            /// <inheritdoc />
            protected override HandleCollection GetHandlesCore()
            {
                int textCount = 0;
                var handles = new HandleCollection ();
                foreach (GraphicElementText text in this.TextCollection)
                {
                    text.AddTextHandles (handles, textCount);
                    textCount++;
                }
                if (null != this.firstLine)
                {
                    HandleCollection lineHandles = this.firstLine.GetHandles ();
                    foreach (Handle lineHandle in lineHandles)
                    {
                        LineGraphicElement.LineHandleContext lineContext =
                          (LineGraphicElement.LineHandleContext)lineHandle.OwnerContext;
                        if (lineContext == LineGraphicElement.LineHandleContext.Start ||
                            lineContext == LineGraphicElement.LineHandleContext.End)
                        {
                            // Only start and end handles of the child lines are taken. Reparenting
                            // them routes drags through this element, so the angle gets the change
                            // notification.
                            lineHandle.OwnerParent = this;
                            handles.Add (lineHandle);
                        }
                    }
                }
                if (null != this.secondLine)
                {
                    HandleCollection lineHandles = this.secondLine.GetHandles ();
                    foreach (Handle lineHandle in lineHandles)
                    {
                        LineGraphicElement.LineHandleContext lineContext =
                          (LineGraphicElement.LineHandleContext)lineHandle.OwnerContext;
                        if (lineContext == LineGraphicElement.LineHandleContext.Start ||
                            lineContext == LineGraphicElement.LineHandleContext.End)
                        {
                            lineHandle.OwnerParent = this;
                            handles.Add (lineHandle);
                        }
                    }
                }
                // allow derived class to extend the get handles
                this.ExtendGetHandlesCore (handles);
                Geometry widenedGeometry = GetGeometry ();
                if (widenedGeometry != null)
                {
                    // The body handle is the outline widened to 2*HandleSize, so the thin lines
                    // can be grabbed.
                    widenedGeometry = widenedGeometry.GetWidenedPathGeometry (new Pen (Stroke, HandleSize * 2));
                    // This handle uses context 0, which the adorner rendering skips.
                    handles.Add (new Handle (this, 0, widenedGeometry, MoveCursor));
                }
                return handles;
            }

            /// <summary>
            /// Extends geometry handles'
            /// </summary>
            /// <remarks>
            /// This method does nothing. The extension of 'GetHandlesCore' should be 
            /// override by derive overlay class.
            /// </remarks>
            /// <param name="handles"></param>
            /// <returns></returns>
            protected virtual HandleCollection ExtendGetHandlesCore(HandleCollection handles)
            {
                return handles;
            }

            /// <inheritdoc />
            protected override void UpdateHandlesCore(RenderContext renderContext)
            {
				// we want to update the handle position of all child elements:
                if (this.secondLine != null)
                {
                    this.secondLine.UpdateHandles(renderContext);
                }
                if (this.firstLine != null)
                {
                    this.firstLine.UpdateHandles(renderContext);
                }
                base.UpdateHandlesCore(renderContext);
            }

            /// <inheritdoc />
            protected override bool IntersectsRectCore(RotatedRect rect)
            {
                Geometry geometry = GetGeometry ();
                if (geometry != null)
                {
                    // Widen in any case for hit test
                    Geometry widenedGeometry = geometry.GetWidenedPathGeometry (new Pen (Stroke, HandleSize * 2));
                    RectangleGeometry rectGeometry = rect.ToGeometry ();
                    IntersectionDetail detail = rectGeometry.FillContainsWithDetail (
                      GeometryHelper.GetTransformedGeometry(widenedGeometry, this.GetRotateTransform (false)));
                    if (detail != IntersectionDetail.Empty)
                    {
                        return true;
                    }
                }
                return false;
            }

            /// <inheritdoc />
            protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
            {
                CheckTextPosition(renderContext);
                // render FirstLine
                if (this.firstLine != null)
                {
                    this.firstLine.CopyRenderPropertiesFrom(this, false);
                    SetLineStrokeZoomWithImage(this.firstLine);
                    this.firstLine.Render(drawingContext, renderContext);
                }

                // render SecondLine
                if (this.secondLine != null && (this.secondLine.Height != 0 || this.secondLine.Width != 0))
                {
                  this.secondLine.CopyRenderPropertiesFrom(this, false);
                  SetLineStrokeZoomWithImage(this.secondLine);
                    this.secondLine.Render(drawingContext, renderContext);
                }

                // render Arc
                if (this.firstLine != null && this.secondLine != null)
                {
                    // Render only if the second line is  not zero lenght
                    if (this.secondLine.Height != 0 || this.secondLine.Width != 0)
                    {
                        // The hairline thickness is divided by the render scale, so the arc keeps
                        // a constant width on screen at any zoom.
                        Pen pen = new Pen(Stroke, (HairlineThickness) / renderContext.Scale);
                        pen.DashStyle = SharedResources.GetDashStyle(LineDrawStyle.DashDot);
                        pen.LineJoin = PenLineJoin.Round;
                        pen.Freeze();

                        // The arc, the arrowheads and any connector pieces share the Stroke brush
                        // for fill, so the closed arrows are filled.
                        drawingContext.DrawGeometry(Stroke, pen, GetArcGeometryWithLineEndings(renderContext));
                    }
                }
            }

            /// <summary>
            /// Checks if necessary the text position (can be overridden in derived classes).
            /// </summary>
            /// <param name="renderContext">The <see cref="RenderContext"/> to be updated.</param>
            protected override void CheckTextPositionCore(RenderContext renderContext)
            {
                // A scale change suppresses the text position check and restarts the count. The
                // check turns back on only after two further renders at the same scale that carry
                // measurement text.
                if (this.oldRenderScale != renderContext.Scale)
                {
                    this.IsTextPositionCheckDisabled = true;
                    this.oldRenderScale = renderContext.Scale;
                    this.renderCount = 0;
                }
                else
                {
                    if (this.renderCount < 2)
                    {
                        if (!string.IsNullOrEmpty(this.MeasurementText))
                        {
                            this.renderCount++;
                        }
                        this.IsTextPositionCheckDisabled = true;
                    }
                    else
                    {
                        this.IsTextPositionCheckDisabled = false;
                    }
                }
            }

            /// <summary>
            /// Get referece point which is used for adjusting text and temporary measurement
            /// </summary>
            /// <returns></returns>
            protected virtual Point GetVertex()
            {
                // The first line's start point is the vertex. Derived classes may choose another
                // reference.
                return new Point(this.FirstLine.X1, this.FirstLine.Y1);
            }

            /// <summary>
            /// Gets the minimum allowed radius for the angle overlay based on the vertex location.
            /// </summary>
            /// <param name="vertex">The vertex reference point.</param>
            /// <returns> the minmum allowed radius.</returns>
            protected virtual double GetMinAllowedRadius(Point vertex)
            {
                return 0;
            }

            /// <summary>
            /// Adjust the position of the text
            /// </summary>
            protected override void AdjustTextPositionCore()
            {
              GraphicElementText text = this.GetAnnotationText();
              if (text == null)
              {
                return;
              }

              Point vertex = this.GetVertex();
              this.MoveTextPositionToArcTop(text, vertex);
            }


            /// <summary>
            /// Renders the handles in adornment layer.
            /// </summary>
            /// <param name="drawingContext">The <see cref="DrawingContext"/> to use.</param>
            /// <param name="renderContext">The current <see cref="RenderContext"/>.</param>
            protected override void RenderAdornerLayerCore(DrawingContext drawingContext, RenderContext renderContext)
            {
                Brush fillBrush = SharedResources.HandleBrush;
                Pen pen = GetHandlePen (renderContext);
                HandleCollection handles = GetHandles ();
                foreach (Handle handle in handles)
                {
                    // Context 0 is the whole-body move handle added in GetHandlesCore. It stays
                    // hit-testable but is not drawn.
                    if ((Int32)handle.OwnerContext != 0)
                    {
                        handle.Render (drawingContext, fillBrush, pen);
                    }
                }
            }

            /// <inheritdoc />
            protected override void InitCore(Point startPoint)
            {
                // Init first line
                this.firstLine.X1 = startPoint.X;
                // All four points start on the click point, so both lines have zero length until
                // they are dragged.
                this.firstLine.Y1 = startPoint.Y;
                this.firstLine.X2 = startPoint.X;
                this.firstLine.Y2 = startPoint.Y;
                // Init second line
                this.secondLine.X1 = startPoint.X;
                this.secondLine.Y1 = startPoint.Y;
                this.secondLine.X2 = startPoint.X;
                this.secondLine.Y2 = startPoint.Y;
            }

            /// <inheritdoc />
            protected override String GetIconNameCore()
            {
              return "OverlayAngle";
            }

            /// <inheritdoc />
            protected override Geometry GetGeometryCore()
            {
                // Null is returned only when both lines are missing. A single line still yields
                // geometry.
                if (null == this.FirstLine && null == this.SecondLine )
                {
                    return null;
                }

                GeometryGroup group = new GeometryGroup ();
                StreamGeometry geometry = new StreamGeometry ();
                using (StreamGeometryContext ctx = geometry.Open())
                {
                    if (null != this.FirstLine)
                    {
                        ctx.BeginFigure (new Point(this.FirstLine.X1, this.FirstLine.Y1), false, false);
                        ctx.LineTo (new Point(this.FirstLine.X2, this.FirstLine.Y2), true, true);
                    }

                    if (null != this.SecondLine)
                    {
                        ctx.BeginFigure (new Point(this.SecondLine.X1, this.SecondLine.Y1), false, false);
                        ctx.LineTo (new Point(this.SecondLine.X2, this.SecondLine.Y2), true, true);
                    }
                }
                geometry.Freeze ();
                group.Children.Add (geometry);

                Geometry derived = ExtendGetGeometryCore();
                if (null != derived)
                {
                    group.Children.Add(derived);
                }
                return group;
            }

            /// <summary>
            /// Returns the extended geometry.
            /// </summary>
            /// <remarks>
            /// This method does nothing. The extension should be implemented in derive class.
            /// </remarks>
            /// <returns>the extended geometry.</returns>
            protected virtual Geometry ExtendGetGeometryCore()
            {
                return null;
            }

            /// <summary>
            /// Copy the geometry from the target graphic element.
            /// </summary>
            /// <param name="sourceElement">source graphic element</param>
            protected override void CopyGeometryFromCore(GraphicElement sourceElement)
            {
                AngleGraphics angleGraphics = sourceElement as AngleGraphics;
                if ( null != angleGraphics )
                {
                    if ( null != angleGraphics.FirstLine )
                    {
                        if ( null == this.firstLine )
                        {
                            this.firstLine = new LineGraphics ();
                        }
                        // Missing lines are created, then their geometry is copied. Event wiring
                        // is not set up for lines created here.
                        this.firstLine.CopyGeometryFrom ( angleGraphics.FirstLine );
                    }
                    if ( null != angleGraphics.SecondLine )
                    {
                        if ( null == this.secondLine )
                        {
                            this.secondLine = new LineGraphics ();
                        }
                        this.secondLine.CopyGeometryFrom ( angleGraphics.SecondLine );
                    }
                }
            }

            /// <inheritdoc />
            protected override double GetDimensionRotationCore()
            {
                // This is an absolute value in degrees from 0 to 180, regardless of the order in
                // which the lines were drawn.
                double angle = Math.Abs ( Vector.AngleBetween ( new Vector( this.FirstLine.X2 - this.FirstLine.X1, // v1 = p2 - p1
                                                                            this.FirstLine.Y2 - this.FirstLine.Y1 ),
                                                                new Vector( this.SecondLine.X2 - this.SecondLine.X1, // v2 = p4 - p3
                                                                            this.SecondLine.Y2 - this.SecondLine.Y1 ) ) );
                return angle;
            }


            /// <summary>
            /// Gets the collection of points.
            /// </summary>
            /// <returns></returns>
            protected override IList<Point> GetPointsCore()
            {
                // Points are listed in the order first start, first end, second start, second end.
                // Null is returned when either line is missing.
                if (this.FirstLine != null && this.SecondLine != null)
                {
                    var points = new List<Point>();
                  
                    points.Add (new Point (this.FirstLine.X1, this.FirstLine.Y1 ) );
                    points.Add(new Point(this.FirstLine.X2, this.FirstLine.Y2));
                    points.Add(new Point(this.SecondLine.X1, this.SecondLine.Y1));
                    points.Add(new Point(this.SecondLine.X2, this.SecondLine.Y2));

                    return points;
                }
                return null;
            }

            /// <summary>
            /// Raised when the geometry of the first/second lines has changed so that connection to arc and measurements may be updated too.
            /// </summary>
            /// <param name="sender">The <see cref="LineGraphics"/>.</param>
            /// <param name="e">A <see cref="PropertyChangedEventArgs"/> that contains the event data.</param>
            protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                // Only geometry changes of a child line are forwarded. They rebuild the handles
                // and the arc.
                if (e.PropertyName == "Geometry")
                {
                    // raise property changed of our own.
                    OnPropertyChanged("Geometry");
                }
            }

            /// <inheritdoc />
            protected override void LoadFromXmlCore(IXStorage st)
            {
                base.LoadFromXmlCore(st);
                // load geometry only from the given storage
                // for categories DisconnectedAngleGraphics they not have such a geometry
                if (this.Category == "DisconnectedAngleGraphics")
                {
                    return;
                }
                IXStorage storage = st.GetElement("Geometry");
                if (null != storage)
                {
                    storage.LoadElementData ("FirstLine", this.firstLine);
                    storage.LoadElementData ("SecondLine", this.secondLine);
                }
                // Every element that loads its geometry here is treated as connected.
                this.AngleType = ConnectionType.Connected;
            }

            /// <inheritdoc />
            protected override void SaveToXmlCore(IXStorage st)
            {
                base.SaveToXmlCore(st);
                // "DisconnectedAngleGraphics" not store geometry
                if (this.AngleType != ConnectionType.Connected)
                {
                    return;
                }
                IXStorage storage = st.OpenElement("Geometry");
                storage.SaveElementData("FirstLine", this.FirstLine);
                storage.SaveElementData("SecondLine", this.SecondLine);
            }

            /// <summary>
            /// Possibly, the collection contains a null entry in case of a new element and an element which
            /// cannot print a text.
            /// </summary>
            /// <returns></returns>
            protected virtual GraphicElementText GetAnnotationText()
            {
                return this.TextCollection.GetTextElement("Annotation");
            }

            /// <summary>
            /// Gets the angle between the first and the second line.
            /// </summary>
            protected virtual double GetAngle()
            {
                return CalculateAngle(this.FirstLine, this.SecondLine);
            }

            /// <summary>
            /// Gets the arc geometry with line endings.
            /// </summary>
            /// <param name="renderContext">Render context.</param>
            /// <returns>The arc geometry with line endings.</returns>
            protected virtual Geometry GetArcGeometryWithLineEndings(RenderContext renderContext)
            {

              var vertex = this.GetVertex();
              var arcGeometry = this.GetArcGeometry(renderContext, vertex, out Point start, out Point end);
              // Create line connection geometries
              var firstConnectionLineGeometry = IsPointOnLineSegment(new Point(this.FirstLine.X1, this.FirstLine.Y1), new Point(this.FirstLine.X2, this.FirstLine.Y2), start) ?
                  null : this.CreateConnectionLineGeometry(this.FirstLine, start);
              var secondConnectionLineGeometry = IsPointOnLineSegment(new Point(this.SecondLine.X1, this.SecondLine.Y1), new Point(this.SecondLine.X2, this.SecondLine.Y2), end) ?
                  null : this.CreateConnectionLineGeometry(this.SecondLine, end);

              // Create arrow geometries
              (Geometry startArrow, Geometry endArrow) = this.CreateArrowGeometries(start, end, vertex, arcGeometry, renderContext.Scale);

              // Without any arrowhead, only the bare arc is returned, and the connector pieces are
              // dropped too.
              if (startArrow != null || endArrow != null)
              {
                  return CombineGeometries(startArrow, endArrow, arcGeometry, firstConnectionLineGeometry, secondConnectionLineGeometry);
              }
              return arcGeometry;
            }

            /// <summary>
            /// Creates an arc geometry between two points while keeping them fixed.
            /// </summary>
            /// <param name="start">The starting point of the arc.</param>
            /// <param name="end">The ending point of the arc.</param>
            /// <param name="radius">The radius of the arc.</param>
            /// <param name="direction">The sweep direction of the arc.</param>
            /// <returns>The created geometry.</returns>
            protected virtual PathGeometry CreateArcGeometry(Point start, Point end, double radius, SweepDirection direction)
            {
                var segments = new PathSegment[]
                {
                    new ArcSegment(
                        end,
                        new Size(radius, radius),
                        0,
                        isLargeArc: false,
                        sweepDirection: direction,
                        isStroked: true)
                };

                var figure = new PathFigure(
                    start,
                    segments,
                    closed: false
                )
                {
                    IsFilled = false
                };

                var figures = new[] { figure };

                return new PathGeometry(figures);
            }

            /// <summary>
            /// Creates a connection line geometry from a line graphic element to a target point.
            /// </summary>
            /// <param name="sourceLine">The source line.</param>
            /// <param name="targetPoint">The target point.</param>
            /// <returns>The connection line geometry or null if target point lies on the source line.</returns>
            protected virtual LineGeometry CreateConnectionLineGeometry(LineGraphics sourceLine, Point targetPoint)
            {
                var p1 = new Point(sourceLine.X1, sourceLine.Y1);
                var p2 = new Point(sourceLine.X2, sourceLine.Y2);
                var dist1 = Point.Subtract(targetPoint, p1).Length;
                var dist2 = Point.Subtract(targetPoint, p2).Length;
                // Ignore small line pieces
                if (Math.Abs(dist1 + dist2 - sourceLine.GetLength()) > 1)
                {
                    // The connector runs to the nearer end, extending the line towards the arc
                    // point.
                    if (dist1 < dist2)
                    {
                        return new LineGeometry(targetPoint, p1);
                    }
                    return new LineGeometry(targetPoint, p2);
                }
                return null;
            }

            /// <summary>
            /// Creates arrow geometries at the start and end points based on the sweep direction found in the arcGeometry.
            /// </summary>
            /// <param name="start">The start point of the arrow.</param>
            /// <param name="end">The end point of the arrow.</param>
            /// <param name="vertex">The vertex point.</param>
            /// <param name="arcGeometry">The arc geometry used to determine the sweep direction.</param>
            /// <param name="scale">The scale factor.</param>
            /// <returns>A tuple containing the start and end arrow geometries.</returns>
            protected virtual (Geometry start, Geometry end) CreateArrowGeometries(Point start, Point end, Point vertex, PathGeometry arcGeometry, double scale)
            {
                // This defaults to clockwise when the geometry holds no arc segment.
                var sweepDirection = arcGeometry?.Figures?
                    .FirstOrDefault(figure => figure != null && figure.Segments?.OfType<ArcSegment>().Any() == true)?
                    .Segments?.OfType<ArcSegment>().FirstOrDefault()?
                    .SweepDirection ?? SweepDirection.Clockwise;

                return CreateArrowGeometries(start, end, vertex, sweepDirection, scale);
            }

            /// <summary>
            /// Creates arrow geometries at the start and end points based on the specified sweep direction.
            /// </summary>
            /// <param name="start">The start point of the arrow.</param>
            /// <param name="end">The end point of the arrow.</param>
            /// <param name="vertex">The vertex point.</param>
            /// <param name="sweepDirection">The sweep direction of the arrow.</param>
            /// <param name="scale">The scale factor.</param>
            /// <returns>A tuple containing the start and end arrow geometries.</returns>
            protected virtual (Geometry start, Geometry end) CreateArrowGeometries(Point start, Point end, Point vertex, SweepDirection sweepDirection, double scale)
            {
                // Initialize angles
                int direction = sweepDirection == SweepDirection.Clockwise ? 1 : -1;
                // The radial angle (radians) plus or minus a quarter turn gives the tangent at the
                // arc end. The sign follows the sweep, so each arrowhead points along the arc.
                double startAngle = Math.Atan2(start.Y - vertex.Y, start.X - vertex.X) + direction * (Math.PI / 2);
                Geometry startArrowGeometry = CreateLineEndingGeometry(start, HairlineThickness, startAngle, LineEndingsStyle.ClosedArrow, false, scale, ref start);
                double endAngle = Math.Atan2(end.Y - vertex.Y, end.X - vertex.X) - direction * (Math.PI / 2);
                Geometry endArrowGeometry = CreateLineEndingGeometry(end, HairlineThickness, endAngle, LineEndingsStyle.ClosedArrow, false, scale, ref end);

                return (startArrowGeometry, endArrowGeometry);
            }

            /// <summary>
            /// Combines multiple geometries into a single geometry group.
            /// </summary>
            /// <param name="geometries">The geometries to combine.</param>
            /// <returns>The combined geometry group.</returns>
            protected virtual Geometry CombineGeometries(params Geometry[] geometries)
            {
                // An empty argument list gives null. Null entries are skipped, so the group may
                // end up with no children.
                if (!geometries.Any())
                {
                    return null;
                }

                GeometryGroup geometry = new GeometryGroup();
                foreach (var g in geometries.Where(g => g != null))
                {
                    geometry.Children.Add(g);
                }
                return geometry;
            }

            /// <summary>
            /// Changes the text offset and optionally sets the text render properties for the specified text.
            /// </summary>
            /// <param name="text">The text to change the offset for.</param>
            /// <param name="offsetX">The new offset in the x-axis.</param>
            /// <param name="offsetY">The new offset in the y-axis.</param>
            /// <param name="renderContext">The render context.</param>
            /// <param name="setTextRenderProperty">Whether to set the text render properties for rendering.</param>
            protected virtual void ChangeTextOffset(GraphicElementText text, double offsetX, double offsetY, RenderContext renderContext, bool setTextRenderProperty = false)
            {
                text.OffsetX = offsetX;
                text.OffsetY = offsetY;
                if (setTextRenderProperty)
                {
                    text.SetTextPropertiesForRender(renderContext);
                }
            }

            /// <summary>
            /// Moves the text position to the top of the arc by calculating the angle between the text position and the center.
            /// </summary>
            /// <param name="text">The text to move.</param>
            /// <param name="center">The reference center of the arc.</param>
            protected virtual void MoveTextPositionToArcTop(GraphicElementText text, Point center)
            {
                text.PositionType = GraphicElementText.TextPositionType.RelativePosition;

                Vector v1 = new Vector(text.TextPositionHandle.X - center.X, text.TextPositionHandle.Y - center.Y);
                if (this.TextRotationBehavior == TextRotationBehavior.None)
                {
                    text.IsRotateWithParent = true;
                    text.IsRotateWithView = true;
                }
                else if (this.TextRotationBehavior == TextRotationBehavior.ElementAligned)
                {
                    // This measures from the downward vector (0,1) to the vertex-to-handle
                    // direction. If the view rotation turns the text more than 90 degrees, it is
                    // flipped by 180 degrees and shifted one line height, so it never reads upside
                    // down.
                    double angle = Vector.AngleBetween(new Vector(0, 1), v1);
                    if (!double.IsNaN(angle))
                    {
                        if (Math.Abs(GraphicsHelper.NormalizeAngle(angle + this.LastRenderRotation)) > 90)
                        {
                            angle = GraphicsHelper.NormalizeAngle(angle + 180);
                            text.MoveRenderedTextPosition(0, -text.RenderedSize.Height);
                        }
                        text.TextRotation = GraphicsHelper.NormalizeAngle(angle);
                    }
                }
            }

            /// <summary>
            /// Calculates whether the specified point is on the line segment. 
            /// </summary>
            /// <remarks>
            /// The point is considered to be on the line segment if the sum of the distances between the line segment's endpoints and the point
            /// is close enough to the length of the line.
            /// </remarks>
            /// <param name="lineStartPoint">The start point of the line segment.</param>
            /// <param name="lineEndPoint">The end point of the line segment.</param>
            /// <param name="point">The specified point.</param>
            protected bool IsPointOnLineSegment(Point lineStartPoint, Point lineEndPoint, Point point)
            {
                // Precision is an absolute tolerance in image units. Two distances that sum to the
                // segment length within 0.001 count as on the segment.
                return DoubleUtility.AreClose(GeometryHelper.PointDistance(lineStartPoint, point) + GeometryHelper.PointDistance(point, lineEndPoint),
                                              GeometryHelper.PointDistance(lineStartPoint, lineEndPoint),
                                              Precision);
            }

            #endregion
            #region Private Methods

            /// <summary>
            /// Gets the angle between two lines.
            /// </summary>
            /// <param name="line1">The first <see cref="LineGraphics"/>.</param>
            /// <param name="line2">The second <see cref="LineGraphics"/>.</param>
            /// <returns>returns the angle between two lines; 
            /// otherwise, <see cref="double.NaN"/> if any of the parameters is null.
            /// </returns>
            private static double CalculateAngle(LineGraphics line1, LineGraphics line2)
            {
                if (line1 == null || line2 == null)
                {
                    return double.NaN;
                }
                // The result is signed, in degrees from -180 to 180. Its sign sets the arc sweep
                // direction.
                return Vector.AngleBetween(new Vector(line1.X2 - line1.X1,
                                                      line1.Y2 - line1.Y1),
                                           new Vector(line2.X2 - line2.X1,
                                                      line2.Y2 - line2.Y1));
            }

            /// <summary>
            /// Calculates the angle between given vector p1-vertex and p2-vertex.
            /// </summary>
            /// <param name="p1">start point of a vector.</param>
            /// <param name="p2">end point of a vector.</param>
            /// <param name="vertex">vertex to calculate the angle between p1 and p2.</param>
            /// <returns></returns>
            private static double CalculateAngle(Point p1, Point p2, Point vertex)
            {
                return Vector.AngleBetween(new Vector(p1.X - vertex.X,
                                                      p1.Y - vertex.Y),
                                           new Vector(p2.X - vertex.X,
                                                      p2.Y - vertex.Y));
            }


            /// <summary>
            /// Initializes the default settings for our overlay
            /// </summary>
            private void InitState()
            {
                // Set metadata
                this.SetMetadata(new GraphicElementMetadata(
                  GraphicElementMetadata.GraphicElementFeatures.HasLines |
                  GraphicElementMetadata.GraphicElementFeatures.HasText |
                  GraphicElementMetadata.GraphicElementFeatures.HasNoTextAlignmentMode));

                // Set the line end style to Closed Arrow bz default.
                this.LineBeginStyle = LineEndingsStyle.Flat;
                this.LineEndStyle = LineEndingsStyle.ClosedArrow;

                this.firstLine = new LineGraphics();
                // use OnElementPropertyChange to know when the line has changed
                this.firstLine.PropertyChanged += OnElementPropertyChanged;
                this.secondLine = new LineGraphics();
                // The second line starts collapsed at the origin and has zero length, so it is not
                // drawn until it is given points.
                this.secondLine.X2 = 0;
                this.secondLine.Y2 = 0;
                // Both lines forward geometry changes from construction on, without going through
                // the property setters.
                this.secondLine.PropertyChanged += OnElementPropertyChanged;
                this.angleType = ConnectionType.Connected;
                this.IsRotationEnable = false;

                this.TextAlignmentMode = TextAlignmentMode.Custom;
                this.TextRotationBehavior = TextRotationBehavior.ElementAligned;
            }

            private void SetRadius(Point vertex, double scale)
            {
                // The radius is recomputed when none is set yet, while repositioning is enabled,
                // for disconnected angles, or when the lines have become too short for the stored
                // radius. Otherwise the stored radius is kept.
                if (!this.Radius.HasValue || IsTextRepositioningEnabled || AngleType == ConnectionType.Disconnected
                    ||  this.Radius.Value >= this.GetMaxAllowedRadius(vertex))
                {
                    this.Radius = this.GetRadius(vertex, scale);
                }
            }

            private double GetRadius(Point vertex, double scale)
            {
                double maxAllowedRadius = this.GetMaxAllowedRadius(vertex);
                double minAllowedRadius = this.GetMinAllowedRadius(vertex);
                // The minimum wins over the maximum. A derived class may therefore force an arc
                // that reaches beyond the shorter line.
                if (maxAllowedRadius < minAllowedRadius)
                {
                    maxAllowedRadius = minAllowedRadius;
                }
                double radius = maxAllowedRadius;
                GraphicElementText text = this.GetAnnotationText();
                if (text != null)
                {
                    if (text.PositionType != GraphicElementText.TextPositionType.RelativePosition)
                    {
                        text.PositionType = GraphicElementText.TextPositionType.RelativePosition;
                    }

                    if (this.IsDrawingFinished)
                    {
                        double radiusFromTexthandleToVertex = this.GetRadiusFromTexthandleToVertex(vertex, text);
                        // After drawing, the arc follows the text handle distance, capped so that
                        // the arc still touches both lines.
                        radius = Math.Min(radiusFromTexthandleToVertex, maxAllowedRadius);
                    }
                    else
                    {
                        // While drawing set a default radius
                        double oneDpf = Math.Abs(scale) < 1E-05 ? 1 : text.FontSize / scale;
                        double defaultRadius = this.AngleType == ConnectionType.Connected ? 3 * oneDpf : minAllowedRadius + oneDpf;
                        radius = Math.Min(defaultRadius, maxAllowedRadius);
                    }
                }
                // The result is never below the minimum allowed radius.
                return radius < minAllowedRadius ? minAllowedRadius : radius;
            }

            private double GetRadiusFromTexthandleToVertex(Point vertex, GraphicElementText text)
            {
                // With repositioning off, the distance to the last recorded arc midpoint is
                // reused, so the radius stays put. NaN means nothing has been recorded yet.
                if (!IsTextRepositioningEnabled && 
                    !double.IsNaN(lastReferenceTextPosition.X) && !double.IsNaN(lastReferenceTextPosition.Y))
                {
                    return GeometryHelper.PointDistance(this.lastReferenceTextPosition, vertex);
                }
                Point textPositionHandle = text.TextPositionHandle;

                var textDistance = GeometryHelper.PointDistance(textPositionHandle, vertex);

                // Get the start and end points of a line that crosses the arc center and the text position handle.
                var angle = this.GetAngle();
                var (start, end) = this.GetArcStartEndPoints(vertex, angle, textDistance);

                var arcGeometry = CreateArcGeometry(start, end, textDistance, angle);
                var arcCenter = new Point((start.X + end.X) / 2, (start.Y + end.Y) / 2);

                var arcIntersections = this.GetIntersections(arcGeometry, vertex, arcCenter);
                if (arcIntersections.Count > 0)
                {
                    // get the center of the arc intersections
                    Point arcIntersectCenter = GeometryHelper.GetGeometryCenter(arcIntersections);
                    // get the distance between the arc intersect center and the arc
                    var distanceFromCenterToArc = GeometryHelper.PointToLineDistance(start, end, arcIntersectCenter);
                    // This pushes the radius outwards by twice the gap between the chord and the
                    // arc crossing, so the arc passes the text handle instead of running through
                    // it.
                    textDistance += (distanceFromCenterToArc * 2);   // Since we need the line's length to be crossed of the arc by two.
                }

                return textDistance;
            }

            private void SetLineStrokeZoomWithImage(GraphicElement graphicElement)
            {
                if (!this.EnforceStrokeZoomWithImage)
                {
                    graphicElement.StrokeZoomWithImage = false;
                }
            }

            private PathGeometry GetArcGeometry(RenderContext renderContext, Point vertex, out Point start, out Point end)
            {
                // The radius is updated before use, so Radius always has a value below.
                SetRadius(vertex, renderContext.Scale);
                double radius = this.Radius.Value;
                double angle = GetAngle();
                (start, end) = GetArcStartEndPoints(vertex, angle, radius);
                PathGeometry arcGeometry = CreateArcGeometry(start, end, radius, angle);
                // The label is placed on every arc build, i.e. on every render.
                AdjustMeasurementTextPosition(start, end, radius, vertex, renderContext, arcGeometry);
                return arcGeometry;
            }

            private (Point start, Point end) GetArcStartEndPoints(Point vertex, double angle, double radius)
            {
                (List<Point> firstLinePoints, List<Point> secondLinePoints,
                    Point lineEndPointForAngleCalculations, Point secondlineStartPoint, bool isSwitched) = this.GetIntersectionsLists(vertex, radius);
                // If no intersection exists, (0,0) is used as a default.
                Point start = firstLinePoints.Count > 0 ? firstLinePoints[0] : new Point();
                Point end = secondLinePoints.Count > 0 ? secondLinePoints[0] : new Point();
                bool isPointSet = false;
                foreach (Point p1 in firstLinePoints)
                {
                    if (isPointSet)
                    {
                        break;
                    }
                    foreach (Point p2 in secondLinePoints)
                    {
                        // This looks for a first-line and second-line intersection pair whose
                        // angle at the vertex matches the line angle within 0.01 degrees. That
                        // pair bounds the arc on the correct side of the vertex.
                        if (DoubleUtility.AreClose(Math.Abs(CalculateAngle(p1, p2, vertex)), Math.Abs(angle), 0.01))
                        {
                            start = p1;
                            // End Point should be on bottom line and should be close 
                            // to the reference point on the first line.
                            if (IsPointOnLineSegment(lineEndPointForAngleCalculations, secondlineStartPoint, p2))
                            {
                                end = p2;
                            }
                            else
                            {
                                // Otherwise the second-line candidate nearest to p1 is chosen.
                                // This needs a non-empty list, because Min on an empty sequence
                                // throws.
                                end = this.GetPointNearestToReference(p1, secondLinePoints);
                            }
                            isPointSet = true;
                            break;
                        }
                    }
                }
                // swap end and start if lines were switched (bottom line is first and top line is second)
                if (isSwitched)
                {
                    // This restores the order so that start belongs to FirstLine and end to
                    // SecondLine after a switch in GetIntersectionsLists.
                    return (start: end, end: start);
                }
                else
                {
                    return (start: start, end: end);
                }
            }

            private (List<Point> firstLinePoints, List<Point> secondLinePoints,
                Point lineEndPointForAngleCalculations, Point secondlineStartPoint, bool isSwitched) GetIntersectionsLists(Point vertex, double radius)
            {
                Point firstLineStartPoint = new Point(this.FirstLine.X1, this.FirstLine.Y1);
                Point firstLineEndPoint = new Point(this.FirstLine.X2, this.FirstLine.Y2);
                Point secondLineStartPoint = new Point(this.SecondLine.X1, this.SecondLine.Y1);
                Point secondLineEndPoint = new Point(this.SecondLine.X2, this.SecondLine.Y2);

                (List<Point> firstLinePoints, int countFirstLinePoints) =
                    this.GetLineCircleIntersections(vertex, firstLineStartPoint, firstLineEndPoint, radius);
                (List<Point> secondLinePoints, int countSecondLinePoints) =
                    this.GetLineCircleIntersections(vertex, secondLineStartPoint, secondLineEndPoint, radius);

                // The first line must be the line with a point that is on arc.
                bool isSwitched = false;
                var firstLinePointsReturn = firstLinePoints;
                var secondLinePointsReturn = secondLinePoints;
                // This swaps the lists when the first line has no intersection on its segment but
                // the second line does. The caller can then always take its start point from a
                // line whose intersection lies on the arc circle.
                if (countFirstLinePoints == 0 && countSecondLinePoints > 0)
                {
                    firstLinePointsReturn = secondLinePoints;
                    secondLinePointsReturn = firstLinePoints;
                    // After a swap, these two points describe the original first line, so the
                    // returned pair always belongs to the line whose points are in the second
                    // list.
                    secondLineStartPoint = firstLineStartPoint;
                    secondLineEndPoint = firstLineEndPoint;
                    isSwitched = true;
                }

                // isSwitched tells GetArcStartEndPoints to swap start and end back.
                return (firstLinePointsReturn, secondLinePointsReturn, secondLineStartPoint, secondLineEndPoint, isSwitched);
            }

            private Point GetPointNearestToReference(Point referencePoint, IList<Point> pointsList)
            {
                // pointsList must be non-empty.
                var pointsDistances = pointsList.Select<Point, double>(p => Point.Subtract(referencePoint, p).Length).ToList();
                var minDistanceIndex = pointsDistances.IndexOf(pointsDistances.Min());
                return pointsList[minDistanceIndex];
            }

            private double GetMaxAllowedRadius(Point vertex)
            {
                // The radius should not exceed the farthest point of the shorter line measured from the vertex,
                // otherwise, the arc disappears.
                var distanceToFirstLinePoint1 = Point.Subtract(new Point(this.FirstLine.X1, this.FirstLine.Y1), vertex).Length;
                var distanceToFirstLinePoint2 = Point.Subtract(new Point(this.FirstLine.X2, this.FirstLine.Y2), vertex).Length;
                var distanceToSecondLinePoint1 = Point.Subtract(new Point(this.SecondLine.X1, this.SecondLine.Y1), vertex).Length;
                var distanceToSecondLinePoint2 = Point.Subtract(new Point(this.SecondLine.X2, this.SecondLine.Y2), vertex).Length;

                var maxDistance1 = Math.Max(distanceToFirstLinePoint1, distanceToFirstLinePoint2);
                var maxDistance2 = Math.Max(distanceToSecondLinePoint1, distanceToSecondLinePoint2);

                // Example: if the first line reaches 40 from the vertex and the second 25, the
                // maximum is 25.
                return Math.Min(maxDistance1, maxDistance2);
            }

            private int GetLineCircleIntersections(double circleX, double circleY, double radius, Point point1, Point point2,
                                                   out Point intersection1, out Point intersection2)
            {


                // This solves |point1 + t*(point2 - point1) - centre|² = r² as the quadratic C*t²
                // + D*t + E = 0. The results lie on the infinite line, and t in [0, 1] marks a
                // point on the segment itself. Example: centre (0,0), r 5, segment (0,0)-(10,0)
                // gives A 10, B 0, C 100, D 0 and E -25. The discriminant is then 10000 and its
                // root 100, so t1 = 0.5 gives (5,0) and t2 = -0.5 gives (-5,0).
                double A = point2.X - point1.X;
                double B = point2.Y - point1.Y;
                double C = A * A + B * B;

                double D = 2 * (A * (point1.X - circleX) + B * (point1.Y - circleY));
                double E = (point1.X - circleX) * (point1.X - circleX)
                           + (point1.Y - circleY) * (point1.Y - circleY) - radius * radius;
                double discriminant = D * D - 4 * C * E;

                // C is the squared length of the segment, so a near-zero value means both end
                // points coincide and there is no direction to intersect along. Returning 0 here
                // also avoids dividing by 2*C below. A negative discriminant means the infinite
                // line misses the circle.
                if (C <= 1e-07 || discriminant < 0)  // no intersection
                {
                    intersection1 = new Point (double.NaN, double.NaN);
                    intersection2 = new Point (double.NaN, double.NaN);
                    return 0;
                }
                // Exact equality only, so a near-tangent line still takes the two-point branch
                // with two almost equal points.
                if (discriminant == 0) // tangential intersection
                {
                    double t = -D / (2 * C);
                    intersection1 = new Point (point1.X + t * A, point1.Y + t * B);
                    intersection2 = new Point (double.NaN, double.NaN);
                    return 1;
                }
                // 2 points of intersection
                double t1 = (-D + Math.Sqrt(discriminant)) / (2 * C);
                intersection1 = new Point (point1.X + t1 * A, point1.Y + t1 * B);

                double t2 = (-D - Math.Sqrt(discriminant)) / (2 * C);
                intersection2 = new Point (point1.X + t2 * A, point1.Y + t2 * B);
                return 2;
            }

            /// <summary>
            /// The list holds the points that lie on the segment first and then the remaining line
            /// intersections. countOnSegment counts only the first group, so index 0 is on the
            /// segment whenever the count is above zero.
            /// </summary>
            private (List<Point> points, int countOnSegment) GetLineCircleIntersections(Point vertex, Point point1, Point point2, double radius)
            {
                int intersections = this.GetLineCircleIntersections(vertex.X, vertex.Y,
                          radius, point1, point2, out Point intersection1, out Point intersection2);
                List<Point> list = new List<Point>();
                int count = 0;
                if (intersections == 2)
                {
                    if (this.IsPointOnLineSegment(point1, point2, intersection1))
                    {
                        count++;
                        list.Add(intersection1);
                    }
                    if (this.IsPointOnLineSegment(point1, point2, intersection2))
                    {
                        {
                          count++;
                          list.Add(intersection2);
                        }
                    }

                    // This appends the off-segment intersections after the on-segment ones without
                    // duplicating them. It relies on Point value equality.
                    if (!list.Contains(intersection1))
                    {
                        list.Add(intersection1);
                    }

                    if (!list.Contains(intersection2))
                    {
                        list.Add(intersection2);
                    }
                }
                else if (intersections == 1)
                {
                    // A tangent point is always listed, but it is counted only when it lies on the
                    // segment.
                    if (this.IsPointOnLineSegment(point1, point2, intersection1))
                    {
                        count++;
                    }
                    list.Add(intersection1);
                }

                return (list, count);
            }

            private PathGeometry CreateArcGeometry(Point start, Point end, double radius, double angle)
            {
                // A positive Vector.AngleBetween (degrees, signed) sweeps clockwise in WPF's
                // y-down coordinates, so the small arc bends between the two lines.
                SweepDirection sweepDirection = angle > 0 ? SweepDirection.Clockwise : SweepDirection.Counterclockwise;
                return this.CreateArcGeometry(start, end, radius, sweepDirection);
            }

            private void AdjustMeasurementTextPosition(Point start, Point end, double radius, Point vertex,
          RenderContext renderContext, PathGeometry arcGeometry)
            {
                GraphicElementText text = this.GetAnnotationText();
                if (text == null)
                {
                  return;
                }
                text.PositionType = GraphicElementText.TextPositionType.RelativePosition;
                bool isTextMovedToSafePosition = false;
                double scale = renderContext.Scale;
                // This is the chord midpoint, not the circle centre. The ray from the vertex
                // through it meets the arc at the middle of its sweep, where the label goes.
                var arcCenter = new Point((start.X + end.X) / 2, (start.Y + end.Y) / 2);
                var intersection = new Point(double.NaN, double.NaN);
                int intersections = this.GetLineCircleIntersections(vertex.X, vertex.Y,
                                   radius, vertex, arcCenter,
                                   out Point textIntersection1, out Point textIntersection2);
                if (intersections > 0)
                {
                    // The point is remembered as the reference for GetRadiusFromTexthandleToVertex
                    // when repositioning is disabled.
                    lastReferenceTextPosition = textIntersection1;
                }

                List<Point> arcIntersections = this.GetIntersections(arcGeometry, vertex, arcCenter);
                if (arcIntersections.Count > 0) // if arc is straight, it overlaps with the overlay lines.. then no intersection points.
                {
                    intersection = GeometryHelper.GetGeometryCenter(arcIntersections);
                }
                else if (intersections > 0)
                {
                    intersection = textIntersection1;
                }

                if (intersections > 0 && !double.IsNaN(intersection.X) && !double.IsNaN(intersection.Y))
                {
                    // Calculate the offset of the Text Position Handle from the base point of the intersection circle calculation
                    Vector offset = intersection - RelativePositionHelper.GetFromRect(this.RelativeTextPosition, this.Bounds);

                    if (!this.IsDrawingFinished)
                    {
                        double val = Vector.AngleBetween(new Vector(start.X - vertex.X, start.Y - vertex.Y),
                                                     new Vector(end.X - vertex.X, end.Y - vertex.Y));

                        // While drawing, no rendered size exists yet. This measures a string
                        // formatted like the label at the same font size to centre the text on the
                        // arc midpoint.
                        String strAngle = $"{val:F3} °";
                        Typeface tf = new Typeface(this.FontFamily, FontStyle, FontWeight, FontStretch);
                        double oneDpf = Math.Abs(scale) < 1E-05 ? 1 : text.FontSize / scale;
                        FormattedText ft = new FormattedText(strAngle,
                                                          CultureInfo.CurrentCulture,
                                                          FlowDirection.LeftToRight,
                                                          tf,
                                                          oneDpf,
                                                          this.Foreground,
                                                          renderContext.PixelsPerDip);
                        double width = ft.Width;
                        // while drawing do not set the TextPositionHanlde property but only set the offset
                        ChangeTextOffset(text, offset.X - width / 2, offset.Y, renderContext, false);
                    }
                    else if (!this.IsTextRepositioningEnabled)
                    {
                        // The handle is pinned to the arc midpoint and the text is centred using
                        // its rendered width. The common adjustment is then skipped.
                        text.TextPositionHandle = intersection;

                        // render size is available, use it to compute offset required for the TextPositionHandle to be at intersection
                        ChangeTextOffset(text, offset.X - text.RenderedSize.Width / 2,
                            offset.Y, renderContext, true);
                        isTextMovedToSafePosition = true;
                        this.MoveTextPositionToArcTop(text, arcCenter);
                    }
                }

                if (!isTextMovedToSafePosition) // if angle text was obviously positioned in the safe position, skip the common adjustment
                {
                    this.AdjustTextPositionCore();
                }
                // For the first three passes after a direct creation, the element is marked
                // modified. This lets the initial label placement be persisted. The flag is then
                // cleared.
                if (this.IsDirectlyCreated)
                {
                    this.SetModified();
                    this.directCount++;

                    if (this.directCount > 2)
                    {
                        this.IsDirectlyCreated = false;
                        this.directCount = 0;
                    }
                }
            }

            private List<Point> GetIntersections(PathGeometry geometry, Point lineStartPoint, Point lineEndPoint)
            {
                return GeometryIntersectionHelper.GetIntersectionPoints(geometry,
                                                                     new LineGeometry(lineStartPoint, lineEndPoint));
            }

            #endregion Private Methods

            #endregion Methods

            #region Data

                private LineGraphics firstLine;
                private LineGraphics secondLine;
                private ConnectionType angleType;
                private int directCount;
                private int renderCount;
                private double oldRenderScale;
            #endregion Data
        }
      }
