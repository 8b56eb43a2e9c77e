using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// The base of every graphic element (overlay, ROI and measurement shapes) held in a
    /// <see cref="GraphicElementCollection"/> of a <see cref="GraphicLayer"/>. The public members
    /// hand their work to the protected virtual "Core" members that each shape overrides.
    /// </summary>
    public abstract partial class GraphicElement : BindableObject, IXPersistable, IParameterDescriptions, ICloneable
    {
        /// <summary>The localization group of the element names.</summary>
        public const string GraphicElementGroup = "GraphicElement";

        /// <summary>The category of the overlay elements.</summary>
        public const string OverlayCategory = "Overlay";

        public const string ReferencePointGraphicsName = "ReferencePointGraphics";

        public const string RectRoiGraphicsName = "RectRoiGraphics";

        public const string RotatableRectRoiGraphicsName = "RotatableRectRoiGraphics";

        public const string RectangleProfileGraphicsName = "RectangleProfileGraphics";

        /// <summary>Where a handle sits on the element's outline.</summary>
        public enum GeometryOrientation
        {
            Invalid,
            Point,
            Center,
            Left,
            Top,
            Right,
            Bottom,
            TopLeft,
            TopRight,
            BottomLeft,
            BottomRight,
        }

        /// <summary>
        /// The handle contexts of the elements. Line handles: 0 the move band, 1 the start, 2 the
        /// end (see LineGraphics.GetLineHandles); the box handles of round elements run from the
        /// top left corner row by row, so the centre is 4.
        /// </summary>
        public enum HandleType
        {
            MoveHandle = 0,
            Handle0 = 1,
            StartHandle = Handle0,
            Handle1 = 2,
            TopLeft = 0,
            Top = 1,
            TopRight = 2,
            Left = 3,
            Center = 4,
            Right = 5,
            BottomLeft = 6,
            Bottom = 7,
            BottomRight = 8,
            Label = 9,
            EditPoints = 10,
            Resize = 11,
            ControlPointHandle = 12,
            GroupMoveHandle = 13,
            RotateHandle = 14,
        }

        /// <summary>What dragging a handle of a box element does.</summary>
        protected enum OperationType
        {
            Move,
            Rotate,
            Center,
            ScaleLeftTop,
            ScaleTop,
            ScaleRightTop,
            ScaleLeft,
            ScaleRight,
            ScaleLeftBottom,
            ScaleBottom,
            ScaleRightBottom,
        }

        /// <summary>The handle ids of the rectangular elements.</summary>
        public enum HandleId
        {
            Body,
            Center,
            RotateOrPosition,
            RotateOrPosition1,
            SizeN,
            SizeNE,
            SizeE,
            SizeSE,
            SizeS,
            SizeSW,
            SizeW,
            SizeNW,
        }

        private static IHandleFactory handleFactory;

        private string category;
        private string name;
        private GraphicElementMetadata metadata;
        private bool isModified;

        protected GraphicElement(string category)
        {
            this.category = category;
            this.name = category;
        }

        /// <summary>The cursor of the handles that move the whole element.</summary>
        public static Cursor MoveCursor
        {
            get
            {
                return Cursors.SizeAll;
            }
        }

        /// <summary>Creates the handles of the elements; set by the application to change their look.</summary>
        public static IHandleFactory HandleFactory
        {
            get
            {
                return handleFactory;
            }

            set
            {
                handleFactory = value;
            }
        }

        /// <summary>The kind of the element, the name its XML element is stored under (with "Graphics").</summary>
        public string Category
        {
            get
            {
                return category;
            }

            protected set
            {
                category = value;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }

            set
            {
                if (name != value)
                {
                    name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        /// <summary>The number the element is shown with in its collection, counting from 1.</summary>
        public int DisplayId { get; set; }

        /// <summary>The features of the element (lines, fill, text ...).</summary>
        public GraphicElementMetadata Metadata
        {
            get
            {
                return metadata;
            }
        }

        public new bool IsModified
        {
            get
            {
                return isModified;
            }
        }

        /// <summary>The bounding rectangle of the element.</summary>
        public virtual Rect Bounds
        {
            get
            {
                return GetBoundsCore();
            }
        }

        public virtual bool CanEnableAnalysis
        {
            get
            {
                return false;
            }
        }

        public virtual bool CanFinishDrawing
        {
            get
            {
                return true;
            }
        }

        private bool canMeasureEnable = true;
        private bool isMeasurementVisible;

        public virtual bool CanMeasureEnable
        {
            get
            {
                return canMeasureEnable;
            }

            set
            {
                if (canMeasureEnable != value)
                {
                    canMeasureEnable = value;
                    OnPropertyChanged(nameof(CanMeasureEnable));
                }
            }
        }

        /// <summary>Whether the measurement text of the element is shown.</summary>
        public virtual bool IsMeasurementVisible
        {
            get
            {
                return isMeasurementVisible;
            }

            set
            {
                if (isMeasurementVisible != value)
                {
                    isMeasurementVisible = value;
                    EnableMeasurementText(value);
                    OnVisualPropertyChanged(nameof(IsMeasurementVisible));
                }
            }
        }

        /// <summary>A second key of the element's kind, for elements that share a category.</summary>
        public virtual string Subkey
        {
            get
            {
                return string.Empty;
            }
        }

        public void SetMetadata(GraphicElementMetadata metadata)
        {
            this.metadata = metadata;
        }

        /// <summary>Raises the change of a property that alters the look of the element and marks it modified.</summary>
        protected void OnVisualPropertyChanged(string propertyName)
        {
            SetModified();
            OnPropertyChanged(propertyName);
        }

        public new void SetModified()
        {
            isModified = true;
            SetModifiedCore();
        }

        protected virtual void SetModifiedCore()
        {
        }

        #region Rendering

        public void Render(DrawingContext drawingContext, RenderContext renderContext)
        {
            PrepareRender(renderContext);
            RenderCore(drawingContext, renderContext);
        }

        public void RenderAdornerLayer(DrawingContext drawingContext, RenderContext renderContext)
        {
            RenderAdornerLayerCore(drawingContext, renderContext);
        }

        protected virtual void PrepareRender(RenderContext renderContext)
        {
        }

        protected virtual void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            Geometry geometry = GetGeometry();
            if (geometry != null)
            {
                drawingContext.DrawGeometry(null, GetBoundsPen(1.0), geometry);
            }
        }

        protected virtual void RenderAdornerLayerCore(DrawingContext drawingContext, RenderContext renderContext)
        {
        }

        public bool QueryNewRenderOnScaleChange(double oldScale, double newScale, bool isControlSelected)
        {
            return QueryNewRenderOnScaleChangeCore(oldScale, newScale, isControlSelected);
        }

        protected virtual bool QueryNewRenderOnScaleChangeCore(double oldScale, double newScale, bool isControlSelected)
        {
            return false;
        }

        public bool QueryNewRenderOnViewportChange(Rect oldViewport, Rect newViewport)
        {
            return QueryNewRenderOnViewportChangeCore(oldViewport, newViewport);
        }

        protected virtual bool QueryNewRenderOnViewportChangeCore(Rect oldViewport, Rect newViewport)
        {
            return false;
        }

        public Rect GetRenderBounds(RenderContext renderContext)
        {
            return GetRenderBoundsCore(renderContext);
        }

        protected virtual Rect GetRenderBoundsCore(RenderContext renderContext)
        {
            return Bounds;
        }

        public Pen GetBoundsPen(double scale)
        {
            return GetBoundsPenCore(scale);
        }

        protected virtual Pen GetBoundsPenCore(double scale)
        {
            return new Pen(Brushes.Black, scale > 0 ? 1.0 / scale : 1.0);
        }

        public Brush GetIconStoke()
        {
            return GetIconStokeCore();
        }

        protected virtual Brush GetIconStokeCore()
        {
            return Brushes.Black;
        }

        public string GetIconName()
        {
            return GetIconNameCore();
        }

        protected virtual string GetIconNameCore()
        {
            return string.Empty;
        }

        protected virtual void RefreshSelectionAdorners()
        {
        }

        #endregion

        #region Geometry

        public Geometry GetGeometry()
        {
            return GetGeometryCore();
        }

        protected virtual Geometry GetGeometryCore()
        {
            return new RectangleGeometry(Bounds);
        }

        protected virtual Rect GetBoundsCore()
        {
            return Rect.Empty;
        }

        /// <summary>The width of the element's bounds.</summary>
        public double Width
        {
            get
            {
                return BoundsWidth;
            }
        }

        /// <summary>The height of the element's bounds.</summary>
        public double Height
        {
            get
            {
                return BoundsHeight;
            }
        }

        public double BoundsCenterX
        {
            get
            {
                return GetBoundsCenterXCore();
            }
        }

        public double BoundsCenterY
        {
            get
            {
                return GetBoundsCenterYCore();
            }
        }

        public double BoundsWidth
        {
            get
            {
                return GetBoundsWidthCore();
            }
        }

        public double BoundsHeight
        {
            get
            {
                return GetBoundsHeightCore();
            }
        }

        protected virtual double GetBoundsCenterXCore()
        {
            Rect bounds = Bounds;
            return bounds.IsEmpty ? 0.0 : bounds.X + (bounds.Width / 2.0);
        }

        protected virtual double GetBoundsCenterYCore()
        {
            Rect bounds = Bounds;
            return bounds.IsEmpty ? 0.0 : bounds.Y + (bounds.Height / 2.0);
        }

        protected virtual double GetBoundsWidthCore()
        {
            Rect bounds = Bounds;
            return bounds.IsEmpty ? 0.0 : bounds.Width;
        }

        protected virtual double GetBoundsHeightCore()
        {
            Rect bounds = Bounds;
            return bounds.IsEmpty ? 0.0 : bounds.Height;
        }

        public IList<Point> GetPoints()
        {
            return GetPointsCore();
        }

        protected virtual IList<Point> GetPointsCore()
        {
            return new List<Point>();
        }

        protected virtual IList<Point> GetRenderPoints()
        {
            return GetPoints();
        }

        public double GetDimensionRotation()
        {
            return GetDimensionRotationCore();
        }

        protected virtual double GetDimensionRotationCore()
        {
            return 0.0;
        }

        public bool IntersectsRect(RotatedRect rect)
        {
            return IntersectsRectCore(rect);
        }

        protected virtual bool IntersectsRectCore(RotatedRect rect)
        {
            return rect.IntersectsWith(Bounds);
        }

        public void Init(Point startPoint)
        {
            InitCore(startPoint);
        }

        protected virtual void InitCore(Point startPoint)
        {
        }

        public void Transform(Transform transform)
        {
            TransformCore(transform);
            TransformChanged(transform);
        }

        public void Transform(Transform transform, LineGeometry referenceLine)
        {
            TransformCore(transform, referenceLine);
        }

        protected virtual void TransformCore(Transform transform)
        {
        }

        protected virtual void TransformCore(Transform transform, LineGeometry referenceLine)
        {
            TransformCore(transform);
        }

        protected virtual void TransformChanged(Transform transform)
        {
        }

        public void TransformForScalingUpdate(Transform transform)
        {
            TransformForScalingUpdateCore(transform);
        }

        protected virtual void TransformForScalingUpdateCore(Transform transform)
        {
            TransformCore(transform);
        }

        /// <summary>Scales the element with the image it lies on.</summary>
        public virtual void ScaleImageTransform(double scale)
        {
        }

        public bool RotateElement(double angleInDegree)
        {
            return RotateElementCore(angleInDegree);
        }

        protected virtual bool RotateElementCore(double angleInDegree)
        {
            return false;
        }

        public virtual bool RotateElement(double angleInDegree, Point center)
        {
            return RotateElementCore(angleInDegree);
        }

        public Transform GetRotateTransform(Point referencePoint, bool forMousePosition = false)
        {
            return GetRotateTransformCore(referencePoint, forMousePosition);
        }

        /// <summary>The rotation of the element about the centre of its bounds.</summary>
        public Transform GetRotateTransform(bool forMousePosition = false)
        {
            return GetRotateTransform(new Point(BoundsCenterX, BoundsCenterY), forMousePosition);
        }

        protected virtual Transform GetRotateTransformCore(Point referencePoint, bool forMousePosition = false)
        {
            return Rotation == 0.0 ? System.Windows.Media.Transform.Identity : new RotateTransform(Rotation, referencePoint.X, referencePoint.Y);
        }

        public void AdjustElementSizeAndCenter(double centerX, double centerY, double width, double height)
        {
            AdjustElementSizeAndCenterCore(centerX, centerY, width, height);
        }

        /// <summary>Moves and scales the element so that its bounds get the given centre and size.</summary>
        protected virtual void AdjustElementSizeAndCenterCore(double centerX, double centerY, double width, double height)
        {
            Rect bounds = Bounds;
            if (bounds.IsEmpty)
            {
                return;
            }

            double scaleX = bounds.Width > 0 ? width / bounds.Width : 1.0;
            double scaleY = bounds.Height > 0 ? height / bounds.Height : 1.0;
            TransformGroup transform = new TransformGroup();
            transform.Children.Add(new TranslateTransform(-(bounds.X + (bounds.Width / 2.0)), -(bounds.Y + (bounds.Height / 2.0))));
            transform.Children.Add(new ScaleTransform(scaleX, scaleY));
            transform.Children.Add(new TranslateTransform(centerX, centerY));
            Transform(transform);
        }

        public virtual bool SupportsAnimation()
        {
            return false;
        }

        public bool SupportEditPointsMode()
        {
            return SupportEditPointsModeCore();
        }

        protected virtual bool SupportEditPointsModeCore()
        {
            return false;
        }

        public void SetEditPointsMode(bool isEditPointsMode)
        {
            SetEditPointsModeCore(isEditPointsMode);
        }

        protected virtual void SetEditPointsModeCore(bool isEditPointsMode)
        {
        }

        #endregion

        #region Handles

        public HandleCollection GetHandles()
        {
            return GetHandlesCore();
        }

        protected virtual HandleCollection GetHandlesCore()
        {
            return new HandleCollection();
        }

        public void UpdateHandles(RenderContext renderContext)
        {
            UpdateHandlesCore(renderContext);
        }

        protected virtual void UpdateHandlesCore(RenderContext renderContext)
        {
        }

        public void AdjustHandleSize(double scale)
        {
            AdjustHandleSizeCore(scale);
        }

        protected virtual void AdjustHandleSizeCore(double scale)
        {
        }

        public void UpdateHandleSize(bool handleSizeReset)
        {
            UpdateHandleSizeCore(handleSizeReset);
        }

        protected virtual void UpdateHandleSizeCore(bool handleSizeReset)
        {
        }

        #endregion

        #region Texts

        public void EnableAnnotationText(bool enable)
        {
            EnableAnnotationTextCore(enable);
        }

        protected virtual void EnableAnnotationTextCore(bool enable)
        {
        }

        public void EnableMeasurementText(bool enable)
        {
            EnableMeasurementTextCore(enable);
        }

        protected virtual void EnableMeasurementTextCore(bool enable)
        {
        }

        public void EnableIdText(bool enable)
        {
            EnableIdTextCore(enable);
        }

        protected virtual void EnableIdTextCore(bool enable)
        {
        }

        public void EnableNameText(bool enable)
        {
            EnableNameTextCore(enable);
        }

        protected virtual void EnableNameTextCore(bool enable)
        {
        }

        public GraphicElementText EnableAndReturnCustomText(bool enable)
        {
            return EnableAndReturnCustomTextCore(enable);
        }

        protected virtual GraphicElementText EnableAndReturnCustomTextCore(bool enable)
        {
            return null;
        }

        public void SetMeasurementText()
        {
            SetMeasurementTextCore();
        }

        protected virtual void SetMeasurementTextCore()
        {
        }

        public void SetMeasurementTextWithoutNotification(string text)
        {
            SetMeasurementTextWithoutNotificationCore(text);
        }

        protected virtual void SetMeasurementTextWithoutNotificationCore(string text)
        {
        }

        public void CheckTextPosition(RenderContext renderContext)
        {
            CheckTextPositionCore(renderContext);
        }

        protected virtual void CheckTextPositionCore(RenderContext renderContext)
        {
        }

        public void AdjustTextPosition()
        {
            AdjustTextPositionCore();
        }

        protected virtual void AdjustTextPositionCore()
        {
        }

        /// <summary>The point of the element a text at the given position is anchored to.</summary>
        public virtual Point GetScreenAlignedTextAnchorPoint(RelativePosition position)
        {
            Rect bounds = Bounds;
            return bounds.IsEmpty ? new Point() : bounds.Center();
        }

        protected virtual bool IsNameModified()
        {
            return name != category;
        }

        #endregion

        #region Copy and clone

        public void CopyGeometryFrom(GraphicElement sourceElement)
        {
            CopyGeometryFromCore(sourceElement);
        }

        protected virtual void CopyGeometryFromCore(GraphicElement sourceElement)
        {
        }

        public void CopyRenderPropertiesFrom(GraphicElement referenceElement, bool raisePropertyChangedEvent = false)
        {
            CopyRenderPropertiesFromCore(referenceElement, raisePropertyChangedEvent);
        }

        protected virtual void CopyRenderPropertiesFromCore(GraphicElement referenceElement, bool raisePropertyChangedEvent = false)
        {
        }

        public void CopyAllPropertiesFrom(GraphicElement sourceElement)
        {
            CopyAllPropertiesFromCore(sourceElement);
        }

        protected virtual void CopyAllPropertiesFromCore(GraphicElement sourceElement)
        {
            CloneCore(sourceElement);
        }

        /// <summary>A copy of the element: a new element of the same type that takes over this one's state.</summary>
        public GraphicElement Clone()
        {
            return CloneCore();
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        protected virtual GraphicElement CloneCore()
        {
            GraphicElement clone = (GraphicElement)Activator.CreateInstance(GetType(), true);
            clone.CloneCore(this);
            return clone;
        }

        /// <summary>
        /// Takes over what all elements have in common (name, features and look) from the source
        /// element; the geometry is left to the caller.
        /// </summary>
        protected void CloneCoreCommon(GraphicElement sourceElement)
        {
            name = sourceElement.name;
            metadata = sourceElement.metadata;
            CopyRenderPropertiesFromCore(sourceElement);
        }

        /// <summary>Takes over the state of the source element.</summary>
        protected virtual void CloneCore(GraphicElement sourceElement)
        {
            name = sourceElement.name;
            metadata = sourceElement.metadata;
            CopyGeometryFromCore(sourceElement);
            CopyRenderPropertiesFromCore(sourceElement);
        }

        #endregion

        #region Persistence

        public void LoadFromXml(IXStorage st)
        {
            LoadFromXmlCore(st);
        }

        public void SaveToXml(IXStorage st)
        {
            SaveToXmlCore(st);
        }

        protected virtual void LoadFromXmlCore(IXStorage st)
        {
        }

        protected virtual void SaveToXmlCore(IXStorage st)
        {
        }

        #endregion

        public virtual IEnumerable<ParameterDescription> GetParameterDescriptions(string context)
        {
            return new List<ParameterDescription>();
        }
    }
}
