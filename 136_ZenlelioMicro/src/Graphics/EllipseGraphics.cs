using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;

using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;



namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// Ellipse graphic element.
    /// </summary>
    [GraphicElementAttribute("EllipseGraphics", "Overlay", "Zenlelio.Micro.ResourcePool;Zenlelio.Micro.Resources.Icons.OverlayEllipse",
        FeatureGroup.Region2d, FeatureGroup.Image)]
    public class EllipseGraphics : GraphicElement
    {
        #region Constants
        internal const string IconNameString = "OverlayEllipse";

        [LocalizationKeyConstant(GroupKey = "GraphicElement")]
        private const string TheCategory = "EllipseGraphics";

        #endregion Constants


        #region Private Fields

        /// <summary>
        /// x coordinate of the center point of the ellipse.
        /// </summary>
        private double centerX;
        /// <summary>
        /// y coordinate of the center point of the ellipse.
        /// </summary>
        private double centerY;
        /// <summary>
        /// radius in x direction of the ellipse.
        /// </summary>
        private double radiusX;
        /// <summary>
        /// radius in y direction of the ellipse.
        /// </summary>
        private double radiusY;

        #endregion Private Fields


        #region Constructor

        /// <summary>
        /// Constructs an EllipseGraphics object with default values.
        /// </summary>
        public EllipseGraphics()
            : this(TheCategory)
        {
        }

        /// <summary>
        /// Initializes a new instance of the EllipseGraphics class.
        /// </summary>
        /// <param name="category">The category.</param>
        protected EllipseGraphics(String category)
            : base(category)
        {
            // The ellipse can carry lines, fill, text and an annotation, so all four features are
            // declared here.
            SetMetadata(new GraphicElementMetadata(GraphicElementMetadata.GraphicElementFeatures.HasLines |
                                                   GraphicElementMetadata.GraphicElementFeatures.HasFill |
                                                   GraphicElementMetadata.GraphicElementFeatures.HasText |
                                                   GraphicElementMetadata.GraphicElementFeatures.HasAnnotation));
        }

        #endregion Constructor


        #region public properties

        /// <summary>
        /// Gets or sets the x coordinate of the center point of the ellipse.
        /// </summary>
        /// <value>The x coordinate of the center point of the ellipse.
        /// The default value is 0.</value>
        public double CenterX
        {
            get
            {
                return this.centerX;
            }

            set
            {
                // Equal values raise no change events, so assigning the current center does not
                // trigger a redraw.
                if (this.centerX != value)
                {
                    this.centerX = value;
                    OnPropertyChanged("Geometry");
                    OnVisualPropertyChanged("CenterX");
                }
            }
        }


        /// <summary>
        /// Gets or sets the y coordinate of the center point of the ellipse.
        /// </summary>
        /// <value>The y coordinate of the center point of the ellipse.
        /// The default value is 0.</value>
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
                    OnPropertyChanged("Geometry");
                    OnVisualPropertyChanged("CenterY");
                }
            }
        }


        /// <summary> 
        /// Gets or sets the radius in x direction of the ellipse.
        /// </summary>
        /// <value>The radius in x direction of the ellipse.
        /// The value must not be negative, otherwise it will be ignored.
        /// The default value is 1.</value>
        public double RadiusX
        {
            get
            {
                return this.radiusX;
            }

            set
            {
                // A negative radius is silently dropped and the old radius stays, so callers get
                // no error and must not rely on the assignment taking effect.
                if (value >= 0 && this.radiusX != value)
                {
                    this.radiusX = value;
                    OnPropertyChanged("Geometry");
                    OnVisualPropertyChanged("RadiusX");
                }
            }
        }


        /// <summary> 
        /// Gets or sets the radius in y direction of the ellipse.
        /// </summary>
        /// <value>The radius in y direction of the ellipse.
        /// The value must not be negative, otherwise it will be ignored.
        /// The default value is 1.</value>
        public double RadiusY
        {
            get
            {
                return this.radiusY;
            }

            set
            {
                if (value >= 0 && this.radiusY != value)
                {
                    this.radiusY = value;
                    OnPropertyChanged("Geometry");
                    OnVisualPropertyChanged("RadiusY");
                }
            }
        }

        public override bool CanEnableAnalysis => true;

        #endregion public properties


        #region Public Methods

        public override bool SupportsAnimation()
        {
            return true;
        }

        /// <summary>
        /// Changes the geometry of the ellipse. All values except of RadiusX and RadiusY
        /// may be changed, whereas RadiusX and RadiusY only will be changed if their values are greater than or equal to zero.
        /// </summary>
        /// <param name="centerX">x coordinate of the center point of the ellipse.</param>
        /// <param name="centerY">y coordinate of the center point of the ellipse.</param>
        /// <param name="radiusX">radius in x direction of the ellipse.</param>
        /// <param name="radiusY">radius in y direction of the ellipse.</param>
        public void SetEllipse(double centerX, double centerY, double radiusX, double radiusY)
        {
            // The fields are written directly rather than through the properties, so one call
            // raises a single Geometry visual change instead of one per coordinate.
            bool changed = false;
            bool radiusChanged = false;

            if (this.centerX != centerX)
            {
                this.centerX = centerX;
                changed = true;
                OnPropertyChanged("CenterX");
            }

            if (this.centerY != centerY)
            {
                this.centerY = centerY;
                changed = true;
                OnPropertyChanged("CenterY");
            }

            // Radii follow the same rule as the properties: a negative value leaves that radius
            // unchanged while the other values may still be applied.
            if (radiusX >= 0 && this.radiusX != radiusX)
            {
                this.radiusX = radiusX;
                changed = true;
                radiusChanged = true;
                OnPropertyChanged("RadiusX");
            }

            if (radiusY >= 0 && this.radiusY != radiusY)
            {
                this.radiusY = radiusY;
                changed = true;
                radiusChanged = true;
                OnPropertyChanged("RadiusY");
            }

            if (changed == true)
            {
                OnVisualPropertyChanged("Geometry");

                // The label is only moved when a radius changed, because its offset depends on the
                // radii alone and not on the center.
                if (radiusChanged && IsDisplayIdVisible)
                {
                    GraphicElementText label = TextCollection.GetTextElement("Label");
                    if (label != null)
                    {
                        // Sin(pi/4) is about 0.707, so with RadiusX 100 and FontSize 10 the offset
                        // is 100 - 70.7 - 10 = 19.3, putting the label near the ellipse edge at 45
                        // degrees; Y is negated so the label sits upward.
                        label.OffsetX = RadiusX - RadiusX * Math.Sin(Math.PI / 4) - FontSize;
                        label.OffsetY = -(RadiusY - RadiusY * Math.Sin(Math.PI / 4) - FontSize);
                    }
                }
            }
        }


        public override void ScaleImageTransform(double scale)
        {
            base.ScaleImageTransform(scale);

            // Center and radii are scaled together so the ellipse keeps its place relative to the
            // image; a scale of 2 moves center (10,20) radius 5 to (20,40) radius 10.
            SetEllipse(centerX * scale, centerY * scale, radiusX * scale, radiusY * scale);
        }

        #endregion Public Methods


        #region Protected Methods

        ///<inheritdoc/>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);

            // When no Geometry element is stored, the current geometry is kept; each missing value
            // falls back to its current value.
            IXStorage geometryState = st.GetElement("Geometry");
            if (geometryState != null)
            {
                double newCenterX = geometryState.GetElementValue("CenterX", CenterX);
                double newCenterY = geometryState.GetElementValue("CenterY", CenterY);
                double newRadiusX = geometryState.GetElementValue("RadiusX", RadiusX);
                double newRadiusY = geometryState.GetElementValue("RadiusY", RadiusY);
                // Loading goes through SetEllipse so that negative stored radii are ignored and
                // the label offset is updated like any other edit.
                SetEllipse(newCenterX, newCenterY, newRadiusX, newRadiusY);
            }
        }


        ///<inheritdoc/>
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            IXStorage geometryState = st.OpenElement("Geometry");
            geometryState.SetElementValue("CenterX", CenterX);
            geometryState.SetElementValue("CenterY", CenterY);
            geometryState.SetElementValue("RadiusX", RadiusX);
            geometryState.SetElementValue("RadiusY", RadiusY);
        }


        ///<inheritdoc/>
        protected override void TransformCore(Transform transform)
        {
            if (transform == null)
                return;

            // Every transform moves the center, but the radii only change for a ScaleTransform;
            // other transforms such as rotation or skew leave the radii as they are.
            Point transformedCenter = transform.Transform(new Point(CenterX, CenterY));
            double newRadiusX = RadiusX;
            double newRadiusY = RadiusY;
            if (transform is ScaleTransform)
            {
                var t = transform as ScaleTransform;
                // Abs keeps the radius non-negative under a mirroring scale; otherwise SetEllipse
                // would ignore the negative value and keep the old radius.
                newRadiusX = Math.Abs(t.ScaleX * RadiusX);
                newRadiusY = Math.Abs(t.ScaleY * RadiusY);
            }
            SetEllipse(transformedCenter.X, transformedCenter.Y, newRadiusX, newRadiusY);
        }


        ///<inheritdoc/>
        protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            if (drawingContext == null)
                return;

            Geometry geometry = GetGeometry();

            if (geometry != null)
                drawingContext.DrawGeometry(GetFillBrush(), GetLinePen(renderContext), geometry);
        }

        ///<inheritdoc/>
        protected override void RenderAdornerLayerCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            if (drawingContext == null)
                return;

            HandleCollection handles = GetHandles();

            if (handles != null)
            {
                Brush handleBrush = SharedResources.HandleBrush;
                Pen handlePen = GetHandlePen(renderContext);

                foreach (Handle handle in handles)
                {
                    // Owner context 0 marks the handle that covers the whole ellipse and is used
                    // only for moving; it is hit-tested but not drawn.
                    int ownerContext = (int)handle.OwnerContext;

                    // the handle covering the whole ellipse is not rendered
                    if (ownerContext != 0)
                        handle.Render(drawingContext, handleBrush, handlePen);
                }
            }
        }


        ///<inheritdoc/>
        protected override HandleCollection GetHandlesCore()
        {
            var handles = new HandleCollection();
            // The rotation handle uses owner context 10 so it cannot clash with the resize handles
            // 1 to 9 or the whole-ellipse handle 0.
            if (IsRotationEnable)
            {
                handles.Add(GetRotationHandle(10));
            }
            // create an handles around the whole object and one in the middle for moving...
            handles.Add(new Handle(this, 1,
                                  CreateHandleGeometry(new Point(CenterX - RadiusX, CenterY - RadiusY), GeometryOrientation.TopLeft),
                                  GetRotatedCursor(Cursors.SizeNWSE)));
            // Owner contexts 1 to 9 follow a 3x3 grid of the bounding box, read row by row from
            // top-left, with 5 at the center for moving.
            handles.Add(new Handle(this, 2,
                                  CreateHandleGeometry(new Point(CenterX, CenterY - RadiusY), GeometryOrientation.Top),
                                  GetRotatedCursor(Cursors.SizeNS)));
            handles.Add(new Handle(this, 3,
                                  CreateHandleGeometry(new Point(CenterX + RadiusX, CenterY - RadiusY), GeometryOrientation.TopRight),
                                  GetRotatedCursor(Cursors.SizeNESW)));
            handles.Add(new Handle(this, 4,
                                  CreateHandleGeometry(new Point(CenterX - RadiusX, CenterY), GeometryOrientation.Left),
                                  GetRotatedCursor(Cursors.SizeWE)));
            handles.Add(new Handle(this, 5,
                                  CreateHandleGeometry(new Point(CenterX, CenterY), GeometryOrientation.Center),
                                  GetRotatedCursor(GraphicElement.MoveCursor)));
            handles.Add(new Handle(this, 6,
                                  CreateHandleGeometry(new Point(CenterX + RadiusX, CenterY), GeometryOrientation.Right),
                                  GetRotatedCursor(Cursors.SizeWE)));
            handles.Add(new Handle(this, 7,
                                  CreateHandleGeometry(new Point(CenterX - RadiusX, CenterY + RadiusY), GeometryOrientation.BottomLeft),
                                  GetRotatedCursor(Cursors.SizeNESW)));
            handles.Add(new Handle(this, 8,
                                  CreateHandleGeometry(new Point(CenterX, CenterY + RadiusY), GeometryOrientation.Bottom),
                                  GetRotatedCursor(Cursors.SizeNS)));
            handles.Add(new Handle(this, 9,
                                  CreateHandleGeometry(new Point(CenterX + RadiusX, CenterY + RadiusY), GeometryOrientation.BottomRight),
                                  GetRotatedCursor(Cursors.SizeNWSE)));

            // Text handles number their owners from 0 independently of the shape handles; telling
            // the two apart is left to each text element.
            int owner = 0;
            foreach (GraphicElementText text in TextCollection)
            {
                text.AddTextHandles(handles, owner);

                owner++;
            }

            // the whole ellipse
            var ellipse = new EllipseGeometry(new Point(CenterX, CenterY), RadiusX, RadiusY);
            // The whole-ellipse handle is added after all the others, so point handles and text
            // handles placed earlier come first in the collection.
            handles.Add(new Handle(this, 0, ellipse, MoveCursor));

            return handles;
        }


        ///<inheritdoc/>
        protected override bool IntersectsRectCore(RotatedRect rect)
        {
            var geom = GetGeometry();
            if (geom != null)
            {
                var rectGeom = rect.ToGeometry();
                var detail = IntersectionDetail.Empty;
                // With rotation the rotated geometry is compared directly; the unrotated case
                // first tries a cheaper corner test.
                if (NeedsRotateTransform)
                {
                    detail = rectGeom.FillContainsWithDetail(geom.GetTransformedGeometry(GetRotateTransform(false)));
                }
                else
                {
                    // A corner p lies strictly inside the ellipse when (dx^2/a^2 + dy^2/b^2) < 1;
                    // for radii 4 and 2 and a corner at offset (2,1) this gives 0.25 + 0.25 = 0.5,
                    // a hit. A zero radius divides by zero, the result is infinite or NaN, and the
                    // test then falls to the geometry check.
                    var a2 = radiusX * radiusX;
                    var b2 = radiusY * radiusY;
                    if (rect.RotatedQuadPoints.Any(p => (Math.Pow(p.X - centerX, 2) / a2 + Math.Pow(p.Y - centerY, 2) / b2) < 1))
                    {
                        return true;
                    }
                    // Corners inside the ellipse are caught above; this catches the rectangle
                    // containing or crossing the ellipse without any corner inside it.
                    detail = rectGeom.FillContainsWithDetail(geom);
                }
                if (detail != IntersectionDetail.Empty)
                {
                    return true;
                }
            }
            return false;
        }


        ///<inheritdoc/>
        protected override void InitCore(Point startPoint)
        {
            // The fields are set directly, so drawing starts with a 1x1 radius ellipse at the
            // start point without raising change events.
            centerX = startPoint.X;
            centerY = startPoint.Y;
            radiusX = 1;
            radiusY = 1;
        }


        ///<inheritdoc/>
        protected override String GetIconNameCore()
        {
            return IconNameString;
        }


        ///<inheritdoc/>
        protected override Geometry GetGeometryCore()
        {
            // The bounds rectangle has width and height of twice the radii; for center (10,10) and
            // radii 3 and 2 it is (7,8,6,4).
            return new EllipseGeometry(new Rect(centerX - radiusX, centerY - radiusY, 2 * radiusX, 2 * radiusY));
        }


        ///<inheritdoc/>
        protected override double GetBoundsCenterXCore()
        {
            return centerX;
        }


        ///<inheritdoc/>
        protected override double GetBoundsCenterYCore()
        {
            return centerY;
        }


        ///<inheritdoc/>
        protected override double GetBoundsHeightCore()
        {
            return radiusY * 2;
        }


        ///<inheritdoc/>
        protected override double GetBoundsWidthCore()
        {
            return radiusX * 2;
        }


        ///<inheritdoc/>
        protected override Rect GetBoundsCore()
        {
            return new Rect(centerX - radiusX, centerY - radiusY, radiusX * 2, radiusY * 2);
        }

        ///<inheritdoc/>
        protected override void CopyGeometryFromCore(GraphicElement sourceElement)
        {
            // A source of another type leaves this geometry unchanged; the fields are written
            // without change events.
            EllipseGraphics sourceEllipse = sourceElement as EllipseGraphics;
            if (sourceEllipse != null)
            {
                centerX = sourceEllipse.CenterX;
                centerY = sourceEllipse.CenterY;
                radiusX = sourceEllipse.RadiusX;
                radiusY = sourceEllipse.RadiusY;
            }
        }

        protected override void EnableIdTextCore(bool enable)
        {
            base.EnableIdTextCore(enable);

            if (enable)
            {
                // The label offset uses the same 45 degree placement as SetEllipse so it does not
                // jump when the id text is switched on.
                GraphicElementText label = TextCollection.GetTextElement("Label");
                if (label != null)
                {
                    label.OffsetX = RadiusX - RadiusX * Math.Sin(Math.PI / 4) - FontSize;
                    label.OffsetY = -(RadiusY - RadiusY * Math.Sin(Math.PI / 4) - FontSize);
                }
            }
        }

        /// <summary>
        /// The lock object is static, so flattening is serialized across all ellipse instances, not
        /// only within one.
        /// </summary>
        private static readonly object SyncObject = new object();

        protected override IList<Point> GetPointsCore()
        {
            IList<Point> points = null;
            // flatten the geometry of this shape to be able to enumerate all points
            // this operation is not thread safe, so lock it
            lock (SyncObject)
            {
                // A new geometry is built so that flattening never works on a geometry shared with
                // rendering.
                var clonedGeometry = new EllipseGeometry(new Point(CenterX, CenterY), RadiusX, RadiusY);
                points = GeometryHelper.GetPointsFromFlattenedGeometry(clonedGeometry);
            }

            return points;
        }

        #endregion Protected Methods
    }
}
