namespace Zenlelio.Micro.Graphics
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;

    using System.Windows;
    using System.Windows.Media;

    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Utilities;

    /// <summary>
    /// A quadrangle bounds overlay represented by four reference lines.
    /// </summary>
    [GraphicElement("TiltBoundsGraphics", "Overlay")]
    public class TiltBoundsGraphics : GraphicElement
    {
        /// <summary>
        /// This is static, so one lock is shared by every instance while geometry is being built.
        /// </summary>
        private static readonly object SyncObject = new object();


        /// <summary>
        /// The name of the category.
        /// </summary>
        [LocalizationKeyConstant(GroupKey = "GraphicElement")]
        private const string TheCategory = "TiltBoundsGraphics";

        #region Private fields

        /// <summary>
        /// A collection to hold four reference lines.
        /// </summary>
        private Collection<LineGraphics> referenceLines;

        /// <summary>
        /// Points, which are used to construct a collection of lines to form a quadrangle. 
        /// The collection contains four point, to form a collection of reference lines.
        /// </summary>
        private ObservablePointCollection points;

        #endregion
        #region public members

        /// <summary>
        /// Initializes a new instance of the TiltBoundsGraphics class.
        /// </summary>
        public TiltBoundsGraphics()
            : this(TheCategory)
        {
        }

        /// <summary>
        /// Protected constructor that takes access to initialize
        /// derived graphic elements.
        /// </summary>
        /// <param name="category">Category to use</param>
        protected TiltBoundsGraphics(string category)
            : base(category)
        {
            this.SetMetadata(new GraphicElementMetadata(GraphicElementMetadata.GraphicElementFeatures.HasLines |
                GraphicElementMetadata.GraphicElementFeatures.HasFill |
                GraphicElementMetadata.GraphicElementFeatures.HasText |
                GraphicElementMetadata.GraphicElementFeatures.HasAnnotation));

            // Create the default reference lines. 
            this.referenceLines = new Collection<LineGraphics>();
            // Four lines are built, one per edge. Line i runs from corner i to corner (i + 1) mod
            // 4.
            for (int i = 0; i < 4; i++)
            {
                LineGraphics line = new LineGraphics();
                // Text on the child lines is removed, so only this element draws its own text.
                line.TextCollection.Clear();
                // A thickness of 0 keeps the child lines from drawing a stroke of their own until
                // RenderCore copies this element's render properties onto them.
                line.StrokeThickness = 0;
                line.PropertyChanged += this.OnElementPropertyChanged;
                this.referenceLines.Add(line);
            }

            // Set the proper corners to use for drawing.
            this.SetVisibleHandles();
        }

        /// <summary>
        /// The collection of reference lines. 
        /// </summary>
        public Collection<LineGraphics> ReferenceLines => this.referenceLines;

        /// <summary>
        /// Collection of four corner points of this graphic element.
        /// This property will calculate the approximate corners of the TiltBoundsGraphics element based on the current ReferenceLine.
        /// This is magikable, since the bounds that is constructed from these four corner points must not be a valid TiltRectangle (tilt bounds, four corners have 90° angles)
        /// anymore, because a manoeuvre could have twisted the TiltBounds.
        /// </summary>
        public ObservablePointCollection Points
        {
            get
            {
                // The getter rebuilds the list every time from each line's start point. A
                // collection given to the setter is therefore replaced on the next read.
                if (this.points == null)
                    this.points = new ObservablePointCollection();

                this.points.Clear();
                foreach (LineGraphics line in this.referenceLines)
                {
                    this.points.Add(new Point(line.X1, line.Y1));
                }

                return this.points;
            }
            set
            {
                if ((value != null) && (value != this.points))
                {
                    this.points = value;
                    // With fewer than 4 points the lines are left as they were, yet the collection
                    // is still stored and the change is still signalled.
                    if (this.points.Count >= 4)
                    {
                        for (int index = 0; index < this.referenceLines.Count; index++)
                        {
                            LineGraphics line = this.referenceLines[index];

                            line.X1 = this.points[index].X;
                            line.Y1 = this.points[index].Y;

                            // The last line wraps round to point 0, which closes the quadrangle.
                            int endIndex = (index + 1) % this.referenceLines.Count;
                            line.X2 = this.points[endIndex].X;
                            line.Y2 = this.points[endIndex].Y;
                        }
                    }

                    this.OnPropertyChanged(nameof(this.Geometry));
                    this.OnVisualPropertyChanged("Points");
                }
            }
        }

        /// <summary>
        /// Scale image transform
        /// </summary>
        /// <param name="scale"></param>
        public override void ScaleImageTransform(double scale)
        {
            base.ScaleImageTransform(scale);

            foreach (var item in this.ReferenceLines)
            {
                item.ScaleImageTransform(scale);
            }
        }

        /// <summary>
        /// Initialize the parameters of the reference lines to get a rectangle with
        /// the entered left position, top position, width, height and rotational angle.
        /// This overload trandforms tilt rectangle to tilt bounds.
        /// </summary>
        /// <param name="left">Left rectangle position</param>
        /// <param name="top">Top rectangle position</param>
        /// <param name="width">Width of the rectangle</param>
        /// <param name="height">Height of the rectangle</param>
        /// <param name="angle">Rotational angle</param>
        public void SetBounds(double left, double top, double width, double height, double angle)
        {
            // SetPolygon works from the centre; left 10, top 20, width 40 and height 30 give the
            // centre (30, 35).
            var xc = left + width / 2d;
            var yc = top + height / 2d;

            Point[] polygon = new Point[4];
            SetPolygon(polygon, xc, yc, width, height, angle);

            var points = new ObservablePointCollection();
            for (var i = 0; i < 4; i++)
            {
                points.Add(polygon[i]);
            }

            this.Points = points;
        }

        /// <summary>
        /// Transforms the Graphic element with the specified transformation.
        /// </summary>
        /// <param name="transform">transformation</param>
        protected override void TransformCore(Transform transform)
        {
            if (transform == null)
            {
                return;
            }

            foreach (var line in this.ReferenceLines)
            {
                line.Transform(transform);
            }
        }

        /// <summary>
        /// Overrides the Graphic element GetHandlesCore method.
        /// </summary>
        /// <returns>List of element handles.</returns>
        protected override HandleCollection GetHandlesCore()
        {
            HandleCollection handles = new HandleCollection();
            foreach (LineGraphics line in this.ReferenceLines)
            {
                HandleCollection candidates = line.GetHandles();
                foreach (Handle h in candidates)
                {
                    // Each line's handle cursors are turned to match this element's rotation, and
                    // OwnerParent is set so that dragging one acts on this element.
                    if (this.Rotation != 0)
                        h.Cursor = this.GetRotatedCursor(h.Cursor);

                    h.OwnerParent = this;
                    handles.Add(h);
                }
            }

            // Inside Handle for Move
            handles.Add(new Handle(this, 0, this.GetGeometry(), MoveCursor));
            return handles;
        }

        /// <summary>
        /// Updates the handles.
        /// </summary>
        /// <param name="renderContext">RenderContext linking the rendering 
        /// with the actual scaling and rotation.</param>
        protected override void UpdateHandlesCore(RenderContext renderContext)
        {
            foreach (var line in this.ReferenceLines)
            {
                line.UpdateHandles(renderContext);
            }

            base.UpdateHandlesCore(renderContext);
        }

        /// <summary>
        /// Wether or not the graphic element intersects with the rotated rectangle.
        /// </summary>
        /// <remarks>Note: this method can get called 10's of thousands of times to detect
        /// what element a mouse is on, and may get called for other events too.
        /// Code must be tight, or else UI speed will be in the toilet.</remarks>
        protected override bool IntersectsRectCore(RotatedRect rect)
        {
            var actual = this.GetGeometry();
            if (actual != null)
            {
                var test = rect.ToGeometry();
                // The outline is first turned by this element's rotation and then tested against
                // the hit rectangle. Any overlap at all counts as a hit.
                var test2 = test.FillContainsWithDetail(GeometryHelper.GetTransformedGeometry(actual, this.GetRotateTransform(false)));
                if (test2 != IntersectionDetail.Empty)
                {
                    return true;
                }
            }

            return false;
        }

        protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            // Draw Lines
            if (this.referenceLines != null && this.referenceLines.Count > 2)
            {
                foreach (var line in this.referenceLines)
                {
                    // Each child line takes this element's pen and brush. Its rotation is set to 0
                    // because the corner points already carry the tilt.
                    line.CopyRenderPropertiesFrom(this, false);
                    line.Rotation = 0;
                    line.Render(drawingContext, renderContext);
                }
            }
        }

        /// <summary>
        /// This method must be overridden by derived classes in order to
        /// implement actual drawing logic.
        /// </summary>
        /// <param name="drawingContext">Context for the drawing operation.</param>
        /// <param name="renderContext">Context for the rendering process.</param>
        protected override void RenderAdornerLayerCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            // Only the first line is reset here, so its own stroke is not drawn in the adorner
            // layer.
            referenceLines[0].StrokeThickness = 0.0;

            // Shared resources reduce brush count, method calls and property invocations,
            // significant improving performance
            Brush handleBrush = SharedResources.HandleBrush;
            Pen handlePen = this.GetHandlePen(renderContext);

            HandleCollection handles = this.GetHandles();
            foreach (Handle handle in handles)
            {
                // Jump over the move handle.
                int type = (int)handle.OwnerContext;
                // The move handle has id 0 and this element as its owner. It covers the whole
                // shape, so it is not drawn as a marker.
                if (handle.Owner == this && type == 0)
                    continue;

                handle.Render(drawingContext, handleBrush, handlePen);
            }
        }

        /// <summary>
        /// Gives the element a starting point so it can initialize its geometry.
        /// </summary>
        /// <param name="startPoint"> start point</param>
        protected override void InitCore(Point startPoint)
        {
            // Set default values
            if (this.referenceLines == null)
                return;

            for (int i = 0; i < this.referenceLines.Count; i++)
            {
                LineGraphics element = this.referenceLines[i];
                // All four lines collapse to the start point, which gives a shape of zero size
                // until the user drags.
                element.X1 = startPoint.X;
                element.Y1 = startPoint.Y;
                element.X2 = startPoint.X;
                element.Y2 = startPoint.Y;
            }
        }

        /// <summary>
        /// Gets the name of the image resource for the element.
        /// A 16x16 image is used to represent the element in buttons, lists, etc...
        /// </summary>
        /// <returns></returns>
        protected override string GetIconNameCore()
        {
            return "OverlayRectangle";
        }

        /// <summary>
        /// Gets the geometry for the graphics element.
        /// </summary>
        protected override Geometry GetGeometryCore()
        {
            return GetGeometry(true, true);
        }

        /// <summary>
        /// Copy the geometry properties from the source graphics.
        /// </summary>
        /// <param name="sourceElement"> source graphics</param>
        protected override void CopyGeometryFromCore(GraphicElement sourceElement)
        {
            TiltBoundsGraphics tiltBoundsGraphics = sourceElement as TiltBoundsGraphics;
            if (tiltBoundsGraphics != null)
            {
                // The source must have at least as many lines as this element, or the index goes
                // out of range.
                for (var i = 0; i < this.referenceLines.Count; i++)
                {
                    LineGraphics l = this.referenceLines[i];
                    l.CopyGeometryFrom(tiltBoundsGraphics.ReferenceLines[i]);
                    l.VisibleHandles.Clear();
                }

                this.SetVisibleHandles();
            }
        }

        /// <summary>
        /// Loads element specific values from XML.
        /// </summary>
        /// <param name="st">Parent storage element.
        /// The method will not change the storage position(current element).</param>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);

            IXStorage geoStorage = st.GetElement("Geometry");
            if (geoStorage != null)
            {
                // Remove old reference lines.
                this.ClearReferenceLines();

                IXStorage refsElement = geoStorage.GetElement("ReferenceLines");
                if (refsElement != null)
                {
                    IXStorage[] lineElements = refsElement.GetElements("ReferenceLine");
                    foreach (var element in lineElements)
                    {
                        LineGraphics line = new LineGraphics();
                        element.LoadElementData(line);
                        line.PropertyChanged += this.OnElementPropertyChanged;
                        this.ReferenceLines.Add(line);
                    }
                    this.SetVisibleHandles();
                }
            }
        }

        /// <summary>
        /// Saves element specific values to XML.
        /// </summary>
        /// <param name="st">Parent storage element.
        /// The method will not change the storage position(current element).</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            IXStorage geoStorage = st.OpenElement("Geometry");
            IXStorage refsElement = geoStorage.OpenElement("ReferenceLines");
            // Old ReferenceLine nodes are removed first, so saving twice does not write the lines
            // twice.
            refsElement.RemoveNodes();

            foreach (var line in this.referenceLines)
            {
                refsElement.SaveAddElementData("ReferenceLine", line);
            }
        }

        #endregion

        #region private member
        /// <summary>
        /// Rotate the polygon with origin point (0, 0).
        /// </summary>
        /// <param name="polygon">The polygon which to be rotated.</param>
        /// <param name="cos">The value of COS(angle).</param>
        /// <param name="sin">The value of SIN(angle).</param>
        private static void Rotate(Point[] polygon, double cos, double sin)
        {
            var n = polygon.Length;
            for (var i = 0; i < n; i++)
            {
                var x = polygon[i].X;
                var y = polygon[i].Y;

                // This turns the point by the angle in the opposite sense to the usual
                // mathematical one. At 90 degrees, (1, 0) becomes (0, -1).
                polygon[i].X = cos * x + sin * y;
                polygon[i].Y = -sin * x + cos * y;
            }
        }

        /// <summary>
        /// Set a rotated American standard rectangle's four corners points
        /// with given parameters of center point, width, height and angle.
        /// </summary>
        /// <param name="polygon">The collection that will be used to hold
        /// the four corenrs points.</param>
        /// <param name="xc">X position of the rectangle center point.</param>
        /// <param name="yc">Y position of the rectangle center point.</param>
        /// <param name="width">Width of the rectangle.</param>
        /// <param name="height">Height of the rectangle.</param>
        /// <param name="angle">The rotational angle of the final returning rectangle.</param>
        private static void SetPolygon(Point[] polygon, double xc, double yc, double width, double height, double angle)
        {
            if (polygon == null)
                return;

            //Get the right up corner point of the rectangle center isn't located at XOY coordinate origin.
            var a = width / 2;
            var b = height / 2;

            //The angle is 0º when rotates is euqal to 0.0
            if (angle == 0.0)
            {
                polygon[0].X = polygon[3].X = xc - a;
                polygon[0].Y = polygon[1].Y = yc - b;
                polygon[1].X = polygon[2].X = xc + a;
                polygon[2].Y = polygon[3].Y = yc + b;

                return;
            }
            else
            {
                //Get the right down corner.
                polygon[0].X = polygon[3].X = -a;
                polygon[0].Y = polygon[1].Y = -b;
                polygon[1].X = polygon[2].X = a;
                polygon[2].Y = polygon[3].Y = b;

                //Rotates the polygon with angle.
                angle = angle * (Math.PI / 180);
                Rotate(polygon, Math.Cos(angle), Math.Sin(angle));

                //The final transform away from XOY centre by xc, and yc. 
                var n = polygon.Length;
                for (var i = 0; i < n; i++)
                {
                    polygon[i].X += xc;
                    polygon[i].Y += yc;
                }
            }
        }

        /// <summary>
        /// Uses the reference lines to generate a geometry shaping this tilt bounds tool.
        /// </summary>
        /// <param name="filled">Indicates whether the geometry contains a fill (if false all data stored in ReferenceLines is drawn).</param>
        /// <param name="closed">Indicates whether the geometry contains a fill over all points stored in ReferenceLines.
        /// If false the first two points are not included in the fill e.g. to display focus distance and symmetric low intensity area represented by one LineGraphics each.</param>
        /// <returns>The geometry that is formed by the reference lines.</returns>
        private Geometry GetGeometry(bool filled, bool closed)
        {
            var geometry = new StreamGeometry();
            lock (TiltBoundsGraphics.SyncObject)
            {
                using (StreamGeometryContext ctx = geometry.Open())
                {
                    // Points[0] starts the figure, and PolyLineTo goes back to it as its first
                    // point too. The extra segment has zero length. With no lines, the index
                    // throws.
                    ctx.BeginFigure(this.Points[0], filled, closed);
                    ctx.PolyLineTo(this.Points, true, true);
                }
            }

            // The geometry is frozen so it can be shared and used from other threads.
            geometry.Freeze();
            return geometry;
        }

        /// <summary>
        /// Changes a property of a line.
        /// </summary>
        /// <param name="sender">The changed cusor point.</param>
        /// <param name="e">The changed property name.</param>
        private void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(this.Geometry))
            {
                this.OnPropertyChanged(nameof(this.Geometry));
            }
        }

        private void ClearReferenceLines()
        {
            foreach (var line in this.referenceLines)
            {
                line.PropertyChanged -= this.OnElementPropertyChanged;
            }

            this.referenceLines.Clear();
        }

        /// <summary>
        /// Sets the properties present bounds.
        /// </summary>
        private void SetVisibleHandles()
        {
            foreach (var line in this.ReferenceLines)
            {
                line.VisibleHandles.Clear();
                line.VisibleHandles.Add((int)LineGraphics.HandleType.Handle0);
                line.VisibleHandles.Add((int)LineGraphics.HandleType.Handle1);
                line.VisibleHandles.Add((int)LineGraphics.HandleType.MoveHandle);
            }
        }
        #endregion
    }

    /// <summary>
    /// A quadrangle rectangle overlay represented by four reference lines.
    /// This graphic element has the same functionality as the TiltBoundsGraphics without using its corners to calculate a LineGraphics element for analysis.
    /// </summary>
    [GraphicElement("TiltRectangleGraphics", "Overlay", "Zenlelio.Micro.ResourcePool;Zenlelio.Micro.Resources.Icons.OverlayTiltRectangle", FeatureGroup.Region2d, FeatureGroup.Image)]
    public class TiltRectangleGraphics : TiltBoundsGraphics
    {
        [LocalizationKeyConstant(GroupKey = "GraphicElement")]
        private const string TheCategory = "TiltRectangleGraphics";
        #region public members

        /// <summary>
        /// Initializes a new instance of the TiltRectangleGraphics class.
        /// </summary>
        public TiltRectangleGraphics()
            : base(TheCategory)
        {
            // This repeats what the base constructor has already done through SetVisibleHandles:
            // each line shows its two end handles and its move handle.
            foreach (LineGraphics t in this.ReferenceLines)
            {
                t.VisibleHandles.Clear();
                t.VisibleHandles.Add((int)LineGraphics.HandleType.Handle0);
                t.VisibleHandles.Add((int)LineGraphics.HandleType.Handle1);
                t.VisibleHandles.Add((int)LineGraphics.HandleType.MoveHandle);
            }
        }

        #endregion
        #region protected member

        protected override HandleCollection GetHandlesCore()
        {
            HandleCollection handles = new HandleCollection();

            // Get handles from TextElement
            int textId = 0;
            foreach (var textElement in this.TextCollection)
            {
                textElement.AddTextHandles(handles, textId);
                textId++;
            }

            // Add rotate handle
            if (this.IsRotationEnable)
            {
                // The rotation handle is taken with 5 here. The text box passes 10 for the same
                // call.
                handles.Add(this.GetRotationHandle(5));
            }

            // Get handles from References lines.
            foreach (LineGraphics line in this.ReferenceLines)
            {
                HandleCollection candidates = line.GetHandles();
                foreach (Handle h in candidates)
                {
                    if (this.Rotation != 0)
                        h.Cursor = this.GetRotatedCursor(h.Cursor);

                    h.OwnerParent = this;
                    handles.Add(h);
                }
            }

            // Inside Handle for Move
            handles.Add(new Handle(this, 0, this.GetGeometry(), MoveCursor));
            return handles;
        }

        /// <summary>
        /// Gets the icon name of the TiltRectangle.
        /// </summary>
        /// <returns>The name of tilt rectangle icon.</returns>
        protected override string GetIconNameCore()
        {
            return "OverlayTiltRectangle";
        }

        /// <summary>
        /// Gets the points referenced by the line graphics.
        /// An additional point is added by repeating the first point at the end.
        /// Thus the orientation is stored in the order of the points and will
        /// not be changed in case of a zoom/lens distortion correcting linearization.
        /// </summary>
        protected override IList<Point> GetPointsCore()
        {
            List<Point> points = new List<Point>(this.Points);
            if (points.Count > 0)
                points.Add(points[0]);
            return points;
        }

        /// <summary>
        ///  enable and disable the annotationtext of this graphic element. 
        ///  If this GraphicElement is tilt rectangle, the annotation positon will be set to Realtive Positon
        /// </summary>
        /// <param name="enable">
        /// True to enable the annotation text.
        /// False to disable the annotation text.
        /// </param>
        protected override void EnableAnnotationTextCore(bool enable)
        {
            base.EnableAnnotationTextCore(enable);
            var annotationText = this.TextCollection.GetTextElement("Annotation");
            if (annotationText != null)
            {
                // The annotation is pinned to the top-left of the shape each time it is turned on
                // or off.
                annotationText.PositionType = GraphicElementText.TextPositionType.RelativePosition;
                annotationText.RelativePosition = RelativePosition.TopLeft;
            }
        }

        #endregion
    }
}
