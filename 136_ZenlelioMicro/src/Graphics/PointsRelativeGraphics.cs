using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Resources;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// Composite overlay made of a local axis system and a set of marked points; geometry, handles,
    /// hit testing and storage all delegate to those two children.
    /// </summary>
    [GraphicElement("PointsRelativeGraphics", "Overlay", "Zenlelio.Micro.ResourcePool;Zenlelio.Micro.Resources.Icons.OverlayEvents",
        FeatureGroup.Points, FeatureGroup.Angle, FeatureGroup.Image)]
    public class PointsRelativeGraphics : GraphicElement, IHasZoomableSize
    {
        #region Const Fields

        /// <summary>
        /// This is the category value used by all "PointsRelativeGraphics" items
        /// </summary>
        [LocalizationKeyConstant(GroupKey = "GraphicElement")]
        private const string TheCategory = "PointsRelativeGraphics";

        #endregion Const Fields

        #region Private Fields

        private bool isSizeZoomable;
        private CoordinateSystemGraphics localCoordinateSystem;
        private EventsGraphics points;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Empty public constructor for PointsRelativeGraphics class
        /// </summary>
        public PointsRelativeGraphics()
            : base("PointsRelativeGraphics")
        {
            SetMetadata(new GraphicElementMetadata(
                GraphicElementMetadata.GraphicElementFeatures.HasLines |
                GraphicElementMetadata.GraphicElementFeatures.HasText |
                GraphicElementMetadata.GraphicElementFeatures.HasMeasure));

            // Changes made on this element are pushed down to both children by
            // OnPointsRelativeGraphicsPropertyChanged, so any style set here reaches the axis
            // system and the points.
            PropertyChanged += OnPointsRelativeGraphicsPropertyChanged;
            FontSize = 24;
            StrokeZoomWithImage = false;
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// Uses this property to replace the Angle property. It represent Absolute Coordinate System with the local Coordinate System.
        /// </summary>
        [SuppressMessage( "Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors" )]
        public CoordinateSystemGraphics LocalCoordinateSystem
        {
            get
            {
                // Created lazily and subscribed at once, so geometry notifications work even if
                // nothing ever assigns the property.
                if (localCoordinateSystem == null)
                {
                    localCoordinateSystem = new CoordinateSystemGraphics();
                    localCoordinateSystem.PropertyChanged += OnLocalCoordinateSystemPropertyChanged;
                }
                return localCoordinateSystem;
            }
            set
            {
                if (localCoordinateSystem != value)
                {
                    // Unsubscribe from the old instance before replacing it, otherwise a discarded
                    // axis system would keep raising geometry changes on this element.
                    if (localCoordinateSystem != null)
                    {
                        localCoordinateSystem.PropertyChanged -= OnLocalCoordinateSystemPropertyChanged;
                    }
                    localCoordinateSystem = value;
                    if (localCoordinateSystem != null)
                    {
                        localCoordinateSystem.PropertyChanged += OnLocalCoordinateSystemPropertyChanged;
                    }
                    OnVisualPropertyChanged("LocalCoordinateSystem");
                }
            }
        }

        /// <summary>
        /// Gets or sets the collection of created annotation points. The first point is the last one that
        /// has been created.
        /// </summary>
        [SuppressMessage( "Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors" )]
        public EventsGraphics Points
        {
            get
            {
                if (points == null)
                {
                    // Created lazily with its change handler attached, as for
                    // LocalCoordinateSystem.
                    points = new EventsGraphics();
                    points.PropertyChanged += OnPointsPropertyChanged;
                }
                return points;
            }
            set
            {
                if (points != value)
                {
                    if (points != null)
                    {
                        points.PropertyChanged -= OnPointsPropertyChanged;
                    }
                    points = value;
                    if (points != null)
                    {
                        points.PropertyChanged += OnPointsPropertyChanged;
                    }
                    // Geometry is announced as well, because bounds and hit testing depend on the
                    // point set.
                    OnPropertyChanged("Geometry");
                    OnVisualPropertyChanged("Points");
                }
            }
        }



        #endregion Public Properties

        #region IHasZoomableSize Members

        /// <summary>
        /// Control whether the elelemtns size is zoomable or not
        /// </summary>
        public bool IsSizeZoomable
        {
            get { return isSizeZoomable; }
            set
            {
                if (isSizeZoomable != value)
                {
                    isSizeZoomable = value;
                    // cascade if necessary
                    if (points != null)
                    {
                        // Only an existing points child is updated; one created later by the
                        // Points getter starts with its own default and does not pick up this
                        // value.
                        points.IsSizeZoomable = value;
                    }
                    OnVisualPropertyChanged("IsSizeZoomable");
                }
            }
        }

        #endregion IHasZoomableSize Members

        #region Public Methods

        /// <summary>
        /// Scales the image transform
        /// </summary>
        /// <param name="scale">The scale.</param>
        public override void ScaleImageTransform(double scale)
        {
            // Uses the fields directly, so both children must already exist, through a getter, a
            // setter or loading, before scaling.
            localCoordinateSystem.ScaleImageTransform(scale);
            points.ScaleImageTransform(scale);
            // The marker size is scaled together with the geometry so markers keep their size
            // relative to the image.
            MarkerSize *= scale;
            base.ScaleImageTransform(scale);
        }

        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// Loads the specific state of a class from an XStorage.
        /// </summary>
        /// <param name="st">The XStorage to load from.</param>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            IXStorage gs = st.GetElement("Geometry");

            if (gs != null)
            {
                IXStorage cs = gs.GetElement("LocalCoordinateSystem");
                if (cs != null)
                {
                    // A new axis system is assigned through the setter, so its later changes
                    // raise a geometry notification on this element.
                    if (localCoordinateSystem == null)
                    {
                        LocalCoordinateSystem = new CoordinateSystemGraphics();
                    }

                    if (localCoordinateSystem.BaseLine1 == null)
                    {
                        localCoordinateSystem.BaseLine1 = new LineGraphics();
                    }

                    // The axis line is loaded before the offsets; DeltaX and DeltaY fall back to
                    // their current values when missing from storage.
                    cs.LoadElementData("AxisX", localCoordinateSystem.BaseLine1);
                    localCoordinateSystem.DeltaX = cs.GetElementValue("DeltaX", localCoordinateSystem.DeltaX);
                    localCoordinateSystem.DeltaY = cs.GetElementValue("DeltaY", localCoordinateSystem.DeltaY);
                }

                ObservablePointCollection collection = null;
                // An empty or missing "Points" value is passed through with a null seed
                // collection; the existing points are replaced only when a collection comes back.
                collection = PropertyConverter.GetPointCollectionFromInvariantString(gs.GetElementValue("Points", string.Empty), collection);
                if (collection != null)
                {
                    // The new points child is assigned through the setter, so it gets the change
                    // handler and the previous child is released.
                    EventsGraphics loadedPoints = new EventsGraphics();
                    loadedPoints.Points = collection;
                    Points = loadedPoints;
                }

                IsSizeZoomable = gs.GetElementValue("IsSizeZoomable", IsSizeZoomable);
            }
        }

        /// <summary>
        /// Saves the specific state of a class into an XStorage.
        /// </summary>
        /// <param name="st">The XStorage to save into.</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            IXStorage gs = st.OpenElement("Geometry");
            if (localCoordinateSystem != null)
            {
                IXStorage cs = gs.AddElement("LocalCoordinateSystem");
                if (localCoordinateSystem.BaseLine1 != null)
                {
                    cs.SaveElementData("AxisX", localCoordinateSystem.BaseLine1);
                }
                // The offsets are written only when the normal line exists, but loading always
                // reads them, falling back to the current values.
                if (localCoordinateSystem.NormalLine != null)
                {
                    cs.SetElementValue("DeltaX", localCoordinateSystem.DeltaX);
                    cs.SetElementValue("DeltaY", localCoordinateSystem.DeltaY);
                }
            }
            if (points != null)
            {
                gs.SetElementValue("Points",
                    PropertyConverter.GetInvariantStringFromPointCollection(Points.Points));
            }

            // In a partial save the default value false is left out, and loading then keeps
            // whatever value the element already has.
            if (st.IsFullSave || IsSizeZoomable)
            {
                gs.SetElementValue("IsSizeZoomable", IsSizeZoomable);
            }
        }

        /// <summary>
        /// Transforms the graphic element geometry.
        /// </summary>
        /// <param name="transform"></param>
        protected override void TransformCore(Transform transform)
        {
            if (transform == null)
            {
                return;
            }
            // Both children are transformed through their fields, so a transform before they exist
            // would fail; a null transform is ignored.
            localCoordinateSystem.Transform(transform);
            points.Transform(transform);
        }

        /// <summary>
        /// Core rendering method.
        /// </summary>
        /// <param name="drawingContext">Context to draw on.</param>
        /// <param name="renderContext">Current render context.</param>
        protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            // The getters ensure both children exist before drawing; the axis system is drawn
            // first, so the points appear on top of it.
            LocalCoordinateSystem.Render(drawingContext, renderContext);
            Points.Render(drawingContext, renderContext);
        }

        /// <summary>
        /// Core adorner rendering method.
        /// </summary>
        /// <param name="drawingContext">Context to draw on.</param>
        /// <param name="renderContext">Current render context.</param>
        protected override void RenderAdornerLayerCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            HandleCollection handles = GetHandles();
            if (handles != null)
            {
                Brush handleBrush = SharedResources.HandleBrush;
                Pen handlePen = GetHandlePen(renderContext);
                foreach (Handle handle in handles)
                {
                    // Every point handle and every normal line handle is drawn; for other owners
                    // only handles that are not Resize handles are drawn.
                    if (handle.Owner is EventsGraphics
                        || handle.Owner == localCoordinateSystem.NormalLine
                        || (HandleType)handle.OwnerContext != HandleType.Resize )
                    {
                        handle.Render(drawingContext, handleBrush, handlePen);
                    }
                }
            }
        }

        /// <summary>
        /// The core implementation of the GetHandles() method.
        /// </summary>
        /// <returns>The GraphicHandle collection.</returns>
        [SuppressMessage( "Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors" )]
        protected override HandleCollection GetHandlesCore()
        {
            HandleCollection handles = new HandleCollection();

            int index = 0;
            // Text handles are added first and numbered in collection order, so each index matches
            // its text's position.
            foreach (GraphicElementText text in TextCollection)
            {
                text.AddTextHandles(handles, index);
                index++;
            }

            // The children take this element's handle size so that all grips have the same size.
            LocalCoordinateSystem.HandleSize = HandleSize;
            Points.HandleSize = HandleSize;

            HandleCollection csHandles = LocalCoordinateSystem.GetFreeHandles();
            if (csHandles != null && csHandles.Count > 0)
            {
                foreach (Handle item in csHandles)
                {
                    var itemType = (HandleType)item.OwnerContext;
                    // The axis system's own control point handle is skipped; this element offers
                    // its own move handle instead.
                    if (item.Owner == LocalCoordinateSystem && itemType == HandleType.ControlPointHandle)
                    {
                        continue;
                    }

                    // Handles whose owner context is negative are not exposed.
                    if (itemType >= 0)
                    {
                        item.OwnerParent = this;
                        if (item.Owner == localCoordinateSystem.BaseLine1 && itemType == HandleType.StartHandle)
                        {
                            // The grip at the start of the X axis is replaced by a move handle, so
                            // dragging the origin moves the whole axis system.
                            Handle mh = item.CreateHandle(HandleType.MoveHandle, Cursors.SizeAll);
                            mh.OwnerParent = item.OwnerParent;
                            handles.Add(mh);
                        }
                        else if (item.Owner == localCoordinateSystem.NormalLine && itemType == HandleType.StartHandle)
                        {
                            // The normal line's start grip keeps its role but gets a cursor
                            // rotated to match the axis orientation.
                            Handle handle = item.CreateHandle(HandleType.StartHandle, GetRotatedCursor(Cursors.SizeWE));
                            handle.OwnerParent = item.OwnerParent;
                            handles.Add(handle);
                        }
                        else
                        {
                            handles.Add(item);
                        }
                    }
                }
            }

            HandleCollection handles2 = Points.GetFreeHandles();
            if (handles2 != null && handles2.Count > 0)
            {
                foreach (Handle handle in handles2)
                {
                    if ((int)handle.OwnerContext >= 0)
                    {
                        handle.OwnerParent = this;
                        handles.Add(handle);
                    }
                }
            }

            // The group move handle covers the whole bounds and comes after the child handles, so
            // child grips appear earlier in the collection.
            handles.Add(new Handle(this, HandleType.GroupMoveHandle,
                 new RectangleGeometry(new Rect(Bounds.Left, Bounds.Top, Bounds.Width, Bounds.Height)),
                 MoveCursor));

            if (IsRotationEnable)
            {
                handles.Add(GetRotationHandle(HandleType.RotateHandle));
            }

            return handles;
        }

        /// <summary>
        /// Updates all handles.
        /// </summary>
        /// <param name="renderContext">Current render context.</param>
        [SuppressMessage( "Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors" )]
        protected override void UpdateHandlesCore(RenderContext renderContext)
        {
            // Fields are checked for null here so that updating handles never creates a child as a
            // side effect.
            if (points != null)
            {
                points.UpdateHandles(renderContext);
            }
            if (localCoordinateSystem != null)
            {
                localCoordinateSystem.UpdateHandles(renderContext);
            }

            base.UpdateHandlesCore(renderContext);
        }

        /// <summary>
        /// Checks whether this graphic element intersects the specified rect (in zoom percent coordinates).
        /// </summary>
        /// <param name="rect">rect to test for intersection</param>
        /// <returns>true if intersects</returns>
        protected override bool IntersectsRectCore(RotatedRect rect)
        {
            // The hit test uses the bounding rectangle rather than the exact lines and points, so
            // clicks in empty space inside the bounds still count.
            Geometry renderGeometry = new RectangleGeometry(Bounds);
            var rectGeometry = rect.ToGeometry();

            var intersectionDetail = IntersectionDetail.Empty;

            // Annotation graphics objects with angular
            // values greater than zero will be rotated so
            // the geometry needs to be rotated as well.
            if (Rotation.IsNonZero())
            {
                renderGeometry = renderGeometry.GetTransformedGeometry(GetRotateTransform(false));
            }

            // Any corner of the query rect inside the bounds is enough; otherwise a bounds area
            // lying partly or wholly inside the rect still counts through FillContainsWithDetail.
            if (rect.RotatedQuadPoints.Any(p => renderGeometry.FillContains(p)))
            {
                return true;
            }

            intersectionDetail = rectGeometry.FillContainsWithDetail(renderGeometry);

            if (intersectionDetail == IntersectionDetail.Empty)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the geometry.
        /// </summary>
        protected override Geometry GetGeometryCore()
        {
            GeometryGroup geometryGroup = new GeometryGroup();
            // Null child geometries are left out, so the group may be empty and then has empty
            // bounds.
            Geometry localCoordinateSystemGeometry = LocalCoordinateSystem.GetGeometry();
            if (localCoordinateSystemGeometry != null)
            {
                geometryGroup.Children.Add(localCoordinateSystemGeometry);
            }
            Geometry pointsGeometry = Points.GetGeometry();
            if (pointsGeometry != null)
            {
                geometryGroup.Children.Add(pointsGeometry);
            }
            return geometryGroup;
        }

        /// <summary>
        /// Returns the points of this graphic element.
        /// </summary>
        protected override IList<Point> GetPointsCore()
        {
            // Order is X axis ends, then normal line ends, then the marked points; callers that
            // read points by position depend on this order.
            IList<Point> points = new List<Point>();
            if (LocalCoordinateSystem.BaseLine1 != null)
            {
                points.Add(new Point(LocalCoordinateSystem.BaseLine1.X1, LocalCoordinateSystem.BaseLine1.Y1));
                points.Add(new Point(LocalCoordinateSystem.BaseLine1.X2, LocalCoordinateSystem.BaseLine1.Y2));
            }
            if (LocalCoordinateSystem.NormalLine != null)
            {
                points.Add(new Point(LocalCoordinateSystem.NormalLine.X1, LocalCoordinateSystem.NormalLine.Y1));
                points.Add(new Point(LocalCoordinateSystem.NormalLine.X2, LocalCoordinateSystem.NormalLine.Y2));
            }
            if (Points != null)
            {
                foreach (Point point in Points.Points)
                {
                    points.Add(point);
                }
            }
            return points;
        }

        /// <summary>
        /// Returns the name of the icon
        /// </summary>
        /// <returns>
        /// string: name of the icon
        /// </returns>
        protected override string GetIconNameCore()
        {
            return ("OverlayEvents");
        }

        ///<summary>
        /// the core method of the init method
        /// </summary>
        /// <param name="startPoint">point where the mouse click started</param>
        protected override void InitCore(Point startPoint)
        {
            LocalCoordinateSystem.Init(startPoint);
        }

        /// <summary>
        /// Copies all graphics element properties from the specified reference element to this element.
        /// </summary>
        /// <param name="sourceElement">Source element for the copy operation</param>
        protected override void CopyAllPropertiesFromCore(GraphicElement sourceElement)
        {
            PointsRelativeGraphics reference = sourceElement as PointsRelativeGraphics;
            if (reference != null)
            {
                // The copy only happens when the source is of the same type; any other source is
                // ignored, including the base copy.
                base.CopyAllPropertiesFromCore(reference);
                // Only the axis system's texts are copied here; its geometry is copied separately
                // in CopyGeometryFromCore.
                LocalCoordinateSystem.TextCollection.CopyFrom(reference.LocalCoordinateSystem.TextCollection);
            }
        }

        /// <summary>
        /// Copies all geometry specific properties (i.e. not stroke/fill etc.) from the specified reference element to this element.
        /// </summary>
        /// <param name="sourceElement">the reference element</param>
        protected override void CopyGeometryFromCore(GraphicElement sourceElement)
        {
            PointsRelativeGraphics pointsRelativeGraphics = sourceElement as PointsRelativeGraphics;
            if (pointsRelativeGraphics != null)
            {
                LocalCoordinateSystem.CopyGeometryFrom(pointsRelativeGraphics.LocalCoordinateSystem);
                Points.CopyGeometryFrom(pointsRelativeGraphics.Points);
            }
        }

        /// <summary>
        /// Copies all render specific properties (i.e. stroke/fill etc. - not geometry specific properties) from
        /// the specified reference element to this element.
        /// </summary>
        /// <param name="referenceElement">the reference element</param>
        /// <param name="raisePropertyChangedEvent">raisePropertyChangedEvent</param>
        protected override void CopyRenderPropertiesFromCore(GraphicElement referenceElement, Boolean raisePropertyChangedEvent = false)
        {
            base.CopyRenderPropertiesFromCore(referenceElement, raisePropertyChangedEvent);
            // The children copy from this element, not from referenceElement, so they take the
            // render settings just applied by the base call.
            LocalCoordinateSystem.CopyRenderPropertiesFrom(this, false);
            Points.CopyRenderPropertiesFrom(this, false);
        }

        ///<summary>
        /// Overridable method indicating whether on a scale change the whole element has to be rendered new or not. Always true.
        /// </summary>
        /// <param name="oldScale">Old scale factor</param>
        /// <param name="newScale">New scale factor</param>
        /// <param name="isControlSelected">Is control a selected one</param>
        /// <returns>true if whole element has to be drawn new</returns>
        protected override bool QueryNewRenderOnScaleChangeCore(Double oldScale, Double newScale, Boolean isControlSelected)
        {
            // The markers and text do not scale with zoom, so any scale change requires a full
            // redraw.
            return true;
        }

        #endregion Protected Methods

        #region Private Methods

        private void OnLocalCoordinateSystemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnVisualPropertyChanged("Geometry");
        }


        private void OnPointsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnVisualPropertyChanged("Geometry");
        }

        private void OnPointsRelativeGraphicsPropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            // Each change is copied to both children; the getters create the children if they do
            // not exist yet.
            ResyncProperty(e.PropertyName, LocalCoordinateSystem);
            ResyncProperty(e.PropertyName, Points);
        }

        #endregion Private Methods
    }
}
