namespace Zenlelio.Micro.Graphics
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Windows.Media;

    using IXPersistable = Zenlelio.Micro.IXPersistable;
    using IXStorage = Zenlelio.Micro.IXStorage;

    using System.ComponentModel;
    using System.Windows;

    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Utilities;

    /// <summary>
    /// the graph of multicalipers
    /// </summary>
    [Zenlelio.Micro.Reflection.GraphicElement("MultiCalipersGraphics", "Overlay", "Zenlelio.Micro.ResourcePool;Zenlelio.Micro.Resources.Icons.OverlayMultiCaliper", FeatureGroup.Lines, FeatureGroup.Image)]
#pragma warning disable SA1040 // StyleCop.CSharp.ReadabilityRules
    public class MultiCalipersGraphics : GraphicElement
#pragma warning restore SA1040 // StyleCop.CSharp.ReadabilityRules
    {
        private const LineEndingsStyle DefaultLineEndingStyle = LineEndingsStyle.ClosedArrow;
        [LocalizationKeyConstant(GroupKey = "GraphicElement")]
#pragma warning disable IDE0044 // Add readonly modifier
        private const string TheCategory = "MultiCalipersGraphics";
#pragma warning restore IDE0044 // Add readonly modifier
        private ObservablePointCollection points;
        private LineGraphics baseLine;
        private GraphicElementCollection baseLines;
        private GraphicElementCollection normalLines;
        private Collection<double> deltaXs = null;
        private Collection<double> deltaYs = null;
        private bool baselinesVisible;

        /// <summary>
        /// Initializes a new instance of the <see cref="MultiCalipersGraphics"/> class.
        /// </summary>
        public MultiCalipersGraphics()
            : this("MultiCalipersGraphics")
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MultiCalipersGraphics"/> class.
        /// </summary>
        /// <param name="category">The category.</param>
        protected MultiCalipersGraphics(string category)
            : base(category)
        {
            this.SetMetadata(new GraphicElementMetadata(
                                 GraphicElementMetadata.GraphicElementFeatures.HasLines |
                                 GraphicElementMetadata.GraphicElementFeatures.HasText |
                                 GraphicElementMetadata.GraphicElementFeatures.HasOnlyCenterAlignmentOnKeepHorizontal));
            this.IsRotationEnable = false;
            this.TextRotationBehavior = TextRotationBehavior.ElementAligned;
            this.RelativeTextPosition = RelativePosition.TopLeft;
        }

        /// <summary>
        /// Gets or sets the <see cref="Zenlelio.Micro.Graphics.ObservablePointCollection"/> the graphics elements.
        /// </summary>
        /// <value>
        /// The points.
        /// </value>
        public ObservablePointCollection Points
        {
            get
            {
                // The getter rebuilds the list from the current lines on every read, so edits made
                // to a returned collection are lost on the next read.
                if (this.points == null)
                {
                    this.points = new ObservablePointCollection();
                }

                this.points.Clear();
                if (this.normalLines != null
                    && this.baseLine != null)
                {
                    // Layout is caliper pairs first (start, end), then the reference line's two
                    // points last; the setter reads the same order back.
                    for (int i = 0; i < this.normalLines.Count; i++)
                    {
                        // Assumes every entry of NormalLines is a LineGraphics; any other element
                        // would make caliper null here.
                        LineGraphics caliper = this.normalLines[i] as LineGraphics;
                        this.points.Add(new Point(caliper.X1, caliper.Y1));
                        this.points.Add(new Point(caliper.X2, caliper.Y2));
                    }

                    this.points.Add(new Point(this.baseLine.X1, this.baseLine.Y1));
                    this.points.Add(new Point(this.baseLine.X2, this.baseLine.Y2));
                }

                return this.points;
            }

            set
            {
                if (this.points != value)
                {
                    this.points = value;
                    if (this.points != null)
                    {
                        var count = this.points.Count;
                        // The last two points are always taken as the reference line, whatever the
                        // count.
                        if (count >= 2)
                        {
                            this.BaseLine.X1 = this.points[count - 2].X;
                            this.BaseLine.Y1 = this.points[count - 2].Y;
                            this.BaseLine.X2 = this.points[count - 1].X;
                            this.BaseLine.Y2 = this.points[count - 1].Y;
                        }

                        this.NormalLines.Clear();
                        this.BaseLines.Clear();

                        // With fewer than four points there is no caliper pair, so only the
                        // reference line is set.
                        if (count >= 4)
                        {
                            var startBase = new Point(this.BaseLine.X1, this.BaseLine.Y1);
                            var endBase = new Point(this.BaseLine.X2, this.BaseLine.Y2);
                            // Stops before the final pair, which belongs to the reference line; an
                            // odd count of points leaves one extra point that becomes neither a
                            // caliper nor part of the reference line.
                            for (int i = 0; i < count - 2; i += 2)
                            {
                                var normalLine = new LineGraphics
                                                     {
                                                         X1 = this.points[i].X,
                                                         Y1 = this.points[i].Y,
                                                         X2 = this.points[i + 1].X,
                                                         Y2 = this.points[i + 1].Y,
                                                     };

                                // Handle 1 is hidden and handle 0 shown, the same handle setup
                                // CreateCalipers gives a caliper.
                                normalLine.VisibleHandles.Remove(1);
                                normalLine.VisibleHandles.Add(0);
                                // New calipers are added to NormalLines and BaseLines, which
                                // were emptied above.
                                this.NormalLines.Add(normalLine);

                                // find the parallel point to normal line from caliper
                                Point temp = new Point(normalLine.X2, normalLine.Y2);
                                Point p1;
                                Point p2;
                                // Each caliper gets a companion line parallel to the reference
                                // line through the caliper's end point.
                                GeometryHelper.ParallelLinePoint(startBase, endBase, temp, out p1, out p2);
                                LineGraphics lg = new LineGraphics();
                                lg.X1 = p1.X;
                                lg.Y1 = p1.Y;
                                lg.X2 = p2.X;
                                lg.Y2 = p2.Y;
                                this.BaseLines.Add(lg);
                            }
                        }
                    }

                    // Geometry is raised even when the new value is null, so listeners redraw
                    // after the overlay is cleared.
                    this.OnPropertyChanged("Geometry");
                    this.OnVisualPropertyChanged(nameof(this.Points));
                }
            }
        }

        /// <summary>
        /// Gets or sets the reference line <see cref="Zenlelio.Micro.Graphics.LineGraphics"/>.
        /// </summary>
        /// <value>
        /// The base line of multicalipers.
        /// </value>
        public LineGraphics BaseLine
        {
            get
            {
                // Created on first read, so BaseLine is never null from the getter; callers' null
                // checks on it only matter for the backing field.
                if (this.baseLine == null)
                {
                    this.baseLine = new LineGraphics();
                    var textCollection = new GraphicElementTextCollection(this);
                    // Keeps only the measurement annotation text from the new line's default
                    // texts, owned by this element instead of the line.
                    foreach (var text in this.baseLine.TextCollection)
                    {
                        if (text.Name == "AnnotationMeasurement")
                        {
                            textCollection.Add(text);
                            break;
                        }
                    }

                    this.baseLine.TextCollection = textCollection;
                    // The measurement flag is copied once at creation; later changes reach the
                    // line through EnableMeasurementTextCore.
                    this.baseLine.IsMeasurementVisible = this.IsMeasurementVisible;
                    this.baseLine.PropertyChanged += this.OnElementPropertyChanged;
                }

                return this.baseLine;
            }

            set
            {
                if (this.baseLine != value)
                {
                    if (this.baseLine != null)
                    {
                        this.baseLine.PropertyChanged -= this.OnElementPropertyChanged;
                    }

                    this.baseLine = value;
                    if (this.baseLine != null)
                    {
                        // Assigning a line rebuilds all calipers from the stored DeltaXs and
                        // DeltaYs relative to the new line.
                        this.CreateCalipers();
                        // Geometry changes of the reference line are forwarded as this element's
                        // Geometry change.
                        this.baseLine.PropertyChanged += this.OnElementPropertyChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the base lines.
        /// </summary>
        /// <value>
        /// The base line list <see cref="Zenlelio.Micro.Graphics.GraphicElementCollection"/> of multicalipers.
        /// </value>
        public GraphicElementCollection BaseLines
        {
            get
            {
                if (this.baseLines == null)
                {
                    this.baseLines = new GraphicElementCollection();
                    // New child lines get their Geometry changes forwarded; only Add actions are
                    // handled.
                    this.baseLines.CollectionChanged += this.OnElementsCollectionChanged;
                }

                return this.baseLines;
            }
        }

        /// <summary>
        /// Gets the normal lines.
        /// </summary>
        /// <value>
        /// The normal line list <see cref="Zenlelio.Micro.Graphics.GraphicElementCollection"/> of multicalipers.
        /// </value>
        public GraphicElementCollection NormalLines
        {
            get
            {
                if (this.normalLines == null)
                {
                    this.normalLines = new GraphicElementCollection();
                    this.normalLines.CollectionChanged += this.OnElementsCollectionChanged;
                }

                return this.normalLines;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the baselines are visible.
        /// </summary>
        /// <value>
        /// <c>true</c> if baselines are visible; otherwise, <c>false</c>.
        /// </value>
        public bool BaselinesVisible
        {
            get
            {
                return this.baselinesVisible;
            }

            set
            {
                if (this.baselinesVisible != value)
                {
                    this.baselinesVisible = value;
                    this.OnVisualPropertyChanged(nameof(this.BaselinesVisible));
                }
            }
        }

        /// <summary>
        /// Gets or sets the list of horizontal distance between each point on normal line to the base line.
        /// When user changes this list, it will redraw the calipers to move their positions correspondingly.
        /// </summary>
        public Collection<double> DeltaXs
        {
            get
            {
                if (this.deltaXs == null)
                {
                    this.deltaXs = new Collection<double>();
                }

                // With no calipers the old values are returned unchanged, so values set before
                // CreateCalipers ran are kept.
                if (this.NormalLines != null
                    && this.NormalLines.Count > 0
                    && this.BaseLine != null)
                {
                    this.deltaXs.Clear();
                    foreach (LineGraphics caliper in this.NormalLines)
                    {
                        // determine the direction of caliper deltaX is positive if in same direction.
                        Vector v = new Vector(this.BaseLine.X2 - this.BaseLine.X1, this.BaseLine.Y2 - this.BaseLine.Y1);
                        Vector start = new Vector(caliper.X1 - this.BaseLine.X1, caliper.Y1 - this.BaseLine.Y1);
                        // Signed distance of the caliper start from the reference line start:
                        // positive when it lies ahead of X1 toward X2, negative behind. E.g. line
                        // (0,0)-(10,0), caliper start (4,3) gives +5, start (-4,0) gives -4.
                        var deltaX = start.Length * (Math.Abs(Vector.AngleBetween(v, start)) < 90 ? 1 : -1);
                        this.deltaXs.Add(deltaX);
                    }
                }

                return this.deltaXs;
            }

            set
            {
                // Only a new collection instance triggers a rebuild; changing items inside the
                // current one does nothing until something calls CreateCalipers.
                if (this.deltaXs != value)
                {
                    this.deltaXs = value;
                    this.CreateCalipers();
                    this.OnPropertyChanged("Geometry");
                    this.OnVisualPropertyChanged(nameof(this.DeltaXs));
                }
            }
        }

        /// <summary>
        /// Gets or sets the list of vertical distance between normal line and the base line.
        /// When user changes this list, it will redraw the calipers to move their positions correspondingly.
        /// </summary>
        public Collection<double> DeltaYs
        {
            get
            {
                if (this.deltaYs == null)
                {
                    this.deltaYs = new Collection<double>();
                }

                if (this.NormalLines != null
                    && this.NormalLines.Count > 0
                    && this.BaseLine != null)
                {
                    this.deltaYs.Clear();
                    foreach (LineGraphics caliper in this.NormalLines)
                    {
                        Vector v = new Vector(this.BaseLine.X2 - this.BaseLine.X1, this.BaseLine.Y2 - this.BaseLine.Y1);
                        Vector start = new Vector(caliper.X2 - caliper.X1, caliper.Y2 - caliper.Y1);
                        // Caliper length signed by which side of the reference line it points to;
                        // a zero-length caliper gives 0, and so does one parallel to the line.
                        double deltaY = start.Length * Math.Sign(Vector.CrossProduct(v, start));
                        this.deltaYs.Add(deltaY);
                    }
                }

                return this.deltaYs;
            }

            set
            {
                if (this.deltaYs != value)
                {
                    this.deltaYs = value;
                    this.CreateCalipers();
                    this.OnPropertyChanged("Geometry");
                    this.OnVisualPropertyChanged(nameof(this.DeltaYs));
                }
            }
        }

        /// <summary>
        /// Sets the angle for the current graphic element and stores the angle.
        /// </summary>
        /// <param name="angleInDegree">Transformation angle in degree.</param>
        /// <param name="center">Transformation center.</param>
        /// <returns>The rotate result.</returns>
        public override bool RotateElement(double angleInDegree, Point center)
        {
            // Rotate all line points.
            bool success =
                this.BaseLines.All(bl => bl.RotateElement(angleInDegree, center)) &&
                this.NormalLines.All(nl => nl.RotateElement(angleInDegree, center)) &&
                this.BaseLine.RotateElement(angleInDegree, center);

            // Raised even when a sub-line fails to rotate; All stops at the first failure, so
            // later lines keep their old position.
            this.OnPropertyChanged("Geometry");

            return success;
        }

        #region Overrides of Graphics

        /// <summary>
        /// Scales the transform of this object in the indicated axis.
        /// </summary>
        /// <param name="scale">The scalar.</param>
        public override void ScaleImageTransform(double scale)
        {
            // The reference line and all child lines are scaled too, since they render on their
            // own.
            base.ScaleImageTransform(scale);
            this.BaseLine.ScaleImageTransform(scale);
            foreach (var lines in this.BaseLines)
            {
                lines.ScaleImageTransform(scale);
            }

            foreach (var lines in this.NormalLines)
            {
                lines.ScaleImageTransform(scale);
            }
        }

        /// <summary>
        /// Loads the specific data for <see cref="Zenlelio.Micro.Graphics.MultiCalipersGraphics"/> from a specified <see cref="Zenlelio.Micro.Persistence.XmlExchange.IXStorage"/>.
        /// </summary>
        /// <param name="st">The <see cref="Zenlelio.Micro.Persistence.XmlExchange.IXStorage"/> to load the data from.</param>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            var geometry = st.GetElement("Geometry");
            if (geometry != null)
            {
                // The distances replace the current ones before CreateCalipers rebuilds from them;
                // a missing Distances node leaves both lists empty and so no calipers.
                geometry.LoadElementData("BaseLine", this.BaseLine);
                this.deltaXs = new Collection<double>();
                this.deltaYs = new Collection<double>();
                var distances = geometry.GetElement("Distances");
                if (distances != null)
                {
                    var distanceNodes = distances.GetElements("Distance");
                    for (int i = 0; i < distanceNodes.Length; i++)
                    {
                        // A missing DeltaX or DeltaY value loads as 0.0, which keeps the two lists
                        // the same length.
                        this.deltaXs.Add(distanceNodes[i].GetElementValue("DeltaX", 0.0));
                        this.deltaYs.Add(distanceNodes[i].GetElementValue("DeltaY", 0.0));
                    }
                }
            }

            // Also runs when Geometry is absent; with the lists left unchanged the calipers are
            // rebuilt from the current values.
            this.CreateCalipers();
        }

        /// <summary>
        /// Stores the specific data for <see cref="Zenlelio.Micro.Graphics.MultiCalipersGraphics"/> into the defined <see cref="IXStorage"/>.
        /// </summary>
        /// <param name="st">The <see cref="IXStorage"/> to store the data into.</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            var geometry = st.OpenElement("Geometry");
            if (this.baseLine != null)
            {
                geometry.SaveElementData("BaseLine", this.baseLine);
            }

            if (this.normalLines != null)
            {
                var distances = geometry.OpenElement("Distances");
                distances.RemoveNodes();
                // The DeltaXs and DeltaYs getters recompute both backing lists from the current
                // lines before they are written.
                var count = this.DeltaXs.Count;
                if (count != this.DeltaYs.Count)
                {
                    // Different lengths save no Distance entries at all rather than unmatched
                    // pairs.
                    count = 0;
                }

                for (int i = 0; i < count; i++)
                {
                    var node = distances.AddElement("Distance");
                    node.SetElementValue("DeltaX", this.deltaXs[i]);
                    node.SetElementValue("DeltaY", this.deltaYs[i]);
                }
            }
        }

        /// <summary>
        /// Transforms the specified <see cref="Zenlelio.Micro.Graphics.MultiCalipersGraphics"/> by the defined <see cref="Transform"/>.
        /// </summary>
        /// <param name="transform">The <see cref="Transform"/> to transform this object with.</param>
        protected override void TransformCore(Transform transform)
        {
            if (transform == null)
            {
                return;
            }

            if (transform is ScaleTransform)
            {
                // A scale would not keep calipers perpendicular, so only each caliper end is
                // scaled and its start is placed at the foot of the perpendicular on the scaled
                // reference line.
                this.BaseLine.Transform(transform);
                Point p1 = default(Point);
                Point p2 = default(Point);
                Point p3 = default(Point);
                var baseLine = this.BaseLine;
                for (int i = 0; i < this.NormalLines.Count; i++)
                {
                    p1 = transform.Transform(new Point(((LineGraphics)this.NormalLines[i]).X2, ((LineGraphics)this.NormalLines[i]).Y2));
                    // p2 is the foot of the perpendicular from the scaled caliper end onto the
                    // reference line.
                    GeometryHelper.NormalPoint(new Point(baseLine.X1, baseLine.Y1), new Point(baseLine.X2, baseLine.Y2), p1, out p2);
                    ((LineGraphics)this.NormalLines[i]).X1 = p2.X;
                    ((LineGraphics)this.NormalLines[i]).Y1 = p2.Y;
                    ((LineGraphics)this.NormalLines[i]).X2 = p1.X;
                    ((LineGraphics)this.NormalLines[i]).Y2 = p1.Y;

                    // Assumes BaseLines holds one entry per caliper in the same order as
                    // NormalLines.
                    GeometryHelper.ParallelLinePoint(new Point(baseLine.X1, baseLine.Y1), new Point(baseLine.X2, baseLine.Y2), p1, out p2, out p3);
                    ((LineGraphics)this.BaseLines[i]).X1 = p2.X;
                    ((LineGraphics)this.BaseLines[i]).Y1 = p2.Y;
                    ((LineGraphics)this.BaseLines[i]).X2 = p3.X;
                    ((LineGraphics)this.BaseLines[i]).Y2 = p3.Y;
                }
            }
            else
            {
                // Other transforms, such as translations or rotations, keep right angles, so every
                // line is transformed as is.
                this.BaseLine.Transform(transform);
                foreach (var lines in this.BaseLines)
                {
                    lines.Transform(transform);
                }

                foreach (var lines in this.NormalLines)
                {
                    lines.Transform(transform);
                }
            }

            this.SetModified();
        }

        /// <summary>
        /// Gets all <see cref="Handle"/>s for this graphics element.
        /// </summary>
        /// <returns>A <see cref="HandleCollection"/> with all <see cref="Handle"/>s of the graphics element.</returns>
        protected override HandleCollection GetHandlesCore()
        {
            var handles = new HandleCollection();
            if (this.BaseLine != null)
            {
                var baseHandles = this.BaseLine.GetHandles();
                foreach (var handle in baseHandles)
                {
                    handle.OwnerParent = this;
                    handles.Add(handle);
                }
            }

            foreach (LineGraphics line in this.NormalLines)
            {
                var lineHandles = line.GetHandles();
                foreach (var handle in lineHandles)
                {
                    handle.OwnerParent = this;
                    handles.Add(handle);
                }
            }

            var geometry = this.GetGeometry();
            if (geometry != null)
            {
                // The line geometry has no area, so it is widened by twice the handle size to give
                // a grab area for moving the whole overlay.
                geometry = geometry.GetWidenedPathGeometry(new Pen(this.Stroke, this.HandleSize * 2));
                // Context 0 marks this whole-body move handle; the adorner rendering skips it.
                handles.Add(new Handle(this, 0, geometry, GraphicElement.MoveCursor));
            }

            int index = 0;
            foreach (var textItem in this.TextCollection)
            {
                textItem.AddTextHandles(handles, index);
                index++;
            }

            return handles;
        }

        /// <summary>
        /// Updates all <see cref="Handle"/>s.
        /// </summary>
        /// <param name="renderContext">Rendering context.</param>
        protected override void UpdateHandlesCore(RenderContext renderContext)
        {
            if (this.BaseLine != null)
            {
                this.BaseLine.UpdateHandles(renderContext);
            }

            foreach (LineGraphics line in this.NormalLines)
            {
                line.UpdateHandles(renderContext);
            }

            base.UpdateHandlesCore(renderContext);
        }

        /// <summary>
        /// Determines whether the specified rotated rectangle has a non-empty intersection with the geometry of this <see cref="Zenlelio.Micro.Graphics.MultiCalipersGraphics"/>.
        /// </summary>
        /// <param name="rect">The rotated rectangle to determine if this <see cref="Zenlelio.Micro.Graphics.MultiCalipersGraphics"/> intersects with.</param>
        /// <returns>
        ///   <c>true</c> if the specified rotated rectangle has a non-empty intersection with the geometry of this <see cref="Zenlelio.Micro.Graphics.MultiCalipersGraphics"/>; otherwise, <c>false</c>.
        /// </returns>
        protected override bool IntersectsRectCore(RotatedRect rect)
        {
            var geometry = this.GetGeometry();

            // This value is used to compare with geometry's fill intersection detail.
            if (geometry != null)
            {
                var temp = rect.ToGeometry();
                // Uses the same widened geometry as the move handle, so a selection rectangle hits
                // exactly where the overlay can be grabbed.
                var detail = temp.FillContainsWithDetail(GeometryHelper.GetTransformedGeometry(geometry.GetWidenedPathGeometry(new Pen(this.Stroke, this.HandleSize * 2)), this.GetRotateTransform(false)));

                if (detail != IntersectionDetail.Empty)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Renders the specific part of this <see cref="Zenlelio.Micro.Graphics.MultiCalipersGraphics"/> in the overlay layer with the given <see cref="DrawingContext"/> and <see cref="RenderContext"/>.
        /// </summary>
        /// <param name="drawingContext">The drawing context to render this object in.</param>
        /// <param name="renderContext">The render context to render this object with.</param>
        protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            if (this.BaselinesVisible)
            {
                foreach (LineGraphics line in this.BaseLines)
                {
                    line.CopyRenderPropertiesFrom(this, false);
                    line.Rotation = 0;
                    line.Render(drawingContext, renderContext);
                }
            }

            if (this.baseLine != null)
            {
                this.baseLine.CopyRenderPropertiesFrom(this, false);
                // Child lines draw unrotated, since the child lines themselves carry the overlay's
                // position.
                this.baseLine.Rotation = 0;
                this.baseLine.Render(drawingContext, renderContext);
            }

            foreach (LineGraphics line in this.NormalLines)
            {
                line.CopyRenderPropertiesFrom(this, false);
                // Calipers always draw with closed arrows at both ends, whatever line endings were
                // copied from this element.
                line.LineBeginStyle = DefaultLineEndingStyle;
                line.LineEndStyle = DefaultLineEndingStyle;
                line.Rotation = 0;
                line.Render(drawingContext, renderContext);
            }
        }

        /// <summary>
        /// Renders the specific part of this <see cref="Zenlelio.Micro.Graphics.MultiCalipersGraphics"/> in the adorner layer with the given <see cref="DrawingContext"/> and <see cref="RenderContext"/>.
        /// </summary>
        /// <param name="drawingContext">The drawing context to render this geometry in.</param>
        /// <param name="renderContext">The render context to render this geometry with.</param>
        protected override void RenderAdornerLayerCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            // to draw all stuff instead of multicalipers at the adorner layer
            if (this.BaseLine != null)
            {
                this.BaseLine.RenderAdornerLayer(drawingContext, renderContext);
            }

            foreach (var line in this.NormalLines)
            {
                line.RenderAdornerLayer(drawingContext, renderContext);
            }

            // It seems that this render operation will be never executed since the process of clicking or hovering only needs the handles of BaseLine or NormalLines.
            // However, this operation is similar to LineGraphics' RenderAdornerLayerCore and for a possible usage it could remain in the source code.
            var handles = this.GetHandles();

            if (handles != null)
            {
                var brush = SharedResources.HandleBrush;
                var pen = this.GetHandlePen(renderContext);

                // some line sub elements could inactive at renderContext , only render the active for non-visible part is not this one
                foreach (var handle in handles)
                {
                    // Draws this element's own handles except the move handle; handles owned by
                    // child lines are drawn by those lines above.
                    if (!(handle.Owner == this && (int)handle.OwnerContext == 0))
                    {
                        if (handle.Owner == this)
                        {
                            handle.Render(drawingContext, brush, pen);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Init multicalipers <see cref="Zenlelio.Micro.Graphics.MultiCalipersGraphics"/> at the indicated start point.
        /// </summary>
        /// <param name="startPoint">The start point.</param>
        protected override void InitCore(Point startPoint)
        {
            // Starts as a zero-length reference line at the click point; calipers come later.
            this.BaseLine.X1 = startPoint.X;
            this.BaseLine.Y1 = startPoint.Y;
            this.BaseLine.X2 = startPoint.X;
            this.BaseLine.Y2 = startPoint.Y;
        }

        /// <summary>
        /// Gets the name of the icon for this graphics element.
        /// </summary>
        /// <returns>The name of the icon.</returns>
        protected override string GetIconNameCore()
        {
            return "OverlayMultiCaliper";
        }

        /// <summary>
        /// This method returns the geometry of this <see cref="MultiCalipersGraphics"/> object.
        /// </summary>
        /// <returns>Returns a <see cref="Geometry"/> of these multicalipers.</returns>
        protected override Geometry GetGeometryCore()
        {
            // combine baseline and caliper geometries to get geometry
            if (this.NormalLines.Count < 1
                || this.baseLine == null)
            {
                return null;
            }

            StreamGeometry geometry = new StreamGeometry();
            using (var ctx = geometry.Open())
            {
                // draw baseline
                ctx.BeginFigure(new Point(this.BaseLine.X1, this.BaseLine.Y1), false, false);
                ctx.LineTo(new Point(this.BaseLine.X2, this.BaseLine.Y2), true, true);

                // draw calipers
                foreach (LineGraphics line in this.NormalLines)
                {
                    ctx.BeginFigure(new Point(line.X1, line.Y1), false, false);
                    ctx.LineTo(new Point(line.X2, line.Y2), true, true);
                }

                // Parallel lines join the geometry only when visible, so hidden ones neither
                // hit-test nor give a grab area.
                if (this.BaselinesVisible)
                {
                    foreach (LineGraphics line in this.BaseLines)
                    {
                        ctx.BeginFigure(new Point(line.X1, line.Y1), false, false);
                        ctx.LineTo(new Point(line.X2, line.Y2), true, true);
                    }
                }
            }

            // Frozen so the geometry can be shared and cached by WPF.
            geometry.Freeze();
            return geometry;
        }

        /// <summary>
        /// Copies the geometry, that is, the properties which define the shape of this <see cref="MultiCalipersGraphics"/> object.
        /// </summary>
        /// <param name="sourceElement">The source element from which to copy.</param>
        protected override void CopyGeometryFromCore(GraphicElement sourceElement)
        {
            MultiCalipersGraphics source = sourceElement as MultiCalipersGraphics;
            if (source != null)
            {
                this.BaseLine.CopyGeometryFrom(source.BaseLine);
                // Children are rebuilt as new lines rather than shared with the source, so editing
                // the copy never moves the original.
                this.BaseLines.Clear();
                if (source.BaseLines != null)
                {
                    foreach (LineGraphics one in source.BaseLines)
                    {
                        LineGraphics lineGraphics = new LineGraphics();
                        lineGraphics.CopyGeometryFrom(one);
                        this.BaseLines.Add(lineGraphics);
                    }
                }

                this.NormalLines.Clear();
                if (source.NormalLines != null)
                {
                    foreach (LineGraphics one in source.NormalLines)
                    {
                        LineGraphics lineGraphics = new LineGraphics();
                        lineGraphics.CopyGeometryFrom(one);
                        this.NormalLines.Add(lineGraphics);
                    }
                }
            }
        }

        /// <summary>
        /// Copies all properties including geometry and render properties from a specified <see cref="MultiCalipersGraphics"/> into this <see cref="MultiCalipersGraphics"/> instance.
        /// </summary>
        /// <param name="sourceElement">The <see cref="GraphicElement"/> from which to copy.</param>
        protected override void CopyAllPropertiesFromCore(GraphicElement sourceElement)
        {
            MultiCalipersGraphics source = sourceElement as MultiCalipersGraphics;
            if (source != null)
            {
                this.DisplayId = sourceElement.DisplayId;
                this.ClassId = sourceElement.ClassId;
                this.GroupId = sourceElement.GroupId;
                this.Name = sourceElement.Name;
                this.UniqueName = sourceElement.UniqueName;
                // The texts are copied before the render properties and child lines.
                this.TextCollection.CopyFrom(sourceElement.TextCollection);
                if (sourceElement.Metadata.ElementInfo != null)
                {
                    this.Metadata.ElementInfo = sourceElement.Metadata.ElementInfo.Clone();
                }

                this.IsMeasurementVisible = sourceElement.IsMeasurementVisible;
                this.MeasurementText = sourceElement.MeasurementText;
                this.CopyRenderPropertiesFrom(source);
                this.BaseLine.CopyAllPropertiesFrom(source.BaseLine);
                this.BaseLines.Clear();
                if (source.BaseLines != null)
                {
                    foreach (LineGraphics one in source.BaseLines)
                    {
                        LineGraphics lineGraphics = new LineGraphics();
                        lineGraphics.CopyAllPropertiesFrom(one);
                        this.BaseLines.Add(lineGraphics);
                    }
                }

                this.NormalLines.Clear();
                if (source.NormalLines != null)
                {
                    foreach (LineGraphics one in source.NormalLines)
                    {
                        LineGraphics lineGraphics = new LineGraphics();
                        lineGraphics.CopyAllPropertiesFrom(one);
                        this.NormalLines.Add(lineGraphics);
                    }
                }
            }
        }

        /// <summary>
        /// Copies render properties from a specified <see cref="MultiCalipersGraphics"/> into this <see cref="MultiCalipersGraphics"/> instance.
        /// </summary>
        /// <param name="referenceElement">The <see cref="GraphicElement"/> from which to copy the render properties.</param>
        /// <param name="raisePropertyChangedEvent">if set to <c>true</c> the property changed event will be raised for certain properties to update the rendering.</param>
        protected override void CopyRenderPropertiesFromCore(GraphicElement referenceElement, bool raisePropertyChangedEvent = false)
        {
            base.CopyRenderPropertiesFromCore(referenceElement, raisePropertyChangedEvent);
            MultiCalipersGraphics source = referenceElement as MultiCalipersGraphics;
            if (source != null)
            {
                this.BaseLine.CopyRenderPropertiesFrom(source.BaseLine);
                // Child lines keep their geometry and take the render properties of the source
                // line at the same index.
                if (source.BaseLines != null)
                {
                    for (int i = 0; i < this.BaseLines.Count && i < source.BaseLines.Count; i++)
                    {
                        ((LineGraphics)this.BaseLines[i]).CopyRenderPropertiesFrom(source.BaseLines[i]);
                    }
                }

                if (source.NormalLines != null)
                {
                    for (int i = 0; i < this.NormalLines.Count && i < source.NormalLines.Count; i++)
                    {
                        ((LineGraphics)this.NormalLines[i]).CopyRenderPropertiesFrom(source.NormalLines[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Get the polypoints located on calipers.
        /// </summary>
        /// <returns>The polypoints located on calipers.</returns>
        protected override IList<Point> GetPointsCore()
        {
            // Multicalipers's snap points are different from point type Polyline. It is no guarantee that first point is the starting point and the order continue.
            if (this.NormalLines == null
                || this.NormalLines.Count < 1)
            {
                return null;
            }

            IList<Point> polyPoints = new List<Point>();
            foreach (LineGraphics line in this.NormalLines)
            {
                polyPoints.Add(new Point(line.X1, line.Y1));
                polyPoints.Add(new Point(line.X2, line.Y2));
            }

            return polyPoints;
        }

        /// <summary>
        /// Enables or disables measurement text calculation.
        /// </summary>
        /// <param name="enable">if set to <c>true</c> [enables].</param>
        protected override void EnableMeasurementTextCore(bool enable)
        {
            base.EnableMeasurementTextCore(enable);
            foreach (GraphicElement line in this.NormalLines)
            {
                line.IsMeasurementVisible = enable;
            }

            if (this.BaseLine != null)
            {
                this.BaseLine.IsMeasurementVisible = enable;
            }
        }
        #endregion

        /// <summary>
        /// Create calipers with the providing deltaX and deltaY.
        /// </summary>
        private void CreateCalipers()
        {
            // Without a reference line or both lists there is nothing to build, and existing
            // calipers are kept.
            if (this.baseLine == null
                || this.deltaXs == null
                || this.deltaYs == null)
            {
                return;
            }

            // correctness is checked by program when load from xml. This is for the case a forgotten in-correct setting through other operations.
            if (this.deltaXs.Count == this.deltaYs.Count)
            {
                int len = deltaXs.Count;
                this.NormalLines.Clear();
                this.BaseLines.Clear();
                for (int i = 0; i < len; i++)
                {
                    LineGraphics caliper = new LineGraphics();
                    var textCollection = new GraphicElementTextCollection(this);
                    foreach (var text in caliper.TextCollection)
                    {
                        if (text.Name == "AnnotationMeasurement")
                        {
                            textCollection.Add(text);
                            break;
                        }
                    }

                    caliper.TextCollection = textCollection;
                    caliper.IsMeasurementVisible = this.IsMeasurementVisible;

                    // change the caliper to normal line
                    if (caliper.VisibleHandles.Contains(1))
                    {
                        caliper.VisibleHandles.Remove(1);
                    }

                    caliper.VisibleHandles.Add(0);

                    // find the first point on caliper according to baseline and deltaX
                    Vector orientation = new Vector(this.baseLine.X2 - this.baseLine.X1, this.baseLine.Y2 - this.baseLine.Y1);

                    // caliper initial x is along baseline orientation direction
                    orientation.Normalize();

                    // Caliper X is in the direction along baseline orientation, to scale with its length
                    Vector vectorStart = Vector.Multiply(this.deltaXs[i], orientation);
                    // Start lies on the reference line, DeltaX along it from X1. E.g. line
                    // (0,0)-(10,0), DeltaX 4 gives start (4,0).
                    caliper.X1 = this.baseLine.X1 + vectorStart.X;
                    caliper.Y1 = this.baseLine.Y1 + vectorStart.Y;

                    // find the second direction according to caliper, rotate original direction to reach the caliper and get the norm vector
                    var orientRad = Math.PI * Math.Sign(this.deltaYs[i]) / 2;

                    // rotate transform
                    Vector caliperOrient = new Vector(
                        orientation.X * Math.Cos(orientRad) - orientation.Y * Math.Sin(orientRad),
                        orientation.X * Math.Sin(orientRad) + orientation.Y * Math.Cos(orientRad));
                    caliperOrient.Normalize();

                    // caliper end directs along caliper and scale with its length
                    caliper.X2 = caliper.X1 + caliperOrient.X * Math.Abs(this.deltaYs[i]);
                    caliper.Y2 = caliper.Y1 + caliperOrient.Y * Math.Abs(this.deltaYs[i]);

                    // find the base line parallel to caliper
                    var lg = new LineGraphics();
                    // Parallel lines carry no text, unlike calipers.
                    lg.TextCollection.Clear();
                    Point start;
                    Point end;
                    // The parallel line passes through the caliper end at distance |DeltaY| from
                    // the reference line.
                    GeometryHelper.ParallelLineDistance(new Point(this.baseLine.X1, this.baseLine.Y1), new Point(this.baseLine.X2, this.baseLine.Y2), new Point(caliper.X2, caliper.Y2), Math.Abs(this.deltaYs[i]), out start, out end);
                    lg.X1 = start.X;
                    lg.Y1 = start.Y;
                    lg.X2 = end.X;
                    lg.Y2 = end.Y;

                    this.NormalLines.Add(caliper);
                    this.BaseLines.Add(lg);
                }
            }
        }

        /// <summary>
        /// Called when one graphicElement in all caliper collection is added.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Collections.Specialized.NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        private void OnElementsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                if (e.NewItems != null)
                {
                    foreach (var item in e.NewItems)
                    {
                        GraphicElement newGraphicItem = item as GraphicElement;
                        if (newGraphicItem != null)
                        {
                            // Unsubscribing first avoids a double subscription when the same line
                            // is added again.
                            newGraphicItem.PropertyChanged -= this.OnElementPropertyChanged;
                            newGraphicItem.PropertyChanged += this.OnElementPropertyChanged;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called when [element property changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Geometry")
            {
                this.OnPropertyChanged("Geometry");
            }
        }
    }
}
