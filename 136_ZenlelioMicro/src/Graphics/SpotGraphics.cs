/*
 * Draws a cross-shaped marker at one point (X, Y) of the sample image, with one move handle plus
 * handles for its attached texts. The position lives in two fields that property setters, XML load
 * and save, transforms, image scaling and initialisation all update, and the cross geometry is
 * built from them and MarkerSize. When IsSizeZoomable is false, the default set by the
 * constructor, rendering and render bounds apply an inverse scale about the point, so the cross
 * keeps its screen size at any zoom and a scale change forces a new render. For rectangle hit
 * tests the spot counts as a 1×1 square around its center.
 */
namespace Zenlelio.Micro.Graphics
{
    #region --------- using -----------

    using System;
    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Utilities;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Collections.Generic;

    #endregion

    /// <summary>Defines a cross graphic within a UVRC, sample image document.</summary>
    [GraphicElement("SpotGraphics", "Overlay", "Zenlelio.Micro.ResourcePool;Zenlelio.Micro.Resources.Icons.OverlayX", FeatureGroup.Point, FeatureGroup.Image)]
    public class SpotGraphics : GraphicElement, IHasZoomableSize 
    {
        #region --------- members ---------

        [LocalizationKeyConstant(GroupKey = "GraphicElement")]
        public const string CategoryKey = "SpotGraphics";

        private double x = 0;
       
        private double y = 0;


        /// <summary>Tells whether this spot graphic size is fixed or is
        /// scaling along with the session image.</summary>
        private bool isSizeZoomable;
        #endregion

        #region --------- construction ----

        /// <summary>Default .ctor</summary>
        public SpotGraphics()
            : this("SpotGraphics")
        {
            // These defaults are set only by the public constructor; derived types built through
            // the protected constructor keep whatever the base class uses.
            MarkerSize = 50d;
            StrokeThickness = 2d;
        }

        // Protected c'tor only for deriving of debug  purpose type within tests.
        protected SpotGraphics(string category) : base(category)
        {
            // Declares lines and text as the element's features; no begin, end or measure features
            // are claimed.
            this.SetMetadata(new GraphicElementMetadata(GraphicElementMetadata.GraphicElementFeatures.HasLines | GraphicElementMetadata.GraphicElementFeatures.HasText));

            //scaling is set to false since the sampleimage can scale
            this.isSizeZoomable = false;

            // Rotation is switched off, and RotateElementCore below accepts a rotation without
            // moving the point.
            IsRotationEnable = false;
        }
        #endregion

        #region --------- methods ---------

        /// <summary>Gets and sets the X property.</summary>
        public double X
        {
            set
            {
                // Setting the same value raises no events; a real change also raises a Geometry
                // change, because the cross is built from x and y.
                if (this.x != value)
                {
                    this.x = value;
                    OnPropertyChanged(nameof(this.Geometry));
                    OnVisualPropertyChanged(nameof(this.X));
                }
            }

            get
            {
                return this.x;
            }
        }

        /// <summary>Gets and sets the Y property.</summary>
        public double Y
        {
            set
            {
                if (this.y != value)
                {
                    this.y = value;
                    OnPropertyChanged(nameof(this.Geometry));
                    OnVisualPropertyChanged(nameof(this.Y));
                }
            }

            get
            {
                return this.y;
            }
        }

        /// <summary>Gets and sets the IsSizeZoomable property.</summary>
        public bool IsSizeZoomable
        {
            set
            {
                if (this.isSizeZoomable != value)
                {
                    this.isSizeZoomable = value;
                    OnVisualPropertyChanged(nameof(this.IsSizeZoomable));
                }
            }

            get
            {
                return this.isSizeZoomable;
            }
        }

        /// <summary>
        /// Scales the position and the marker size by the same factor: scale 0.5 moves a spot at
        /// (200, 100) with size 50 to (100, 50) with size 25. The property setters are used, so
        /// change events fire.
        /// </summary>
        public override void ScaleImageTransform(double scale)
        {
            base.ScaleImageTransform(scale);

            this.X *= scale;
            this.Y *= scale;
            this.MarkerSize *= scale;
        }

        #region -- GraphicElement

        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);

            var geometry = st.GetElement("Geometry");
            // A missing Geometry element leaves the spot unchanged, and each missing value falls
            // back to the current one.
            if (geometry != null)
            {
                this.X = geometry.GetElementValue("X", this.x);
                this.Y = geometry.GetElementValue("Y", this.y);
                this.IsSizeZoomable = geometry.GetElementValue("IsSizeZoomable", this.IsSizeZoomable);
            }
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            IXStorage geometry = st.OpenElement("Geometry");
            geometry.SetElementValue("X", this.X);
            geometry.SetElementValue("Y", this.Y);

