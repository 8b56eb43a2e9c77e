/*
 * Provides interactive cropping of an image range in two coupled ways: a canvas tool whose figure
 * draws the full image extent and a draggable, resizable crop rectangle, and a panel of dual
 * sliders for X, Y, planes and time points. Both read and write the same eight integer properties:
 * indices 0 and 1 hold the X start and end, 2 and 3 the Y start and end, 4 and 5 the first and
 * last plane, and 6 and 7 the first and last frame. The tool's update fills the figure's
 * data-space rectangles from the preview range according to the projection axis. The figure
 * converts them to image space on each paint. Mouse handling edits the image-space rectangle and,
 * on release, maps it back to data coordinates and writes the properties. While a slider is
 * dragged the panel only moves the figure through setFigureRange; on release it writes the
 * properties, and it reloads its sliders whenever the properties report a change.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

using BrowserControls;
using calnera.browser.drawing;
// using calnera.data.transformation.config; (not in this code base; nothing of it is used here)
using calnera.data.transformation.control;
using calnera.data.transformation.control.interaction;
// using projection = calnera.data.transformation.control.projection; (not in this code base: its axis and range are those of the projection module)



namespace calnera.data.transformation.general
{
    // inside the namespace, so that it is found before the namespace calnera.data.transformation
    using transformation = calnera.data.transformation.geometry;

    #region Tool
    /// <summary>
    /// Edits the crop figure with the mouse: a left press picks an operation from where it lands,
    /// moves reshape the rectangle in image space, and the release converts it to data coordinates
    /// and commits it. m_previewRange, m_properties and m_canvas come from the base tool.
    /// </summary>
    internal class CropTransformationTool : DataTransformationConfigurationTool
    {
        #region Fields
        /// <summary>
        /// Set by createFigure and null until then; update, setFigureRange and the mouse handlers
        /// return early while it is missing.
        /// </summary>
        private CropTransformationFigure m_cropFigure = null;

        /// <summary>
        /// Keeps the range at least two handle widths across, so the grab bands just inside
        /// opposite edges never overlap: with width 2 × HandleSize the left band ends exactly where
        /// the right band begins.
        /// </summary>
        private int m_minSize = 2 * DataTransformationConfigurationTool.HandleSize;

        /// <summary>
        /// Operation chosen at the last left press; DEFAULT means no drag is in progress, so moves
        /// only update the hover cursor.
        /// </summary>
        private ObjectMouseCursor m_operation = ObjectMouseCursor.DEFAULT;
        /// <summary>
        /// Snapshot of the range taken on an interior hit; a move drag offsets this fixed start
        /// rectangle rather than the current one, so displacement does not pile up over successive
        /// moves.
        /// </summary>
        private Rectangle m_startBoundsInImageSpace;
        private Rectangle m_startBoundsInDataSpace;
        /// <summary>
        /// Pointer position at the left press; it is not updated during a drag, so move deltas are
        /// always measured from the press point.
        /// </summary>
        private int m_mouseX, m_mouseY;
        #endregion

        #region Interface
        /// <summary>
        /// Keeps a typed reference to the figure handed to the base class, so later calls can reach
        /// its crop-specific rectangles.
        /// </summary>
        protected override DataTransformationConfigurationFigure createFigure()
        {
            m_cropFigure = new CropTransformationFigure();
            return m_cropFigure;
        }

        /// <summary>
        /// After the base update, loads the figure's data-space rectangles from the preview range,
        /// laying the two visible axes out as horizontal and vertical. In the XY view the image's
        /// 2D bounds and the range's bounds are used as they are; in the side views the vertical
        /// axis becomes the plane index, with the scope spanning 0 to SizeZ and the range spanning
        /// its lowest to highest plane inclusive.
        /// </summary>
        public override void update()
        {
            base.update();

            if (m_cropFigure != null && m_previewRange != null && m_previewRange.OriginalRange != null && m_previewRange.OriginalRange.Image != null)
            {
                Rectangle bbScope = m_previewRange.OriginalRange.Image.Bounds.Bounds2D;

                Rectangle bbRange = m_previewRange.OriginalRange.Bounds;

                switch (m_previewRange.ProjectionAxis)
                {
                    case projection.ProjectionAxis.AXIS_NONE://XY:
                        break;

                    case projection.ProjectionAxis.AXIS_X://YZ
                        // YZ view: the horizontal axis is image Y and the vertical axis is the
                        // plane index.
                        bbScope = new Rectangle(bbScope.Top, 0, bbScope.Height, m_previewRange.OriginalRange.Image.Bounds.SizeZ);
                        // Planes {3, 4, 7} give Top 3 and Height 7 - 3 + 1 = 5, so the rectangle
                        // covers planes 3 through 7.
                        bbRange = new Rectangle(bbRange.Top, m_previewRange.OriginalRange.Planes.Min(), bbRange.Height, m_previewRange.OriginalRange.Planes.Max() - m_previewRange.OriginalRange.Planes.Min() + 1);
                        break;

                    case projection.ProjectionAxis.AXIS_Y://XZ
                        // XZ view: the horizontal axis is image X.
                        bbScope = new Rectangle(bbScope.Left, 0, bbScope.Width, m_previewRange.OriginalRange.Image.Bounds.SizeZ);
                        bbRange = new Rectangle(bbRange.Left, m_previewRange.OriginalRange.Planes.Min(), bbRange.Width, m_previewRange.OriginalRange.Planes.Max() - m_previewRange.OriginalRange.Planes.Min() + 1);
                        break;
                }
                m_cropFigure.ScopeBoundsInDataSpace = bbScope;
                m_cropFigure.RangeBoundsInDataSpace = bbRange;
            }
        }

        /// <summary>
        /// Live preview for a slider drag: shows the given range on the figure without writing any
        /// property. If the dragged axis is not visible in the current view, a projection change is
        /// requested first: X in the YZ view or Y in the XZ view returns to XY, and Z in the XY
        /// view switches to XZ.
        /// </summary>
        public void setFigureRange(transformation.Axis axis, projection.Range range)
        {
            if (m_cropFigure == null)
                return;

            switch (axis)
            {
                case transformation.Axis.XAxis:
                    if (m_previewRange.ProjectionAxis == projection.ProjectionAxis.AXIS_X)
                    {
                        requestProjectionAxisChange(projection.ProjectionAxis.AXIS_NONE);
                    }
                    break;

                case transformation.Axis.YAxis:
                    if (m_previewRange.ProjectionAxis == projection.ProjectionAxis.AXIS_Y)
                    {
                        requestProjectionAxisChange(projection.ProjectionAxis.AXIS_NONE);
                    }
                    break;

                case transformation.Axis.ZAxis:
                    if (m_previewRange.ProjectionAxis == projection.ProjectionAxis.AXIS_NONE)
                    {
                        requestProjectionAxisChange(projection.ProjectionAxis.AXIS_Y);
                    }
                    break;

                // Other axes have no place in the figure, so nothing is drawn.
                default:
                    return;
            }

            // Starts from the current rectangle so the axis not being dragged keeps its extent;
            // the projection axis is read again here, after any request above.
            Rectangle bbRange = m_cropFigure.RangeBoundsInDataSpace;
            switch (m_previewRange.ProjectionAxis)
            {
                case projection.ProjectionAxis.AXIS_NONE:// XY
                    if (axis == transformation.Axis.XAxis)
                    {
                        // X is horizontal in XY; for example a range with Start 40 and Size 100
                        // gives Left 40 and Width 100, keeping Top and Height.
                        bbRange = new Rectangle(range.Start, bbRange.Top, (int)range.Size, bbRange.Height);
                    }
                    else if (axis == transformation.Axis.YAxis)
                    {
                        bbRange = new Rectangle(bbRange.Left, range.Start, bbRange.Width, (int)range.Size);
                    }
                    break;
                case projection.ProjectionAxis.AXIS_Y:// XZ
                    if (axis == transformation.Axis.XAxis)
                    {
                        bbRange = new Rectangle(range.Start, bbRange.Top, (int)range.Size, bbRange.Height);
                    }
                    else if (axis == transformation.Axis.ZAxis)
                    {
                        bbRange = new Rectangle(bbRange.Left, range.Start, bbRange.Width, (int)range.Size);
                    }
                    break;
                case projection.ProjectionAxis.AXIS_X:// YZ
                    if (axis == transformation.Axis.YAxis)
                    {
                        // In the YZ view image Y is the horizontal axis, so the Y slider moves
                        // Left and Width.
                        bbRange = new Rectangle(range.Start, bbRange.Top, (int)range.Size, bbRange.Height);
                    }
                    else if (axis == transformation.Axis.ZAxis)
                    {
                        bbRange = new Rectangle(bbRange.Left, range.Start, bbRange.Width, (int)range.Size);
                    }
                    break;
            }
            // Skips the repaint when the rectangle is unchanged.
            if (!bbRange.Equals(m_cropFigure.RangeBoundsInDataSpace))
            {
                m_cropFigure.RangeBoundsInDataSpace = bbRange;
                m_cropFigure.Invalidate();
                m_cropFigure.update();
            }
        }
        #endregion
        #region Mouse handling
        /// <summary>
        /// Only a left press starts an operation; determineResizeOperation both picks it and sets
        /// the cursor, and the press point is kept for move deltas.
        /// </summary>
        public override void onMouseDown(object sender, MouseEventArgs args)
        {
            if (m_canvas == null || m_cropFigure == null)
                return;
            // only react on left button pressed
            if (args.Button == System.Windows.Forms.MouseButtons.Left)
            {
                m_operation = determineResizeOperation(args.X, args.Y);
                m_mouseX = args.X;
                m_mouseY = args.Y;
            };
        }

        /// <summary>
        /// For any move without the right button: with an operation active the rectangle is
        /// reshaped, otherwise only the hit test runs so the cursor shows what a press here would
        /// do, and its result is discarded.
        /// </summary>
        public override void onMouseMove(object sender, MouseEventArgs args)
        {
            if (m_canvas == null || m_cropFigure == null)
                return;
            // ignore moves with the right button pressed
            if (args.Button != System.Windows.Forms.MouseButtons.Right)
            {
                if (m_operation != ObjectMouseCursor.DEFAULT)
                {
                    adaptCroppingBoundary(args.X, args.Y);
                }
                else
                {
                    determineResizeOperation(args.X, args.Y);
                };
            };
        }

        /// <summary>
        /// Applies the final pointer position, then commits once per drag; performCropping runs
        /// only here, so properties are not written while dragging.
        /// </summary>
        public override void onMouseUp(object sender, MouseEventArgs args)
        {
            if (m_canvas == null || m_cropFigure == null)
                return;
            // ignore the right button
            if (args.Button == System.Windows.Forms.MouseButtons.Right)
                return;

            if (m_operation != ObjectMouseCursor.DEFAULT)
            {
                adaptCroppingBoundary(args.X, args.Y);

                performCropping();

                // reset handling mode
                m_canvas.Cursor = DataTransformationConfigurationTool.DefaultCursor;
                m_operation = ObjectMouseCursor.DEFAULT;
            }
        }

        /// <summary>
        /// Presses, moves and releases do all the work; clicks need nothing more.
        /// </summary>
        public override void onMouseClick(object sender, MouseEventArgs args)
        {
        }

        /// <summary>
        /// Hit-tests the point against the range rectangle in image space, using a band of
        /// HandleSize on each side of every edge. Example with Left 100, Right 200, Top 50, Bottom
        /// 150 and a handle size of 4: (98, 52) is top-left, (150, 149) is the bottom side, (150,
        /// 100) is inside and means move, and x 95 is outside and leaves DEFAULT. Corners take
        /// precedence over sides, and sides over the interior. Also sets the canvas cursor to match
        /// the operation.
        /// </summary>
        private ObjectMouseCursor determineResizeOperation(int x, int y)
        {
            Rectangle rangeScreenBounds = m_cropFigure.RangeBoundsInImageSpace;
            ObjectMouseCursor operation = ObjectMouseCursor.DEFAULT;

            // check if resizing can be performed (is mouse over control border?)
            if (x > rangeScreenBounds.Left - DataTransformationConfigurationTool.HandleSize && x < rangeScreenBounds.Right + DataTransformationConfigurationTool.HandleSize &&
                    y > rangeScreenBounds.Top - DataTransformationConfigurationTool.HandleSize && y < rangeScreenBounds.Bottom + DataTransformationConfigurationTool.HandleSize)
            {
                if (x < rangeScreenBounds.Left + DataTransformationConfigurationTool.HandleSize)
                {
                    if (y < rangeScreenBounds.Top + DataTransformationConfigurationTool.HandleSize)
                    {
                        operation = ObjectMouseCursor.RESIZEFROMTOPLEFT;
                    }
                    else if (y > rangeScreenBounds.Bottom - DataTransformationConfigurationTool.HandleSize)
                    {
                        operation = ObjectMouseCursor.RESIZEFROMBOTTOMLEFT;
                    }
                    else
                    {
                        operation = ObjectMouseCursor.LEFTSIDEARROW;
                    }
                }
                else if (x > rangeScreenBounds.Right - DataTransformationConfigurationTool.HandleSize)
                {
                    if (y < rangeScreenBounds.Top + DataTransformationConfigurationTool.HandleSize)
                    {
                        operation = ObjectMouseCursor.RESIZEFROMTOPRIGHT;
                    }
                    else if (y > rangeScreenBounds.Bottom - DataTransformationConfigurationTool.HandleSize)
                    {
                        operation = ObjectMouseCursor.RESIZEFROMBOTTOMRIGHT;
                    }
                    else
                    {
                        operation = ObjectMouseCursor.RIGHTSIDEARROW;
                    };
                }
                else if (y < rangeScreenBounds.Top + DataTransformationConfigurationTool.HandleSize)
                {
                    operation = ObjectMouseCursor.TOPSIDEARROW;
                }
                else if (y > rangeScreenBounds.Bottom - DataTransformationConfigurationTool.HandleSize)
                {
                    operation = ObjectMouseCursor.BOTTOMSIDEARROW;
                }
                else
                {
                    // Taken on every interior hit, hovering included; the snapshot from the press
                    // is the one a move drag uses, because no hit test runs while an operation is
                    // active.
                    m_startBoundsInImageSpace = m_cropFigure.RangeBoundsInImageSpace;
                    m_startBoundsInDataSpace = m_cropFigure.RangeBoundsInDataSpace;
                    operation = ObjectMouseCursor.MOVEAREA;
                }
            };

            switch (operation)
            {
                case ObjectMouseCursor.DEFAULT: m_canvas.Cursor = DataTransformationConfigurationTool.DefaultCursor; break;
                case ObjectMouseCursor.MOVEAREA: m_canvas.Cursor = Cursors.SizeAll; break;
                case ObjectMouseCursor.RIGHTSIDEARROW:
                case ObjectMouseCursor.LEFTSIDEARROW: m_canvas.Cursor = Cursors.SizeWE; break;
                case ObjectMouseCursor.TOPSIDEARROW:
                case ObjectMouseCursor.BOTTOMSIDEARROW: m_canvas.Cursor = Cursors.SizeNS; break;
                case ObjectMouseCursor.RESIZEFROMTOPRIGHT:
                case ObjectMouseCursor.RESIZEFROMBOTTOMLEFT:
                    m_canvas.Cursor = Cursors.SizeNESW; break;
                case ObjectMouseCursor.RESIZEFROMTOPLEFT:
                case ObjectMouseCursor.RESIZEFROMBOTTOMRIGHT:
                    m_canvas.Cursor = Cursors.SizeNWSE; break;
            }

            return operation;
        }

        /// <summary>
        /// Recomputes the range rectangle in image space for the active operation and stores it,
        /// which also updates the figure's data-space range. Horizontal and vertical edges are
        /// handled by two independent switches, so a corner changes one edge of each while a side
        /// leaves the other axis untouched. A dragged edge is clamped to the scope rectangle and
        /// kept at least m_minSize from the opposite edge.
        /// </summary>
        private void adaptCroppingBoundary(int x, int y)
        {
            Rectangle bbScope = m_cropFigure.ScopeBoundsInImageSpace;
            // Moves start from the press snapshot; resizes start from the current rectangle.
            Rectangle rangeScreenBounds = m_operation == ObjectMouseCursor.MOVEAREA ? m_startBoundsInImageSpace : m_cropFigure.RangeBoundsInImageSpace;
            int left = rangeScreenBounds.Left;
            int right = rangeScreenBounds.Right;
            int top = rangeScreenBounds.Top;
            int bottom = rangeScreenBounds.Bottom;

            switch (m_operation)
            {
                case ObjectMouseCursor.RESIZEFROMTOPLEFT:
                case ObjectMouseCursor.LEFTSIDEARROW:
                case ObjectMouseCursor.RESIZEFROMBOTTOMLEFT:
                    // With the right edge at 200, m_minSize 8 and scope left 10: x 195 gives
                    // min(192, 195) = 192, and x 5 gives max(10, 5) = 10.
                    left = Math.Max(bbScope.Left, Math.Min(rangeScreenBounds.Right - m_minSize, x));
                    break;
                case ObjectMouseCursor.RESIZEFROMBOTTOMRIGHT:
                case ObjectMouseCursor.RIGHTSIDEARROW:
                case ObjectMouseCursor.RESIZEFROMTOPRIGHT:
                    right = Math.Min(bbScope.Right, Math.Max(rangeScreenBounds.Left + m_minSize, x));
                    break;
                case ObjectMouseCursor.MOVEAREA:
                    // The delta from the press point is applied to the start rectangle; the
                    // leading edge is clamped and the other follows at the original width. For
                    // example, start 50..150 with scope right 300 and delta 200 gives right 300
                    // and left 200.
                    int deltaX = x - m_mouseX;
                    if (deltaX > 0)
                    {
                        right = Math.Min(bbScope.Right, rangeScreenBounds.Right + deltaX);
                        left = right - rangeScreenBounds.Width;
                    }
                    else
                    {
                        left = Math.Max(bbScope.Left, rangeScreenBounds.Left + deltaX);
                        right = left + rangeScreenBounds.Width;
                    };

                    break;
            };

            switch (m_operation)
            {
                case ObjectMouseCursor.RESIZEFROMBOTTOMLEFT:
                case ObjectMouseCursor.RESIZEFROMBOTTOMRIGHT:
                case ObjectMouseCursor.BOTTOMSIDEARROW:
                    // Bottom is Top + Height, so it is capped at the scope's Bottom and kept at
                    // least m_minSize below Top.
                    bottom = Math.Min(bbScope.Bottom, Math.Max(rangeScreenBounds.Top + m_minSize, y));
                    break;
                case ObjectMouseCursor.RESIZEFROMTOPLEFT:
                case ObjectMouseCursor.TOPSIDEARROW:
                case ObjectMouseCursor.RESIZEFROMTOPRIGHT:
                    top = Math.Max(bbScope.Top, Math.Min(rangeScreenBounds.Bottom - m_minSize, y));
                    break;
                case ObjectMouseCursor.MOVEAREA:
                    int deltaY = y - m_mouseY;
                    if (deltaY > 0)
                    {
                        bottom = Math.Min(bbScope.Bottom, rangeScreenBounds.Bottom + deltaY);
                        top = bottom - rangeScreenBounds.Height;
                    }
                    else
                    {
                        top = Math.Max(bbScope.Top, rangeScreenBounds.Top + deltaY);
                        bottom = top + rangeScreenBounds.Height;
                    }
                    break;
            };

            // Assigning through the property also recomputes the data-space range; the figure is
            // then invalidated and updated.
            m_cropFigure.RangeBoundsInImageSpace = new Rectangle(left, top, right - left, bottom - top);
            m_cropFigure.Invalidate();
            m_cropFigure.update();
        }

        /// <summary>
        /// Converts the image-space range back to data coordinates using the ratio of the scope's
        /// data size to its image size, then writes the result between informComplexUpdateStart and
        /// informComplexUpdateFinish. Starts are floored and ends are ceiled from the integer
        /// start. Example: a data scope of 0..512 shown at image left 20 with width 256 gives a
        /// scale of 2; an image range at left 70 with width 50 maps to left floor(0 + 2 × 50) = 100
        /// and right ceil(100 + 2 × 50) = 200.
        /// </summary>
        private void performCropping()
        {
            // Returns before reading the figure when there is no preview range or property set.
            if (m_previewRange == null)
                return;
            if (m_properties == null)
                return;

            Rectangle dataScopeBounds = m_cropFigure.ScopeBoundsInDataSpace;
            Rectangle screenScopeBounds = m_cropFigure.ScopeBoundsInImageSpace;
            Rectangle screenRangeBounds = m_cropFigure.RangeBoundsInImageSpace;

            // Scale in data units per image pixel, computed separately for each axis.
            double xs_d = (double)dataScopeBounds.Width / (double)screenScopeBounds.Width;
            double ys_d = (double)dataScopeBounds.Height / (double)screenScopeBounds.Height;
            int left = (int)(Math.Floor(dataScopeBounds.Left + xs_d * (screenRangeBounds.Left - screenScopeBounds.Left)));
            int right = (int)(Math.Ceiling(left + xs_d * (screenRangeBounds.Width)));
            int top = (int)(Math.Floor(dataScopeBounds.Top + ys_d * (screenRangeBounds.Top - screenScopeBounds.Top)));
            int bottom = (int)(Math.Ceiling(top + ys_d * (screenRangeBounds.Height)));

            informComplexUpdateStart();
            switch (m_previewRange.ProjectionAxis)
            {
                // X and Y ends are stored exclusive, matching Rectangle.Right and Bottom as used
                // in update.
                case projection.ProjectionAxis.AXIS_NONE:// XY
                    setXBounds(left, right);
                    setYBounds(top, bottom);
                    break;

                case projection.ProjectionAxis.AXIS_Y:// XZ
                    setXBounds(left, right);
                    setValue(4, top);
                    // Indices 4 and 5 hold the first and last plane inclusive, so one is taken off
                    // the exclusive bottom, the inverse of the + 1 in update.
                    setValue(5, bottom - 1);
                    break;

                case projection.ProjectionAxis.AXIS_X://YZ
                    // In the YZ view the horizontal axis is image Y, so it feeds the Y bounds.
                    setYBounds(left, right);
                    setValue(4, top);
                    setValue(5, bottom - 1);
                    break;
            };
            informComplexUpdateFinish();
        }

        /// <summary>
        /// Writes start (0) and end (1) in an order that keeps start no greater than end between
        /// the two writes, provided both the stored pair and the new pair are ordered: when the new
        /// start lies past the stored end, the end moves first. Example: stored 0..100 and new
        /// 150..200 writes end 200, then start 150.
        /// </summary>
        private void setXBounds(int left, int right)
        {
            if (left > this.getValue<int>(1))
            {
                this.setValue<int>(1, right);
                this.setValue<int>(0, left);
            }
            else
            {
                this.setValue<int>(0, left);
                this.setValue<int>(1, right);
            }
        }

        /// <summary>
        /// Same ordering rule for the Y start (2) and end (3).
        /// </summary>
        private void setYBounds(int top, int bottom)
        {
            if (top > this.getValue<int>(3))
            {
                this.setValue<int>(3, bottom);
                this.setValue<int>(2, top);
            }
            else
            {
                this.setValue<int>(2, top);
                this.setValue<int>(3, bottom);
            }
        }
        #endregion
    }
    #endregion

    /// <summary>
    /// Holds the full image extent (scope) and the crop rectangle (range), each in both data and
    /// image coordinates. The data-space rectangles are the source: each paint recomputes both
    /// image-space rectangles from them with transformFromData, while setting the image-space range
    /// converts it back with transformToData. Image-space values read between paints come from the
    /// last paint or the last mouse edit.
    /// </summary>
    internal class CropTransformationFigure : DataTransformationConfigurationFigure
    {
        private Rectangle	m_scopeBoundsInDataSpace;
        private Rectangle	m_scopeBoundsInImageSpace;
        private Rectangle	m_rangeBoundsInDataSpace;
        private Rectangle	m_rangeBoundsInImageSpace;

        public Rectangle ScopeBoundsInDataSpace
        {
            get { return m_scopeBoundsInDataSpace; }
            set { m_scopeBoundsInDataSpace = value; }
        }

        public Rectangle ScopeBoundsInImageSpace
        {
            get { return m_scopeBoundsInImageSpace; }
            set { m_scopeBoundsInImageSpace = value; }
        }

        /// <summary>
        /// Setting this does not touch the image-space rectangle, which catches up on the next
        /// paint.
        /// </summary>
        public Rectangle RangeBoundsInDataSpace
        {
            get { return m_rangeBoundsInDataSpace; }
            set 
            { 
                m_rangeBoundsInDataSpace = value; 
            }
        }

        /// <summary>
        /// Keeps the data-space range in step, so a mouse edit survives the recomputation in the
        /// next paint.
        /// </summary>
        public Rectangle RangeBoundsInImageSpace
        {
            get { return m_rangeBoundsInImageSpace; }
            set 
            {
                m_rangeBoundsInImageSpace = value;
                m_rangeBoundsInDataSpace = transformToData(m_rangeBoundsInImageSpace);
            }
        }

        /// <summary>
        /// Refreshes the image-space rectangles, makes the scope the figure's bounds, outlines the
        /// scope twice (shadow pen, then background pen) and draws the range with its handles.
        /// </summary>
        protected override void paintFigure(Graphics graphics, Rectangle clipRectangle)
        {
            base.paintFigure(graphics, clipRectangle);

            graphics.SmoothingMode = SmoothingMode.AntiAlias;

            m_scopeBoundsInImageSpace = transformFromData(m_scopeBoundsInDataSpace);
            m_rangeBoundsInImageSpace = transformFromData(m_rangeBoundsInDataSpace);

            setBounds(m_scopeBoundsInImageSpace);
            using (Pen pen = createBackgroundShadowPen()) drawRect(graphics, clipRectangle, m_scopeBoundsInImageSpace, pen);
            using (Pen pen = createBackgroundPen()) drawRect(graphics, clipRectangle, m_scopeBoundsInImageSpace, pen);

            drawRectWithHandles(graphics, clipRectangle, m_rangeBoundsInImageSpace);
        }

    }

    #region UI component
    /// <summary>
    /// Four dual sliders bound to property pairs: X bounds to 0 and 1, Y bounds to 2 and 3, planes
    /// to 4 and 5, and time points to 6 and 7. Dragging a slider previews the range on the tool's
    /// figure, releasing it writes the pair, and any property change reloads all sliders.
    /// </summary>
    public class CropTransformationUI : UserControl
    {
        private System.ComponentModel.IContainer components;

        #region Controls 
        private DualSliderTextBoxControl m_framesControl;
        private DualSliderTextBoxControl m_planesControl;
        private DualSliderTextBoxControl m_yBoundsControl;
        private DualSliderTextBoxControl m_xBoundsControl;
        private bool m_isUpdating = false; // is set to true if controls are being updated to avoid event handling
        #endregion

        #region Properties

        private DataTransformationConfigurationProperties m_properties;

        #endregion

        #region Constructor

        /// <summary>
        /// properties must not be null: its change event is subscribed immediately and Refresh
        /// reads from it.
        /// </summary>
        public CropTransformationUI(DataTransformationConfigurationProperties properties)
        {
            InitializeComponent();

            m_properties = properties;
            m_properties.OnPropertiesChanged += handlePropertiesChanged;
            Refresh();
        }
        #endregion

        #region events
        private void handlePropertiesChanged(object sender, EventArgs args)
        {
            Refresh();
        }

        /// <summary>
        /// Runs when a slider drag finishes. It is skipped while Refresh is loading values, so the
        /// sliders do not write back what they were just given, and while no properties are
        /// available. The index pair defaults to X (0, 1) and is switched by which slider sent the
        /// event.
        /// </summary>
        private void sliderChanged(object sender, RangeEventArgs e)
        {
            if (m_isUpdating || !m_properties.PropertiesAvailable)
                return;
            DualSliderTextBoxControl slider = (DualSliderTextBoxControl)sender;

            int left = 0, right = 1;
            if (slider == m_yBoundsControl)
            {
                left = 2;
                right = 3;
            }
            else if (slider == m_planesControl)
            {
                left = 4;
                right = 5;
            }
            else if (slider == m_framesControl)
            {
                left = 6;
                right = 7;
            }

            m_properties.informComplexUpdateStart();

            // Uses the same start/end write order as the tool's setXBounds, comparing the slider's
            // new start with the stored end; both values are rounded to whole indices.
            if (slider.LeftValue > m_properties.getValue<int>(right))
            {
                m_properties.setValue<int>(right, (int)System.Math.Round(slider.RightValue));
                m_properties.setValue<int>(left, (int)System.Math.Round(slider.LeftValue));
            }
            else
            {
                m_properties.setValue<int>(left, (int)System.Math.Round(slider.LeftValue));
                m_properties.setValue<int>(right, (int)System.Math.Round(slider.RightValue));
            }

            m_properties.informComplexUpdateFinished();
        }

        /// <summary>
        /// Fires during a drag and shows the range on the crop figure through the tool without
        /// touching the properties. The time-point slider has no case here, so it gets no live
        /// preview.
        /// </summary>
        private void sliderChanging(object sender, RangeEventArgs e)
        {
            if (m_isUpdating || m_properties.Tool == null)
                return;
            if (sender == m_xBoundsControl)
            {
                (m_properties.Tool as CropTransformationTool).setFigureRange(calnera.data.transformation.geometry.Axis.XAxis, new projection.Range((int)Math.Round(m_xBoundsControl.LeftValue), (int)Math.Round(m_xBoundsControl.RightValue)));
                return;
            }
            if (sender == m_yBoundsControl)
            {
                (m_properties.Tool as CropTransformationTool).setFigureRange(calnera.data.transformation.geometry.Axis.YAxis, new projection.Range((int)Math.Round(m_yBoundsControl.LeftValue), (int)Math.Round(m_yBoundsControl.RightValue)));
                return;
            }
            if (sender == m_planesControl)
            {
                (m_properties.Tool as CropTransformationTool).setFigureRange(calnera.data.transformation.geometry.Axis.ZAxis, new projection.Range((int)Math.Round(m_planesControl.LeftValue), (int)Math.Round(m_planesControl.RightValue)));
                return;
            }
        }

        /// <summary>
        /// Reloads every slider from the image extent and the eight stored values, with
        /// m_isUpdating set so any slider events raised meanwhile are ignored. The X and Y sliders
        /// span the image's 2D bounds, planes span 0 to SizeZ - 1 and time points 0 to SizeT - 1,
        /// and each slider's defaults are its full extent. Does nothing beyond the base refresh
        /// until a range with an image and available properties exist.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();
            if (m_properties.Range == null || m_properties.Range.Image == null || !m_properties.PropertiesAvailable)
                return;

            m_isUpdating = true;

            Rectangle imageBounds = m_properties.Range.Image.Bounds.Bounds2D;
            // Last valid indices: plane and frame ends are inclusive, unlike the X and Y ends.
            int maxPlanes = m_properties.Range.Image.Bounds.SizeZ - 1;
            int maxFrames = m_properties.Range.Image.Bounds.SizeT - 1;

            int left = m_properties.getValue<int>(0);
            int right = m_properties.getValue<int>(1);
            int top = m_properties.getValue<int>(2);
            int bottom = m_properties.getValue<int>(3);
            int plane0 = m_properties.getValue<int>(4);
            int plane1 = m_properties.getValue<int>(5);
            int frame0 = m_properties.getValue<int>(6);
            int frame1 = m_properties.getValue<int>(7);

            updateControl(m_xBoundsControl, imageBounds.Left, imageBounds.Right, left, right);
            updateControl(m_yBoundsControl, imageBounds.Top, imageBounds.Bottom, top, bottom);
            updateControl(m_planesControl, 0, maxPlanes, plane0, plane1);
            updateControl(m_framesControl, 0, maxFrames, frame0, frame1);

            m_isUpdating = false;
        }

        /// <summary>
        /// Sets the limits and current values in one call, then makes the limits the slider's
        /// default values.
        /// </summary>
        private void updateControl(DualSliderTextBoxControl control, int minimum, int maximum, int left, int right)
        {
            control.setRange(minimum, maximum, left, right, false);
            control.DefaultLeftValue = minimum;
            control.DefaultRightValue = maximum;
        }

        #endregion

        #region Component Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout of four 50-pixel sliders docked to the top. They are added in reverse
        /// order, frames first, because controls docked Top are stacked starting from the last one
        /// added, which puts X at the top. The 0 to 512 limits set here are overwritten by Refresh
        /// once an image is available.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_framesControl = new DualSliderTextBoxControl();
            this.m_planesControl = new DualSliderTextBoxControl();
            this.m_yBoundsControl = new DualSliderTextBoxControl();
            this.m_xBoundsControl = new DualSliderTextBoxControl();
            this.SuspendLayout();
            // 
            // m_framesControl
            // 
            this.m_framesControl.DefaultLeftValue = 0D;
            this.m_framesControl.DefaultRightValue = 512D;
            this.m_framesControl.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_framesControl.UseHighResolution = false;
            this.m_framesControl.IsZeroBased = false;
            this.m_framesControl.Label = "Time Points";
            this.m_framesControl.LabelWidth = 64;
            this.m_framesControl.LeftValue = 0D;
            this.m_framesControl.Location = new System.Drawing.Point(0, 150);
            this.m_framesControl.Maximum = 512D;
            this.m_framesControl.Minimum = 0D;
            this.m_framesControl.MinimumSize = new System.Drawing.Size(300, 50);
            this.m_framesControl.Name = "m_framesControl";
            this.m_framesControl.RightValue = 512D;
            this.m_framesControl.Size = new System.Drawing.Size(340, 50);
            this.m_framesControl.TabIndex = 3;
            this.m_framesControl.RangeChanged += new System.EventHandler<BrowserControls.RangeEventArgs>(this.sliderChanged);
            this.m_framesControl.RangeChanging += new System.EventHandler<BrowserControls.RangeEventArgs>(this.sliderChanging);
            // 
            // m_planesControl
            // 
            this.m_planesControl.DefaultLeftValue = 0D;
            this.m_planesControl.DefaultRightValue = 512D;
            this.m_planesControl.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_planesControl.UseHighResolution = false;
            this.m_planesControl.IsZeroBased = false;
            this.m_planesControl.Label = "Planes";
            this.m_planesControl.LabelWidth = 64;
            this.m_planesControl.LeftValue = 0D;
            this.m_planesControl.Location = new System.Drawing.Point(0, 100);
            this.m_planesControl.Maximum = 512D;
            this.m_planesControl.Minimum = 0D;
            this.m_planesControl.MinimumSize = new System.Drawing.Size(300, 50);
            this.m_planesControl.Name = "m_planesControl";
            this.m_planesControl.RightValue = 512D;
            this.m_planesControl.Size = new System.Drawing.Size(340, 50);
            this.m_planesControl.TabIndex = 2;
            this.m_planesControl.RangeChanged += new System.EventHandler<BrowserControls.RangeEventArgs>(this.sliderChanged);
            this.m_planesControl.RangeChanging += new System.EventHandler<BrowserControls.RangeEventArgs>(this.sliderChanging);
            // 
            // m_yBoundsControl
            // 
            this.m_yBoundsControl.DefaultLeftValue = 0D;
            this.m_yBoundsControl.DefaultRightValue = 512D;
            this.m_yBoundsControl.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_yBoundsControl.UseHighResolution = false;
            this.m_yBoundsControl.IsZeroBased = true;
            this.m_yBoundsControl.Label = "Y Bounds";
            this.m_yBoundsControl.LabelWidth = 64;
            this.m_yBoundsControl.LeftValue = 0D;
            this.m_yBoundsControl.Location = new System.Drawing.Point(0, 50);
            this.m_yBoundsControl.Maximum = 512D;
            this.m_yBoundsControl.Minimum = 0D;
            this.m_yBoundsControl.MinimumSize = new System.Drawing.Size(300, 50);
            this.m_yBoundsControl.Name = "m_yBoundsControl";
            this.m_yBoundsControl.RightValue = 512D;
            this.m_yBoundsControl.Size = new System.Drawing.Size(340, 50);
            this.m_yBoundsControl.TabIndex = 1;
            this.m_yBoundsControl.RangeChanged += new System.EventHandler<BrowserControls.RangeEventArgs>(this.sliderChanged);
            this.m_yBoundsControl.RangeChanging += new System.EventHandler<BrowserControls.RangeEventArgs>(this.sliderChanging);
            // 
            // m_xBoundsControl
            // 
            this.m_xBoundsControl.DefaultLeftValue = 0D;
            this.m_xBoundsControl.DefaultRightValue = 512D;
            this.m_xBoundsControl.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_xBoundsControl.UseHighResolution = false;
            this.m_xBoundsControl.IsZeroBased = true;
            this.m_xBoundsControl.Label = "X Bounds";
            this.m_xBoundsControl.LabelWidth = 64;
            this.m_xBoundsControl.LeftValue = 0D;
            this.m_xBoundsControl.Location = new System.Drawing.Point(0, 0);
            this.m_xBoundsControl.Maximum = 512D;
            this.m_xBoundsControl.Minimum = 0D;
            this.m_xBoundsControl.MinimumSize = new System.Drawing.Size(300, 50);
            this.m_xBoundsControl.Name = "m_xBoundsControl";
            this.m_xBoundsControl.RightValue = 512D;
            this.m_xBoundsControl.Size = new System.Drawing.Size(340, 50);
            this.m_xBoundsControl.TabIndex = 0;
            this.m_xBoundsControl.RangeChanged += new System.EventHandler<BrowserControls.RangeEventArgs>(this.sliderChanged);
            this.m_xBoundsControl.RangeChanging += new System.EventHandler<BrowserControls.RangeEventArgs>(this.sliderChanging);
            // 
            // CropTransformationUI
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.AutoScrollMinSize = new System.Drawing.Size(300, 150);
            this.Controls.Add(this.m_framesControl);
            this.Controls.Add(this.m_planesControl);
            this.Controls.Add(this.m_yBoundsControl);
            this.Controls.Add(this.m_xBoundsControl);
            this.Name = "CropTransformationUI";
            this.Size = new System.Drawing.Size(340, 206);
            this.ResumeLayout(false);
        }
        #endregion
    }
    #endregion
}
