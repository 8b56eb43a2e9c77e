/*
 * Models a polygon with holes: the base polygon supplies the outer outline and every child
 * PolygonGraphics is an inner region. The combined geometry uses the even-odd rule, so child areas
 * are cut out of the fill; with no fill style, the children are hatched instead. Children live in
 * a lazily created collection whose change handler matches each added child's rotation to the
 * parent and forwards its Geometry changes. Loading, saving, copying, transforming, image scaling
 * and handle-size changes are passed on to the children. Handles combine the outer polygon's
 * non-move handles, each child's free handles, and one move handle placed last.
 */
namespace Zenlelio.Micro.Graphics
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Media;

    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Utilities;

    [GraphicElement("MultiPolygonGraphics", "Overlay", @"Zenlelio.Micro.ResourcePool;Zenlelio.Micro.Resources.Icons.OverlayClosedPolylineHoles", FeatureGroup.Region2d, FeatureGroup.Image)]
    public class MultiPolygonGraphics : PolygonGraphics, IHasInnerRegions
    {
        #region Static Fields

        [LocalizationKeyConstant(GroupKey = "GraphicElement")]
        private const string TheCategory = "MultiPolygonGraphics";

        #endregion

        #region Fields

        /// <summary>
        /// Created on the first read of Children. Code that must not create it reads this field
        /// directly.
        /// </summary>
        private ObservableCollection<PolygonGraphics> children;
        #endregion

        #region Constructors and Destructors

        public MultiPolygonGraphics()
            : base("MultiPolygonGraphics")
        {
            this.SetMetadata(new GraphicElementMetadata(
                GraphicElementMetadata.GraphicElementFeatures.HasLines |
                GraphicElementMetadata.GraphicElementFeatures.HasFill |
                GraphicElementMetadata.GraphicElementFeatures.HasText));

            this.IsRotationEnable = false;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets child geometries
        /// </summary>
        public ObservableCollection<PolygonGraphics> Children
        {
            get
            {
                if (this.children == null)
                {
                    this.children = new ObservableCollection<PolygonGraphics>();
                    // Hooked once, at creation, so every later Add and Remove on the collection
                    // passes through OnChildrenCollectionChanged.
                    this.children.CollectionChanged += this.OnChildrenCollectionChanged;
                }

                return this.children;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Collection of inner regions points
        /// </summary>
        /// <returns>Collection of observable point</returns>
        public IList<ObservablePointCollection> GetInnerRegionsPoints()
        {
            // Returns null, not an empty list, when there are no children. Otherwise it returns
            // one new point collection per child, in Children order.
            if (this.Children.Count > 0)
            {
                var innerPoints = new List<ObservablePointCollection>();
                foreach (PolygonGraphics polygon in this.Children)
                {
                    innerPoints.Add(new ObservablePointCollection(polygon.GetPoints()));
                }

                return innerPoints;
            }

            return null;
        }

        /// <summary>
        /// scale image transform.
        /// </summary>
        /// <param name="scale">scale value</param>
        /// <remarks>
        /// The image transform removes so the scale transform should be removed to.
        /// </remarks>
        public override void ScaleImageTransform(double scale)
        {
            base.ScaleImageTransform(scale);

            // Update inner geometries
            foreach (PolygonGraphics innerPolygon in this.Children)
            {
                // Each child scales by the same factor, so the holes stay aligned with the outer
                // outline.
                innerPolygon.ScaleImageTransform(scale);
            }
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            IXStorage[] polys = st.GetElements("ChildPolygon");
            // Clearing first means loading replaces any existing holes instead of adding to them.
            // Each child is rebuilt from one ChildPolygon element, and only its geometry is read.
            this.Children.Clear();
            for (int i = 0; i < polys.Length; i++)
            {
                var polygon = new PolygonGraphics();
                polygon.LoadGeometryFromXml(polys[i]);
                // Rotation is copied here and again by the collection handler when the child is
                // added.
                SynchronizeRotation(this, polygon);
                // Copied by hand, because the parent's property-change forwarding only reaches
                // children already in the collection when the value changes.
                polygon.ResizeHandleSize = this.ResizeHandleSize;
                this.Children.Add(polygon);
            }
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            // Each child is written as its own ChildPolygon element in Children order, which is
            // the order LoadFromXmlCore reads them back.
            foreach (PolygonGraphics polygon in this.Children)
            {
                IXStorage element = st.AddElement("ChildPolygon");
                polygon.SaveGeometryToXml(element);
            }
        }

        protected override void TransformCore(Transform transform)
        {
            // A null transform leaves both the outline and the children unchanged.
            if (transform == null)
            {
                return;
            }
            IList<Point> points = new List<Point>();
            for (int j = 0; j < this.Points.Count; ++j)
            {
                points.Add(transform.Transform(this.Points[j]));
            }

            // Points is replaced with a new collection rather than edited point by point. Children
            // apply the transform through their own Transform.
            this.Points = new ObservablePointCollection(points);

            foreach (PolygonGraphics childPolygon in this.Children)
            {
                childPolygon.Transform(transform);
            }
        }

        protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            // With FillStyle None, the outer outline is stroked without fill and the holes are
            // filled with an upward-diagonal hatch in the stroke colour over transparent. With any
            // other style, the even-odd combined geometry is filled, which leaves the holes empty.
            var linePen = this.GetLinePen(renderContext);

            // Fill inner region as island.
            if (this.FillStyle == FillStyle.None)
            {
                // Outside polygon.
                var outerGeometry = base.GetGeometryCore();
                drawingContext.DrawGeometry(null, linePen, outerGeometry);

                // Inside region as island.
                var innerBrush = FillBrush.Create(
                    this.Stroke,
                    Brushes.Transparent,
                    FillStyle.UpwardsDiagonal);
                var innerGeometry = this.GetInnerRegionsGeometry();
                drawingContext.DrawGeometry(innerBrush, linePen, innerGeometry);
            }
            else
            {
                var bothGeometry = this.GetGeometryCore();
                drawingContext.DrawGeometry(this.GetFillBrush(), linePen, bothGeometry);
            }
        }

        protected override void RenderAdornerLayerCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            HandleCollection handles = this.GetHandles();
            if (handles != null)
            {
                var fillBrush = SharedResources.HandleBrush;
                var linePen = this.GetHandlePen(renderContext);
                foreach (Handle handle in handles)
                {
                    // Handles with owner context 0, the context GetHandlesCore gives the move
                    // handle, are not drawn. Every other handle is drawn with the shared handle
                    // brush and the handle pen.
                    var context = (int)handle.OwnerContext;
                    if (context != 0)
                    {
                        handle.Render(drawingContext, fillBrush, linePen);
                    }
                }
            }
        }

        protected override HandleCollection GetHandlesCore()
        {
            var handles = new HandleCollection();
            HandleCollection basicHandles = base.GetHandlesCore();
            Handle moveHandle = null;

            foreach (Handle handle in basicHandles)
            {
                var context = (int)handle.OwnerContext;
                // Zero owner context marks the outer polygon's move handle. It is held back
                // instead of added; if several handles have context 0, the last one wins.
                if (context != 0)
                {
                    handles.Add(handle);
                }
                else
                {
                    moveHandle = handle;
                }
            }

            foreach (PolygonGraphics poly in this.Children)
            {
                // Only each child's free handles are taken, and each is re-parented to this
                // element before being added.
                basicHandles = poly.GetFreeHandles();
                foreach (Handle h in basicHandles)
                {
                    h.OwnerParent = this;
                    handles.Add(h);
                }
            }

            if (moveHandle != null)
            {
                // The move handle is recreated for this element with context 0 and appended after
                // all child handles.
                handles.Add(moveHandle.CreateHandle(this, 0, MoveCursor));
            }

            return handles;
        }

        protected override bool IntersectsRectCore(RotatedRect rect)
        {
            // Hit testing uses only the outer outline, rotated by the element's rotation. Holes
            // are ignored, so a rectangle lying wholly inside a hole still counts as intersecting.
            Geometry geometry = base.GetGeometryCore();
            if (geometry != null)
            {
                RectangleGeometry r = rect.ToGeometry();
                Geometry thisGeometry = GeometryHelper.GetTransformedGeometry(geometry, this.GetRotateTransform(false));
                IntersectionDetail id = thisGeometry.FillContainsWithDetail(r);
                // Any detail other than Empty counts as a hit: intersecting, fully inside or fully
                // containing.
                if (id != IntersectionDetail.Empty)
                {
                    return true;
                }
            }

            return false;
        }

        protected override void CopyGeometryFromCore(GraphicElement sourceElement)
        {
            var source = sourceElement as MultiPolygonGraphics;
            // When the source is not a MultiPolygonGraphics, nothing is copied, not even the outer
            // outline.
            if (source != null)
            {
                base.CopyGeometryFromCore(source);
                this.Children.Clear();
                foreach (PolygonGraphics child in source.Children)
                {
                    // Each child is copied into a new PolygonGraphics, so the copy shares no child
                    // objects with the source.
                    var polygon = new PolygonGraphics();
                    polygon.CopyGeometryFrom(child);
                    // The child first takes the source's rotation; the collection handler then
                    // sets this element's rotation when the child is added.
                    SynchronizeRotation(source, polygon);
                    this.Children.Add(polygon);
                }
            }
        }

        protected override void InitCore(Point startPoint)
        {
            base.InitCore(startPoint);
        }

        /// <summary>
        /// Get the icon path string.
        /// <see cref="PolylineGraphics.GetIconNameCore"/>
        /// </summary>
        /// <returns>Icon path string</returns>
        protected override string GetIconNameCore()
        {
            return "OverlayClosedPolylineHoles";
        }

        protected override Geometry GetGeometryCore()
        {
            var geometry = new GeometryGroup();
            // Under EvenOdd, a point inside the outer outline and inside one hole is crossed twice
            // and stays unfilled. The inner group's children are added one by one, so all shapes
            // take part in the same even-odd test.
            geometry.FillRule = FillRule.EvenOdd;
            var outerGeometry = base.GetGeometryCore();
            if (outerGeometry != null)
            {
                geometry.Children.Add(outerGeometry);
            }

            var innerGeometry = this.GetInnerRegionsGeometry();
            if (innerGeometry != null)
            {
                foreach (Geometry rect in innerGeometry.Children)
                {
                    geometry.Children.Add(rect);
                }
            }

            // Frozen before it is returned. When neither part exists, an empty group is returned
            // rather than null.
            geometry.Freeze();
            return geometry;
        }

        protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            switch (e.PropertyName)
            {
                case "ResizeHandleSize":
                case "HandleSize":
                    // Reads the field, not the property, so a size change never creates an empty
                    // child collection.
                    if (this.children != null)
                    {
                        // The new value is read by reflection from this element's property of the
                        // same name and written into each child that has such a property. For
                        // example, HandleSize 8 on the parent sets HandleSize 8 on every child.
                        PropertyInfo propertyInfo = this.GetType().GetProperty(e.PropertyName);
                        if (propertyInfo != null)
                        {
                            object printPropertyValue = propertyInfo.GetValue(this, null);

                            foreach (PolygonGraphics polygon in this.children)
                            {
                                PropertyInfo propInfo = polygon.GetType().GetProperty(e.PropertyName);
                                if (propInfo != null)
                                {
                                    propInfo.SetValue(polygon, printPropertyValue, null);
                                }
                            }
                        }
                    }

                    break;
            }
        }

        private static void SynchronizeRotation(GraphicElement sourceElement, GraphicElement destinationElement)
        {
            if (sourceElement != null && destinationElement != null)
            {
                // Only Rotation is copied, and nothing happens when either element is null.
                destinationElement.Rotation = sourceElement.Rotation;
            }
        }
        private void OnChildrenCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (PolygonGraphics child in e.NewItems)
                    {
                        SynchronizeRotation(this, child);
                        // Removing the handler before adding it keeps a single subscription even
                        // if the same child is added again.
                        child.PropertyChanged -= this.OnChildrenPropertyChanged;
                        child.PropertyChanged += this.OnChildrenPropertyChanged;
                    }

                    break;
                // Only Add and Remove change subscriptions; other collection actions fall through
                // the switch.
                case NotifyCollectionChangedAction.Remove:
                    foreach (PolygonGraphics child in e.OldItems)
                    {
                        child.PropertyChanged -= this.OnChildrenPropertyChanged;
                    }

                    break;
            }
        }

        private void OnChildrenPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A child's Geometry change is raised again as this element's own Geometry change.
            // Other child properties are not forwarded.
            if (e.PropertyName == "Geometry" )
            {
                this.OnPropertyChanged("Geometry");
            }                     
        }

        private GeometryGroup GetInnerRegionsGeometry()
        {
            // Returns null when the collection was never created or is empty; both callers check
            // for null.
            if (this.children != null && this.children.Count > 0)
            {
                var innerGeometry = new GeometryGroup();
                innerGeometry.FillRule = FillRule.EvenOdd;
                foreach (PolygonGraphics polygon in this.Children)
                {
                    Geometry polyGeometry = polygon.GetGeometry();
                    if (polyGeometry != null)
                    {
                        innerGeometry.Children.Add(polyGeometry);
                    }
                }

                // Frozen so the group can't change afterwards. GetGeometryCore copies its children
                // into the combined group.
                innerGeometry.Freeze();
                return innerGeometry;
            }

            return null;
        }
        #endregion
    }
}