            // Note: Reactionary only
            if (st.IsFullSave || this.IsSizeZoomable)
            {
                // Written only on a full save or when true; loading falls back to the current
                // value, false after construction, so leaving out false still round-trips.
                geometry.SetElementValue("IsSizeZoomable", this.IsSizeZoomable);
            }
        }

        protected override bool RotateElementCore(double angleInDegree)
        {
            // Reports success without changing anything, so a rotation leaves the spot where it
            // is.
            return true;
        }

        protected override void TransformCore(System.Windows.Media.Transform transform)
        {
            if (transform == null)
                return;

            // Only the center point is transformed; MarkerSize is not, so a scaling transform
            // moves the cross without resizing it.
            var transP = transform.Transform(new Point(this.X, this.Y));
            this.X = transP.X;
            this.Y = transP.Y;
        }

        protected override void RenderCore(DrawingContext drawingContext, 
                                           RenderContext renderContext)
        {
            var geometry = this.GetGeometry();
            if (geometry != null)
            {
                if (!IsSizeZoomable)
                {
                    // NOTE: Remove center based scaling for AF points that are not zoomable.
                    var scaleTransform = new ScaleTransform(1 / renderContext.Scale, 1 / renderContext.Scale, this.x, this.y);
                    // Inverse scale about the spot: at render scale 4, a 50-unit cross is drawn
                    // 12.5 units wide, so it looks the same on screen at every zoom. Pop below
                    // removes the transform again.
                    drawingContext.PushTransform(scaleTransform);
                    // The stroke thickness is passed unscaled inside the pushed transform, so it
                    // is also constant on screen; a thickness of 0 selects HairlineThickness.
                    drawingContext.DrawGeometry(GetFillBrush(), GetLinePen(this.StrokeThickness == 0 ? HairlineThickness : this.StrokeThickness), geometry);
                    drawingContext.Pop();
                }
                else
                {
                    // A zoomable spot is drawn in document units, with the pen taken from the
                    // render context, so it grows and shrinks with the image.
                    drawingContext.DrawGeometry(GetFillBrush(), GetLinePen(renderContext), geometry);
                }
            }
        }

        protected override void RenderAdornerLayerCore(DrawingContext drawingContext,
                                                       RenderContext renderContext)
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

        protected override HandleCollection GetHandlesCore()
        {
            HandleCollection handles = new HandleCollection();
            // Handle 0 is the move handle at the spot; each text element then adds its own handles
            // under its index in TextCollection, counted from 0.
            handles.Add(new Handle(this, 0, CreateHandleGeometry(new Point(this.X, this.Y), GeometryOrientation.Point), Cursors.SizeAll));

            int elementIndex = 0;
            foreach (GraphicElementText labelText in TextCollection)
            {
                labelText.AddTextHandles(handles, elementIndex);
                elementIndex++;
            }

            return handles;
        }

        protected override bool IntersectsRectCore(RotatedRect rect)
        {
            var cleanRect = rect;

            // Rotation is applied only when it is non-zero, and only to the center point.
            Transform rotateTransform = Rotation != 0 ? GetRotateTransform(false) : null; 
            Point originalCenter = new Point(this.X, this.Y);
            if (rotateTransform != null)
            {
                originalCenter = rotateTransform.Transform(originalCenter);
            }

            // The hit area is a 1×1 square centred on the spot, independent of MarkerSize.
            var geomRect = new Rect(originalCenter.X - 0.5, originalCenter.Y - 0.5, 1.0, 1.0);

            if (cleanRect.IntersectsWith(geomRect))
            {
                return true;
            }

            return false;
        }

        protected override string GetIconNameCore()
        {
            return "OverlayX";
        }

        protected override Geometry GetGeometryCore()
        {
            return GeometryHelper.CreateCrossMarkerGeometry(new Point(this.X, this.Y), MarkerSize);

        }

        protected override Rect GetRenderBoundsCore(RenderContext renderContext)
        {
            Rect renderRect = Bounds;
            //If the rendercontext is not defined, or the image cannot scale
            //(eg. IsSizeZoomable)
            //return the Bounds following the Zoom.
            if (renderContext == null || Math.Abs(renderContext.Scale) < double.Epsilon
                || IsSizeZoomable || renderRect == Rect.Empty)
            {
                return renderRect;
            }

            //Make a rectangle which has "not scalable" size,
            //and scale this spotgraphics in the opposite way of the image mag
            //The boundary will be the bounding rect of this converted rectangle.
            var scaletransform = new ScaleTransform(1 / renderContext.Scale, 1 / renderContext.Scale, this.x, this.y);
            var rectGeom = new RectangleGeometry(renderRect);
            var newRectGeom = Geometry.Combine
                (Geometry.Empty, rectGeom,
                            GeometryCombineMode.Union, scaletransform);
            return newRectGeom.Bounds;
        }

        protected override void CopyGeometryFromCore(GraphicElement sourceElement)
        {
            // Position is copied only from a SpotGraphics source; other types leave the cross
            // unchanged, and no change events are raised.
            var spotGraphics = sourceElement as SpotGraphics;
            if (spotGraphics != null)
            {
                this.x = spotGraphics.X;
                this.y = spotGraphics.Y;
            }
        }
       
        /// <summary>
        /// Uses the setters, so placing a new spot raises the same change events as editing X and
        /// Y.
        /// </summary>
        protected override void InitCore(Point startPoint)
        {
            this.X = startPoint.X;
            this.Y = startPoint.Y;
        }

        protected override bool QueryNewRenderOnScaleChangeCore(double oldScale, 
                                                                double newScale, 
                                                                bool isControlSelected)
        {
            // A non-zoomable spot is redrawn on every scale change, because its drawn size depends
            // on the scale.
            return base.QueryNewRenderOnScaleChangeCore(oldScale, newScale, isControlSelected) || !this.IsSizeZoomable;
        }

        protected override IList<Point> GetPointsCore()
        {
            var points = new List<Point>();
            // The spot's only point is its center.
            points.Add(new Point(this.x, this.y));
            return points;
        }

        protected override void EnableAnnotationTextCore(bool enable)
        {
            base.EnableAnnotationTextCore(enable);

            var text = this.TextCollection.GetTextElement("Annotation");
            if (text != null)
            {
                // Annotation text is placed relative to the spot, so it follows the spot when it
                // moves.
                text.PositionType = GraphicElementText.TextPositionType.RelativePosition;
            }
        }

        protected override void AdjustHandleSizeCore(double scale)
        {
            // Handle size stays at 5 whatever the scale passed in.
            this.HandleSize = 5d;
        }
      
 
        #endregion

        #endregion
    }
}
