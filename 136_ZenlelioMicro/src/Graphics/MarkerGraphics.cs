/*
 * Draws an overlay marker: a single point at X, Y whose outline comes from MarkerStyle and
 * MarkerSize through the geometry helper. When IsSizeZoomable is false, rendering and render
 * bounds are scaled by 1 / renderContext.Scale around the point, so the marker keeps a constant
 * on-screen size at any zoom, and a scale change always asks for a new render. Position edits go
 * through the X and Y setters, which raise the geometry and visual change notifications. Rotation
 * is turned off and rotating does nothing. X, Y and IsSizeZoomable are stored under a "Geometry"
 * storage element.
 */
namespace Zenlelio.Micro.Graphics
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using Zenlelio.Micro.Reflection;

    [GraphicElement("MarkerGraphics", "Overlay", "Zenlelio.Micro.ResourcePool;Zenlelio.Micro.Resources.Icons.OverlayMarker", FeatureGroup.Point, FeatureGroup.Image)]
    public class MarkerGraphics : GraphicElement, IHasZoomableSize
    {
        #region Private Types & Constants

        [LocalizationKeyConstant(
            GroupKey = "GraphicElement")]
        private const string TheCategory = "MarkerGraphics";

        #endregion

        #region Private Fields

        private double x;
        private double y;
        private bool isSizeZoomable;
        #endregion

        #region Constructor, Cloning, Serialization

        /// <summary>
        /// Uses the shared category, which serves as the localization key.
        /// </summary>
        public MarkerGraphics()
            : this(TheCategory)
        {
        }

        protected MarkerGraphics(string category)
            : base(category)
        {
            // Marks the element as having lines and text. Size zoom and rotation start off, so a
            // new marker keeps a fixed screen size.
            SetMetadata(new GraphicElementMetadata(GraphicElementMetadata.GraphicElementFeatures.HasLines | GraphicElementMetadata.GraphicElementFeatures.HasText));
            this.isSizeZoomable = false;
            this.IsRotationEnable = false;
        }

        #endregion

        #region Public Properties

        public double X
        {
            get 
            {
                return this.x;
            }
            set
            {
                // Notifications fire only when the value really changes, so assigning the same
                // coordinate causes no redraw.
                if (this.x != value)
                {
                    this.x = value;
                    OnPropertyChanged("Geometry");
                    OnVisualPropertyChanged("X");
                }
            }

        }


        public double Y
        {
            get
            {
                return this.y;
            }
            set
            {
                if (this.y != value)
                {
                    this.y = value;
                    OnPropertyChanged("Geometry");
                    OnVisualPropertyChanged("Y");
                }
            }
        }
        public bool IsSizeZoomable
        {
            get { return this.isSizeZoomable; }
            set
            {
                if (this.isSizeZoomable != value)
                {
                    this.isSizeZoomable = value;
                    OnVisualPropertyChanged("IsSizeZoomable");
                }
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Scales the position and size together, for example scale 2 turns (10, 20) with size 8
        /// into (20, 40) with size 16. Each assignment goes through a setter and raises its own
        /// notifications.
        /// </summary>
        public override void ScaleImageTransform(double scale)
        {
            base.ScaleImageTransform(scale);
            this.X *= scale;
            this.Y *= scale;
            this.MarkerSize *= scale;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// The current values serve as defaults, so a missing child value, or a missing "Geometry"
        /// element, leaves that property unchanged.
        /// </summary>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            IXStorage geometryElement = st.GetElement("Geometry");
            if (geometryElement != null)
            {
                this.X = geometryElement.GetElementValue("X", this.x);
                this.Y = geometryElement.GetElementValue("Y", this.y);
                this.IsSizeZoomable = geometryElement.GetElementValue("IsSizeZoomable", this.IsSizeZoomable);
            }
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            IXStorage geometryElement = st.OpenElement("Geometry");
            geometryElement.SetElementValue("X", this.X);
            geometryElement.SetElementValue("Y", this.Y);
            // Outside a full save, IsSizeZoomable is written only when true. On load the
            // constructor's false is the default, so leaving it out still restores false.
            if (st.IsFullSave || this.IsSizeZoomable)
            {
                geometryElement.SetElementValue("IsSizeZoomable", this.IsSizeZoomable);
            }
        }

        /// <summary>
        /// Reports success without changing anything, since a point has no orientation.
        /// </summary>
        protected override bool RotateElementCore(double angleInDegree)
        {
            return true;
        }

        /// <summary>
        /// Only the point is transformed, so MarkerSize is unchanged even by a scaling transform. A
        /// null transform leaves the marker where it is.
        /// </summary>
        protected override void TransformCore(Transform transform)
        {
            if (transform == null)
            {
                return;
            }
            Point location = transform.Transform(new Point(X, Y));
            X = location.X;
            Y = location.Y;
        }

        protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            Geometry geometry = GetGeometry();
            if (geometry != null)
            {
                // A zoomable marker is drawn at document scale with the context's pen, so it grows
                // and shrinks with the zoom.
                if (IsSizeZoomable)
                {
                    drawingContext.DrawGeometry(GetFillBrush(), GetLinePen(renderContext), geometry);
                }
                else
                {
                    //修正小方块的缩放
                    ScaleTransform st = new ScaleTransform(1 / renderContext.Scale, 1 / renderContext.Scale, this.x, this.y);
                    // The counter-scale is centred on the marker point, so at scale 4 the geometry
                    // shrinks to a quarter around (x, y) and looks the same size as at scale 1.
                    // Pop must pair with this push, or the transform would leak into later drawing
                    // on the same context.
                    drawingContext.PushTransform(st);
                    // A StrokeThickness of 0 falls back to HairlineThickness, so the outline stays
                    // visible.
                    drawingContext.DrawGeometry(GetFillBrush(), GetLinePen((this.StrokeThickness == 0) ? this.HairlineThickness : this.StrokeThickness), geometry);
                    drawingContext.Pop();
                }
            }
        }

        protected override void RenderAdornerLayerCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            HandleCollection handles = GetHandles();
            if (handles != null)
            {
                Brush handleBrush = SharedResources.HandleBrush;
                Pen handlePen = GetHandlePen(renderContext);
                foreach (Handle handle in handles)
                {
                    handle.Render(drawingContext, handleBrush, handlePen);
                }
            }
        }

        /// <summary>The owner contexts of the marker's handles.</summary>
        public enum HandleContext
        {
            /// <summary>The marker position (handle 0).</summary>
            Center = 0,

            /// <summary>The size of the marker.</summary>
            Radius = 1,
        }

        protected override HandleCollection GetHandlesCore()
        {
            HandleCollection handles = new HandleCollection();
            // The position handle uses code 0 and the move cursor. Each text element then adds its
            // handles with its own index, counting from 0.
            handles.Add(new Handle(this, 0, CreateHandleGeometry(new Point(this.X, this.Y), GeometryOrientation.Point), Cursors.SizeAll));
            int handleCode = 0;
            foreach (GraphicElementText element in TextCollection)
            {
                element.AddTextHandles(handles, handleCode);
                handleCode++;
            }
            return handles;
        }

        protected override bool IntersectsRectCore(Utilities.RotatedRect rect)
        {
            Transform transform = Rotation != 0 ? GetRotateTransform(false) : null;
            Point position = new Point(X, Y);
            if (transform != null)
            {
                position = transform.Transform(position);
            }
            // Hit-testing uses a 1 by 1 square centred on the (possibly rotated) point, so the
            // drawn marker size plays no part in selection.
            Rect pointRect = new Rect(position.X - 0.5, position.Y - 0.5, 1, 1);
            if(rect.IntersectsWith(pointRect))
            {
                return true;
            }
            return false;
        }

        protected override string GetIconNameCore()
        {
            return "OverlayMarker";
        }

        protected override Geometry GetGeometryCore()
        {
            return GeometryHelper.CreateMarkerGeometry(this.MarkerStyle, new Point(X, Y), this.MarkerSize);
        }

        protected override Rect GetRenderBoundsCore(RenderContext renderContext)
        {
            Rect boundingBox = this.Bounds;
            // A missing context or a near-zero scale returns the plain bounds, which also avoids
            // dividing by zero below.
            if (renderContext == null || Math.Abs(renderContext.Scale) < double.Epsilon || IsSizeZoomable || boundingBox == Rect.Empty)
            {
                return boundingBox;
            }
            else
            {
                //修正小方块的缩放
                ScaleTransform st = new ScaleTransform(1 / renderContext.Scale, 1 / renderContext.Scale, this.x, this.y);
                RectangleGeometry r = new RectangleGeometry(boundingBox);
                // Combining with the empty geometry applies the counter-scale to the box. For
                // example, Bounds (6, 6, 8, 8) around point (10, 10) at scale 2 becomes (8, 8, 4,
                // 4).
                PathGeometry pg = Geometry.Combine(Geometry.Empty, r, GeometryCombineMode.Union, st);
                return pg.Bounds;
            }
        }

        protected override void CopyGeometryFromCore(GraphicElement sourceElement)
        {
            MarkerGraphics markerGraphics = sourceElement as MarkerGraphics;
            if (markerGraphics != null)
            {
                // Fields are written directly, so copying raises no change notifications. A source
                // that is not a marker copies nothing.
                x = markerGraphics.X;
                y = markerGraphics.Y;
            }
        }

        protected override void InitCore(Point startPoint)
        {
            this.X = startPoint.X;
            this.Y = startPoint.Y;
        }

        protected override bool QueryNewRenderOnScaleChangeCore(double oldScale, double newScale, bool isControlSelected)
        {
            // A fixed-size marker depends on the current scale through its counter-transform, so
            // every scale change needs a new render.
            bool newRender = base.QueryNewRenderOnScaleChangeCore(oldScale, newScale, isControlSelected) || (IsSizeZoomable == false);
            return newRender;
        }

        protected override IList<Point> GetPointsCore()
        {
            var l = new List<Point>();
            l.Add(new Point(this.x, this.y));
            return l;
        }

        protected override void EnableAnnotationTextCore(bool enable)
        {
            base.EnableAnnotationTextCore(enable);
            // markers can have a Label and an Annotation. The Label is relative position and the
            // Annotation is fixed position, so... the MVVM only enables the Annotation.
            // Set PositionType to relative.
            GraphicElementText element = TextCollection.GetTextElement("Annotation");
            // Markers without an "Annotation" text element are left as they are.
            if (element != null)
            {
                element.PositionType = GraphicElementText.TextPositionType.RelativePosition;
            }
        }

        protected override void AdjustHandleSizeCore(double scale)
        {
            // Handle size stays at 5 whatever the scale.
            HandleSize = 5;
        }

        #endregion
    }
}
