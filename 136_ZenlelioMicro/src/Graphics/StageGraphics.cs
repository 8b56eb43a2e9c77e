/*
 * Draws an axis-aligned rectangle, given as left, top, width and height in sample-image
 * coordinates, with crosshair lines inside it. GetGeometryCore rebuilds the geometry on every
 * call. When the stage center point lies inside the rectangle, the lines meet at that point,
 * leaving a gap of MarkerSize on each side of it; otherwise they run through the middle of the
 * rectangle. Position and size change through the property setters, SetRectangle, the transforms,
 * InitCore and CopyGeometryFromCore, and each of these raises change notifications. GetHandlesCore
 * returns null and IntersectsRectCore always returns false.
 */
namespace Zenlelio.Micro.Graphics
{
    #region --------- using -----------
    using Zenlelio.Micro.Reflection;
    using System.Windows;
    using Zenlelio.Micro.Utilities;
    using System.Windows.Media;
    #endregion

    /// <summary>Defines a stage graphic within a UVRC, sample image document.</summary>
    public class StageGraphics : GraphicElement
    {
        #region --------- members ---------

        /// <summary>Category for StageGraphics.</summary>
        [LocalizationKeyConstant(GroupKey = "GraphicElement")]
        private const string TheCategory = "StageGraphics";

        private double left;

        private double top;

        /// <summary>
        /// Width and height are kept non-negative: the setters and SetRectangle ignore negative
        /// values.
        /// </summary>
        private double width;

        private double height;
        /// <summary>
        /// Stage center point; it decides where the crosshair meets (see GetGeometryCore) and
        /// starts at (0, 0).
        /// </summary>
        private double stageCenterX = 0;
        private double stageCenterY = 0;
        private LineGeometry centerHintLine = null;

        #endregion
        #region --------- construction ----

        /// <summary>Default .ctor</summary>
        public StageGraphics() : this("StageGraphics")
        {
            // MarkerSize is the half-width of the gap left around the stage center in the
            // crosshair.
            MarkerSize = 10;
        }

        // Protected c'tor only for deriving of debug  purpose type within tests.
        protected StageGraphics(string category) : base(category)
        {
            MarkerSize = 10;
            // Only the lines feature is declared.
            SetMetadata(new GraphicElementMetadata(GraphicElementMetadata.GraphicElementFeatures.HasLines));
        }
        #endregion


        #region --------- methods

        /// <summary>Gets and sets the left coordinate of the stage element in sample image data.</summary>
        public double Left
        {
            set
            {
                if (this.left != value)
                {
                    this.left = value;
                    OnPropertyChanged(nameof(this.Geometry));
                    OnVisualPropertyChanged(nameof(this.Left));
                }
            }
            get
            {
                return this.left;
            }
        }

        /// <summary>Gets and sets the top coordinate of the stage element in sample image data.</summary>
        public double Top
        {
            set
            {
                if (this.top != value)
                {
                    this.top = value;
                    OnPropertyChanged(nameof(this.Geometry));
                    OnVisualPropertyChanged(nameof(this.Top));
                }
            }
            get
            {
                return this.top;
            }
        }

        /// <summary>Gets and sets the width of the stage element in sample image data.</summary>
        public double Width
        {
            set
            {
                // A negative width is ignored without notice: setting -5 keeps the previous width.
                if ((value >= (double)0) && this.width != value)
                {
                    this.width = value;
                    OnPropertyChanged(nameof(this.Geometry));
                    OnVisualPropertyChanged(nameof(this.Width));
                }
            }
            get
            {
                return this.width;
            }
        }



        /// <summary>Gets and sets the height of the stage element in sample image data.</summary>
        public double Height
        {
            set
            {
                if ((value >= (double)0) && (this.height != value))
                {
                    this.height = value;
                    OnPropertyChanged(nameof(this.Geometry));
                    OnVisualPropertyChanged(nameof(this.Height));
                }
            }
            get
            {
                return this.height;
            }
        }

        public double StageCenterX
        {
            set
            {
                // A change raises a Geometry change, because the crosshair layout depends on the
                // center point.
                if (value != stageCenterX)
                {
                    stageCenterX = value;
                    this.OnPropertyChanged(nameof(this.Geometry));
                    this.OnThisPropertyChanged(nameof(StageCenterX));
                }
            }
            get { return stageCenterX; }
        }

