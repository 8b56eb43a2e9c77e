using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Zenlelio.Micro.Graphics.Animation;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// The look of a graphic element (stroke, fill, font, line endings, handles), its identity and
    /// its texts.
    /// </summary>
    public abstract partial class GraphicElement
    {
        /// <summary>The thickness of a stroke drawn one screen pixel wide.</summary>
        public const double DefaultHairlineThickness = 1.0;

        private Brush stroke = Brushes.Yellow;
        private Brush fill = Brushes.Transparent;
        private Brush background = Brushes.Transparent;
        private Brush foreground = Brushes.Yellow;
        private double strokeThickness;
        private double hairlineThickness = DefaultHairlineThickness;
        private LineDrawStyle lineDrawStyle = LineDrawStyle.Solid;
        private LineEndingsStyle lineBeginStyle = LineEndingsStyle.Flat;
        private LineEndingsStyle lineEndStyle = LineEndingsStyle.Flat;
        private FillStyle fillStyle;
        private double fontSize = 12.0;
        private FontFamily fontFamily = new FontFamily("Arial");
        private double opacity = 1.0;
        private double rotation;
        private double handleSize = 4.0;
        private bool strokeZoomWithImage;
        private MarkerStyle markerStyle;
        private double markerSize = 10.0;
        private Visibility visibility = Visibility.Visible;
        private Visibility handleVisibility = Visibility.Visible;
        private RelativePosition relativeTextPosition = RelativePosition.BottomRight;
        private TextRotationBehavior textRotationBehavior;
        private TextAlignmentMode textAlignmentMode;
        private string measurementText;
        private string dataSource;
        private bool isAnnotationVisible;
        private bool isDisplayIdVisible;
        private GraphicElementTextCollection textCollection;
        private GraphicElementAnimationData animationData;

        /// <summary>Raised when the element stops being selected.</summary>
        public event EventHandler Unselected;

        #region Identity

        /// <summary>The number of the element within its document.</summary>
        public int Id { get; set; }

        /// <summary>The class the element belongs to (elements of a class are measured together).</summary>
        public int ClassId { get; set; }

        /// <summary>The group the element belongs to.</summary>
        public int GroupId { get; set; }

        /// <summary>A name unique among the elements of a collection.</summary>
        public string UniqueName { get; set; }

        /// <summary>The display text of the category.</summary>
        public string LocalizedCategory
        {
            get
            {
                return Category;
            }
        }

        /// <summary>Elements of protected layers cannot be edited.</summary>
        public bool IsProtected { get; set; }

        /// <summary>False when a change of the element should not mark its document as changed.</summary>
        public bool DoesModificationAffectDocumentSaving { get; set; } = true;

        #endregion

        #region Stroke and fill

        public Brush Stroke
        {
            get
            {
                return stroke;
            }

            set
            {
                if (stroke != value)
                {
                    stroke = value;
                    OnVisualPropertyChanged(nameof(Stroke));
                }
            }
        }

        public Brush Fill
        {
            get
            {
                return fill;
            }

            set
            {
                if (fill != value)
                {
                    fill = value;
                    OnVisualPropertyChanged(nameof(Fill));
                }
            }
        }

        public Brush Background
        {
            get
            {
                return background;
            }

            set
            {
                if (background != value)
                {
                    background = value;
                    OnVisualPropertyChanged(nameof(Background));
                }
            }
        }

        public Brush Foreground
        {
            get
            {
                return foreground;
            }

            set
            {
                if (foreground != value)
                {
                    foreground = value;
                    OnVisualPropertyChanged(nameof(Foreground));
                }
            }
        }

        /// <summary>The brush of the element's icon.</summary>
        public Brush IconStroke
        {
            get
            {
                return GetIconStoke();
            }
        }

        /// <summary>The stroke thickness in image pixels; 0 draws a hairline.</summary>
        public double StrokeThickness
        {
            get
            {
                return strokeThickness;
            }

            set
            {
                if (strokeThickness != value)
                {
                    strokeThickness = value;
                    OnVisualPropertyChanged(nameof(StrokeThickness));
                }
            }
        }

        public double HairlineThickness
        {
            get
            {
                return hairlineThickness;
            }

            set
            {
                hairlineThickness = value;
            }
        }

        /// <summary>True when the stroke grows and shrinks with the zoom of the image.</summary>
        public bool StrokeZoomWithImage
        {
            get
            {
                return strokeZoomWithImage;
            }

            set
            {
                if (strokeZoomWithImage != value)
                {
                    strokeZoomWithImage = value;
                    OnVisualPropertyChanged(nameof(StrokeZoomWithImage));
                }
            }
        }

        /// <summary>True for elements whose stroke always zooms with the image.</summary>
        public bool EnforceStrokeZoomWithImage { get; protected set; }

        public LineDrawStyle LineDrawStyle
        {
            get
            {
                return lineDrawStyle;
            }

            set
            {
                if (lineDrawStyle != value)
                {
                    lineDrawStyle = value;
                    OnVisualPropertyChanged(nameof(LineDrawStyle));
                }
            }
        }

        public LineEndingsStyle LineBeginStyle
        {
            get
            {
                return lineBeginStyle;
            }

            set
            {
                if (lineBeginStyle != value)
                {
                    lineBeginStyle = value;
                    OnVisualPropertyChanged(nameof(LineBeginStyle));
                }
            }
        }

        public LineEndingsStyle LineEndStyle
        {
            get
            {
                return lineEndStyle;
            }

            set
            {
                if (lineEndStyle != value)
                {
                    lineEndStyle = value;
                    OnVisualPropertyChanged(nameof(LineEndStyle));
                }
            }
        }

        public FillStyle FillStyle
        {
            get
            {
                return fillStyle;
            }

            set
            {
                if (fillStyle != value)
                {
                    fillStyle = value;
                    OnVisualPropertyChanged(nameof(FillStyle));
                }
            }
        }

        public double Opacity
        {
            get
            {
                return opacity;
            }

            set
            {
                if (opacity != value)
                {
                    opacity = value;
                    OnVisualPropertyChanged(nameof(Opacity));
                }
            }
        }

        public Visibility Visibility
        {
            get
            {
                return visibility;
            }

            set
            {
                if (visibility != value)
                {
                    visibility = value;
                    OnVisualPropertyChanged(nameof(Visibility));
                }
            }
        }

        public MarkerStyle MarkerStyle
        {
            get
            {
                return markerStyle;
            }

            set
            {
                if (markerStyle != value)
                {
                    markerStyle = value;
                    OnVisualPropertyChanged(nameof(MarkerStyle));
                }
            }
        }

        public double MarkerSize
        {
            get
            {
                return markerSize;
            }

            set
            {
                if (markerSize != value)
                {
                    markerSize = value;
                    OnVisualPropertyChanged(nameof(MarkerSize));
                }
            }
        }

        /// <summary>The pen of the outline for the render scale: a hairline unless the stroke zooms with the image.</summary>
        public Pen GetLinePen(RenderContext renderContext)
        {
            double scale = renderContext != null && renderContext.Scale > 0 ? renderContext.Scale : 1.0;
            double thickness = strokeThickness == 0 ? hairlineThickness / scale : (strokeZoomWithImage || EnforceStrokeZoomWithImage ? strokeThickness : strokeThickness / scale);
            return GetLinePen(thickness);
        }

        /// <summary>The pen of the outline with the given thickness and the element's dash style.</summary>
        public Pen GetLinePen(double thickness)
        {
            Pen pen = new Pen(stroke, thickness);
            switch (lineDrawStyle)
            {
                case LineDrawStyle.Dash:
                    pen.DashStyle = DashStyles.Dash;
                    break;
                case LineDrawStyle.Dot:
                    pen.DashStyle = DashStyles.Dot;
                    break;
                case LineDrawStyle.DashDot:
                    pen.DashStyle = DashStyles.DashDot;
                    break;
                case LineDrawStyle.DashDotDot:
                    pen.DashStyle = DashStyles.DashDotDot;
                    break;
            }

            return pen;
        }

        /// <summary>The pen of the handles: a hairline in the stroke colour.</summary>
        public Pen GetHandlePen(RenderContext renderContext)
        {
            double scale = renderContext != null && renderContext.Scale > 0 ? renderContext.Scale : 1.0;
            return new Pen(stroke, hairlineThickness / scale);
        }

        /// <summary>The dashed pen that marks a selected element.</summary>
        public Pen GetAnimatedPen(RenderContext renderContext)
        {
            Pen pen = GetHandlePen(renderContext);
            pen.DashStyle = DashStyles.Dash;
            return pen;
        }

        /// <summary>The brush of the filled area, or null when the element is not filled.</summary>
        public Brush GetFillBrush()
        {
            return fillStyle == FillStyle.None ? null : fill;
        }

        /// <summary>The stroke thickness in screen units for the scale.</summary>
        public double GetScaledStrokeThickness(double scale)
        {
            double thickness = strokeThickness == 0 ? hairlineThickness : strokeThickness;
            if (scale <= 0 || strokeZoomWithImage || EnforceStrokeZoomWithImage)
            {
                return thickness;
            }

            return thickness / scale;
        }

        /// <summary>
        /// The geometry of a line ending (bar, round cap or arrow) at the position, pointing along
        /// the angle (radians). The line end is moved back to where an arrow's body starts, so
        /// the line does not run through it.
        /// </summary>
        /// <summary>The line ending of the given thickness at the position; the line end is moved to where the line meets the ending.</summary>
        public Geometry CreateLineEndingGeometry(Point position, double thickness, double angle, LineEndingsStyle style, ref Point lineEnd, double scale)
        {
            return CreateLineEndingGeometry(position, thickness, angle, style, true, scale, ref lineEnd);
        }

        /// <summary>
        /// A brush for dashed bounds: stripes of the color and of its contrast (black or white)
        /// along the line, each four strokes long, so the line stays visible on any image.
        /// </summary>
        protected static Brush CreateDashedBrush(Color color, double thickness)
        {
            double dash = Math.Max(thickness, 0.01) * 4;
            Color contrast = (0.299 * color.R) + (0.587 * color.G) + (0.114 * color.B) > 127 ? Colors.Black : Colors.White;
            var drawing = new DrawingGroup();
            drawing.Children.Add(new GeometryDrawing(new SolidColorBrush(color), null, new RectangleGeometry(new Rect(0, 0, dash, dash))));
            drawing.Children.Add(new GeometryDrawing(new SolidColorBrush(contrast), null, new RectangleGeometry(new Rect(dash, 0, dash, dash))));
            drawing.Children.Add(new GeometryDrawing(new SolidColorBrush(contrast), null, new RectangleGeometry(new Rect(0, dash, dash, dash))));
            drawing.Children.Add(new GeometryDrawing(new SolidColorBrush(color), null, new RectangleGeometry(new Rect(dash, dash, dash, dash))));
            var brush = new DrawingBrush(drawing)
            {
                TileMode = TileMode.Tile,
                Viewport = new Rect(0, 0, 2 * dash, 2 * dash),
                ViewportUnits = BrushMappingMode.Absolute,
            };
            brush.Freeze();
            return brush;
        }

        /// <summary>Names the element after its category, in the language of the program where a text for it exists.</summary>
        protected void CreateLocalizedName()
        {
            Name = Zenlelio.Micro.Localization.StringPool.GetString(Category, Category, Zenlelio.Micro.Imaging.Resources.ResourceStrings.ResourceManager);
        }

        public Geometry CreateLineEndingGeometry(Point position, double angle, LineEndingsStyle style, ref Point lineEnd, double scale)
        {
            return CreateLineEndingGeometry(position, GetScaledStrokeThickness(scale) * (scale > 0 ? scale : 1.0), angle, style, true, scale, ref lineEnd);
        }

        /// <summary>
        /// The geometry of a line ending for a line of the given thickness; the ending is drawn
        /// about ten screen pixels (and at least three thicknesses) long.
        /// </summary>
        public Geometry CreateLineEndingGeometry(Point position, double thickness, double angle, LineEndingsStyle style, bool moveLineEnd, double scale, ref Point lineEnd)
        {
            double unit = scale > 0 ? 1.0 / scale : 1.0;
            double length = Math.Max(10.0 * unit, 3.0 * thickness);
            double halfWidth = length / 2.0;
            Vector direction = new Vector(Math.Cos(angle), Math.Sin(angle));
            Vector normal = new Vector(-direction.Y, direction.X);

            switch (style)
            {
                case LineEndingsStyle.Round:
                    return new EllipseGeometry(position, halfWidth / 2.0, halfWidth / 2.0);
                case LineEndingsStyle.SmallBar:
                case LineEndingsStyle.LargeBar:
                    {
                        double barHalf = style == LineEndingsStyle.SmallBar ? halfWidth / 2.0 : halfWidth;
                        return new LineGeometry(position - (normal * barHalf), position + (normal * barHalf));
                    }

                case LineEndingsStyle.OpenArrow:
                case LineEndingsStyle.ClosedArrow:
                case LineEndingsStyle.OpenReverseArrow:
                    {
                        Vector pointing = style == LineEndingsStyle.OpenReverseArrow ? -direction : direction;
                        Point tip = style == LineEndingsStyle.OpenReverseArrow ? position - (direction * length) : position;
                        Point back = tip - (pointing * length);
                        Point left = back + (normal * halfWidth);
                        Point right = back - (normal * halfWidth);
                        StreamGeometry geometry = new StreamGeometry();
                        using (StreamGeometryContext context = geometry.Open())
                        {
                            bool closed = style == LineEndingsStyle.ClosedArrow;
                            context.BeginFigure(left, closed, closed);
                            context.LineTo(tip, true, false);
                            context.LineTo(right, true, false);
                        }

                        geometry.Freeze();
                        if (moveLineEnd && style == LineEndingsStyle.ClosedArrow)
                        {
                            lineEnd = back;
                        }

                        return geometry;
                    }

                default:
                    return Geometry.Empty;
            }
        }

        #endregion

        #region Text

        public double FontSize
        {
            get
            {
                return fontSize;
            }

            set
            {
                if (fontSize != value)
                {
                    fontSize = value;
                    OnVisualPropertyChanged(nameof(FontSize));
                }
            }
        }

        public FontFamily FontFamily
        {
            get
            {
                return fontFamily;
            }

            set
            {
                fontFamily = value;
                OnVisualPropertyChanged(nameof(FontFamily));
            }
        }

        public FontStyle FontStyle { get; set; } = FontStyles.Normal;

        public FontWeight FontWeight { get; set; } = FontWeights.Normal;

        public FontStretch FontStretch { get; set; } = FontStretches.Normal;

        private bool isFontUppercase = false;

        /// <summary>Whether the text is shown in capitals.</summary>
        public bool IsFontUppercase
        {
            get => isFontUppercase;
            set
            {
                if (isFontUppercase != value)
                {
                    isFontUppercase = value;
                    OnVisualPropertyChanged(nameof(IsFontUppercase));
                }
            }
        }

        private bool isFontSmallCaps = false;

        /// <summary>Whether the text is shown in small capitals.</summary>
        public bool IsFontSmallCaps
        {
            get => isFontSmallCaps;
            set
            {
                if (isFontSmallCaps != value)
                {
                    isFontSmallCaps = value;
                    OnVisualPropertyChanged(nameof(IsFontSmallCaps));
                }
            }
        }

        private bool isFontStrikethrough = false;

        /// <summary>Whether the text is struck through.</summary>
        public bool IsFontStrikethrough
        {
            get => isFontStrikethrough;
            set
            {
                if (isFontStrikethrough != value)
                {
                    isFontStrikethrough = value;
                    OnVisualPropertyChanged(nameof(IsFontStrikethrough));
                }
            }
        }

        private bool isFontUnderline = false;

        /// <summary>Whether the text is underlined.</summary>
        public bool IsFontUnderline
        {
            get => isFontUnderline;
            set
            {
                if (isFontUnderline != value)
                {
                    isFontUnderline = value;
                    OnVisualPropertyChanged(nameof(IsFontUnderline));
                }
            }
        }

        private bool isTextScalable = true;

        /// <summary>Whether the text zooms with the image when the element does; false keeps its size on the screen.</summary>
        public bool IsTextScalable
        {
            get => isTextScalable;
            set
            {
                if (isTextScalable != value)
                {
                    isTextScalable = value;
                    OnVisualPropertyChanged(nameof(IsTextScalable));
                }
            }
        }

        /// <summary>Sets the font size (in image pixels).</summary>
        public void SetFontSize(double size)
        {
            FontSize = size;
        }

        /// <summary>The texts of the element.</summary>
        public GraphicElementTextCollection TextCollection
        {
            get
            {
                if (textCollection == null)
                {
                    textCollection = new GraphicElementTextCollection(this);
                }

                return textCollection;
            }

            set
            {
                textCollection = value;
            }
        }

        /// <summary>Where the texts sit relative to the element's bounds.</summary>
        public RelativePosition RelativeTextPosition
        {
            get
            {
                return relativeTextPosition;
            }

            set
            {
                if (relativeTextPosition != value)
                {
                    relativeTextPosition = value;
                    OnVisualPropertyChanged(nameof(RelativeTextPosition));
                }
            }
        }

        public TextRotationBehavior TextRotationBehavior
        {
            get
            {
                return textRotationBehavior;
            }

            set
            {
                if (textRotationBehavior != value)
                {
                    textRotationBehavior = value;
                    OnVisualPropertyChanged(nameof(TextRotationBehavior));
                }
            }
        }

        public TextAlignmentMode TextAlignmentMode
        {
            get
            {
                return textAlignmentMode;
            }

            set
            {
                if (textAlignmentMode != value)
                {
                    textAlignmentMode = value;
                    OnVisualPropertyChanged(nameof(TextAlignmentMode));
                }
            }
        }

        /// <summary>The measured value the element shows.</summary>
        public string MeasurementText
        {
            get
            {
                return measurementText;
            }

            set
            {
                if (measurementText != value)
                {
                    measurementText = value;
                    OnPropertyChanged(nameof(MeasurementText));
                }
            }
        }

        /// <summary>The metadata path the element's annotation text shows.</summary>
        public string DataSource
        {
            get
            {
                return dataSource;
            }

            set
            {
                if (dataSource != value)
                {
                    dataSource = value;
                    OnPropertyChanged(nameof(DataSource));
                }
            }
        }

        /// <summary>The text the data source gave.</summary>
        public string DataSourceText { get; set; }

        public bool IsAnnotationVisible
        {
            get
            {
                return isAnnotationVisible;
            }

            set
            {
                if (isAnnotationVisible != value)
                {
                    isAnnotationVisible = value;
                    EnableAnnotationText(value);
                    OnVisualPropertyChanged(nameof(IsAnnotationVisible));
                }
            }
        }

        public bool IsDisplayIdVisible
        {
            get
            {
                return isDisplayIdVisible;
            }

            set
            {
                if (isDisplayIdVisible != value)
                {
                    isDisplayIdVisible = value;
                    EnableIdText(value);
                    OnVisualPropertyChanged(nameof(IsDisplayIdVisible));
                }
            }
        }

        /// <summary>True when the texts are saved with the element.</summary>
        public bool IsTextSaved { get; set; }

        /// <summary>True to keep the texts where they are when the element is rendered.</summary>
        public bool IsTextPositionCheckDisabled { get; set; }

        #endregion

        #region Geometry state

        /// <summary>The geometry of the element.</summary>
        public Geometry Geometry
        {
            get
            {
                return GetGeometry();
            }
        }

        /// <summary>The rotation of the element in degrees.</summary>
        public double Rotation
        {
            get
            {
                return rotation;
            }

            set
            {
                if (rotation != value)
                {
                    rotation = value;
                    OnVisualPropertyChanged(nameof(Rotation));
                }
            }
        }

        /// <summary>The rotation of the element on screen: its own plus the one of the view it was last rendered in.</summary>
        public double AbsoluteRotation
        {
            get
            {
                return rotation + LastRenderRotation;
            }
        }

        public double CenterX
        {
            get
            {
                return GetBoundsCenterXCore();
            }
        }

        public double CenterY
        {
            get
            {
                return GetBoundsCenterYCore();
            }
        }

        /// <summary>The size an element is created with by a click.</summary>
        public virtual Size DefaultSize
        {
            get
            {
                return new Size(100.0, 100.0);
            }
        }

        /// <summary>True when the element is drawn with a rotate transform.</summary>
        public bool NeedsRotateTransform
        {
            get
            {
                return rotation != 0.0;
            }
        }

        public bool IsRotationEnable { get; set; } = true;

        public bool IsMovingEnabled { get; set; } = true;

        /// <summary>True when the element keeps its look when the view rotates.</summary>
        public bool IsViewerRotationIndependent { get; set; }

        /// <summary>False while the element is still being drawn.</summary>
        public bool IsDrawingFinished { get; set; } = true;

        /// <summary>The scale of the last render.</summary>
        public double LastRenderScale { get; protected set; } = 1.0;

        /// <summary>The rotation of the view at the last render.</summary>
        public double LastRenderRotation { get; protected set; }

        /// <summary>The animation of the element.</summary>
        public GraphicElementAnimationData AnimationData
        {
            get
            {
                return animationData;
            }

            set
            {
                animationData = value;
            }
        }

        /// <summary>The animation of the element, if it has one.</summary>
        public GraphicAnimationBase Animation
        {
            get
            {
                return animationData?.Animation;
            }
        }

        #endregion

        #region Handles

        /// <summary>The size of the handles in screen pixels.</summary>
        public double HandleSize
        {
            get
            {
                return handleSize;
            }

            set
            {
                handleSize = value;
            }
        }

        public Visibility HandleVisibility
        {
            get
            {
                return handleVisibility;
            }

            set
            {
                if (handleVisibility != value)
                {
                    handleVisibility = value;
                    OnPropertyChanged(nameof(HandleVisibility));
                }
            }
        }

        /// <summary>True when the handles shrink for small elements.</summary>
        public bool IsAutoShrinkHandle { get; set; }

        /// <summary>The handles that belong to the element's own points.</summary>
        public HandleCollection GetFreeHandles()
        {
            return GetHandlesCore();
        }

        /// <summary>The cursor turned by the element's rotation to the nearest of the sizing cursors.</summary>
        public Cursor GetRotatedCursor(Cursor cursor)
        {
            Cursor[] ring = { Cursors.SizeNS, Cursors.SizeNESW, Cursors.SizeWE, Cursors.SizeNWSE };
            int index = Array.IndexOf(ring, cursor);
            if (index < 0)
            {
                return cursor;
            }

            double angle = GraphicsHelper.NormalizeAngle(AbsoluteRotation);
            int steps = (int)Math.Round(angle / 45.0);
            return ring[(((index - steps) % 4) + 4) % 4];
        }

        /// <summary>The cursor shown over a rotation handle.</summary>
        public Cursor GetRotationHoverCursor()
        {
            return Cursors.Hand;
        }

        /// <summary>The geometry of a handle at the point: a square for the corners and sides, a circle for points and the centre.</summary>
        public Geometry CreateHandleGeometry(Point point, GeometryOrientation orientation)
        {
            double size = handleSize;
            if (orientation == GeometryOrientation.Point || orientation == GeometryOrientation.Center)
            {
                return new EllipseGeometry(point, size, size);
            }

            return new RectangleGeometry(new Rect(point.X - size, point.Y - size, 2 * size, 2 * size));
        }

        /// <summary>The handle that rotates the element, above the top centre of its bounds.</summary>
        public Handle GetRotationHandle(object context)
        {
            Rect bounds = Bounds;
            Point point = bounds.IsEmpty ? new Point() : new Point(bounds.X + (bounds.Width / 2.0), bounds.Y - (4 * handleSize));
            return new Handle(this, context, new EllipseGeometry(point, handleSize, handleSize), Cursors.Hand);
        }

        #endregion

        #region Notification

        protected void OnVisualChanged()
        {
            OnVisualPropertyChanged("Visual");
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            OnPropertyChanged(propertyName);
        }

        /// <summary>Raises <see cref="Unselected"/>.</summary>
        public void Unselect()
        {
            Unselected?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The name of the property the expression reads.</summary>
        protected static string GetPropertyName<T>(Expression<Func<T>> property)
        {
            return PropertySupport.ExtractPropertyName(property);
        }

        /// <summary>Hands a changed property of this element on to a part element that shows it too.</summary>
        protected void ResyncProperty(string propertyName, GraphicElement target)
        {
            if (target == null || propertyName == null)
            {
                return;
            }

            switch (propertyName)
            {
                case nameof(Stroke):
                    target.Stroke = Stroke;
                    break;
                case nameof(Fill):
                    target.Fill = Fill;
                    break;
                case nameof(StrokeThickness):
                    target.StrokeThickness = StrokeThickness;
                    break;
                case nameof(LineDrawStyle):
                    target.LineDrawStyle = LineDrawStyle;
                    break;
                case nameof(FontSize):
                    target.FontSize = FontSize;
                    break;
                case nameof(Opacity):
                    target.Opacity = Opacity;
                    break;
                case nameof(StrokeZoomWithImage):
                    target.StrokeZoomWithImage = StrokeZoomWithImage;
                    break;
            }
        }

        #endregion

        /// <summary>Adds the description of a group of values to the list.</summary>
        public static void AddParameter(List<ParameterDescription> descriptions, string groupId, string title, ParameterDescriptionItems items)
        {
            descriptions.Add(new ParameterDescription(groupId, title, items));
        }
    }
}
