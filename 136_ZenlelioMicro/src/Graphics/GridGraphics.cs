/*
 * Draws a measuring overlay over a frame (grid lines, concentric circles, a centre cross and a
 * tick scale) and lets the same shapes be hit-tested, copied, saved and restored. Frame size and
 * cell size drive all of it: rows and columns are derived from them, the cross, circles and
 * centre-origin lines are placed around the frame centre, and the field-of-view size converts
 * frame units into scale labels. RenderCore shifts drawing by OffsetX/OffsetY and calls the draw
 * helpers in a fixed order. IntersectsRectCore moves the test rectangle the opposite way and
 * checks it against geometries from matching Get...Geometry helpers. Each stroke brush is kept
 * twice, as assigned and as a frozen copy, and the frozen copy is what is returned, drawn and
 * saved. Setting ActualSubsetBounds moves the grid by updating the offsets.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Imaging.Resources;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// Represents the grid graphic element.
    /// </summary>
    public class GridGraphics : GraphicElement, IHasSubsetBounds
    {
        /// <summary>
        /// The category of the grid graphic element.
        /// </summary>
        [LocalizationKeyConstant(GroupKey = "GraphicElement")]
        public const string TheCategory = "GridGraphics";

        /// <summary>
        /// Number of concentric circles; they are only drawn or hit-tested when the origin is
        /// Center, with radii at 1 to n times the circle spacing.
        /// </summary>
        private int circlesCount = 1;
        private bool horizontalLinesVisible = true;
        private bool verticalLinesVisible = true;
        private bool circlesVisible = true;
        private bool crossVisible = true;
        private bool scaleVisible = true;
        private bool gridDivisionVisible = false;
        /// <summary>
        /// Each of the three stroke groups (cross, grid, circle) keeps a thickness, the brush as
        /// last assigned, a frozen copy of that brush and a line style; the frozen copy is what the
        /// getter returns and what rendering and saving use.
        /// </summary>
        private double crossStrokeThickness = 2;
        /// <summary>
        /// Starts as a frozen copy of the red brush, so the getter hands out a frozen brush before
        /// any setter has run.
        /// </summary>
        private Brush crossFrozenStroke = Brushes.Red.GetAsFrozen() as Brush;
        private Brush crossStroke = Brushes.Red;
        private LineDrawStyle crossLineDrawStyle = LineDrawStyle.Solid;
        private double gridStrokeThickness = 1;
        private Brush gridFrozenStroke = Brushes.Red.GetAsFrozen() as Brush;
        private Brush gridStroke = Brushes.Red;
        private LineDrawStyle gridLineDrawStyle = LineDrawStyle.Solid;
        private double circleStrokeThickness = 1;
        private Brush circleFrozenStroke = Brushes.Red.GetAsFrozen() as Brush;
        private Brush circleStroke = Brushes.Red;
        private LineDrawStyle circleLineDrawStyle = LineDrawStyle.Solid;
        /// <summary>
        /// Derived from frame size over cell size, rounded, by InitializeGridRowColumns and the
        /// grid-size change handlers; values assigned through Rows or Columns are overwritten the
        /// next time either size changes.
        /// </summary>
        private int rows;
        private int columns;
        /// <summary>
        /// Defaults to (0,0), which is not Size.Empty, so the row/column handlers already run
        /// before a real frame size is set.
        /// </summary>
        private Size frameSize;
        /// <summary>
        /// Frame width compared with this width gives frame units per field-of-view unit for the
        /// scale and the cell-size label; a width of zero or less suppresses both labels.
        /// </summary>
        private Size fieldOfViewSize;
        /// <summary>
        /// Cell size in frame units; InitializeGridRowColumns can shrink it to fit the frame.
        /// </summary>
        private Size gridSize = new Size(30, 30);
        /// <summary>
        /// Size.Empty marks that no physical size is set; saving omits it while empty and loading
        /// only replaces it when the element exists.
        /// </summary>
        private Size physicalGridSize = Size.Empty;
        /// <summary>
        /// Chooses between laying lines out from the top-left corner and from the frame centre;
        /// circles exist only for Center.
        /// </summary>
        private OriginPosition startPoisition = OriginPosition.Center;
        /// <summary>
        /// Translation of the whole grid, pushed in RenderCore and reversed in IntersectsRectCore;
        /// ActualSubsetBounds also writes it.
        /// </summary>
        private double offsetX;
        private double offsetY;
        /// <summary>
        /// SelectedUnit and IsSynchronized raise OnPropertyChanged rather than
        /// OnVisualPropertyChanged.
        /// </summary>
        private ScalingUnit selectedUnit;
        private bool isSynchronized;

        /// <summary>
        /// Last subset bounds assigned; its start point becomes the offsets.
        /// </summary>
        private Zenlelio.Micro.Imaging.SubsetBounds actualSubsetBounds;

        /// <summary>
        /// Initializes a new instance of the <see cref="GridGraphics"/> class.
        /// </summary>
        public GridGraphics()
            : base(TheCategory)
        {
            SetMetadata(new GraphicElementMetadata(GraphicElementMetadata.GraphicElementFeatures.HasLines));
            // With StrokeZoomWithImage false, GetPen divides stroke thickness by the render
            // context's Scale.
            StrokeZoomWithImage = false;
            DoesModificationAffectDocumentSaving = false;
            // Rotation is disabled here, and GetRotateTransformCore in any case pins the reference
            // point to the top-left of Bounds.
            IsRotationEnable = false;
            IsViewerRotationIndependent = true;
        }

        /// <summary>
        /// Gets or sets the rows.
        /// </summary>
        /// <value>
        /// The rows.
        /// </value>
        public int Rows
        {
            get
            {
                return this.rows;
            }

            set
            {
                // Most setters in this class follow this pattern: the change notice is raised only
                // when the value differs, so assigning the same value is silent.
                if (this.rows != value)
                {
                    // Rows can be set directly, but FrameSize, GridSize, GridWidth, GridHeight and
                    // loading all recompute it from the sizes.
                    this.rows = value;
                    this.OnVisualPropertyChanged("Rows");
                }
            }
        }

        /// <summary>
        /// Gets or sets the columns.
        /// </summary>
        /// <value>
        /// The columns.
        /// </value>
        public int Columns
        {
            get
            {
                return this.columns;
            }

            set
            {
                if (this.columns != value)
                {
                    this.columns = value;
                    this.OnVisualPropertyChanged("Columns");
                }
            }
        }

        /// <summary>
        /// Gets or sets the circles count.
        /// </summary>
        /// <value>
        /// The circles count.
        /// </value>
        public int CirclesCount
        {
            get
            {
                return this.circlesCount;
            }

            set
            {
                // Zero or a negative count draws no circles, because the drawing loop runs from 1
                // up to this value.
                if (this.circlesCount != value)
                {
                    this.circlesCount = value;
                    this.OnVisualPropertyChanged("CirclesCount");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the horizontal lines are visible.
        /// </summary>
        /// <value>
        /// <c>True</c> if the horizontal lines are <c>visible</c>; otherwise, <c>false</c>.
        /// </value>
        public bool HorizontalLinesVisible
        {
            get
            {
                return this.horizontalLinesVisible;
            }

            set
            {
                if (this.horizontalLinesVisible != value)
                {
                    this.horizontalLinesVisible = value;
                    this.OnVisualPropertyChanged("HorizontalLinesVisible");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the vertical lines are visible.
        /// </summary>
        /// <value>
        /// <c>True</c> if the vertical lines are <c>visible</c>; otherwise, <c>false</c>.
        /// </value>
        public bool VerticalLinesVisible
        {
            get
            {
                return this.verticalLinesVisible;
            }

            set
            {
                if (this.verticalLinesVisible != value)
                {
                    this.verticalLinesVisible = value;
                    this.OnVisualPropertyChanged("VerticalLinesVisible");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the circles are visible.
        /// </summary>
        /// <value>
        ///   <c>True</c> if the circles are <c>visible</c>; otherwise, <c>false</c>.
        /// </value>
        public bool CirclesVisible
        {
            get
            {
                return this.circlesVisible;
            }

            set
            {
                if (this.circlesVisible != value)
                {
                    this.circlesVisible = value;
                    OnVisualPropertyChanged("CirclesVisible");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the cross is visible.
        /// </summary>
        /// <value>
        /// <c>True</c> if the cross is <c>visible</c>; otherwise, <c>false</c>.
        /// </value>
        public bool CrossVisible
        {
            get
            {
                return this.crossVisible;
            }

            set
            {
                if (this.crossVisible != value)
                {
                    this.crossVisible = value;
                    this.OnVisualPropertyChanged("CrossVisible");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the scale is visible.
        /// </summary>
        /// <value>
        /// <c>True</c> if the scale is <c>visible</c>; otherwise, <c>false</c>.
        /// </value>
        public bool ScaleVisible
        {
            get
            {
                return this.scaleVisible;
            }

            set
            {
                if (this.scaleVisible != value)
                {
                    this.scaleVisible = value;
                    this.OnVisualPropertyChanged("ScaleVisible");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the grid cell size is visible.
        /// </summary>
        /// <value>
        ///   <c>True</c> if the grid cell size is <c>visible</c>; otherwise, <c>false</c>.
        /// </value>
        public bool GridDivisionVisible
        {
            get
            {
                return this.gridDivisionVisible;
            }

            set
            {
                if (this.gridDivisionVisible != value)
                {
                    this.gridDivisionVisible = value;
                    this.OnVisualPropertyChanged("GridDivisionVisible");
                }
            }
        }

        /// <summary>
        /// Gets or sets the cross stroke thickness.
        /// </summary>
        /// <value>
        /// The cross stroke thickness.
        /// </value>
        public double CrossStrokeThickness
        {
            get
            {
                return this.crossStrokeThickness;
            }

            set
            {
                if (this.crossStrokeThickness != value)
                {
                    this.crossStrokeThickness = value;
                    this.OnVisualPropertyChanged("CrossStrokeThickness");
                }
            }
        }

        /// <summary>
        /// Gets or sets the cross stroke.
        /// </summary>
        /// <value>
        /// The cross stroke.
        /// </value>
        public Brush CrossStroke
        {
            get
            {
                return this.crossFrozenStroke;
            }

            set
            {
                // The comparison is against the brush last assigned, not the frozen copy the
                // getter returns, so a brush read from the getter and assigned back is a different
                // instance whenever the stored brush was not already frozen; value must not be
                // null because CanFreeze is read from it.
                if (this.crossStroke != value)
                {
                    this.crossStroke = value;
                    // A brush that cannot be frozen, for example one with bindings or animations,
                    // is first cloned at its current value, which gives a freezable snapshot.
                    if (this.crossStroke.CanFreeze)
                    {
                        this.crossFrozenStroke = this.crossStroke.GetAsFrozen() as Brush;
                    }
                    else
                    {
                        this.crossFrozenStroke = this.crossStroke.CloneCurrentValue().GetAsFrozen() as Brush;
                    }

                    this.OnVisualPropertyChanged("CrossStroke");
                }
            }
        }

        /// <summary>
        /// Gets or sets the cross line draw style.
        /// </summary>
        /// <value>
        /// The cross line draw style.
        /// </value>
        public LineDrawStyle CrossLineDrawStyle
        {
            get
            {
                return this.crossLineDrawStyle;
            }

            set
            {
                if (this.crossLineDrawStyle != value)
                {
                    this.crossLineDrawStyle = value;
                    this.OnVisualPropertyChanged("CrossLineDrawStyle");
                }
            }
        }

        /// <summary>
        /// Gets or sets the grid stroke thickness.
        /// </summary>
        /// <value>
        /// The grid stroke thickness.
        /// </value>
        public double GridStrokeThickness
        {
            get
            {
                return this.gridStrokeThickness;
            }

            set
            {
                if (this.gridStrokeThickness != value)
                {
                    this.gridStrokeThickness = value;
                    this.OnVisualPropertyChanged("GridStrokeThickness");
                }
            }
        }

        /// <summary>
        /// Gets or sets the grid stroke.
        /// </summary>
        /// <value>
        /// The grid stroke.
        /// </value>
        public Brush GridStroke
        {
            get
            {
                return this.gridFrozenStroke;
            }

            set
            {
                // Same frozen-copy handling as CrossStroke.
                if (this.gridStroke != value)
                {
                    this.gridStroke = value;
                    if (this.gridStroke.CanFreeze)
                    {
                        this.gridFrozenStroke = this.gridStroke.GetAsFrozen() as Brush;
                    }
                    else
                    {
                        this.gridFrozenStroke = this.gridStroke.CloneCurrentValue().GetAsFrozen() as Brush;
                    }

                    this.OnVisualPropertyChanged("GridStroke");
                }
            }
        }

        /// <summary>
        /// Gets or sets the grid line draw style.
        /// </summary>
        /// <value>
        /// The grid line draw style.
        /// </value>
        public LineDrawStyle GridLineDrawStyle
        {
            get
            {
                return this.gridLineDrawStyle;
            }

            set
            {
                if (this.gridLineDrawStyle != value)
                {
                    this.gridLineDrawStyle = value;
                    this.OnVisualPropertyChanged("GridLineDrawStyle");
                }
            }
        }

        /// <summary>
        /// Gets or sets the circle stroke thickness.
        /// </summary>
        /// <value>
        /// The circle stroke thickness.
        /// </value>
        public double CircleStrokeThickness
        {
            get
            {
                return this.circleStrokeThickness;
            }

            set
            {
                if (this.circleStrokeThickness != value)
                {
                    this.circleStrokeThickness = value;
                    this.OnVisualPropertyChanged("CircleStrokeThickness");
                }
            }
        }

        /// <summary>
        /// Gets or sets the circle stroke.
        /// </summary>
        /// <value>
        /// The circle stroke.
        /// </value>
        public Brush CircleStroke
        {
            get
            {
                return this.circleFrozenStroke;
            }

            set
            {
                // Same frozen-copy handling as CrossStroke.
                if (this.circleStroke != value)
                {
                    this.circleStroke = value;
                    if (this.circleStroke.CanFreeze)
                    {
                        this.circleFrozenStroke = this.circleStroke.GetAsFrozen() as Brush;
                    }
                    else
                    {
                        this.circleFrozenStroke = this.circleStroke.CloneCurrentValue().GetAsFrozen() as Brush;
                    }

                    this.OnVisualPropertyChanged("CircleStroke");
                }
            }
        }

        /// <summary>
        /// Gets or sets the circle line draw style.
        /// </summary>
        /// <value>
        /// The circle line draw style.
        /// </value>
        public LineDrawStyle CircleLineDrawStyle
        {
            get
            {
                return this.circleLineDrawStyle;
            }

            set
            {
                if (this.circleLineDrawStyle != value)
                {
                    this.circleLineDrawStyle = value;
                    this.OnVisualPropertyChanged("CircleLineDrawStyle");
                }
            }
        }

        /// <summary>
        /// Gets or sets the width of the grid.
        /// </summary>
        /// <value>
        /// The width of the grid.
        /// </value>
        public double GridWidth
        {
            get
            {
                return this.gridSize.Width;
            }

            set
            {
                if (this.gridSize.Width != value)
                {
                    // Writing gridSize.Width in place works because gridSize is a field; the same
                    // write through the GridSize property would not compile, since Size is a
                    // struct.
                    this.gridSize.Width = value;
                    // Columns are recomputed before the visual change is raised, so listeners see
                    // a column count that matches the new width.
                    this.OnGridWidthChanged();
                    this.OnVisualPropertyChanged("GridWidth");
                }
            }
        }

        /// <summary>
        /// Gets or sets the height of the grid.
        /// </summary>
        /// <value>
        /// The height of the grid.
        /// </value>
        public double GridHeight
        {
            get
            {
                return this.gridSize.Height;
            }

            set
            {
                if (this.gridSize.Height != value)
                {
                    this.gridSize.Height = value;
                    // Rows follow the new height, mirroring GridWidth.
                    this.OnGridHeightChanged();
                    this.OnVisualPropertyChanged("GridHeight");
                }
            }
        }

        /// <summary>
        /// Gets or sets the size of the grid.
        /// </summary>
        /// <value>
        /// The size of the grid.
        /// </value>
        public Size GridSize
        {
            get
            {
                return this.gridSize;
            }

            set
            {
                if (this.gridSize != value)
                {
                    this.gridSize = value;
                    // Both counts are recomputed because either dimension may have changed.
                    this.OnGridWidthChanged();
                    this.OnGridHeightChanged();
                    this.OnVisualPropertyChanged("GridSize");
                }
            }
        }

        /// <summary>
        /// Gets or sets the size of the physical grid.
        /// </summary>
        /// <value>
        /// The size of the physical grid.
        /// </value>
        public Size PhysicalGridSize
        {
            get
            {
                return this.physicalGridSize;
            }

            set
            {
                // No equality check and no change notice; the physical size is only stored, copied
                // and persisted.
                this.physicalGridSize = value;
            }
        }

        /// <summary>
        /// Gets or sets the width of the physical grid.
        /// </summary>
        /// <value>
        /// The width of the physical grid.
        /// </value>
        public double PhysicalGridWidth
        {
            get
            {
                return this.physicalGridSize.Width;
            }

            set
            {
                // Setting Width on Size.Empty throws in WPF, so an empty size is first replaced by
                // (0,0); the other dimension then stays 0 until it is set.
                if (this.physicalGridSize.IsEmpty)
                {
                    this.physicalGridSize = new Size();
                }

                this.physicalGridSize.Width = value;
            }
        }

        /// <summary>
        /// Gets or sets the height of the physical grid.
        /// </summary>
        /// <value>
        /// The height of the physical grid.
        /// </value>
        public double PhysicalGridHeight
        {
            get
            {
                return this.physicalGridSize.Height;
            }

            set
            {
                // Same Size.Empty guard as PhysicalGridWidth.
                if (this.physicalGridSize.IsEmpty)
                {
                    this.physicalGridSize = new Size();
                }

                this.physicalGridSize.Height = value;
            }
        }

        /// <summary>
        /// Gets or sets the size of the frame.
        /// </summary>
        /// <value>
        /// The size of the frame.
        /// </value>
        public Size FrameSize
        {
            get
            {
                return this.frameSize;
            }

            set
            {
                if (this.frameSize != value)
                {
                    this.frameSize = value;
                    // InitializeGridRowColumns may shrink the cell size to fit the new frame and
                    // recomputes rows and columns, all before the notice is raised.
                    this.InitializeGridRowColumns();
                    this.OnVisualPropertyChanged("FrameSize");
                }
            }
        }

        /// <summary>
        /// Gets or sets the size of the field of view.
        /// </summary>
        /// <value>
        /// The size of the field of view.
        /// </value>
        public Size FieldOfViewSize
        {
            get
            {
                return this.fieldOfViewSize;
            }

            set
            {
                if (this.fieldOfViewSize != value)
                {
                    // Only the scale and cell-size labels read this, so nothing else is
                    // recomputed.
                    this.fieldOfViewSize = value;
                    this.OnVisualPropertyChanged("FieldOfViewSize");
                }
            }
        }

        /// <summary>
        /// Gets or sets the start poisition.
        /// </summary>
        /// <value>
        /// The start poisition.
        /// </value>
        public OriginPosition StartPoisition
        {
            get
            {
                return this.startPoisition;
            }

            set
            {
                if (this.startPoisition != value)
                {
                    // Rows and columns stay as they are; the origin changes only how lines are
                    // placed and whether circles appear.
                    this.startPoisition = value;
                    this.OnVisualPropertyChanged("StartPoisition");
                }
            }
        }

        /// <summary>
        /// Gets or sets the offset for X-axis of grid.
        /// </summary>
        /// <value>
        /// The offset X.
        /// </value>
        public double OffsetX
        {
            get
            {
                return this.offsetX;
            }

            set
            {
                if (this.offsetX != value)
                {
                    this.offsetX = value;
                    this.OnVisualPropertyChanged("OffsetX");
                }
            }
        }

        /// <summary>
        /// Gets or sets the offset for Y-axis of grid.
        /// </summary>
        /// <value>
        /// The offset y.
        /// </value>
        public double OffsetY
        {
            get
            {
                return this.offsetY;
            }

            set
            {
                if (this.offsetY != value)
                {
                    this.offsetY = value;
                    this.OnVisualPropertyChanged("OffsetY");
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected unit for grid.
        /// </summary>
        /// <value>
        /// The selected unit.
        /// </value>
        public ScalingUnit SelectedUnit
        {
            get
            {
                return this.selectedUnit;
            }

            set
            {
                if (this.selectedUnit != value)
                {
                    this.selectedUnit = value;
                    // Raised through OnPropertyChanged, not OnVisualPropertyChanged.
                    this.OnPropertyChanged("SelectedUnit");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is synchronized.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is synchronized; otherwise, <c>false</c>.
        /// </value>
        public bool IsSynchronized
        {
            get
            {
                return this.isSynchronized;
            }

            set
            {
                if (this.isSynchronized != value)
                {
                    this.isSynchronized = value;
                    // Raised through OnPropertyChanged, not OnVisualPropertyChanged.
                    this.OnPropertyChanged("IsSynchronized");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this grid should be positioned at default position.
        /// </summary>
        public bool SetDefaultPosition { get; set; }

        /// <summary>
        /// Gets the bounds core.
        /// </summary>
        /// <returns>Bounds of element.</returns>
        protected override Rect GetBoundsCore()
        {
            // The bounds cover one cell at the offset, not the whole frame: offset (10, 20) with a
            // 30x30 cell gives Rect(10, 20, 30, 30).
            return new Rect(this.OffsetX, this.OffsetY, this.GridWidth, this.GridHeight);
        }

        /// <summary>
        /// Renders the element into the content drawing context.
        /// </summary>
        /// <param name="drawingContext">The drawing context.</param>
        /// <param name="renderContext">The render context.</param>
        protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            if (drawingContext == null)
            {
                throw new ArgumentNullException("drawingContext");
            }

            if (renderContext == null)
            {
                throw new ArgumentNullException("renderContext");
            }

            // All helpers draw in frame-local coordinates with (0,0) at the grid's top-left, so
            // the offset is pushed once here and popped after the last helper; a Push without its
            // Pop would leave later drawing on this context shifted.
            TranslateTransform translateTransform = new TranslateTransform(this.OffsetX, this.OffsetY);
            drawingContext.PushTransform(translateTransform);
            // The call order sets stacking: grid lines first, then circles and the cross, with the
            // scale on top.
            DrawGrid(drawingContext, renderContext);
            DrawCircles(drawingContext, renderContext);
            DrawCross(drawingContext, renderContext);
            DrawScale(drawingContext, renderContext);
            drawingContext.Pop();
        }

        /// <summary>
        /// Intersects with rectangle.
        /// </summary>
        /// <param name="rect">The rectangle.</param>
        /// <returns><c>true</c> if the specified rectangle intersects; otherwise, <c>false</c>.</returns>
        protected override bool IntersectsRectCore(Zenlelio.Micro.Utilities.RotatedRect rect)
        {
            // The rectangle arrives in the same space as the offset grid, while the geometries
            // below are built at the origin, so the rectangle is translated by the negative offset
            // instead of moving every geometry.
            RectangleGeometry rectangleGeometry = rect.ToGeometry();
            if (rectangleGeometry != null)
            {
                // Working on a clone leaves the geometry from ToGeometry unaltered and lets a new
                // Transform be set even if that geometry was frozen.
                rectangleGeometry = rectangleGeometry.CloneCurrentValue();
                TransformGroup transformGroup = new TransformGroup();
                // Any transform the rectangle already carries is applied first and the translation
                // after it; Identity stands in when there is none.
                transformGroup.Children.Add(rectangleGeometry.Transform ?? System.Windows.Media.Transform.Identity);
                transformGroup.Children.Add(new TranslateTransform(-this.OffsetX, -this.OffsetY));
                rectangleGeometry.Transform = transformGroup;
            }

            // Geometries are tested in turn and the first hit returns; the visibility flags are
            // not consulted here, and a null rectangle geometry makes every check false.
            Geometry horizontalLinesGeometry = this.GetHorizontalLinesGeometry();
            if (IntersectGeometry(rectangleGeometry, horizontalLinesGeometry))
            {
                return true;
            }

            Geometry verticalLinesGeometry = this.GetVerticalLinesGeometry();
            if (IntersectGeometry(rectangleGeometry, verticalLinesGeometry))
            {
                return true;
            }

            // The circles geometry is null unless the origin is Center, which counts as no hit.
            Geometry circlesGeometry = this.GetCirclesGeometry();
            if (IntersectGeometry(rectangleGeometry, circlesGeometry))
            {
                return true;
            }

            Geometry crossGeometry = this.GetCrossGeometry();
            if (IntersectGeometry(rectangleGeometry, crossGeometry))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Copy geometry properties from given instance.
        /// </summary>
        /// <param name="sourceElement">The geometry object to copy from.</param>
        protected override void CopyGeometryFromCore(GraphicElement sourceElement)
        {
            // Only another GridGraphics is copied; any other source leaves this element unchanged.
            GridGraphics grid = sourceElement as GridGraphics;
            if (grid != null)
            {
                // Most values go straight into fields without change notices; the stroke brushes
                // go through their setters so the frozen copies are rebuilt, and IsSynchronized
                // and SelectedUnit go through setters that notify. Offsets, field of view and
                // subset bounds are not copied, and rows and columns are taken as they are rather
                // than recomputed.
                this.columns = grid.Columns;
                this.rows = grid.Rows;
                this.circlesCount = grid.CirclesCount;
                this.horizontalLinesVisible = grid.HorizontalLinesVisible;
                this.verticalLinesVisible = grid.VerticalLinesVisible;
                this.circlesVisible = grid.CirclesVisible;
                this.crossVisible = grid.CrossVisible;
                this.scaleVisible = grid.ScaleVisible;
                this.gridDivisionVisible = grid.GridDivisionVisible;
                this.crossStrokeThickness = grid.CrossStrokeThickness;
                this.CrossStroke = grid.CrossStroke;
                this.crossLineDrawStyle = grid.CrossLineDrawStyle;
                this.gridStrokeThickness = grid.GridStrokeThickness;
                this.GridStroke = grid.GridStroke;
                this.gridLineDrawStyle = grid.GridLineDrawStyle;
                this.circleStrokeThickness = grid.CircleStrokeThickness;
                this.CircleStroke = grid.CircleStroke;
                this.circleLineDrawStyle = grid.CircleLineDrawStyle;
                // Cell and frame sizes are copied together with the row and column counts, so the
                // counts stay consistent with the copied sizes.
                this.gridSize = grid.GridSize;
                this.startPoisition = grid.StartPoisition;
                this.frameSize = grid.FrameSize;
                this.Visibility = grid.Visibility;
                this.IsSynchronized = grid.IsSynchronized;
                this.SelectedUnit = grid.selectedUnit;
                this.PhysicalGridSize = grid.PhysicalGridSize;
            }
        }

        /// <summary>
        /// Copy render properties form the given element to the current element.
        /// </summary>
        /// <param name="referenceElement">The reference element.</param>
        /// <param name="raisePropertyChangedEvent">if set to <c>true</c> then raise corresponding event, otherwise do not raise event.</param>
        protected override void CopyRenderPropertiesFromCore(GraphicElement referenceElement, bool raisePropertyChangedEvent = false)
        {
            // Render properties and geometry are copied by the same routine.
            CopyGeometryFromCore(referenceElement);
        }

        /// <summary>
        /// Gets the rotate transform on given position.
        /// </summary>
        /// <param name="referencePoint">The reference position.</param>
        /// <param name="forMousePosition">if set to <c>true</c> transform is for mouse position otherwise <c>false</c>.</param>
        /// <returns>Transform object.</returns>
        protected override Transform GetRotateTransformCore(Point referencePoint, bool forMousePosition = false)
        {
            Rect rect = this.Bounds;
            // Whatever reference point is passed is replaced by the top-left of Bounds, the offset
            // position, so rotation is always taken about the grid's corner.
            referencePoint = new Point(rect.X, rect.Y);
            return base.GetRotateTransformCore(referencePoint, forMousePosition);
        }

        /// <summary>
        /// The core implementation to load layer.
        /// </summary>
        /// <param name="st">The IXStorage instance.</param>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            // Everything lives under a Geometry element; if it is missing, nothing is changed.
            IXStorage subStorage = st.GetElement("Geometry");
            if (subStorage != null)
            {
                // Every read falls back to the current value, so absent entries keep what the
                // element already has; fields are written directly so that no notice is raised per
                // property.
                this.rows = subStorage.GetElementValue("Rows", this.Rows);
                this.columns = subStorage.GetElementValue("Columns", this.Columns);
                this.circlesCount = subStorage.GetElementValue("CirclesCount", this.CirclesCount);
                this.gridSize = PropertyConverter.GetSizeFromString(subStorage.GetElementValue("GridSize", string.Empty), this.GridSize);
                this.horizontalLinesVisible = subStorage.GetElementValue("HorizontalLinesVisible", this.HorizontalLinesVisible);
                this.verticalLinesVisible = subStorage.GetElementValue("VerticalLinesVisible", this.VerticalLinesVisible);
                this.circlesVisible = subStorage.GetElementValue("CirclesVisible", this.CirclesVisible);
                this.crossVisible = subStorage.GetElementValue("CrossVisible", this.CrossVisible);
                this.scaleVisible = subStorage.GetElementValue("ScaleVisible", this.ScaleVisible);
                this.gridDivisionVisible = subStorage.GetElementValue("GridDivisionVisible", this.GridDivisionVisible);
                this.crossStrokeThickness = subStorage.GetElementValue("CrossStrokeThickness", this.CrossStrokeThickness);
                // Brushes go through their setters so each parsed brush gets its frozen copy.
                this.CrossStroke = PropertyConverter.GetBrushFromInvariantString(subStorage.GetElementValue("CrossStroke", string.Empty), this.CrossStroke);
                this.crossLineDrawStyle = GraphicsPropertyConverter.GetLineDrawStyleFromInvariantString(subStorage.GetElementValue("CrossLineDrawStyle", string.Empty), this.CrossLineDrawStyle);
                this.gridStrokeThickness = subStorage.GetElementValue("GridStrokeThickness", this.GridStrokeThickness);
                this.GridStroke = PropertyConverter.GetBrushFromInvariantString(subStorage.GetElementValue("GridStroke", string.Empty), this.GridStroke);
                this.gridLineDrawStyle = GraphicsPropertyConverter.GetLineDrawStyleFromInvariantString(subStorage.GetElementValue("GridLineDrawStyle", string.Empty), this.GridLineDrawStyle);
                this.circleStrokeThickness = subStorage.GetElementValue("CircleStrokeThickness", this.CircleStrokeThickness);
                this.CircleStroke = PropertyConverter.GetBrushFromInvariantString(subStorage.GetElementValue("CircleStroke", string.Empty), this.CircleStroke);
                this.circleLineDrawStyle = GraphicsPropertyConverter.GetLineDrawStyleFromInvariantString(subStorage.GetElementValue("CircleLineDrawStyle", string.Empty), this.CircleLineDrawStyle);
                // StartPoisition and SelectedUnit are stored as enum names; an absent entry
                // defaults to Center or Pixel, and the current value is passed as the converter's
                // fallback.
                this.startPoisition = PropertyConverter.GetEnumFromString<OriginPosition>(subStorage.GetElementValue("StartPoisition", OriginPosition.Center.ToString()), this.StartPoisition);
                this.frameSize = PropertyConverter.GetSizeFromString(subStorage.GetElementValue("FrameSize", string.Empty), this.FrameSize);
                this.selectedUnit = PropertyConverter.GetEnumFromString<ScalingUnit>(subStorage.GetElementValue("SelectedUnit", ScalingUnit.Pixel.ToString()), this.SelectedUnit);
                this.isSynchronized = subStorage.GetElementValue("IsSynchronized", this.IsSynchronized);

                // Replaced only when present, so data without it keeps Size.Empty, matching
                // SaveToXmlCore, which omits an empty size.
                if (subStorage.HasElement("PhysicalGridSize"))
                {
                    this.PhysicalGridSize = PropertyConverter.GetSizeFromString(subStorage.GetElementValue("PhysicalGridSize", string.Empty), this.PhysicalGridSize);
                }

                // Rows and columns are recomputed from the loaded frame and cell sizes, overriding
                // the stored Rows and Columns unless frameSize is Size.Empty; one FrameSize notice
                // then stands in for all the field writes.
                this.InitializeGridRowColumns();
                this.OnVisualPropertyChanged("FrameSize");
            }
        }

        /// <summary>
        /// The core implementation to save layer.
        /// </summary>
        /// <param name="st">The IXStorage instance.</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            // Element names match the ones LoadFromXmlCore reads; offsets and field of view are
            // not written.
            IXStorage subStorage = st.OpenElement("Geometry");

            subStorage.SetElementValue("Rows", this.Rows);
            subStorage.SetElementValue("Columns", this.Columns);
            subStorage.SetElementValue("CirclesCount", this.CirclesCount);
            subStorage.SetElementValue("GridSize", PropertyConverter.GetInvariantStringFromSize(this.GridSize));
            subStorage.SetElementValue("HorizontalLinesVisible", this.HorizontalLinesVisible);
            subStorage.SetElementValue("VerticalLinesVisible", this.VerticalLinesVisible);
            subStorage.SetElementValue("CirclesVisible", this.CirclesVisible);
            subStorage.SetElementValue("CrossVisible", this.CrossVisible);
            subStorage.SetElementValue("ScaleVisible", this.ScaleVisible);
            subStorage.SetElementValue("GridDivisionVisible", this.GridDivisionVisible);
            subStorage.SetElementValue("CrossStrokeThickness", this.CrossStrokeThickness);
            // The frozen copy is serialised, the same brush the getter returns.
            subStorage.SetElementValue("CrossStroke", PropertyConverter.GetInvariantStringFromBrush(this.crossFrozenStroke));
            subStorage.SetElementValue("CrossLineDrawStyle", PropertyConverter.GetInvariantStringFromEnum<LineDrawStyle>(this.CrossLineDrawStyle));
            subStorage.SetElementValue("GridStrokeThickness", this.GridStrokeThickness);
            subStorage.SetElementValue("GridStroke", PropertyConverter.GetInvariantStringFromBrush(this.gridFrozenStroke));
            subStorage.SetElementValue("GridLineDrawStyle", PropertyConverter.GetInvariantStringFromEnum<LineDrawStyle>(this.GridLineDrawStyle));
            subStorage.SetElementValue("CircleStrokeThickness", this.CircleStrokeThickness);
            subStorage.SetElementValue("CircleStroke", PropertyConverter.GetInvariantStringFromBrush(this.circleFrozenStroke));
            subStorage.SetElementValue("CircleLineDrawStyle", PropertyConverter.GetInvariantStringFromEnum<LineDrawStyle>(this.CircleLineDrawStyle));
            subStorage.SetElementValue("StartPoisition", PropertyConverter.GetInvariantStringFromEnum<OriginPosition>(this.StartPoisition));
            subStorage.SetElementValue("FrameSize", PropertyConverter.GetInvariantStringFromSize(this.FrameSize));
            subStorage.SetElementValue("SelectedUnit", PropertyConverter.GetInvariantStringFromEnum<ScalingUnit>(this.SelectedUnit));
            subStorage.SetElementValue("IsSynchronized", this.IsSynchronized);

            // Size.Empty is left out, which LoadFromXmlCore treats as absent.
            if (!this.PhysicalGridSize.IsEmpty)
            {
                subStorage.SetElementValue("PhysicalGridSize", PropertyConverter.GetInvariantStringFromSize(this.PhysicalGridSize));
            }
        }

        private static bool IntersectGeometry(RectangleGeometry rectangleGeometry, Geometry geometry)
        {
            if (geometry != null && rectangleGeometry != null)
            {
                // Thin line and circle outlines are widened into 5-unit bands, 2.5 to each side,
                // so a rectangle that only comes near a line still counts.
                geometry = geometry.GetWidenedPathGeometry(new Pen(null, 5));
                var detail = geometry.FillContainsWithDetail(rectangleGeometry);
                // Intersects, FullyInside and FullyContains all count as a hit; Empty and
                // NotCalculated do not.
                if (detail != IntersectionDetail.Empty && detail != IntersectionDetail.NotCalculated)
                {
                    return true;
                }
            }

            return false;
        }

        private Pen GetPen(Brush stroke, double strokeThickness, LineDrawStyle lineStyle, RenderContext renderContext)
        {
            // None yields no pen at all, and callers pass that null straight to the drawing calls.
            if (lineStyle == LineDrawStyle.None)
            {
                return null;
            }

            Pen pen = null;
            if (strokeThickness > 0)
            {
                // Because the constructor sets StrokeZoomWithImage false, the usual path divides
                // by renderContext.Scale: thickness 2 at Scale 4 gives a 0.5-wide pen, and at
                // Scale 0.5 a 4-wide pen.
                if (this.StrokeZoomWithImage)
                {
                    pen = new Pen(stroke, strokeThickness);
                }
                else
                {
                    pen = new Pen(stroke, strokeThickness / renderContext.Scale);
                }
            }
            else
            {
                // A zero or negative thickness falls back to 1 divided by Scale, whatever
                // StrokeZoomWithImage is.
                pen = new Pen(stroke, 1.0 / renderContext.Scale);
            }

            if (lineStyle != LineDrawStyle.Solid)
            {
                // Solid keeps the pen's default dash style; other styles take a shared dash style
                // for that style.
                pen.DashStyle = SharedResources.GetDashStyle(lineStyle);
            }

            pen.LineJoin = PenLineJoin.Round;
            // Frozen so it cannot be changed once handed to the drawing context.
            pen.Freeze();
            return pen;
        }

        private Geometry GetHorizontalLinesGeometry()
        {
            // Only TopLeft and Center have layouts; any other origin yields null, which
            // IntersectGeometry treats as no hit.
            if (this.StartPoisition == OriginPosition.TopLeft)
            {
                return this.GetHorizontalLinesGeometryStartingFromTopLeft();
            }
            else if (this.StartPoisition == OriginPosition.Center)
            {
                return this.GetHorizontalLinesGeometryStartingFromCenter();
            }

            return null;
        }

        private Geometry GetVerticalLinesGeometry()
        {
            // Vertical counterpart of GetHorizontalLinesGeometry, with the same null result for
            // other origins.
            if (this.StartPoisition == OriginPosition.TopLeft)
            {
                return this.GetVerticalLinesGeometryStartingFromTopLeft();
            }
            else if (this.StartPoisition == OriginPosition.Center)
            {
                return this.GetVerticalLinesGeometryStartingFromCenter();
            }

            return null;
        }

        private Geometry GetCirclesGeometry()
        {
            if (this.StartPoisition == OriginPosition.Center)
            {
                // Circle spacing is the smaller cell side, so a 30x40 cell gives radii 30, 60, 90
                // and so on; unlike DrawCircles, this spacing is not capped at half the frame.
                double circleDistance = Math.Min(this.GridSize.Width, this.GridSize.Height);
                if (circleDistance <= 0 && this.CirclesCount > 0)
                {
                    // Fallback for a zero or negative cell size: the larger frame side over twice
                    // the count, so 640x480 with 4 circles gives 80 and radii 80 to 320, putting
                    // the outer circle at half the larger side.
                    circleDistance = Math.Max(this.FrameSize.Width, this.FrameSize.Height) / (2 * this.CirclesCount);
                }

                if (circleDistance > 0)
                {
                    // Circles are centred on the frame centre in frame-local coordinates, matching
                    // DrawCircles.
                    Point center = new Point(this.FrameSize.Width / 2, this.FrameSize.Height / 2);
                    GeometryGroup geometryGroup = new GeometryGroup();
                    // A count of zero or less leaves the group empty.
                    for (int index = 1; index <= this.circlesCount; index++)
                    {
                        double currentRadius = circleDistance * index;
                        geometryGroup.Children.Add(new EllipseGeometry(center, currentRadius, currentRadius));
                    }

                    geometryGroup.Freeze();
                    return geometryGroup;
                }
            }

            return null;
        }

        private Geometry GetCrossGeometry()
        {
            // Two open figures, one horizontal and one vertical, cross at the frame centre and
            // span the full frame.
            Point center = new Point(this.FrameSize.Width / 2, this.FrameSize.Height / 2);
            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext geometryContext = geometry.Open())
            {
                // With isFilled and isClosed false, each figure is a plain stroke, which
                // IntersectGeometry widens into a hit band.
                geometryContext.BeginFigure(new Point(0, center.Y), false, false);
                geometryContext.LineTo(new Point(FrameSize.Width, center.Y), true, true);
                geometryContext.BeginFigure(new Point(center.X, 0), false, false);
                geometryContext.LineTo(new Point(center.X, FrameSize.Height), true, true);
            }

            geometry.Freeze();
            return geometry;
        }

        private void InitializeGridRowColumns()
        {
            // Size.Empty means no frame yet, so neither the cell size nor the counts are touched.
            if (this.frameSize.IsEmpty)
            {
                return;
            }

            // A cell larger than the frame is clamped to the frame, or to 1 when that frame side
            // is 0 or less: a 0x0 frame with a 30x30 cell becomes a 1x1 cell and then 0 rows and 0
            // columns.
            if (this.frameSize.Height < this.gridSize.Height)
            {
                this.gridSize.Height = this.frameSize.Height > 0 ? this.frameSize.Height : 1;
            }

            if (this.frameSize.Width < this.gridSize.Width)
            {
                this.gridSize.Width = this.frameSize.Width > 0 ? this.frameSize.Width : 1;
            }

            // A near-zero cell gives 0 rows instead of dividing by zero.
            if (Math.Abs(this.gridSize.Height) < 1e-06)
            {
                this.rows = 0;
            }
            else
            {
                // Adding 0.5 before truncating rounds positive ratios to the nearest whole number:
                // frame 480 over cell 30 gives 16, and frame 500 over 30 gives 16.67, which rounds
                // to 17.
                this.rows = (int)((this.frameSize.Height / this.gridSize.Height) + 0.5);
            }

            if (Math.Abs(this.gridSize.Width) < 1e-06)
            {
                this.columns = 0;
            }
            else
            {
                this.columns = (int)((this.frameSize.Width / this.gridSize.Width) + 0.5);
            }
        }

        private Geometry GetHorizontalLinesGeometryStartingFromTopLeft()
        {
            // No rows means no geometry, so hit testing ignores horizontal lines.
            if (this.rows != 0)
            {
                StreamGeometry geometry = new StreamGeometry();
                using (StreamGeometryContext geometryContext = geometry.Open())
                {
                    // rowIndex runs from 0 to rows inclusive, but lines past the frame height are
                    // skipped: frame 500 with cell 30 gives 17 rows, and the line at 510 is
                    // dropped, leaving lines at 0, 30, up to 480.
                    for (int rowIndex = 0; rowIndex <= this.rows; rowIndex++)
                    {
                        double currentY = this.GridSize.Height * rowIndex;
                        if (currentY <= this.FrameSize.Height)
                        {
                            geometryContext.BeginFigure(new Point(0, currentY), false, false);
                            geometryContext.LineTo(new Point(FrameSize.Width, currentY), true, true);
                        }
                    }
                }

                geometry.Freeze();
                return geometry;
            }

            return null;
        }

        private Geometry GetVerticalLinesGeometryStartingFromTopLeft()
        {
            // Same as the horizontal case, along x, using columns and the cell width.
            if (this.columns != 0)
            {
                StreamGeometry geometry = new StreamGeometry();
                using (StreamGeometryContext geometryContext = geometry.Open())
                {
                    for (int columnIndex = 0; columnIndex <= this.columns; columnIndex++)
                    {
                        double currentX = this.GridSize.Width * columnIndex;
                        if (currentX <= this.FrameSize.Width)
                        {
                            geometryContext.BeginFigure(new Point(currentX, 0), false, false);
                            geometryContext.LineTo(new Point(currentX, FrameSize.Height), true, true);
                        }
                    }
                }

                geometry.Freeze();
                return geometry;
            }

            return null;
        }

        /// <summary>
        /// Starts with the centre line and steps outward. Upward, lines stop just before y = 0;
        /// downward, they stop at the frame height. A cell height of zero or less gives only the
        /// centre line.
        /// </summary>
        private Geometry GetHorizontalLinesGeometryStartingFromCenter()
        {
            Point center = new Point(this.FrameSize.Width / 2, this.FrameSize.Height / 2);
            StreamGeometry horizontalLinesGeometry = new StreamGeometry();
            using (StreamGeometryContext geometryContext = horizontalLinesGeometry.Open())
            {
                geometryContext.BeginFigure(new Point(0, center.Y), false, false);
                geometryContext.LineTo(new Point(FrameSize.Width, center.Y), true, true);

                // Worked case: frame height 100 and cell 30 put the centre at 50, one line upward
                // at 20 (the next, -10, ends that loop) and one downward at 80 (110 exceeds 100).
                const double startY = 0d;
                double startUpY = center.Y - this.GridSize.Height;
                double currentY = startUpY;
                // The height test inside the condition stops a zero or negative cell from looping
                // forever.
                while (this.GridSize.Height > 0 && currentY > startY)
                {
                    geometryContext.BeginFigure(new Point(0, currentY), false, false);
                    geometryContext.LineTo(new Point(FrameSize.Width, currentY), true, true);
                    currentY -= this.GridSize.Height;
                }

                double startDownY = center.Y + this.GridSize.Height;
                currentY = startDownY;
                while (this.GridSize.Height > 0 && currentY <= this.FrameSize.Height)
                {
                    geometryContext.BeginFigure(new Point(0, currentY), false, false);
                    geometryContext.LineTo(new Point(FrameSize.Width, currentY), true, true);
                    currentY += this.GridSize.Height;
                }
            }

            horizontalLinesGeometry.Freeze();
            return horizontalLinesGeometry;
        }

        private Geometry GetVerticalLinesGeometryStartingFromCenter()
        {
            // Mirrors GetHorizontalLinesGeometryStartingFromCenter on the x axis: the centre line
            // comes first, then lines leftward while x stays above 0 and rightward while x is at
            // most the frame width. Frame width 100 with cell 30 gives 50, 20 and 80; a cell width
            // of 0 or less gives only the centre line.
            Point center = new Point(this.FrameSize.Width / 2, this.FrameSize.Height / 2);
            StreamGeometry verticalLinesGeometry = new StreamGeometry();
            using (StreamGeometryContext geometryContext = verticalLinesGeometry.Open())
            {
                geometryContext.BeginFigure(new Point(center.X, 0), false, false);
                geometryContext.LineTo(new Point(center.X, FrameSize.Height), true, true);

                const double startX = 0d;
                double startLeftX = center.X - this.GridSize.Width;
                double currentX = startLeftX;
                while (this.GridSize.Width > 0 && currentX > startX)
                {
                    geometryContext.BeginFigure(new Point(currentX, 0), false, false);
                    geometryContext.LineTo(new Point(currentX, FrameSize.Height), true, true);
                    currentX -= this.GridSize.Width;
                }

                double startRightX = center.X + this.GridSize.Width;
                currentX = startRightX;
                while (this.GridSize.Width > 0 && currentX <= this.FrameSize.Width)
                {
                    geometryContext.BeginFigure(new Point(currentX, 0), false, false);
                    geometryContext.LineTo(new Point(currentX, FrameSize.Height), true, true);
                    currentX += this.GridSize.Width;
                }
            }

            verticalLinesGeometry.Freeze();
            return verticalLinesGeometry;
        }

        private void DrawGrid(DrawingContext drawingContext, RenderContext renderContext)
        {
            // One pen serves both line directions; it is null for LineDrawStyle.None.
            Pen pen = GetPen(this.GridStroke, this.GridStrokeThickness, this.GridLineDrawStyle, renderContext);
            if (this.HorizontalLinesVisible)
            {
                this.DrawHorizontalLines(drawingContext, pen);
            }

            if (this.VerticalLinesVisible)
            {
                this.DrawVerticalLines(drawingContext, pen);
            }

            if (this.GridDivisionVisible)
            {
                bool canCalculateSelectedUnit = false;
                double fieldOfViewWidthInUnit = 1;

                // Frame width over field-of-view width gives frame units per field-of-view unit;
                // unless both are positive, no label is drawn.
                if (fieldOfViewSize.Width > 0 && FrameSize.Width > 0)
                {
                    fieldOfViewWidthInUnit = FrameSize.Width / FieldOfViewSize.Width;
                    canCalculateSelectedUnit = true;
                }

                if (canCalculateSelectedUnit)
                {
                    // The label is the cell width converted to field-of-view units and rounded to
                    // a whole number by {1:0}: a 1000-wide frame over a 500-wide field of view
                    // gives 2 per unit, so a 30-wide cell reads 15. The unit text is the
                    // micrometre resource string whatever SelectedUnit holds.
                    string gridDivisionText = string.Format("{0} = {1:0} {2}", ResourceStrings.Labscope_OVERLAY_GRID_DIVISION, this.GridWidth / fieldOfViewWidthInUnit, ResourceStrings.UnitName_Micrometers);

                    // The text uses the grid brush and the element's FontSize; it is centred
                    // horizontally and sits 5 units above the frame's bottom edge.
                    FormattedText formattedText = new FormattedText(gridDivisionText, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface((new FontFamily("Segoe UI")).ToString()), FontSize, this.GridStroke, renderContext.PixelsPerDip);
                    double x = (FrameSize.Width / 2) - (formattedText.Width / 2);
                    double y = FrameSize.Height - formattedText.Height - 5;
                    drawingContext.DrawText(formattedText, new Point(x, y));
                }
            }
        }

        private void DrawHorizontalLines(DrawingContext drawingContext, Pen pen)
        {
            // Cells under 0.1 are not drawn, which also keeps the centre loops below from stepping
            // by tiny, zero or negative amounts.
            if (GridHeight < 0.1)
            {
                return;
            }

            // Half a unit of slack at both ends lets a line that lands on an edge, give or take
            // rounding, still be drawn.
            double startY = -0.5d;
            double endY = FrameSize.Height + 0.5;
            // TopLeft, and also any origin with fewer than 2 rows, uses the corner layout: lines
            // at 0, h, 2h and so on, up to rows times h.
            if (this.StartPoisition == OriginPosition.TopLeft || this.rows < 2)
            {
                for (int rowIndex = 0; rowIndex <= this.rows; rowIndex++)
                {
                    double currentY = this.GridSize.Height * rowIndex;
                    if (currentY <= endY)
                    {
                        drawingContext.DrawLine(pen, new Point(0, currentY), new Point(FrameSize.Width, currentY));
                    }
                }
            }
            else if (this.StartPoisition == OriginPosition.Center)
            {
                // Centre layout: the middle line, then lines stepping up while y stays at or above
                // -0.5 and down while y is at or below the frame height plus 0.5; frame height 100
                // with cell 25 gives 50, then 25 and 0, then 75 and 100.
                Point center = new Point(this.FrameSize.Width / 2, this.FrameSize.Height / 2);
                drawingContext.DrawLine(pen, new Point(0, center.Y), new Point(FrameSize.Width, center.Y));

                double currentY = center.Y - this.GridSize.Height;
                while (currentY >= startY)
                {
                    drawingContext.DrawLine(pen, new Point(0, currentY), new Point(FrameSize.Width, currentY));
                    currentY -= this.GridSize.Height;
                }

                currentY = center.Y + this.GridSize.Height;
                while (currentY <= endY)
                {
                    drawingContext.DrawLine(pen, new Point(0, currentY), new Point(FrameSize.Width, currentY));
                    currentY += this.GridSize.Height;
                }
            }
        }

        private void DrawVerticalLines(DrawingContext drawingContext, Pen pen)
        {
            // Same lower limit as DrawHorizontalLines, applied to the cell width.
            if (GridWidth < 0.1)
            {
                return;
            }

            double startX = -0.5d;
            double endX = FrameSize.Width + 0.5;
            // Corner layout for TopLeft or for fewer than 2 columns, as for rows.
            if (this.StartPoisition == OriginPosition.TopLeft || this.columns < 2)
            {
                for (int columnIndex = 0; columnIndex <= this.columns; columnIndex++)
                {
                    double currentX = this.GridSize.Width * columnIndex;
                    if (currentX <= endX)
                    {
                        drawingContext.DrawLine(pen, new Point(currentX, 0), new Point(currentX, FrameSize.Height));
                    }
                }
            }
            else if (this.StartPoisition == OriginPosition.Center)
            {
                Point center = new Point(this.FrameSize.Width / 2, this.FrameSize.Height / 2);
                StreamGeometry verticalLinesGeometry = new StreamGeometry();
                using (StreamGeometryContext geometryContext = verticalLinesGeometry.Open())
                {
                    // Same centre layout as the horizontal case, stepping left and right from the
                    // middle line.
                    drawingContext.DrawLine(pen, new Point(center.X, 0), new Point(center.X, FrameSize.Height));

                    double currentX = center.X - this.GridSize.Width;
                    while (currentX >= startX)
                    {
                        drawingContext.DrawLine(pen, new Point(currentX, 0), new Point(currentX, FrameSize.Height));
                        currentX -= this.GridSize.Width;
                    }

                    currentX = center.X + this.GridSize.Width;
                    while (currentX <= endX)
                    {
                        drawingContext.DrawLine(pen, new Point(currentX, 0), new Point(currentX, FrameSize.Height));
                        currentX += this.GridSize.Width;
                    }
                }
            }
        }

        private void DrawCircles(DrawingContext drawingContext, RenderContext renderContext)
        {
            // Circles exist only for the Center origin.
            if (this.CirclesVisible && this.StartPoisition == OriginPosition.Center)
            {
                Pen pen = GetPen(this.CircleStroke, this.CircleStrokeThickness, this.CircleLineDrawStyle, renderContext);
                double circleDistance = Math.Min(this.GridSize.Width, this.GridSize.Height);

                // Spacing is the smaller cell side, capped at half the smaller frame side: a 30x40
                // cell in a 640x480 frame stays 30, giving radii 30, 60, 90 for three circles,
                // while a 300x300 cell in the same frame is capped at 240.
                circleDistance = Math.Min(circleDistance, Math.Min(this.FrameSize.Width / 2, this.FrameSize.Height / 2));
                // With a zero frame the cap gives 0, the fallback then also gives 0, and nothing
                // is drawn.
                if (circleDistance <= 0 && this.CirclesCount > 0)
                {
                    circleDistance = Math.Max(this.FrameSize.Width, this.FrameSize.Height) / (2 * this.CirclesCount);
                }

                if (circleDistance > 0)
                {
                    Point center = new Point(this.FrameSize.Width / 2, this.FrameSize.Height / 2);
                    for (int index = 1; index <= this.circlesCount; index++)
                    {
                        double currentRadius = circleDistance * index;
                        // No fill brush is given, so each circle is drawn as an outline only.
                        drawingContext.DrawEllipse(null, pen, center, currentRadius, currentRadius);
                    }
                }
            }
        }

        private void DrawCross(DrawingContext drawingContext, RenderContext renderContext)
        {
            if (this.CrossVisible)
            {
                // Uses the cross pen; drawn after the circles, so it lies over them.
                Pen pen = GetPen(this.CrossStroke, this.CrossStrokeThickness, this.CrossLineDrawStyle, renderContext);
                Point center = new Point(this.FrameSize.Width / 2, this.FrameSize.Height / 2);
                drawingContext.DrawLine(pen, new Point(0, center.Y), new Point(FrameSize.Width, center.Y));
                drawingContext.DrawLine(pen, new Point(center.X, 0), new Point(center.X, FrameSize.Height));
            }
        }

        private void DrawScale(DrawingContext drawingContext, RenderContext renderContext)
        {
            if (this.ScaleVisible)
            {
                // The scale borrows the cross brush, thickness and line style and has no stroke
                // settings of its own.
                Pen pen = GetPen(this.CrossStroke, this.CrossStrokeThickness, this.CrossLineDrawStyle, renderContext);
                Point center = new Point(this.FrameSize.Width / 2, this.FrameSize.Height / 2);
                // origin and center hold the same point, the frame centre.
                Point origin = new Point(this.FrameSize.Width / 2, this.FrameSize.Height / 2);

                bool canCalculateSelectedUnit = false;
                double fieldOfViewWidthInUnit = 1;

                // As in DrawGrid, this is frame units per field-of-view unit; without a usable
                // field of view it stays 1, so ticks are still drawn every 10 units but no labels
                // are added.
                if (fieldOfViewSize.Width > 0 && FrameSize.Width > 0)
                {
                    fieldOfViewWidthInUnit = FrameSize.Width / FieldOfViewSize.Width;
                    canCalculateSelectedUnit = true;
                }

                // Ticks mark every 10 field-of-view units: a 1000-wide frame over a 500-wide field
                // of view gives 2 per unit, so ticks fall every 20.
                double gapLength = 10 * fieldOfViewWidthInUnit;
                // When ticks would be closer than 5 units, only every 10th and every 100th tick is
                // drawn.
                bool isMajorTickMarkVisible = gapLength >= 5;

                int nXGap = 0;
                int nYGap = 0;

                // Draw tick marks at unit measurements on the X axis.
                for (nXGap = 1; ; nXGap++)
                {
                    double fromX = origin.X - nXGap * gapLength;
                    double toX = origin.X + nXGap * gapLength;

                    // The loop ends at the first tick pair whose right tick reaches the frame
                    // width, and nXGap is stepped back so it counts only the ticks that were
                    // handled.
                    if (toX >= FrameSize.Width)
                    {
                        nXGap--;
                        break;
                    }

                    // Half-length of a tick: 8 normally, 16 on every 10th, 24 on every 100th.
                    double gap = 8.0;
                    if (nXGap % 100 == 0)
                    {
                        gap *= 3;
                    }
                    else if (nXGap % 10 == 0)
                    {
                        gap *= 2;
                    }
                    else if (!isMajorTickMarkVisible)
                    {
                        // Ordinary ticks are skipped when too dense, but the count still advances,
                        // so the 10th and 100th ticks stay in place.
                        continue;
                    }

                    drawingContext.DrawLine(pen, new Point(fromX, center.Y - gap), new Point(fromX, center.Y + gap));
                    drawingContext.DrawLine(pen, new Point(toX, center.Y - gap), new Point(toX, center.Y + gap));
                }

                // Draw tick marks at unit measurements on the Y axis.
                for (nYGap = 1; ; nYGap++)
                {
                    double fromY = origin.Y - nYGap * gapLength;
                    double toY = origin.Y + nYGap * gapLength;

                    // Same stopping rule on the y axis, using the frame height.
                    if (toY >= FrameSize.Height)
                    {
                        nYGap--;
                        break;
                    }

                    double gap = 8.0;
                    if (nYGap % 100 == 0)
                    {
                        gap *= 3;
                    }
                    else if (nYGap % 10 == 0)
                    {
                        gap *= 2;
                    }
                    else if (!isMajorTickMarkVisible)
                    {
                        continue;
                    }

                    drawingContext.DrawLine(pen, new Point(center.X - gap, fromY), new Point(center.X + gap, fromY));
                    drawingContext.DrawLine(pen, new Point(center.X - gap, toY), new Point(center.X + gap, toY));
                }

                if (canCalculateSelectedUnit)
                {
                    double xMarkGap = 8.0;
                    // The label goes on the farthest long tick: the last tick count is rounded
                    // down to a multiple of 100 or 10, and the mark gap is raised to that tick's
                    // half-length so the text clears it.
                    if (nXGap >= 100)
                    {
                        xMarkGap *= 3;
                        nXGap -= nXGap % 100;
                    }
                    else if (nXGap >= 10)
                    {
                        xMarkGap *= 2;
                        nXGap -= nXGap % 10;
                    }

                    // Worked case: frame 1000 wide with a 500-wide field of view gives ticks every
                    // 20 from centre 500; the right tick reaches 1000 at count 25, so nXGap
                    // becomes 24, is rounded down to 20, and the label sits at x = 500 - 400 =
                    // 100.
                    double xCoord = center.X - nXGap * gapLength;

                    double yMarkGap = 8.0;
                    if (nYGap >= 100)
                    {
                        yMarkGap *= 3;
                        nYGap -= nYGap % 100;
                    }
                    else if (nYGap >= 10)
                    {
                        yMarkGap *= 2;
                        nYGap -= nYGap % 10;
                    }

                    // The y label is placed on a tick below the centre, while the x label sits on
                    // a tick to its left.
                    double yCoord = center.Y + nYGap * gapLength;

                    string[] measuresTexts = new string[2];
                    // Each gap spans 10 field-of-view units, so a count of 20 reads 200 followed
                    // by the micrometre unit name.
                    measuresTexts[0] = string.Format("{0} {1}", nXGap * 10, ResourceStrings.UnitName_Micrometers);
                    measuresTexts[1] = string.Format("{0} {1}", nYGap * 10, ResourceStrings.UnitName_Micrometers);

                    FormattedText formattedText = new FormattedText(measuresTexts[0], System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface((new FontFamily("Segoe UI")).ToString()), FontSize, this.CrossStroke, renderContext.PixelsPerDip);
                    // The x label is centred on its tick, lifted above the axis by the mark gap,
                    // its own height and 5 more, and kept from starting left of 0.
                    xCoord -= formattedText.Width / 2;
                    double y = center.Y - xMarkGap - formattedText.Height - 5;
                    if (xCoord < 0)
                    {
                        xCoord = 0;
                    }

                    drawingContext.DrawText(formattedText, new Point(xCoord, y));

                    // In the case for vertical axis;
                    formattedText = new FormattedText(measuresTexts[1], System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface((new FontFamily("Segoe UI")).ToString()), FontSize, this.CrossStroke, renderContext.PixelsPerDip);
                    // The y label is right-aligned to end 5 units left of the tick's mark, centred
                    // vertically on the tick, and moved up if it would run past the frame bottom.
                    double x = center.X - yMarkGap - formattedText.Width - 5;
                    yCoord -= formattedText.Height / 2;
                    if (yCoord > FrameSize.Height - formattedText.Height)
                    {
                        yCoord = FrameSize.Height - formattedText.Height;
                    }

                    drawingContext.DrawText(formattedText, new Point(x, yCoord));
                }
            }
        }

        private void OnGridWidthChanged()
        {
            // Recomputes only columns, without clamping the cell to the frame as
            // InitializeGridRowColumns does; the default (0,0) frame is not Size.Empty, so columns
            // become 0 before a real frame is set.
            if (this.FrameSize != Size.Empty)
            {
                if (Math.Abs(this.GridWidth) < 1e-06)
                {
                    this.columns = 0;
                }
                else
                {
                    // Same rounding as InitializeGridRowColumns: frame 640 over width 30 gives
                    // 21.33, plus 0.5 and truncated, 21.
                    this.columns = (int)((this.FrameSize.Width / this.GridWidth) + 0.5);
                }
            }
        }

        private void OnGridHeightChanged()
        {
            // Height counterpart of OnGridWidthChanged, updating rows.
            if (this.FrameSize != Size.Empty)
            {
                if (Math.Abs(this.GridHeight) < 1e-06)
                {
                    this.rows = 0;
                }
                else
                {
                    this.rows = (int)((this.FrameSize.Height / this.GridHeight) + 0.5);
                }
            }
        }

        /// <summary>
        /// Gets or sets the actual subset bounds the grid. 
        /// Grid will move along with the passed subset bounds.
        /// </summary>
        public Zenlelio.Micro.Imaging.SubsetBounds ActualSubsetBounds
        {
            get
            {
                return this.actualSubsetBounds;
            }

            set
            {
                // A non-null value that Matches the current bounds is ignored; null always passes,
                // so clearing raises a notice even when the bounds were already null.
                if (value != null && value.Matches(this.actualSubsetBounds))
                {
                    return;
                }

                this.actualSubsetBounds = value;
                // The offsets are updated first, each raising its own visual change, and the
                // bounds notice follows.
                this.OnActualSubsetBoundsChanged();
                this.OnVisualPropertyChanged("ActualSubsetBounds");
            }
        }

        private void OnActualSubsetBoundsChanged()
        {
            // Null bounds reset the offset to 0; otherwise the grid's top-left follows the
            // subset's StartX and StartY.
            this.OffsetX = this.ActualSubsetBounds?.StartX ?? 0;
            this.OffsetY = this.ActualSubsetBounds?.StartY ?? 0;
        }
    }
}