        public double StageCenterY
        {
            set
            {
                if (value != stageCenterY)
                {
                    stageCenterY = value;
                    this.OnPropertyChanged(nameof(this.Geometry));
                    this.OnThisPropertyChanged(nameof(StageCenterY));
                }
            }
            get { return stageCenterY; }
        }

        /// <summary>
        /// Color of the center hint lines when the center is inside the stage graphic
        /// </summary>
        public Brush CenterHintColor { get; set; }

        public virtual void SetRectangle(Rect rect)
        {
            this.SetRectangle(rect.Left, rect.Top, rect.Width, rect.Height);
        }

        /// <summary>
        /// Each value is compared with an epsilon tolerance and written straight to its field,
        /// raising one change per field, then one visual Geometry change if anything changed.
        /// Negative sizes are skipped but the position is still applied: (10, 20, -1, 30) from (0,
        /// 0, 5, 5) gives left 10, top 20, width 5, height 30.
        /// </summary>
        public virtual void SetRectangle(double newLeft, 
                                         double newTop, 
                                         double newWidth, 
                                         double newHeight)
        {
            var isModified = false;
            if (System.Math.Abs(this.left - newLeft) > double.Epsilon)
            {
                this.left = newLeft;
                isModified = true;
                this.OnPropertyChanged(nameof(this.Left));
            }

            if (System.Math.Abs(this.top - newTop) > double.Epsilon)
            {
                this.top = newTop;
                isModified = true;
                this.OnPropertyChanged(nameof(this.Top));
            }

            if (newWidth >= 0 && System.Math.Abs(this.width - newWidth) > double.Epsilon)
            {
                this.width = newWidth;
                isModified = true;
                this.OnPropertyChanged(nameof(this.Width));
            }

            if (newHeight >= 0 && System.Math.Abs(this.height - newHeight) > double.Epsilon)
            {
                this.height = newHeight;
                isModified = true;
                this.OnPropertyChanged(nameof(this.Height));
            }

            if (isModified)
            {
                this.OnVisualPropertyChanged(nameof(this.Geometry));
            }
        }

        protected override void TransformCore(Transform transform)
        {
            if (transform == null)
                return;

            if (transform is ScaleTransform)
            {
                // Maps two opposite corners, then takes the minimum and absolute difference so
                // that a mirroring scale still gives a positive size: ScaleX -1 about the origin
                // turns left 10, width 20 into left -30, width 20.
                var p0 = transform.Transform(new Point(this.Left, this.Top));
                var p1 = transform.Transform(new Point(this.Left + this.Width, this.Top + this.Height));
                this.SetRectangle((p0.X < p1.X) ? p0.X : p1.X,
                                  (p0.Y < p1.Y) ? p0.Y : p1.Y,
                                  System.Math.Abs(p1.X - p0.X),
                                  System.Math.Abs(p1.Y - p0.Y));
            }
            else if (transform is RotateTransform)
            {
                // For a rotation only the center point is moved, so the rectangle keeps its size,
                // and the angle is added to Rotation.
                var center = transform.Transform(new Point(this.CenterX, this.CenterY));
                
                this.SetRectangle(center.X - this.Width / 2,
                                  center.Y - this.Height / 2,
                                  this.Width,
                                  this.Height);
                Rotation += ((RotateTransform)transform).Angle;
            }
            else
            {
                // Any other transform maps only the top-left corner and keeps the size, which
                // treats the transform as a move.
                var p0 = transform.Transform(new Point(this.Left, this.Top));
                this.SetRectangle(p0.X, p0.Y, this.Width, this.Height);
            }
        }

        protected override void RenderCore(DrawingContext drawingContext, 
                                           RenderContext renderContext)
        {
            // Nothing is drawn without a drawing context.
            if (drawingContext == null)
                return;

            Geometry geometry = this.GetGeometry();
            if (geometry != null)
            {
                Pen pen = this.GetLinePen(renderContext);
                if (centerHintLine != null)
                {
                    // Use dashed pen for this one element, so that guideline appears differently.
                    var hintPen = pen.Clone();
                    hintPen.DashStyle = DashStyles.Dash;
                    hintPen.Brush = CenterHintColor;
                    drawingContext.DrawGeometry(Brushes.Transparent, hintPen, centerHintLine);
                }
                // The rectangle and crosshair are drawn with the element's fill and with a pen
                // taken from the render context.
                drawingContext.DrawGeometry(GetFillBrush(), GetLinePen(renderContext), geometry);
            }
        }

