/*
 * Lets the user drag the front or back plane of the perspective figure to set a zoom factor and
 * the projection centre. update reads the stored properties, and updateBounds turns them into
 * data-space rectangles for the figure. During a drag, adaptPerspectiveBoundary derives a
 * tentative zoom and centre from the mouse and redraws through updateBounds without writing
 * properties. On mouse-up, performPerspectiveProjection derives the values from the dragged
 * rectangle and stores them. The mouse handlers share the drag state: operation, chosen plane,
 * start rectangle and press position.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using calnera.browser;
using calnera.browser.drawing;
using calnera.data.transformation.control.interaction;
using calnera.objectstore.math;

namespace calnera.data.transformation.geometry
{
    internal class PerspectiveTransformationTool : DataTransformationConfigurationTool
    {
        /// <summary>
        /// Kept from createFigure so the tool can set and read the figure's rectangles.
        /// </summary>
        private PerspectiveTransformationFigure m_perspectiveFigure;
        /// <summary>
        /// Current drag mode: NONE while idle, chosen on a left press and reset on release.
        /// </summary>
        private ObjectMouseCursor m_operation;
        /// <summary>
        /// Plane the current or next drag acts on; determineResizeOperation sets it.
        /// </summary>
        private bool m_frontPlane;

        /// <summary>
        /// Image-space rectangle of the dragged plane at press time; all drag geometry is computed
        /// from it rather than from the live rectangle.
        /// </summary>
        private Rectangle m_startBounds;

        /// <summary>
        /// Press position; a move drag is offset by the distance from this point.
        /// </summary>
        private int m_mouseX;
        private int m_mouseY;

        #region --- Create Figure ---

        protected override DataTransformationConfigurationFigure createFigure()
        {
            m_perspectiveFigure = new PerspectiveTransformationFigure();
            return m_perspectiveFigure;
        }

        #endregion

        /// <summary>
        /// Does nothing until the figure, preview range and image exist. It then rebuilds the
        /// rectangles from the stored values and never requests an axis change.
        /// </summary>
        public override void update()
        {
            base.update();
            if (m_perspectiveFigure == null ||
                m_previewRange == null ||
                m_previewRange.OriginalRange == null ||
                m_previewRange.OriginalRange.Image == null)
            {
                return;
            }
            Point2D center = new Point2D(getValue<double>(PerspectiveTransformationDescriptor.CENTERX), getValue<double>(PerspectiveTransformationDescriptor.CENTERY));
            double frontZoom = getValue<double>(PerspectiveTransformationDescriptor.FRONTPLANE);
            double backZoom = getValue<double>(PerspectiveTransformationDescriptor.BACKPLANE);
            updateBounds(center, frontZoom, backZoom, false);
            return;
        }

        /// <summary>
        /// Public entry point that may switch the view axis when the given centre differs from the
        /// stored one.
        /// </summary>
        public void updateBounds(Point2D center, double frontZoom, double backZoom)
        {
            updateBounds(center, frontZoom, backZoom, true);
        }

        public void updateBounds(Point2D center, double frontZoom, double backZoom, bool requestAxisChange)
        {
            if (m_previewRange == null)
                return;

            // A centre moved in both coordinates needs the Z view, where both are visible. Moving
            // only X while viewing along X, or only Y along Y, switches to the other side view,
            // where that coordinate lies on the horizontal axis.
            if (requestAxisChange)
            {
                double centerX = getValue<double>(PerspectiveTransformationDescriptor.CENTERX);
                double centerY = getValue<double>(PerspectiveTransformationDescriptor.CENTERY);
                bool centerXChanged = centerX != center.X;
                bool centerYChanged = centerY != center.Y;

                if (centerXChanged && centerYChanged)
                {
                    if (m_previewRange.ProjectionAxis != projection.ProjectionAxis.PROJ_AXIS_Z)
                        requestProjectionAxisChange(projection.ProjectionAxis.PROJ_AXIS_Z);
                }
                else if (centerXChanged && m_previewRange.ProjectionAxis == projection.ProjectionAxis.PROJ_AXIS_X)
                    requestProjectionAxisChange(projection.ProjectionAxis.PROJ_AXIS_Y);
                else if (centerYChanged && m_previewRange.ProjectionAxis == projection.ProjectionAxis.PROJ_AXIS_Y)
                    requestProjectionAxisChange(projection.ProjectionAxis.PROJ_AXIS_X);
            }

            // Builds the scope in view coordinates. For Z it is the image bounds. For Y the
            // vertical span becomes the plane range. For X the horizontal span first takes the
            // image's Y span. Example: in the Y view with planes 4 to 9, Y becomes 4 and Height
            // becomes 6.
            Rectangle rect = m_previewRange.OriginalRange.Bounds;
            switch(m_previewRange.ProjectionAxis)
            {
                case projection.ProjectionAxis.PROJ_AXIS_Y:
                    rect.Y = m_previewRange.OriginalRange.Planes.Min();
                    rect.Height = m_previewRange.OriginalRange.Planes.Count();
                    break;
                case projection.ProjectionAxis.PROJ_AXIS_X:
                    rect.X = rect.Y;
                    rect.Width = rect.Height;
                    rect.Y = m_previewRange.OriginalRange.Planes.Min();
                    rect.Height = m_previewRange.OriginalRange.Planes.Count();
                    break;
            }

            m_perspectiveFigure.ScopeBoundsInDataSpace = rect;
            // The back plane sits one past the last plane index, so in side views the front and
            // back lines enclose the whole plane range.
            m_perspectiveFigure.FrontBoundsInDataSpace = getRectangle(rect, center, frontZoom, m_previewRange.OriginalRange.Planes.First());
            m_perspectiveFigure.BackBoundsInDataSpace = getRectangle(rect, center, backZoom, m_previewRange.OriginalRange.Planes.Last() + 1);

            double planeZoom;
            // Interpolates linearly between front and back zoom over the plane indices. Example:
            // planes 0 to 10 (Count 11) and Lower.Z 6 give a fraction of (6 - 0 - 1) / 10 = 0.5.
            // A single plane (Count 1) uses the front zoom.
            planeZoom = m_previewRange.OriginalRange.Planes.Count < 2 ? frontZoom : frontZoom + ((backZoom - frontZoom) * (m_previewRange.PreviewBounds.Lower.Z - m_previewRange.OriginalRange.Planes.First() - 1) / (m_previewRange.OriginalRange.Planes.Count - 1));
            // Uses the first previewed plane (Lower.Z) and the plane before Upper.Z, so Upper.Z is
            // treated as exclusive.
            m_perspectiveFigure.FrontPreviewBoundsInDataSpace = getRectangle(rect, center, planeZoom, m_previewRange.PreviewBounds.Lower.Z);
            planeZoom = m_previewRange.OriginalRange.Planes.Count < 2 ? frontZoom : frontZoom + ((backZoom - frontZoom) * (m_previewRange.PreviewBounds.Upper.Z - m_previewRange.OriginalRange.Planes.First() - 2) / (m_previewRange.OriginalRange.Planes.Count - 1));
            m_perspectiveFigure.BackPreviewBoundsInDataSpace = getRectangle(rect, center, planeZoom, m_previewRange.PreviewBounds.Upper.Z - 1);

            // The repaint converts the new data-space rectangles to image space.
            m_perspectiveFigure.Invalidate();
            m_perspectiveFigure.update();
        }

        /// <summary>
        /// Scales the scope about the centre by multiplying each edge's distance from it by zoom.
        /// Example (Z): Left 0, Right 100, centre X 40 and zoom 0.5 give left 40 - 40*0.5 = 20 and
        /// right 40 + 60*0.5 = 70. Side views scale only the horizontal extent, using centre X for
        /// Y and centre Y for X, and return a zero-height line at the plane.
        /// </summary>
        private Rectangle getRectangle(Rectangle scopeBounds, Point2D center, double zoom, int plane)
        {
            int left = 0, right = 0, top = plane, bottom = plane;
                

            switch(m_previewRange.ProjectionAxis)
            {
                case projection.ProjectionAxis.PROJ_AXIS_Z:
                    left = (int)Math.Round(center.X - (center.X - scopeBounds.Left) * zoom);
                    right = (int)Math.Round(center.X + (scopeBounds.Right - center.X) * zoom);
                    top = (int)Math.Round(center.Y - (center.Y - scopeBounds.Top) * zoom);
                    bottom = (int)Math.Round(center.Y + (scopeBounds.Bottom - center.Y) * zoom);
                    break;
                case projection.ProjectionAxis.PROJ_AXIS_Y:
                    left = (int)Math.Round(center.X - (center.X - scopeBounds.Left) * zoom);
                    right = (int)Math.Round(center.X + (scopeBounds.Right - center.X) * zoom);
                    break;
                case projection.ProjectionAxis.PROJ_AXIS_X:
                    left = (int)Math.Round(center.Y - (center.Y - scopeBounds.Left) * zoom);
                    right = (int)Math.Round(center.Y + (scopeBounds.Right - center.Y) * zoom);
                    break;
            }

            return new Rectangle(left, top, right - left, bottom - top);
        }

        /// <summary>
        /// A left press picks the drag mode and remembers the chosen plane's image rectangle. The
        /// press position is recorded for any button other than the right one.
        /// </summary>
        public override void onMouseDown(Object sender, System.Windows.Forms.MouseEventArgs args) 
        {
            if (m_canvas == null || m_perspectiveFigure == null)
                return;

            if (System.Windows.Forms.MouseButtons.Right == args.Button)
                return;

            if (System.Windows.Forms.MouseButtons.Left == args.Button)
            {
                // This call also sets m_frontPlane and the cursor as side effects.
                m_operation = determineResizeOperation(args.X, args.Y);

                if (m_operation != ObjectMouseCursor.NONE)
                {
                    m_startBounds = m_frontPlane ? m_perspectiveFigure.FrontBoundsInImageSpace : m_perspectiveFigure.BackBoundsInImageSpace;
                }
            }

            m_mouseX = args.X;
            m_mouseY = args.Y;
        }

        public override void onMouseMove(object sender, MouseEventArgs args)
        {
            if (m_canvas == null || m_perspectiveFigure == null)
                return;

            if (System.Windows.Forms.MouseButtons.Right == args.Button)
                return;

            // While dragging, the plane is recomputed from the press-time state. Otherwise only
            // the hover cursor is refreshed, and the returned mode is discarded.
            if (m_operation != ObjectMouseCursor.NONE)
                adaptPerspectiveBoundary(args.X, args.Y, m_frontPlane);
            else
                determineResizeOperation(args.X, args.Y);
        }

        public override void onMouseUp(object sender, MouseEventArgs args)
        {
            if (m_canvas == null || m_perspectiveFigure == null)
                return;

            if (System.Windows.Forms.MouseButtons.Right == args.Button)
                return;

            // The release position is applied once more, the result is committed to the
            // properties, and the drag state is cleared.
            if (m_operation != ObjectMouseCursor.NONE)
            {
                adaptPerspectiveBoundary(args.X, args.Y, m_frontPlane);
                performPerspectiveProjection(m_frontPlane);
                m_canvas.Cursor = DefaultCursor;
                m_operation = ObjectMouseCursor.NONE;
            }
        }

        public override void onMouseClick(Object sender, System.Windows.Forms.MouseEventArgs args) 
        { 
        }

        /// <summary>
        /// Returns the drag mode at the point and sets m_frontPlane. In side views the front plane
        /// is tested first, so it wins where both planes overlap; on a miss the back plane is
        /// selected.
        /// </summary>
        private ObjectMouseCursor determineResizeOperation(int x, int y)
        {
            ObjectMouseCursor operation = ObjectMouseCursor.NONE;
            if (m_previewRange == null)
                return operation;

            // use a special key to differentiate between front and back plane - only needed
            // if projection axis is not yet specified as this could be confusing for the user
            if (m_previewRange.ProjectionAxis == projection.ProjectionAxis.PROJ_AXIS_Z)
            {
                m_frontPlane = !Control.ModifierKeys.HasFlag(Keys.Shift);
                if(m_frontPlane)
                    operation = determinePlaneResizeOperation(m_perspectiveFigure.FrontBoundsInImageSpace, x, y);
                else
                    operation = determinePlaneResizeOperation(m_perspectiveFigure.BackBoundsInImageSpace, x, y);
            }
            else
            {
                operation = determinePlaneResizeOperation(m_perspectiveFigure.FrontBoundsInImageSpace, x, y);
                if (operation != ObjectMouseCursor.NONE)
                    m_frontPlane = true;
                else
                {
                    operation = determinePlaneResizeOperation(m_perspectiveFigure.BackBoundsInImageSpace, x, y);
                    m_frontPlane = false;
                }
            }

            return operation;
        }

        /// <summary>
        /// Hit test with a HandleSize margin around the rectangle. A band within HandleSize of an
        /// edge selects that edge or a corner, and the interior selects a move. Example: with
        /// HandleSize 4 and Left 100, x from 97 to 103 picks the left edge.
        /// </summary>
        private ObjectMouseCursor determinePlaneResizeOperation(Rectangle bounds, int x, int y)
        {
            ObjectMouseCursor operation = ObjectMouseCursor.NONE;
            if (m_previewRange == null)
                return operation;

            if (m_previewRange.ProjectionAxis == projection.ProjectionAxis.PROJ_AXIS_Z)
            {
                if (x > bounds.Left - HandleSize && x < bounds.Right + HandleSize &&
                    y > bounds.Top - HandleSize && y < bounds.Bottom + HandleSize)
                {
                    if (x < bounds.Left + HandleSize)
                    {
                        if (y < bounds.Top + HandleSize)
                            operation = ObjectMouseCursor.RESIZE_TOP_LEFT;
                        else if (y > bounds.Bottom - HandleSize)
                            operation = ObjectMouseCursor.RESIZE_BOTTOM_LEFT;
                        else
                            operation = ObjectMouseCursor.RESIZE_LEFT;
                    }
                    else if (x > bounds.Right - HandleSize)
                    {
                        if (y < bounds.Top + HandleSize)
                            operation = ObjectMouseCursor.RESIZE_TOP_RIGHT;
                        else if (y > bounds.Bottom - HandleSize)
                            operation = ObjectMouseCursor.RESIZE_BOTTOM_RIGHT;
                        else
                            operation = ObjectMouseCursor.RESIZE_RIGHT;
                    }
                    else
                    {
                        if (y < bounds.Top + HandleSize)
                            operation = ObjectMouseCursor.RESIZE_TOP;
                        else if (y > bounds.Bottom - HandleSize)
                            operation = ObjectMouseCursor.RESIZE_BOTTOM;
                        else
                            operation = ObjectMouseCursor.RESIZE_MOVE;
                    }
                }
            }
            else
            {
                // Side-view planes are lines, so only the left edge, the right edge and moving
                // apply.
                if (x > bounds.Left - HandleSize && x < bounds.Right + HandleSize &&
                    y > bounds.Top - HandleSize && y < bounds.Bottom + HandleSize)
                {
                    if (x < bounds.Left + HandleSize)
                        operation = ObjectMouseCursor.RESIZE_LEFT;
                    else if (x > bounds.Right - HandleSize)
                        operation = ObjectMouseCursor.RESIZE_RIGHT;
                    else
                        operation = ObjectMouseCursor.RESIZE_MOVE;
                }
            }

            // The cursor is set on every test, which gives hover feedback even when no drag
            // follows.
            switch(operation)
            {
                case ObjectMouseCursor.NONE:
                    m_canvas.Cursor = DefaultCursor;
                    break;
                case ObjectMouseCursor.RESIZE_MOVE:
                    m_canvas.Cursor = Cursors.SizeAll;
                    break;
                case ObjectMouseCursor.RESIZE_RIGHT:
                case ObjectMouseCursor.RESIZE_LEFT:
                    m_canvas.Cursor = Cursors.SizeWE;
                    break;
                case ObjectMouseCursor.RESIZE_TOP:
                case ObjectMouseCursor.RESIZE_BOTTOM:
                    m_canvas.Cursor = Cursors.SizeNS;
                    break;
                case ObjectMouseCursor.RESIZE_TOP_RIGHT:
                case ObjectMouseCursor.RESIZE_BOTTOM_LEFT:
                    m_canvas.Cursor = Cursors.SizeNESW;
                    break;
                case ObjectMouseCursor.RESIZE_TOP_LEFT:
                case ObjectMouseCursor.RESIZE_BOTTOM_RIGHT:
                    m_canvas.Cursor = Cursors.SizeNWSE;
                    break;
            }

            return operation;
        }

        /// <summary>
        /// Derives a tentative zoom and centre from the mouse position and redraws; it does not
        /// write properties.
        /// </summary>
        private void adaptPerspectiveBoundary(int x, int y, bool frontPlane)
        {
            Rectangle scopeBounds = m_perspectiveFigure.ScopeBoundsInImageSpace;
            Rectangle startBounds = m_startBounds;

            double left = startBounds.Left;
            double right = startBounds.Right;
            double top = startBounds.Top;
            double bottom = startBounds.Bottom;
            double width = startBounds.Width;
            double height = startBounds.Height;

            double center_x = (startBounds.Left + startBounds.Right) / 2.0;
            double center_y = (startBounds.Top + startBounds.Bottom) / 2.0;

            double planeZoom;

            if (ObjectMouseCursor.RESIZE_MOVE == m_operation)
            {
                // A move shifts the start rectangle by the mouse offset, clamped so it stays
                // inside the scope. For example, 10 pixels of room on the right and a drag of 25
                // give an offset of 10. The zoom keeps its stored value.
                double scope_leftOffset = Math.Max(0.0, left - scopeBounds.Left);
                double scope_rightOffset = Math.Max(0.0, scopeBounds.Right - right);
                double scope_topOffset = Math.Max(0.0, top - scopeBounds.Top);
                double scope_bottomOffset = Math.Max(0.0, scopeBounds.Bottom - bottom);

                double offset_x = Math.Max(-scope_leftOffset, Math.Min(scope_rightOffset, x - m_mouseX));
                double offset_y = Math.Max(-scope_topOffset, Math.Min(scope_bottomOffset, y - m_mouseY));

                center_x += offset_x;
                center_y += offset_y;

                planeZoom = getValue<double>(frontPlane ? PerspectiveTransformationDescriptor.FRONTPLANE : PerspectiveTransformationDescriptor.BACKPLANE);
            }
            else
            {
                switch (m_operation)
                {
                    case ObjectMouseCursor.RESIZE_LEFT:
                    case ObjectMouseCursor.RESIZE_TOP_LEFT:
                    case ObjectMouseCursor.RESIZE_BOTTOM_LEFT:
                        // Edge drags resize symmetrically about the start rectangle's centre,
                        // clamped to the scope and never past the centre, so the extent cannot go
                        // negative.
                        left = Math.Max((double)scopeBounds.Left, Math.Min(center_x, x));
                        right = center_x + (center_x - left);
                        break;
                    case ObjectMouseCursor.RESIZE_RIGHT:
                    case ObjectMouseCursor.RESIZE_BOTTOM_RIGHT:
                    case ObjectMouseCursor.RESIZE_TOP_RIGHT:
                        right = Math.Min((double)scopeBounds.Right, Math.Max(center_x, x));
                        left = center_x - (right - center_x);
                        break;
                }
                switch(m_operation)
                {
                    case ObjectMouseCursor.RESIZE_TOP:
                    case ObjectMouseCursor.RESIZE_TOP_LEFT:
                    case ObjectMouseCursor.RESIZE_TOP_RIGHT:
                        top = Math.Max((double)scopeBounds.Top, Math.Min(center_y, y));
                        bottom = center_y + (center_y - top);
                        break;
                    case ObjectMouseCursor.RESIZE_BOTTOM:
                    case ObjectMouseCursor.RESIZE_BOTTOM_LEFT:
                    case ObjectMouseCursor.RESIZE_BOTTOM_RIGHT:
                        bottom = Math.Min((double)scopeBounds.Bottom, Math.Max(center_y, y));
                        top = center_y - (bottom - center_y);
                        break;
                }

                width = right - left;
                height = bottom - top;

                // Corner drags take the smaller of the two ratios, and width and height are then
                // rebuilt from that single zoom, which keeps the scope's aspect ratio.
                switch (m_operation)
                {
                    case ObjectMouseCursor.RESIZE_TOP:
                    case ObjectMouseCursor.RESIZE_BOTTOM:
                        planeZoom = height / scopeBounds.Height;
                        break;
                    case ObjectMouseCursor.RESIZE_RIGHT:
                    case ObjectMouseCursor.RESIZE_LEFT:
                        planeZoom = width / scopeBounds.Width;
                        break;
                    case ObjectMouseCursor.RESIZE_TOP_RIGHT:
                    case ObjectMouseCursor.RESIZE_TOP_LEFT:
                    case ObjectMouseCursor.RESIZE_BOTTOM_RIGHT:
                    case ObjectMouseCursor.RESIZE_BOTTOM_LEFT:
                    default:
                        planeZoom = Math.Min(width / scopeBounds.Width, height / scopeBounds.Height);
                        break;
                }

                width = scopeBounds.Width * planeZoom;
                height = scopeBounds.Height * planeZoom;
            }

            if (planeZoom < 1.0) // use center as pivot if plane is smaller
            {
                // Finds the fixed point of the scaling: left = c - (c - scopeLeft)*z gives c =
                // (left - scopeLeft*z)/(1 - z). Example: scope Left 0, left 20 and zoom 0.5 give c
                // = 40. At a zoom of 1 or more the rectangle centre is kept, which avoids dividing
                // by zero.
                left = center_x - width / 2.0;
                top = center_y - height / 2.0;
                center_x = (left - scopeBounds.Left * planeZoom) / (1.0 - planeZoom);
                center_y = (top - scopeBounds.Top * planeZoom) / (1.0 - planeZoom);
            }

            // translate center from image to data space
            center_x = (center_x - scopeBounds.Left) / scopeBounds.Width;
            center_y = (center_y - scopeBounds.Top) / scopeBounds.Height;
            // From here on scopeBounds is the data-space scope; the centre fraction is mapped onto
            // it. Example: a fraction of 0.25 with Left 0 and Width 200 gives 50.
            scopeBounds = m_perspectiveFigure.ScopeBoundsInDataSpace;
            center_x = scopeBounds.Width * center_x + scopeBounds.Left;
            center_y = scopeBounds.Height * center_y + scopeBounds.Top;

            double xCenter = getValue<double>(PerspectiveTransformationDescriptor.CENTERX);
            double yCenter = getValue<double>(PerspectiveTransformationDescriptor.CENTERY);
            double frontZoom = getValue<double>(PerspectiveTransformationDescriptor.FRONTPLANE);
            double backZoom = getValue<double>(PerspectiveTransformationDescriptor.BACKPLANE);
            // Only the coordinates visible in the current view are replaced; in the X view the
            // horizontal axis carries the Y centre.
            switch(m_previewRange.ProjectionAxis)
            {
                case projection.ProjectionAxis.PROJ_AXIS_Z:
                    xCenter = center_x;
                    yCenter = center_y;
                    break;
                case projection.ProjectionAxis.PROJ_AXIS_Y:
                    xCenter = center_x;
                    break;
                case projection.ProjectionAxis.PROJ_AXIS_X:
                    yCenter = center_x;
                    break;
            }
            if (frontPlane)
                frontZoom = planeZoom;
            else
                backZoom = planeZoom;
            
            // Passing false keeps the view axis fixed while dragging.
            updateBounds(new Point2D(xCenter, yCenter), frontZoom, backZoom, false);
        }

        /// <summary>
        /// Commits the drag. The zoom is the dragged data-space rectangle's size relative to the
        /// scope, using only the width in side views. The centre is the scaling's fixed point, or
        /// the scope middle when the zoom is 1 or more.
        /// </summary>
        private void performPerspectiveProjection(bool frontPlane)
        {
            if (m_previewRange == null)
                return;

            if (m_properties == null)
                return;

            // Paired with informComplexUpdateFinish below; both early returns come before it, so
            // the pair is never split.
            informComplexUpdateStart();

            Rectangle scopeBounds = m_perspectiveFigure.ScopeBoundsInDataSpace;
            Rectangle bounds = frontPlane ? m_perspectiveFigure.FrontBoundsInDataSpace : m_perspectiveFigure.BackBoundsInDataSpace;

            double zoom = Math.Min((double)bounds.Width / scopeBounds.Width, m_previewRange.ProjectionAxis == projection.ProjectionAxis.PROJ_AXIS_Z ? (double)bounds.Height / scopeBounds.Height : 1.0);

            double xCenter = (double)(scopeBounds.Left + scopeBounds.Right) / 2.0, yCenter = (double)(scopeBounds.Top + scopeBounds.Bottom) / 2.0;

            if (zoom < 1.0) // use center as pivot if plane is smaller
            {
                xCenter = (bounds.Left - scopeBounds.Left * zoom) / (1.0 - zoom);
                yCenter = (bounds.Top - scopeBounds.Top * zoom) / (1.0 - zoom);
            }

            setValue<double>(frontPlane ? PerspectiveTransformationDescriptor.FRONTPLANE : PerspectiveTransformationDescriptor.BACKPLANE, zoom);
            switch (m_previewRange.ProjectionAxis)
            {
                case projection.ProjectionAxis.PROJ_AXIS_Z:
                    setValue<double>(PerspectiveTransformationDescriptor.CENTERX, xCenter);
                    setValue<double>(PerspectiveTransformationDescriptor.CENTERY, yCenter);
                    break;
                case projection.ProjectionAxis.PROJ_AXIS_Y:
                    setValue<double>(PerspectiveTransformationDescriptor.CENTERX, xCenter);
                    break;
                case projection.ProjectionAxis.PROJ_AXIS_X:
                    // In the X view the horizontal pivot is a Y coordinate, so it is stored as
                    // CENTERY.
                    setValue<double>(PerspectiveTransformationDescriptor.CENTERY, xCenter);
                    break;
            }


            informComplexUpdateFinish();
        }
    }
}
