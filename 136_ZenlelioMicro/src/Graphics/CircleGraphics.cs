namespace Zenlelio.Micro.Graphics
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Resources;

    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Utilities;

    /// <summary>
    /// Describes the graphical representation of a two dimensional ellipse and its properties.
    /// </summary>
    [GraphicElementAttribute("CircleGraphics", "Overlay", "Zenlelio.Micro.ResourcePool;Zenlelio.Micro.Resources.Icons.OverlayCircle", FeatureGroup.Region2d, FeatureGroup.Image)]
    public class CircleGraphics : GraphicElement
    {
        #region Constants

        /// <summary>
        /// The grip handle index where the creation points can be found.
        /// </summary>
        public const int CreationPointHandleStartIndex = 10;

        #endregion Constants

        #region Fields

        /// <summary>
        /// Gets or sets the flag indicates if the creation points are hidden.
        /// </summary>
        public static bool IsCreationPointsHidden;

        /// <summary>
        /// Specifies the category.
        /// </summary>
        [LocalizationKeyConstant(GroupKey = "GraphicElement")]
        private const string TheCategory = "CircleGraphics";

        /// <summary>
        /// The add point cursor.
        /// </summary>
        private static Cursor penToolAddPointCursor;


        /// <summary>
        /// The geometry handle cursor.
        /// </summary>
        private static Cursor geometryHandleCursor;

        /// <summary>
        /// The x coordinate of the circle.
        /// </summary>
        private double centerX;

        /// <summary>
        /// The y coordinate of the circle.
        /// </summary>
        private double centerY;

        /// <summary>
        /// The radius of the circle.
        /// </summary>
        private double radius;

        /// <summary>
        /// The reference line.
        /// </summary>
        private LineGraphics referenceLine;

        /// <summary>
        /// The kind of creation mode.
        /// </summary>
        private Creation creationMode;

        /// <summary>
        /// creation points
        /// </summary>
        private ObservablePointCollection creationPoints;

        /// <summary>
        /// Annotation line.
        /// </summary>
        private LineGraphics annotationLine;

        /// <summary>
        /// The current geometry edit mode.
        /// </summary>
        private bool editPointsMode;

        /// <summary>
        /// A flag if the radius measurement should be displayed.
        /// </summary>
        private bool isRadiusVisible;

        /// <summary>
        /// A flag if the diameter measurement should be displayed.
        /// </summary>
        private bool isDiameterVisible;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="CircleGraphics"/> class.
        /// </summary>
        public CircleGraphics()
            : this(TheCategory)
        {
            Radius = 1;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CircleGraphics"/> class.
        /// </summary>
        /// <param name="category">The category</param>
        protected CircleGraphics(string category)
            : base(category)
        {
            SetMetadata(new GraphicElementMetadata(GraphicElementMetadata.GraphicElementFeatures.HasLines | GraphicElementMetadata.GraphicElementFeatures.HasFill | GraphicElementMetadata.GraphicElementFeatures.HasText | GraphicElementMetadata.GraphicElementFeatures.HasAnnotation));
            IsRotationEnable = true;
            RelativeTextPosition = RelativePosition.TopCenter;
            this.TextAlignmentMode = TextAlignmentMode.Outside;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets or sets the x-coordinate of the center.
        /// </summary>
        /// <value>The x-coordinate of the center.</value>
        public double CenterX
        {
            get
            {
                return this.centerX;
            }

            set
            {
                if (this.centerX != value)
                {
                    this.centerX = value;
                    this.OnPropertyChanged("Geometry");
                    this.OnVisualPropertyChanged("CenterX");
                }
            }
        }

        /// <summary>
        /// Gets or sets the y-coordinate of the center.
        /// </summary>
        /// <value>The y-coordinate of the center.</value>
        public double CenterY
        {
            get
            {
                return this.centerY;
            }

            set
            {
                if (this.centerY != value)
                {
                    this.centerY = value;
                    this.OnPropertyChanged("Geometry");
                    this.OnVisualPropertyChanged("CenterY");
                }
            }
        }

        /// <summary>
        /// Gets or sets the radius of the circle.
        /// </summary>
        /// <value>The radius.</value>
        public double Radius
        {
            get
            {
                return this.radius;
            }

            set
            {
                if (value >= 0.0)
                {
                    if (this.radius != value)
                    {
                        this.radius = value;
                        this.OnPropertyChanged("Geometry");
                        this.OnVisualPropertyChanged("Radius");
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the creation kind
        /// </summary>
        /// <value>The creation kind.</value>
        public Creation CreationMode
        {
            get
            {
                return this.creationMode;
            }

            set
            {
                this.creationMode = value;
            }
        }

        /// <summary>
        /// Gets the creation points.
        /// </summary>
        public ObservablePointCollection CreationPoints
        {
            get
            {
                if (this.creationPoints == null)
                {
                    this.creationPoints = new ObservablePointCollection();
                }

                return this.creationPoints;
            }
        }

        /// <summary>
        /// Gets reference line.
        /// </summary>
        public LineGraphics ReferenceLine
        {
            get
            {
                if (this.referenceLine == null)
                {
                    this.referenceLine = new LineGraphics();
                    this.ResetReferenceLine();
                }

                return this.referenceLine;
            }
        }

        /// <summary>
        /// Gets annotation line.
        /// </summary>
        public LineGraphics AnnotationLine
        {
            get
            {
                if (this.annotationLine == null)
                {
                    this.annotationLine = new LineGraphics();
                }

                return this.annotationLine;
            }
        }

        /// <summary>
        /// Gets or sets whether the radius should be visualized.
        /// </summary>
        public bool IsRadiusVisible
        {
            get
            {
                return this.isRadiusVisible;
            }

            set
            {
                bool oldValue = this.isRadiusVisible;
                this.isRadiusVisible = value;

                if (oldValue != value)
                {
                    // The lines are refit before the change notifications, so listeners see the
                    // lines already matching the new mode.
                    this.ResetReferenceLineAndAnnotationLine();
                    
                    this.OnVisualPropertyChanged("IsRadiusVisible");
                    this.OnPropertyChanged("Geometry");
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the diameter should be visualized.
        /// </summary>
        public bool IsDiameterVisible
        {
            get
            {
                return this.isDiameterVisible;
            }

            set
            {
                bool oldValue = this.isDiameterVisible;
                this.isDiameterVisible = value;

                if (oldValue != value)
                {                   
                    this.ResetReferenceLineAndAnnotationLine();
                    
                    this.OnVisualPropertyChanged("IsDiameterVisible");
                    this.OnPropertyChanged("Geometry");
                }
            }
        }

        /// <summary>
        /// Gets whether the analysis can be enabled.
        /// </summary>
        public override bool CanEnableAnalysis
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the element can end the drawing session.
        /// </summary>
        public override bool CanFinishDrawing
        {
            get
            {
                if (CreationMode == Creation.Points)
                {
                    //circle by 3 points, at least 3 points are needed to end the drawing session
                    return !(this.CreationPoints.Count < 3);
                }

                return true;
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Indicates whether the element supports motion/shift animation.
        /// </summary>
        /// <returns>whether the element supports motion/shift animation.</returns>
        public override bool SupportsAnimation()
        {
            return true;
        }

        /// <summary>
        /// Scales the annotation line.
        /// </summary>
        /// <param name="scale"></param>
        public void ScaleAnnotationLine(double scale)
        {
            Vector currentVector = new Vector(AnnotationLine.X2 - AnnotationLine.X1, AnnotationLine.Y2 - AnnotationLine.Y1);
            double circleRadius = Radius;

            if (IsRadiusVisible)
            {
                //the measurement text is take into the consideration
                double currentScale = circleRadius / scale;
                const double errorTolerance = 0.0001;
                // The 0.0001 tolerance absorbs floating point drift between the line length and
                // the expected radius/scale.
                if (Math.Abs(currentVector.Length - currentScale) > errorTolerance)
                {                    
                    // When the line length differs from radius/scale, the annotation line is
                    // treated as extended for the measurement text. It is resized to radius plus
                    // text width plus 10, so the scale becomes a ratio against the current length.
                    // Example: radius 50, text width 30, current length 40 gives scale
                    // (50+30+10)/40 = 2.25.
                    scale = ((circleRadius + GetMeasurementTextWidth()) + 10) / currentVector.Length;
                }
            }

            Vector newVector = Vector.Multiply(currentVector, scale);

            if (IsDiameterVisible)
            {
                // For a diameter line the start moves back by half the growth, so the line grows
                // symmetrically about its midpoint. Example: vector (100,0) scaled by 2 gives
                // offsetX 50, so X1 moves left by 50.
                var offsetX = (newVector.X - currentVector.X) / 2;
                AnnotationLine.X1 = AnnotationLine.X1 - offsetX;
                var offsetY = (newVector.Y - currentVector.Y) / 2;
                AnnotationLine.Y1 = AnnotationLine.Y1 - offsetY;
            }

            AnnotationLine.X2 = AnnotationLine.X1 + newVector.X;
            AnnotationLine.Y2 = AnnotationLine.Y1 + newVector.Y;
        }

        /// <summary>
        /// Sets the center and radius of the circle.
        /// </summary>
        /// <param name="centerX">X value of the center.</param>
        /// <param name="centerY">Y value of the center.</param>
        /// <param name="radius">Radius of the circle.</param>
        public void SetCircle(double centerX, double centerY, double radius)
        {
            bool isGeometryChanged = false;
            bool isRadiusChanged = false;

            if (this.centerX != centerX)
            {
                this.centerX = centerX;
                isGeometryChanged = true;
                this.OnPropertyChanged("CenterX");
            }

            if (this.centerY != centerY)
            {
                this.centerY = centerY;
                isGeometryChanged = true;
                this.OnPropertyChanged("CenterY");
            }

            // Negative radii are ignored silently, just as in the Radius setter, and the center
            // still updates.
            if (radius >= 0.0)
            {
                if (this.radius != radius)
                {
                    this.radius = radius;
                    isGeometryChanged = true;
                    isRadiusChanged = true;
                    this.OnPropertyChanged("Radius");
                }
            }

            //while exiting the create mode, the reference line and annotation should not changed accordingly to fit the final created circle.
            if (!IsDrawingFinished)
            {
                if (IsRadiusVisible || IsDiameterVisible)
                {
                    ResetReferenceLineAndAnnotationLine();                    
                }
            }

            if (isGeometryChanged)
            {
                OnVisualPropertyChanged("Geometry");                
                if (isRadiusChanged && IsDisplayIdVisible)
                {
                    var id = TextCollection.GetTextElement("Label");
                    if (id != null)
                    {
                        // Places the label near the 45 degree point of the circle: 0.785398... is
                        // pi/4, and sin(pi/4) is about 0.7071. Example: radius 100 and FontSize 12
                        // give offset 100 - 70.71 - 12 = 17.29. OffsetY is negated so the label
                        // moves up and to the right.
                        id.OffsetX = Radius - (Radius * Math.Sin(0.7853981633974483)) - FontSize;
                        id.OffsetY = -id.OffsetX;
                    }
                }
            }
        }

        /// <summary>
        /// Centeralized scale in image  transform method
        /// </summary>
        /// <param name="scale">scale factor</param>
        public override void ScaleImageTransform(double scale)
        {
            base.ScaleImageTransform(scale);
            // The center is scaled about the origin, so the circle stays in place relative to
            // image pixels.
            SetCircle(centerX * scale, centerY * scale, radius * scale);
            this.ReferenceLine.ScaleImageTransform(scale);
            this.AnnotationLine.ScaleImageTransform(scale);

            if (this.creationPoints != null)
            {
                for (int i = 0; i < this.creationPoints.Count; i++)
                {
                    Point p = this.creationPoints[i];
                    p.X *= scale;
                    p.Y *= scale;
                    this.creationPoints[i] = p;
                }
            }
        }

        /// <summary>
        /// Gets the parameter description
        /// </summary>
        /// <param name="context">The context
        /// </param>
        /// <returns>The geometry parameter description.</returns>
        public override IEnumerable<ParameterDescription> GetParameterDescriptions(string context)
        {
            List<ParameterDescription> parameters = new List<ParameterDescription>();

            string classId = ClassId.ToString();
            string name = string.Format("{0} {1} {2}", context, Name, ClassId);
            ParameterDescriptionItems pdesc = new ParameterDescriptionItems(name);

            pdesc.Add(new ParameterDescriptionItem("CenterX", CenterX));
            pdesc.Add(new ParameterDescriptionItem("CenterY", CenterY));
            pdesc.Add(new ParameterDescriptionItem("Radius", Radius));
            pdesc.Add(new ParameterDescriptionItem("Angle", Rotation));

            AddParameter(parameters, classId, name, pdesc);

            return parameters;
        }

        /// <summary>
        /// Updates the annotation.
        /// </summary>
        public void UpdateAnnotationLine()
        {
            if (IsDiameterVisible || IsRadiusVisible)
            {
                UpdateAnnotationLinePosition();
                OnVisualPropertyChanged("AnnotationLine");
                OnPropertyChanged("Geometry");
            }
        }

        /// <summary>
        /// Resets the reference line and annotation line.
        /// </summary>
        public void ResetReferenceLineAndAnnotationLine()
        {
            ResetReferenceLine();
            ResetAnnotationLine();
        }    

        /// <summary>
        /// Gets measurement text width.
        /// </summary>
        /// <returns></returns>
        public double GetMeasurementTextWidth()
        {
            double width = 0;
            const string measurmentFormat = "[m]";
            if (AnnotationLine.TextCollection != null)
            {
                var measurementText = AnnotationLine.TextCollection.FirstOrDefault(text => text.TextFormat == measurmentFormat);
                if (measurementText != null)
                {
                    width = measurementText.RenderedSize.Width;
                }
            }

            return width;
        }

        #endregion Methods

        #region Overridden methods

        /// <summary>
        /// Deserialzes this object from xml.
        /// </summary>
        /// <param name="st">serialzation storage</param>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            IXStorage geometrySt = st.GetElement("Geometry");

            if (geometrySt != null)
            {
                double lCenterX = geometrySt.GetElementValue("CenterX", CenterX);
                double lCenterY = geometrySt.GetElementValue("CenterY", CenterY);
                double lRadius = geometrySt.GetElementValue("Radius", Radius);

                // The center and radius are set before the visibility flags, because setting those
                // flags refits the lines against the current center and radius.
                SetCircle(lCenterX, lCenterY, lRadius);

                IsRadiusVisible = geometrySt.GetElementValue("IsRadiusVisible", IsRadiusVisible);
                IsDiameterVisible = geometrySt.GetElementValue("IsDiameterVisible", IsDiameterVisible);

                // Existing creation points are cleared before loading, so a reload never
                // duplicates them.
                CreationPoints.Clear();
                IXStorage pl = geometrySt.GetElement("CreationPoints");
                if (pl != null)
                {
                    IXStorage[] points = pl.GetElements("Point");
                    // NaN marks a point that fails to parse. Point.Equals treats two NaN points as
                    // equal, so unparsable entries are skipped.
                    Point defaultValue = new Point(double.NaN, double.NaN);

                    foreach (IXStorage point in points)
                    {
                        Point pValue = PropertyConverter.GetPointFromString(point.Value, defaultValue);
                        if (!pValue.Equals(defaultValue))
                        {
                            this.CreationPoints.Add(pValue);
                        }
                    }
                }

                // The creation mode is derived from the stored Category, not from a saved value.
                // Any unknown category leaves the current mode unchanged.
                if (Category == TheCategory)
                {
                    this.CreationMode = Creation.Standard;
                }
                else if (Category == "PointsCircleGraphics")
                {
                    this.CreationMode = Creation.Points;
                }
                else if (Category == "InOutCircleGraphics")
                {
                    this.CreationMode = Creation.InOut;
                    // A reference line is loaded only for InOut and OutIn, matching the save side.
                    geometrySt.LoadElementData("ReferenceLine", ReferenceLine);
                }
                else if (Category == "OutInCircleGraphics")
                {
                    this.CreationMode = Creation.OutIn;
                    geometrySt.LoadElementData("ReferenceLine", ReferenceLine);
                }

                // The annotation line loads last, after the visibility setters have reset it, so
                // the saved positions win.
                geometrySt.LoadElementData("AnnotationLine", AnnotationLine);
            }
        }

        /// <summary>
        /// Serializes this object to xml.
        /// </summary>
        /// <param name="st">serialization storage</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            IXStorage geometry = st.OpenElement("Geometry");

            geometry.SetElementValue("CenterX", CenterX);
            geometry.SetElementValue("CenterY", CenterY);
            geometry.SetElementValue("Radius", Radius);
            geometry.SetElementValue("IsRadiusVisible", IsRadiusVisible);
            geometry.SetElementValue("IsDiameterVisible", IsDiameterVisible);
            geometry.SaveElementData("AnnotationLine", AnnotationLine);

            var points = geometry.OpenElement("CreationPoints");
            if (points != null)
            {
                points.RemoveNodes();
            }

            for (int i = 0; i < CreationPoints.Count; i++)
            {
                // Invariant culture keeps the comma separator unambiguous whatever the current
                // locale's decimal mark is.
                points.AddElementValue("Point", string.Format(NumberFormatInfo.InvariantInfo, "{0},{1}", this.CreationPoints[i].X, this.CreationPoints[i].Y));
            }


            if (creationMode == Creation.InOut || creationMode == Creation.OutIn)
            {
                geometry.SaveElementData("ReferenceLine", ReferenceLine);
            }
        }

        /// <summary>
        /// Transforms this object by the given transformation.
        /// </summary>
        /// <param name="transformation">transformation</param>
        protected override void TransformCore(Transform transformation)
        {
            if (transformation == null)
            {
                return;
            }

            Point center = transformation.Transform(new Point(CenterX, CenterY));
            double lRadius = Radius;
            if (transformation is ScaleTransform)
            {
                // Only a ScaleTransform changes the radius, and only ScaleX is used, so
                // non-uniform scales are treated as uniform. Abs keeps the radius non-negative
                // under mirroring. Other transforms move the center only.
                lRadius = Math.Abs((transformation as ScaleTransform).ScaleX * Radius);
            }

            if (this.CreationPoints.Count > 0)
            {
                for (int i = 0; i < this.CreationPoints.Count; i++)
                {
                    // Creation points are transformed before SetCircle, so they stay consistent
                    // with the new center.
                    CreationPoints[i] = transformation.Transform(CreationPoints[i]);
                }
            }

            SetCircle(center.X, center.Y, lRadius);
            ReferenceLine.Transform(transformation);
            TransformAnnotationLine(transformation);
        }

        /// <summary>
        /// Renders this object to the provided drawingContext.
        /// </summary>
        /// <param name="drawingContext">target drawingContext</param>
        /// <param name="renderContext">additional render parameters</param>
        protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            if (creationMode == Creation.Points && !IsCreationPointsHidden)
            {
                if (!IsDrawingFinished)
                {
                    // While drawing a three point circle, its creation points are shown at half
                    // opacity. The Pop below must match this PushOpacity.
                    this.UpdateHandles(renderContext);
                    Brush handleBrush = SharedResources.HandleBrush;
                    Pen handlePen = this.GetHandlePen(renderContext);

                    drawingContext.PushOpacity(0.5);

                    foreach (Point point in this.CreationPoints)
                    {
                        Geometry elementGeometry = this.CreateHandleGeometry(point, GeometryOrientation.Point);
                        drawingContext.DrawGeometry(handleBrush, handlePen, elementGeometry);
                    }

                    drawingContext.Pop();
                }
            }

            drawingContext.DrawEllipse(this.GetFillBrush(), this.GetLinePen(renderContext), new Point(this.CenterX, this.CenterY), this.Radius, this.Radius);

            // The reference line is drawn only in InOut and OutIn modes, and only when no
            // measurement line replaces it.
            if (creationMode != Creation.Standard && creationMode != Creation.Points && 
                !IsRadiusVisible && !IsDiameterVisible)
            {
                ReferenceLine.CopyRenderPropertiesFrom(this, false);
                ReferenceLine.Rotation = 0;
                ReferenceLine.Render(drawingContext, renderContext);
            }

            if (IsRadiusVisible || IsDiameterVisible)
            {
                this.DrawRadiusDiameterMeasurement(drawingContext, renderContext);
            }
        }

        /// <summary>
        /// Renders the adorner layer. The adorner layer contains interactive elements like grip handles.
        /// </summary>
        /// <param name="drawingContext">The drawingContext.</param>
        /// <param name="renderContext">Additional render parameters.</param>
        protected override void RenderAdornerLayerCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            HandleCollection handles = this.GetHandles();

            if (handles != null)
            {
                Brush handleBrush = SharedResources.HandleBrush;
                Pen handlePen = this.GetHandlePen(renderContext);

                foreach (Handle handle in handles)
                {
                    if (handle.OwnerContext != null)
                    {
                        handle.Render(drawingContext, handleBrush, handlePen);
                    }
                }
            }
        }

        /// <summary>
        /// Gets grip points of the geometry that describe it's contour.
        /// </summary>
        /// <returns>collection of points</returns>
        protected override HandleCollection GetHandlesCore()
        {
            HandleCollection handles = new HandleCollection();
            int startIndex = 0;
            if (creationMode != Creation.Points)
            {
                //add four corners grip
                IHandleFactory factory = HandleFactory;
                Handle[] cornerPoints = 
                {
                factory.CreateHandle(this, 
                    (int)HandleType.TopLeft, 
                    new Point(this.CenterX - this.Radius, this.CenterY - this.Radius), 
                    GeometryOrientation.TopLeft, 
                    GetRotatedCursor(Cursors.SizeNWSE)),
                factory.CreateHandle(
                    this, 
                    (int)HandleType.Top, 
                    new Point(this.CenterX, this.CenterY - this.Radius), 
                    GeometryOrientation.Top, 
                    GetRotatedCursor(Cursors.SizeNS)),
                factory.CreateHandle(
                    this, 
                    (int)HandleType.TopRight, 
                    new Point(this.CenterX + this.Radius, this.CenterY - this.Radius), 
                    GeometryOrientation.TopRight, 
                    GetRotatedCursor(Cursors.SizeNESW)),
                factory.CreateHandle(
                    this, 
                    (int)HandleType.Left, 
                    new Point(this.CenterX - this.Radius, this.CenterY), 
                    GeometryOrientation.Left, 
                    GetRotatedCursor(Cursors.SizeWE)),
                factory.CreateHandle(
                    this, 
                    (int)HandleType.Center,
                    new Point(this.CenterX, this.CenterY), 
                    GeometryOrientation.Center, 
                    GetRotatedCursor(MoveCursor)),
                factory.CreateHandle(
                    this, 
                    (int)HandleType.Right, 
                    new Point(this.CenterX + this.Radius, this.CenterY), 
                    GeometryOrientation.Right, 
                    GetRotatedCursor(Cursors.SizeWE)),
                factory.CreateHandle(
                    this, 
                    (int)HandleType.BottomLeft, 
                    new Point(this.CenterX - this.Radius, this.CenterY + this.Radius), 
                    GeometryOrientation.BottomLeft, 
                    GetRotatedCursor(Cursors.SizeNESW)),
                factory.CreateHandle(
                    this, 
                    (int)HandleType.Bottom, 
                    new Point(this.CenterX, this.CenterY + this.Radius), 
                    GeometryOrientation.Bottom, 
                    GetRotatedCursor(Cursors.SizeNS)),
                factory.CreateHandle(
                    this, 
                    (int)HandleType.BottomRight, 
                    new Point(this.CenterX + this.Radius, this.CenterY + this.Radius), 
                    GeometryOrientation.BottomRight, 
                    GetRotatedCursor(Cursors.SizeNWSE))
                };

                foreach (Handle item in cornerPoints)
                {
                    if (item != null)
                    {
                        handles.Add(item);
                    }
                }
                // The creation point indices start at 10, past the nine HandleType values used
                // above, so later indices cannot collide with the corner handles.
                startIndex = CreationPointHandleStartIndex;
            }
            else
            {
                //the center is can be edit
                IHandleFactory factory = HandleFactory;
                Handle centerHandle = factory.CreateHandle(
                    this,
                    (int)HandleType.Center,
                    new Point(CenterX, CenterY),
                    GeometryOrientation.Center,
                    GetRotatedCursor(MoveCursor));
                if (centerHandle != null)
                {
                    handles.Add(centerHandle);
                }
                startIndex = CreationPointHandleStartIndex;
                //the creation points
                foreach (Point point in CreationPoints)
                {
                    centerHandle = factory.CreateHandle(this, startIndex++, point, GeometryOrientation.Point, Cursors.SizeAll);
                    if (centerHandle != null)
                    {
                        handles.Add(centerHandle);
                    }
                }
            }

            if (annotationLine != null)
            {
                if (isDiameterVisible || isRadiusVisible)
                {
                    // Only the annotation line's label handles are exposed, re-owned by this
                    // circle. Their indices continue after the creation point indices.
                    foreach (Handle labelHandle in annotationLine.GetHandles().Where(h => (h.OwnerContext is int) && (int)h.OwnerContext == (int)HandleType.Label))
                    {
                        handles.Add(labelHandle.CreateHandle(this, startIndex++));
                    }
                }
            }

            // The text handle indices restart at 0 independently of the geometry handle indices.
            startIndex = 0;
            foreach (GraphicElementText text in TextCollection)
            {
                text.AddTextHandles(handles, startIndex);
                startIndex++;
            }

            // Add "add point" cursor
            if (penToolAddPointCursor == null)
            {
                // The cursor is loaded once and shared through a static field. If the resource is
                // missing it stays null and is retried on the next call.
                StreamResourceInfo streamResourceInfo = Application.GetResourceStream(new Uri("/Zenlelio.Micro.Imaging;component/Graphics/PenToolAddPoint.cur", UriKind.Relative));
                if (streamResourceInfo != null)
                {
                    penToolAddPointCursor = new Cursor(streamResourceInfo.Stream);
                }
            }

          
            if (geometryHandleCursor == null)
            {
                
                geometryHandleCursor = MoveCursor;
            }

            var geometry = new EllipseGeometry(new Point(CenterX, CenterY), Radius, Radius);
            // The whole ellipse is a handle, which shows the add point cursor only in edit points
            // mode.
            handles.Add(new Handle(this, (int)HandleType.EditPoints, geometry, editPointsMode ? penToolAddPointCursor : geometryHandleCursor));

            if (this.creationMode != Creation.Standard && this.creationMode != Creation.Points)
            {
                // In InOut and OutIn modes the corner block was built, so index 4 is the Center
                // handle; removing it lets the reference line handles take over moving. This index
                // assumes the nine handles were all non-null and added in array order.
                handles.RemoveAt(4);  // Remove the center point.
                HandleCollection handlesOfReferenceLine = this.ReferenceLine.GetHandles();
                foreach (var handle in handlesOfReferenceLine)
                {
                    if (handle.OwnerContext != null)
                    {
                        handle.OwnerParent = this;
                        // Reference line handles are inserted at the front, so they precede the
                        // circle's own handles in hit order. OwnerParent is redirected so that
                        // drags on them are routed to this circle.
                        handles.Insert(0, handle);
                    }
                }   
            }

            return handles;
        }

        /// <summary>
        /// Indicates whether this element intersects with the provided rectangle
        /// </summary>
        /// <param name="rect">
        /// The rect.
        /// </param>
        /// <returns>         
        /// TRUE if intersects, otherwise FALSE  
        /// </returns>
        protected override bool IntersectsRectCore(RotatedRect rect)
        {
            Geometry geometry = GetGeometry();

            if (geometry == null)
            {
                return false;
            }

            RectangleGeometry rectGeometry = rect.ToGeometry();
            IntersectionDetail intersectionDetail;

            if (Rotation.IsNonZero())
            {
                // With rotation the circle geometry is rotated first, because the stored geometry
                // is unrotated.
                intersectionDetail = rectGeometry.FillContainsWithDetail(geometry.GetTransformedGeometry(GetRotateTransform(false)));
            }
            else
            {
                Point myCenter = new Point(this.centerX, this.centerY);
                // Without rotation, any corner of the selection rectangle that lies strictly
                // inside the circle counts as a hit at once. The fill containment test below
                // covers the remaining overlaps.
                if (rect.RotatedQuadPoints.Any(p => (p - myCenter).Length < this.Radius))
                {
                    return true;
                }

                intersectionDetail = rectGeometry.FillContainsWithDetail(geometry);
            }

            return intersectionDetail != IntersectionDetail.Empty;
        }

        /// <summary>
        /// Update the handles.
        /// </summary>
        /// <param name="renderContext">Additional render parameters.</param>
        protected override void UpdateHandlesCore(RenderContext renderContext)
        {
            referenceLine?.UpdateHandles(renderContext);
            annotationLine?.UpdateHandles(renderContext);
            base.UpdateHandlesCore(renderContext);
        }

        /// <summary>
        /// Inits the Circle with the given startpoint.
        /// </summary>
        /// <param name="startPoint">StartPoint</param>
        protected override void InitCore(Point startPoint)
        {
            SetCircle(startPoint.X, startPoint.Y, 1.0);
            this.ReferenceLine.X1 = startPoint.X;
            this.ReferenceLine.Y1 = startPoint.Y;
            this.ReferenceLine.X2 = startPoint.X;
            this.ReferenceLine.Y2 = startPoint.Y;
        }

        /// <summary>
        /// Returns the icon name for this element
        /// </summary>
        protected override string GetIconNameCore()
        {
            if (creationMode == Creation.Points)
            {
                return "Overlay3PointCircle";
            }
            else if (creationMode == Creation.InOut)
            {
                return "OverlayInOutCircle";
            }
            else if (creationMode == Creation.OutIn)
            {
                return "OverlayOutInCircle";
            }
            else
            {
                return "OverlayCircle";
            }
        }

        /// <summary>
        /// Gets the geometry.
        /// </summary>
        /// <returns>geometry as object</returns>
        protected override Geometry GetGeometryCore()
        {
            return new EllipseGeometry(new Rect(this.centerX - this.radius, this.centerY - this.radius, (2 * this.radius), (2 * this.radius)));
        }

        /// <summary>
        /// Gets the centeroids x- coodinate of the bounding box of the geometry. 
        /// </summary>
        /// <returns>center x</returns>
        protected override double GetBoundsCenterXCore()
        {
            return this.centerX;
        }

        /// <summary>
        /// Gets the centeroids y- coodinate of the bounding box of the geometry. 
        /// </summary>
        /// <returns>center y</returns>
        protected override double GetBoundsCenterYCore()
        {
            return this.centerY;
        }

        /// <summary>
        /// Gets the height of the bounding box of the geometry.
        /// </summary>
        /// <returns>height</returns>
        protected override double GetBoundsHeightCore()
        {
            return this.radius * 2.0;
        }

        /// <summary>
        /// Gets the width of the bounding box of the geometry.
        /// </summary>
        /// <returns>width</returns>
        protected override double GetBoundsWidthCore()
        {
            return this.radius * 2.0;
        }

        /// <summary>
        /// Gets the bounding box of the geometry.
        /// </summary>
        /// <returns>bounding box</returns>
        protected override Rect GetBoundsCore()
        {
            return new Rect(this.centerX - this.radius, this.centerY - this.radius, this.radius * 2, this.radius * 2);
        }

        /// <summary>
        /// Copies the geometry from the source element to this instance.
        /// </summary>
        /// <param name="sourceElement">
        /// The source element.
        /// </param>
        protected override void CopyGeometryFromCore(GraphicElement sourceElement)
        {
            CircleGraphics source = sourceElement as CircleGraphics;
            if (source != null)
            {
                this.centerX = source.CenterX;
                this.centerY = source.CenterY;
                this.radius = source.Radius;
                ReferenceLine.CopyGeometryFrom(source.ReferenceLine);
                AnnotationLine.CopyGeometryFrom(source.AnnotationLine);
                // The copy gets its own point collection, so editing this circle's points does not
                // change the source's.
                this.creationPoints = new ObservablePointCollection(source.CreationPoints);
            }
        }

        /// <summary>
        /// Copies all properties from the source element to this instance.
        /// </summary>
        /// <param name="sourceElement">
        /// The source element.
        /// </param>
        protected override void CopyAllPropertiesFromCore(GraphicElement sourceElement)
        {
            CircleGraphics source = sourceElement as CircleGraphics;
            if (source != null)
            {
                base.CopyAllPropertiesFromCore(sourceElement);
                this.creationMode = source.CreationMode;
                // These use the setters, which reset the lines. The line properties are copied
                // after them so the source's line positions win.
                IsRadiusVisible = source.IsRadiusVisible;
                IsDiameterVisible = source.IsDiameterVisible;
                ReferenceLine.CopyAllPropertiesFrom(source.ReferenceLine);
                AnnotationLine.CopyAllPropertiesFrom(source.AnnotationLine);
                AnnotationLine.MeasurementText = source.AnnotationLine.MeasurementText;
            }
        }

        /// <summary>
        /// Updates the element text after changing the element identifier.
        /// </summary>
        /// <param name="enable">identifies whether the element id is visible</param>
        protected override void EnableIdTextCore(bool enable)
        {
            base.EnableIdTextCore(enable);

            if (enable)
            {
                var id = TextCollection.GetTextElement("Label");
                if (id != null)
                {
                    // Uses the same 45 degree label placement as SetCircle, so the label position
                    // matches whether it is set from a radius change or from enabling the id.
                    id.OffsetX = Radius - (Radius * Math.Sin(0.7853981633974483)) - FontSize;
                    id.OffsetY = -id.OffsetX;
                }
            }
        }

        /// <summary>
        /// Gets the points of the geometry.
        /// </summary>
        /// <returns>An IList of points.</returns>
        protected override IList<Point> GetPointsCore()
        {
            return GeometryHelper.ConvertCircleToPolygon(this.centerX, this.centerY, this.radius);
        }

        /// <summary>
        /// Indicates whether this element supports the edit points mode.
        /// </summary>
        /// <returns>flag if the edit points mode is supported</returns>
        protected override bool SupportEditPointsModeCore()
        {
            return CreationMode == CircleGraphics.Creation.Points;
        }

        /// <summary>
        /// Sets whether this element is in edit points mode.
        /// </summary>
        /// <param name="isEditPointsMode"></param>
        protected override void SetEditPointsModeCore(bool isEditPointsMode)
        {
            editPointsMode = isEditPointsMode;
        }

        /// <summary>
        /// Resets the reference line.
        /// </summary>
        private void ResetReferenceLine()
        {
            if (referenceLine != null)
            {
                Rect bounds = referenceLine.Bounds;
                // A line no longer than 1 in both width and height counts as unset. It gets a
                // horizontal default from the center to the right edge instead of an angle taken
                // from a near-zero vector.
                if (bounds.Width <= 1)
                {
                    bounds = referenceLine.Bounds;
                    if (bounds.Height <= 1)
                    {
                        referenceLine.X1 = CenterX;
                        referenceLine.Y1 = CenterY;
                        referenceLine.X2 = CenterX + Radius;
                        referenceLine.Y2 = CenterY;
                        return;
                    }
                }

                Point startPoint = new Point(CenterX, CenterY);
                Point endPoint = new Point(CenterX + Radius, CenterY);
                Point rotatePoint = startPoint;
                ResetLine(referenceLine, startPoint, endPoint, rotatePoint);
            }
        }

        /// <summary>
        /// Resets the annotation line.
        /// </summary>
        private void ResetAnnotationLine()
        {
            if (annotationLine != null)
            {
                Rect bounds = annotationLine.Bounds;
                if (bounds.Width <= 1)
                {
                    bounds = annotationLine.Bounds;
                    if (bounds.Height <= 1)
                    {
                        // A diameter line starts at the left edge and a radius line starts at the
                        // center; both end at the right edge.
                        annotationLine.X1 = IsDiameterVisible ? CenterX - Radius : CenterX; 
                        annotationLine.Y1 = CenterY;
                        annotationLine.X2 = CenterX + Radius;
                        annotationLine.Y2 = CenterY;
                        annotationLine.SetDefaultLineEnding();
                        return;
                    }
                }

                // The new endpoints are built horizontal and then rotated by the old line's angle,
                // so a resize keeps the direction the user chose.
                Point startPoint = new Point(IsDiameterVisible ? CenterX - Radius : CenterX, CenterY);
                Point endPoint = new Point(CenterX + Radius, CenterY);
                // The annotation line always rotates about the circle center, even when it starts
                // at the left edge for a diameter.
                Point rotatePoint = new Point(CenterX, CenterY);
                ResetLine(annotationLine, startPoint, endPoint, rotatePoint);
            }
        }

        /// <summary>
        /// Resets the line.
        /// </summary>
        /// <param name="line">the line to reset</param>
        /// <param name="startPoint">the startPoint of the line</param>
        /// <param name="endPoint">the endPoint of the line</param>
        /// <param name="rotateCenter">the center of rotation</param>
        private void ResetLine(LineGraphics line, Point startPoint, Point endPoint, Point rotateCenter)
        {
            var oldVector = new Vector(line.X2 - line.X1, line.Y2 - line.Y1);
            // AngleBetween gives degrees measured from the positive x axis, which matches what
            // RotateTransform expects.
            double rotateAngle = Vector.AngleBetween(new Vector(1, 0), oldVector); ;

            var rotateTransform = new RotateTransform(rotateAngle, rotateCenter.X, rotateCenter.Y);
            Point rotatedStartPoint = rotateTransform.Transform(startPoint);
            Point rotatedEndPoint = rotateTransform.Transform(endPoint);

            line.X1 = rotatedStartPoint.X;
            line.Y1 = rotatedStartPoint.Y;
            line.X2 = rotatedEndPoint.X;
            line.Y2 = rotatedEndPoint.Y;
        }

        /// <summary>
        /// Rotates the annotation line.
        /// </summary>
        /// <param name="angle">the rotate angle.</param>
        private void RotateAnnotationLine(double angle)
        {
        }

        /// <summary>
        /// Draws the radius and diameter measurement.
        /// </summary>
        /// <param name="drawingContext">The draw context.</param>
        /// <param name="renderContext">the render context</param>
        private void DrawRadiusDiameterMeasurement(DrawingContext drawingContext, RenderContext renderContext)
        {
            if (annotationLine != null)
            {
                // An annotation line still within 1 in both width and height counts as unset and
                // is not drawn.
                if (annotationLine.Bounds.Width > 1 || annotationLine.Bounds.Height > 1)
                {
                    SetAnnotationShapeProperties(annotationLine);

                    // The viewer rotation is raised by this element's rotation only for the
                    // annotation render and is restored right after. The subtraction must stay
                    // paired with this addition, or later renders inherit the offset.
                    renderContext.ViewerRotation += Rotation;

                    this.annotationLine.Render(drawingContext, renderContext);

                    renderContext.ViewerRotation -= Rotation;
                }
            }
        }

        /// <summary>
        /// Sets to annotation shape properties.
        /// </summary>
        /// <param name="annotationShape">The annotation line.</param>
        private void SetAnnotationShapeProperties(LineGraphics annotationShape)
        {
            if (annotationShape == null)
            {
                return;
            }

            // CopyRenderPropertiesFrom would overwrite the line's own rotation, so it is saved
            // before the copy and restored after it.
            double renderAngle = annotationShape.Rotation;
            annotationShape.CopyRenderPropertiesFrom(this, false);
            annotationShape.Rotation = renderAngle;

            annotationShape.TextRotationBehavior = TextRotationBehavior.ElementAligned;
            if (IsDiameterVisible)
            {
                annotationShape.LineBeginStyle = LineEndingsStyle.ClosedArrow;
                annotationShape.LineEndStyle = LineEndingsStyle.ClosedArrow;
            }
            else if (IsRadiusVisible)
            {                
                const double errorTolerance = 0.0001;
                Vector currentVector = new Vector(annotationShape.X2 - annotationShape.X1, annotationShape.Y2 - annotationShape.Y1);
                if (Math.Abs(currentVector.Length - Radius) > errorTolerance)
                {
                    // The text goes on the side the line points to horizontally, while the
                    // vertical part of the existing position is kept.
                    RelativePosition textRelativePositionPartH = annotationShape.X2 > annotationShape.X1 ? RelativePosition.CenterRight : RelativePosition.CenterLeft;
                    annotationShape.RelativeTextPosition = RelativePositionHelper.VerticalPart(annotationShape.RelativeTextPosition) | textRelativePositionPartH;

                    //trim the measure line while it's longer than the radius 
                    Vector lineEndingPositionFactor = Vector.Multiply(currentVector, this.Radius / currentVector.Length);
                    Point lineEndingPosition = new Point(lineEndingPositionFactor.X + annotationShape.X1, lineEndingPositionFactor.Y + annotationShape.Y1);
                    annotationShape.SetCustomLineEnding(lineEndingPosition, Math.PI);
                }
                else
                {
                    annotationShape.SetDefaultLineEnding();
                }

                annotationShape.LineBeginStyle = LineEndingsStyle.Flat;
                annotationShape.LineEndStyle = LineEndingsStyle.ClosedArrow;
            }
            
            annotationShape.IsMeasurementVisible = IsMeasurementVisible;
        }

        /// <summary>
        /// Updates the annotation line position.
        /// </summary>
        private void UpdateAnnotationLinePosition()
        {
            if (AnnotationLine == null)
            {
                return;
            }
            
            if (IsDiameterVisible)
            {
                // The diameter line is shifted so its midpoint sits on the circle center, keeping
                // its length and angle.
                Point center = new Point((AnnotationLine.X1 + AnnotationLine.X2) / 2, (AnnotationLine.Y1 + AnnotationLine.Y2) / 2);
                double offsetX = CenterX - center.X;
                double offsetY = CenterY - center.Y;

                const double errorTolerance = 0.0001;
                if (Math.Abs(offsetX)>errorTolerance || Math.Abs(offsetY) > errorTolerance)
                {
                    AnnotationLine.X1 += offsetX;
                    AnnotationLine.Y1 += offsetY;
                    AnnotationLine.X2 += offsetX;
                    AnnotationLine.Y2 += offsetY;
                }
            }
            else if (IsRadiusVisible)
            {
                // The radius line is anchored at the center, and its end moves by the same offset
                // so its length and angle stay the same.
                double offsetX = CenterX - AnnotationLine.X1;
                double offsetY = CenterY - AnnotationLine.Y1;  
                AnnotationLine.X1 = CenterX;
                AnnotationLine.Y1 = CenterY;

                const double errorTolerance = 0.0001;
                if (Math.Abs(offsetX) > errorTolerance || Math.Abs(offsetY) > errorTolerance)
                {                   
                    AnnotationLine.X2 += offsetX;
                    AnnotationLine.Y2 += offsetY;
                }  
            }
        }

        /// <summary>
        /// Transforms the annotation line.
        /// </summary>
        /// <param name="transformation">the transformation</param>
        private void TransformAnnotationLine(Transform transformation)
        {
            if (IsDiameterVisible)
            {
                AnnotationLine.Transform(transformation);
            }
            else if (IsRadiusVisible)
            {                
                if (transformation is ScaleTransform)
                {
                    // The absolute ScaleX is passed as the scale factor, not as a radius. A
                    // diameter line instead takes the full transform.
                    double lRadius = Math.Abs((transformation as ScaleTransform).ScaleX);
                    ScaleAnnotationLine(lRadius);
                }
            }
        }
        #endregion Methods

        #region Enumerations

        /// <summary>
        /// This defines the circle creation mode. 
        /// </summary>
        public enum Creation
        {
            /// <summary>
            /// The standard mode.
            /// </summary>
            Standard = 0,

            /// <summary>
            /// The base radius is by the given inner circle.
            /// </summary>
            InOut = 1,

            /// <summary>
            /// The last radius is by the given outer circle.
            /// </summary>
            OutIn = 2,

            /// <summary>
            /// The circle is by three defined points.
            /// </summary>
            Points = 3            
        }

        #endregion Enumerations
    }
}
