/*
 * Keeps a collection of points, each drawn as a marker of MarkerStyle and MarkerSize. Edits to the
 * collection reach the rendering layer through OnPointsCollectionChanged, which the Points
 * accessors attach to whatever collection is current. Rendering takes one of two paths, chosen by
 * IsSizeZoomable: each marker is either scaled back against the view zoom, or all markers are
 * drawn as one combined geometry that zooms with the image. Transform, rotate and image-scale
 * operations rewrite the points in place, and XML storage keeps the points and the zoom flag under
 * a "Geometry" element.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;



namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// Graphic element for a collection of points represented by a marker geometry.
    /// </summary>
    [GraphicElementAttribute("EventsGraphics", "Overlay", "Zenlelio.Micro.ResourcePool;Zenlelio.Micro.Resources.Icons.OverlayEvents",
        FeatureGroup.Points, FeatureGroup.Image)]
    public class EventsGraphics : GraphicElement, IHasZoomableSize
    {
        #region Constants
        [LocalizationKeyConstant(GroupKey = "GraphicElement")]
        private const string TheCategory = "EventsGraphics";

        #endregion Constants

        #region Private Fields

        /// <summary>
        /// Stays null until the Points getter creates it or the setter assigns one; RenderCore
        /// reads this field directly and draws nothing while it is null.
        /// </summary>
        private ObservablePointCollection points;

        private bool isSizeZoomable;

        #endregion Private Fields


        #region Constructor

        /// <summary>
        /// Constructs an EventGraphics object with default values.
        /// </summary>
        public EventsGraphics()
            : base(TheCategory)
        {
            SetMetadata(new GraphicElementMetadata(GraphicElementMetadata.GraphicElementFeatures.HasLines |
                                                   GraphicElementMetadata.GraphicElementFeatures.HasText));
            IsRotationEnable = false;

            isSizeZoomable = false;
        }

        #endregion Constructor


        #region public properties

        /// <summary>
        /// Gets or sets a collection of points represented by the marker object.
        /// </summary>
        /// <value>The value must be a collection of points.</value>
        public ObservablePointCollection Points
        {
            get
            {
                // Lazy creation means callers of Points never see null, and the new collection is
                // subscribed at once so its edits trigger a redraw.
                if (points == null)
                {
                    points = new ObservablePointCollection();
                    points.CollectionChanged += OnPointsCollectionChanged;
                }

                return points;
            }

            set
            {
                // The old collection is unsubscribed first so that later edits to it no longer
                // raise changes for this element.
                if (points != value)
                {
                    if (points != null)
                    {
                        points.CollectionChanged -= OnPointsCollectionChanged;
                    }

                    points = value;

                    if (points != null)
                    {
                        points.CollectionChanged += OnPointsCollectionChanged;
                    }

                    OnPropertyChanged("Geometry");
                    OnVisualPropertyChanged("Points");
                }
            }
        }

        /// <summary>
        /// Get or sets a flag to define if the events should be zoomable or not.
        /// </summary>
        public Boolean IsSizeZoomable
        {
            get
            {
                return isSizeZoomable;
            }

            set
            {
                if (isSizeZoomable != value)
                {
                    isSizeZoomable = value;
                    // Only a visual change is raised, not a Geometry change, because the flag
                    // alters how markers are drawn, not where the points are.
                    OnVisualPropertyChanged("IsSizeZoomable");
                }
            }
        }

        #endregion public properties

        /// <inheritdoc/>
        public override void ScaleImageTransform(double scale)
        {
            base.ScaleImageTransform(scale);

            // MarkerSize is scaled together with the coordinates so markers keep their size
            // relative to the scaled image.
            MarkerSize *= scale;
            for (int i = 0; i < this.Points.Count; i++)
            {
                var point = new Point(this.Points[i].X * scale, this.Points[i].Y * scale);
                // Point is a value type, so each scaled point must be written back through the
                // indexer to replace the stored element.
                this.Points[i] = point;
            }
        }

        #region Protected Methods

        ///<inheritdoc/>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);

            IXStorage geometryState = st.GetElement("Geometry");
            if (geometryState != null)
            {
                // The stored string defaults to empty when the entry is absent, and the current
                // collection is passed to the converter with it; the result is assigned through
                // the Points setter so the change handler is attached to it.
                Points = PropertyConverter.GetPointCollectionFromInvariantString(geometryState.GetElementValue("Points", string.Empty), points);
                IsSizeZoomable = geometryState.GetElementValue("IsSizeZoomable", IsSizeZoomable);
            }
        }


        ///<inheritdoc/>
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            IXStorage geometryState = st.OpenElement("Geometry");
            geometryState.SetElementValue("Points", PropertyConverter.GetInvariantStringFromPointCollection(Points));
            // The flag is written only on a full save or when true; a load that finds no entry
            // keeps the current value, which is false after construction.
            if (st.IsFullSave || IsSizeZoomable)
            {
                geometryState.SetElementValue("IsSizeZoomable", IsSizeZoomable);
            }
        }


        ///<inheritdoc/>
        protected override void TransformCore(Transform transform)
        {
            if (transform == null)
                return;

            // Every point goes through the full transform, rotation included, but MarkerSize is
            // left unchanged.
            for (int i = 0; i < Points.Count; i++)
            {
                Point newPoint = transform.Transform(Points[i]);
                Points[i] = newPoint;
            }
        }


        ///<inheritdoc/>
        protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            if (points == null)
                return;

            // When markers must not zoom, each one gets a ScaleTransform of 1/Scale about its own
            // point; at a view scale of 2 the marker is drawn at 0.5, so its size on screen stays
            // constant.
            if (!IsSizeZoomable)
            {
                //in case that size is not zoomable then we need to render every marker with a new scaleTransform
                foreach (Point pt in points)
                {
                    var scaleTransform = new ScaleTransform(1 / renderContext.Scale, 1 / renderContext.Scale, pt.X, pt.Y);
                    drawingContext.PushTransform(scaleTransform);
                    Geometry geometry = GeometryHelper.CreateMarkerGeometry(MarkerStyle, pt, MarkerSize);
                    // A zero StrokeThickness is replaced by HairlineThickness so that an outline
                    // is still drawn.
                    drawingContext.DrawGeometry(GetFillBrush(), GetLinePen((StrokeThickness == 0 ? HairlineThickness : StrokeThickness)), geometry);
                    drawingContext.Pop();
                }
            }
            else
            {
                // The zoomable path draws all markers at once as the combined geometry from
                // GetGeometryCore.
                Geometry geometry = GetGeometry();
                if (geometry != null)
                    drawingContext.DrawGeometry(GetFillBrush(), GetLinePen(renderContext), geometry);
            }
        }


        ///<inheritdoc/>
        protected override void RenderAdornerLayerCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            HandleCollection handles = GetHandles();

            if (handles != null)
            {
                Brush handleBrush = SharedResources.HandleBrush;
                Pen handlePen = GetHandlePen(renderContext);

                foreach (Handle handle in handles)
                {
                    // Every handle is drawn here; the ellipse element instead skips its owner-0
                    // handle.
                    handle.Render(drawingContext, handleBrush, handlePen);
                }
            }
        }


        ///<inheritdoc/>
        protected override HandleCollection GetHandlesCore()
        {
            // With no points there are no handles, and RenderAdornerLayerCore treats the null
            // result as nothing to draw.
            if ((Points == null) || (Points.Count < 1))
                return null;

            var handles = new HandleCollection();
            // A point handle's owner number equals the point's index in the collection; text
            // handles below count their owners from 0 again.
            int owner = 0;
            foreach (Point point in Points)
            {
                handles.Add(new Handle(this, owner, CreateHandleGeometry(point, GeometryOrientation.Point), Cursors.SizeAll));
                owner++;
            }

            owner = 0;
            foreach (GraphicElementText text in TextCollection)
            {
                text.AddTextHandles(handles, owner);
                owner++;
            }

            return handles;
        }


        ///<inheritdoc/>
        protected override bool IntersectsRectCore(RotatedRect rect)
        {
            // The rotation is applied only while hit-testing, and only when Rotation is nonzero;
            // the stored points stay unrotated.
            Transform rotateTransform = Rotation != 0 ? GetRotateTransform(false) : null;

            foreach (Point point in Points)
            {
                Point p = point;

                if (rotateTransform != null)
                {
                    p = rotateTransform.Transform(point);
                }

                // Each point is tested as a 1x1 square whatever MarkerSize is; for example, a
                // point at (10,10) becomes the rectangle from 9.5 to 10.5 on both axes.
                Rect markerRect = new Rect(p.X - 0.5, p.Y - 0.5, 1, 1);
                if (rect.IntersectsWith(markerRect))
                {
                    return true;
                }
            }

            return false;
        }

        protected override bool RotateElementCore(double angleInDegree)
        {
            // If the base class handles the rotation, the points are left alone; otherwise they
            // are turned about CenterX and CenterY.
            if (base.RotateElementCore(angleInDegree))
            {
                return true;
            }

            // The center is read once, before the collection is rewritten, so that every point
            // turns about the same center.
            var centerX = CenterX;
            var centerY = CenterY;

            // The array snapshot is taken before Clear, because the rotated points are computed
            // from the old contents.
            var rotatedPoints = points.ToArray().Select(p => p.RotatePointAngleInDegree(centerX, centerY, angleInDegree)).ToList();
            points.Clear();
            rotatedPoints.ForEach(points.Add);

            return true;
        }


        ///<inheritdoc/>
        protected override String GetIconNameCore()
        {
            return "OverlayEvents";
        }


        ///<inheritdoc/>
        protected override Geometry GetGeometryCore()
        {
            return GeometryHelper.CreateMarkerGeometry(MarkerStyle, this.Points, MarkerSize);
        }


        protected override void CopyGeometryFromCore(GraphicElement sourceElement)
        {
            EventsGraphics sourcePoints = sourceElement as EventsGraphics;
            if (sourcePoints != null)
            {
                // A new collection is built so that the copy and the source do not share one list,
                // and it goes through the setter to attach the change handler.
                Points = new ObservablePointCollection(sourcePoints.Points);
            }
        }

        protected override IList<Point> GetPointsCore()
        {
            // A separate list is returned, so a caller that modifies it does not change this
            // element's points.
            return new List<Point>(Points);
        }

        protected override void EnableAnnotationTextCore(bool enable)
        {
            base.EnableAnnotationTextCore(enable);

            GraphicElementText annotationText = TextCollection.GetTextElement("Annotation");
            if (annotationText != null)
            {
                // The annotation is placed at a relative position rather than the default
                // placement.
                annotationText.PositionType = GraphicElementText.TextPositionType.RelativePosition;
            }
        }

        protected override void AdjustHandleSizeCore(double scale)
        {
            // Handle size is fixed at 5 whatever the scale is.
            this.HandleSize = 5;
        }

        protected override bool QueryNewRenderOnScaleChangeCore(double oldScale, double newScale, bool isControlSelected)
        {
            // Non-zoomable markers depend on renderContext.Scale in RenderCore, so every change of
            // scale needs a new render.
            return base.QueryNewRenderOnScaleChangeCore(oldScale, newScale, isControlSelected) || !IsSizeZoomable;
        }

        #endregion Protected Methods

        #region Private

        /// <summary>
        /// Invokes the PropertyChanged event - used for the collection changed event of the points
        /// </summary>
        private void OnPointsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any add, remove or replace in the collection raises a visual Geometry change, which
            // redraws the element.
            OnVisualPropertyChanged("Geometry");
        }


        #endregion Private
    }
}