        /// <summary>
        /// The stage element draws nothing on the adorner layer.
        /// </summary>
        protected override void RenderAdornerLayerCore(DrawingContext drawingContext,
                                                       RenderContext renderContext)
        {
        }

        protected override HandleCollection GetHandlesCore()
        {
            return null;
        }

        protected override bool IntersectsRectCore(RotatedRect rect)
        {
            return false;
        }

        protected override void InitCore(Point startPoint)
        {
            // A new stage starts as a 1×1 rectangle at the start point. The fields are written
            // directly, so only the four property notifications below are raised.
            left = startPoint.X;
            top = startPoint.Y;
            width = 1;
            height = 1;
            this.OnPropertyChanged(nameof(this.Top));
            this.OnPropertyChanged(nameof(this.Left));
            this.OnPropertyChanged(nameof(this.Width));
            this.OnPropertyChanged(nameof(this.Height));
        }

        protected override Geometry GetGeometryCore()
        {
            GeometryGroup method = new GeometryGroup();
            RectangleGeometry rect = new RectangleGeometry(new Rect(left, top, width, height));
            method.Children.Add(rect);
            // Rect.Contains counts the edges as inside. Example: rectangle (0, 0, 100, 50), center
            // (30, 20) and MarkerSize 10 give horizontal segments from x = 0 to 20 and from x = 40
            // to 100 at y = 20, and vertical segments from y = 0 to 10 and from y = 30 to 50 at x
            // = 30.
            if (rect.Bounds.Contains(new Point(stageCenterX, stageCenterY)))
            {
                method.Children.Add(CreateLineGeometry(left, stageCenterY, stageCenterX - MarkerSize, stageCenterY));
                method.Children.Add(CreateLineGeometry(stageCenterX + MarkerSize, stageCenterY, left + width, stageCenterY));

                method.Children.Add(CreateLineGeometry(stageCenterX, top, stageCenterX, stageCenterY - MarkerSize));
                method.Children.Add(CreateLineGeometry(stageCenterX, stageCenterY + MarkerSize, stageCenterX, top + height));
                centerHintLine = null;
            }
            else
            {    // out of bounds, draw default lines.
                // When the center lies outside, the lines span the full rectangle through its
                // middle: (50, 25) for the rectangle above.
                method.Children.Add(CreateLineGeometry(left, GetBoundsCenterYCore(), left + width, GetBoundsCenterYCore()));
                method.Children.Add(CreateLineGeometry(GetBoundsCenterXCore(), top, GetBoundsCenterXCore(), top + height));
            }

            return method;
        }

        protected override double GetBoundsCenterXCore()
        {
            // The bounds methods read the fields directly: the box is exactly (left, top, width,
            // height), and its center lies half a size in from the top-left corner.
            return left + width / 2;
        }

        protected override double GetBoundsCenterYCore()
        {
            return top + height / 2;
        }

        protected override double GetBoundsHeightCore()
        {
            return height;
        }

        protected override double GetBoundsWidthCore()
        {
            return width;
        }

        protected override Rect GetBoundsCore()
        {
            return new Rect(left, top, width, height);
        }

        protected override void CopyGeometryFromCore(GraphicElement sourceElement)
        {
            // Copies only from another StageGraphics; any other source leaves this element
            // unchanged. The fields are copied directly, followed by the four property
            // notifications.
            var iri = sourceElement as StageGraphics;
            if (iri != null)
            {
                this.left = iri.Left;
                this.top = iri.Top;
                this.width = iri.Width;
                this.height = iri.Height;
                this.OnPropertyChanged(nameof(this.Top));
                this.OnPropertyChanged(nameof(this.Left));
                this.OnPropertyChanged(nameof(this.Width));
                this.OnPropertyChanged(nameof(this.Height));
            }
        }

        protected override void AdjustElementSizeAndCenterCore(double cX, 
                                                               double cY, 
                                                               double w, 
                                                               double h)
        {
            // Converts a center and size into a top-left corner: center (50, 40) with size 20×10
            // gives (40, 35, 20, 10). SetRectangle still skips negative sizes.
            this.SetRectangle(cX - w / 2,
                              cY - h / 2,
                              w,
                              h);
        }

        private LineGeometry CreateLineGeometry(double startX, double startY, double endX, double endY)
        {
            return new LineGeometry(new Point(startX, startY), new Point(endX, endY));
        }


        #endregion
    }
}
