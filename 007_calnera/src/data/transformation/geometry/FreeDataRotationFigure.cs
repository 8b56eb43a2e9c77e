/*
 * Draws and keeps up an on-canvas rotation control made of a small move circle at Center, a line
 * at Orientation + Angle, a ring of RotationRadius and 24 tick marks out to OrientationRadius.
 * Angles are in degrees, measured from Center with Math.Atan2 in canvas coordinates and kept in
 * [-180, 180] by trimAngle. Every paint first runs initializeFigure. When m_initFigure is set (a
 * new canvas or a new projection axis), it resets Center and Orientation; otherwise it moves
 * Center so that it keeps its data-space offset from the scope's center as the data-to-image scale
 * changes. rotateFigure swings Center about that same scope center by Angle - OriginalAngle.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
// using calnera.image; (not in this code base; nothing of it is used here)
using calnera.objectstore;
using calnera.objectstore.math;
using projection;
using calnera.data.transformation.control.interaction;


namespace calnera.data.transformation.geometry
{
    internal class FreeDataRotationFigure : DataTransformationConfigurationFigure
    {
        #region Methods

        /// <summary>
        /// Wraps an angle into [-180, 180] by adding or subtracting whole turns: 190 becomes -170
        /// and 730 becomes 10, while exactly -180 and 180 stay as they are.
        /// </summary>
        public double trimAngle(double angle)
        {
            while (angle < -180)
                angle += 360;
            while (angle > 180)
                angle -= 360;

            return angle;
        }

        /// <summary>
        /// Direction in degrees from Center to (x, y), in the range (-180, 180] that Math.Atan2
        /// gives. Because canvas y grows downwards, positive angles turn clockwise on screen.
        /// </summary>
        public double getAngle(double x, double y)
        {
            return (Math.Atan2(y - Center.Y, x - Center.X) / Math.PI * 180);
        }

        /// <summary>
        /// Pointer direction relative to Orientation, wrapped so it can be compared with Angle. A
        /// pointer at 100 with Orientation -170 gives 270, which is trimmed to -90.
        /// </summary>
        public double getRotationAngle(double x, double y)
        {
            // NOTE: Get rotation angle

            return trimAngle(getAngle(x, y) - Orientation);
        }

        public override void setCanvas(Canvas canvas)
        {
            // A different canvas makes the next initializeFigure reset Center and Orientation. The
            // flag is only ORed in, so a reset that is already pending is not lost.
            m_initFigure = m_initFigure || (m_canvas != canvas);


            base.setCanvas(canvas);
        }

        public override void update()
        {
            // A change of the preview's projection axis also schedules a reset.
            // m_oldProjectionAxis starts as ALL, so the first axis seen counts as a change.
            if (m_previewRange != null && m_oldProjectionAxis != m_previewRange.ProjectionAxis)
            {
                m_initFigure = true;
                m_oldProjectionAxis = m_previewRange.ProjectionAxis;
            }


            base.update();
        }

        /// <summary>
        /// paintFigure calls this before drawing. Without both a canvas and a preview range it
        /// changes nothing.
        /// </summary>
        protected void initializeFigure()
        {
            // NOTE: Initializes the figure parameters


            if (m_canvas == null || m_previewRange == null)
                return;


            // A Center with no positive coordinate is treated as unset and placed at the middle of
            // the canvas bounds.
            if (Center.X <= 0 && Center.Y <= 0)
                Center = new Point2D((m_canvas.Bounds.Left + m_canvas.Bounds.Right) / 2, (m_canvas.Bounds.Top + m_canvas.Bounds.Bottom) / 2);


            // Calculate the scaling from data to image space
            Rectangle2D dataSpaceBounds = m_previewRange.getScaledBounds(m_previewRange.ProjectionAxis);
            // Data units per image pixel along each axis. They are compared with the values stored
            // at the end of the previous call to detect zooming.
            double scaleX = dataSpaceBounds.Width / CanvasImageBounds.Width;
            double scaleY = dataSpaceBounds.Height / CanvasImageBounds.Height;


            // Calculate the rotation center
            Rectangle imageRotationCenter = transformFromData(ScopeBoundsInDataSpace);
            // Image-space middle of the scope rectangle set by the tool. It is the pivot for
            // rotateFigure and the anchor that Center follows below.
            Point2D rotationCenterInImageSpace = new Point2D((imageRotationCenter.Left + imageRotationCenter.Right) / 2.0,
                (imageRotationCenter.Top + imageRotationCenter.Bottom) / 2.0);

            // With empty canvas image or data bounds, Center and the stored scales and pivot stay
            // untouched until a later paint.
            if (CanvasImageBounds.Width <= 0 || CanvasImageBounds.Height <= 0)
                return;
            if (dataSpaceBounds.Width <= 0 || dataSpaceBounds.Height <= 0)
                return;


            Point2D centerInImageSpace = new Point2D(
                (CanvasImageBounds.Left + CanvasImageBounds.Right) / 2,
                (CanvasImageBounds.Top + CanvasImageBounds.Bottom) / 2);


            // A pending reset puts the tool at the middle of the canvas image with Orientation 0
            // and skips the scale tracking for this call.
            if (m_initFigure == true)
            {
                Center = centerInImageSpace;
                Orientation = 0;


                m_initFigure = false;
            }
            else if (scaleX != m_dataToImageWidth || scaleY != m_dataToImageHeight ||
                     !this.m_rotationCenterInImageSpace.Equals(rotationCenterInImageSpace))
            {
                // NOTE: Update the image space rotation center when needed

                Vector2D rotationCenter = new Vector2D(m_rotationCenterInImageSpace, Center);


                // Keeps Center at the same data position relative to the pivot by scaling the old
                // offset by old over new data-per-pixel. With 2 units per pixel before and 1
                // after, an offset of (30, -10) becomes (60, -20).
                rotationCenter.X *= m_dataToImageWidth / scaleX;
                rotationCenter.Y *= m_dataToImageHeight / scaleY;


                Center = clamp(rotationCenterInImageSpace + rotationCenter);
            }


            // If the result is marked invalid, Center falls back to the middle of the canvas
            // image.
            if (Center.IsInvalid == true)
                Center = centerInImageSpace;


            // Saved for the comparison on the next call; rotateFigure also uses the pivot.
            m_dataToImageWidth = scaleX;
            m_dataToImageHeight = scaleY;
            m_rotationCenterInImageSpace = rotationCenterInImageSpace;
        }

        /// <summary>
        /// Swings Center around the stored pivot by Angle - OriginalAngle degrees and keeps its
        /// distance to the pivot: an offset of (10, 0) and a difference of 90 give (0, 10). With
        /// equal angles it only clamps Center.
        /// </summary>
        public void rotateFigure()
        {
            // NOTE: Perform rotation of the rotation center

            Vector2D rotationCenter = new Vector2D(m_rotationCenterInImageSpace, Center);


            // Calculate the new rotation center
            double angle = Math.Atan2(rotationCenter.Y, rotationCenter.X) + (Angle - OriginalAngle) / 180 * Math.PI;
            double radius = rotationCenter.Length;
            rotationCenter = new Vector2D(Math.Cos(angle) * radius, Math.Sin(angle) * radius);


            Center = clamp(m_rotationCenterInImageSpace + rotationCenter);


            if (Center.IsInvalid == true)
                Center = new Point2D((CanvasImageBounds.Left + CanvasImageBounds.Right) / 2, (CanvasImageBounds.Top + CanvasImageBounds.Bottom) / 2);
        }

        /// <summary>
        /// Keeps a point at least 10 units inside the canvas ScaledBounds on every side. If the
        /// bounds are narrower than 20, the Max wins and the point lands at Left + 10 or Top + 10.
        /// </summary>
        internal Point2D clamp(Point2D point)
        {
            // NOTE: Clamp the given point to the canvas bounds

            return new Point2D(
                Math.Max(m_canvas.ScaledBounds.Left +     10, Math.Min(m_canvas.ScaledBounds.Right  - 10, point.X)),
                Math.Max(m_canvas.ScaledBounds.Top  +     10, Math.Min(m_canvas.ScaledBounds.Bottom - 10, point.Y)));
        }

        protected override void paintFigure(Graphics graphics, Rectangle clipRectangle)
        {
            base.paintFigure(graphics, clipRectangle);
            graphics.SmoothingMode = SmoothingMode.AntiAlias;


            // NOTE: Initialize the figure if necessary

            initializeFigure();


            // The bounds are a square of side 2 * OrientationRadius around Center, which covers
            // the tick marks, the outermost part drawn.
            setBounds(new Rectangle((int)Math.Round(Center.X - OrientationRadius), (int)Math.Round(Center.Y - OrientationRadius),
                (int)Math.Round(2 * OrientationRadius), (int)Math.Round(2 * OrientationRadius)));


            // Everything is drawn twice: first with the shadow pens, then with the normal pens on
            // top.
            using (Pen foreground = createShadowPen(), background = createBackgroundShadowPen()) paintRotationTool(graphics, clipRectangle, foreground, background);
            using (Pen foreground = createPen(), background = createBackgroundPen()) paintRotationTool(graphics, clipRectangle, foreground, background);
        }

        /// <summary>
        /// Draws the reference line with backgroundPen, then the move circle, the angle line, the
        /// ring and its tick marks with foregroundPen.
        /// </summary>
        protected void paintRotationTool(Graphics graphics, Rectangle clipRectangle, Pen foregroundPen, Pen backgroundPen)
        {
            // With the projection shown, the reference line marks the stored angle while Angle is
            // dragged away from it. Otherwise it marks Orientation itself (relative angle 0)
            // whenever Angle is not zero.
            if (m_showProjection == true)
            {
                if (OriginalAngle != Angle)
                {
                    // NOTE: The angle of the original projection as line

                    paintRotatedLine(graphics, clipRectangle, backgroundPen, Orientation + OriginalAngle,
                                     MoveHandleRadius, RotationRadius);
                }
            }
            else
            {
                if (Angle != 0)
                {
                    paintRotatedLine(graphics, clipRectangle, backgroundPen, Orientation, MoveHandleRadius, RotationRadius);
                }
            }


            // NOTE: Paint move operation handle

            graphics.DrawEllipse(foregroundPen,
                (int)Math.Round(Center.X - MoveHandleRadius), (int)Math.Round(Center.Y - MoveHandleRadius),
                    (int)Math.Round(2 * MoveHandleRadius), (int)Math.Round(2 * MoveHandleRadius));


            // NOTE: Paint angle operation handle

            paintRotatedLine(graphics, clipRectangle, foregroundPen, Orientation + Angle, MoveHandleRadius, RotationRadius);


            // NOTE: Paint orientation operation handle

            graphics.DrawEllipse(foregroundPen,
                (int)Math.Round(Center.X - RotationRadius), (int)Math.Round(Center.Y - RotationRadius),
                    (int)Math.Round(2 * RotationRadius), (int)Math.Round(2 * RotationRadius));


            // NOTE: Paint orientation operation handle marks

            double currentAngle = Orientation;
            // 24 ticks of 15 degrees each, starting at Orientation so that they turn with it.
            double angle = 360.0 / 24.0;
            for (int n = 0; n < 24; n++)
            {
                paintRotatedLine(graphics, clipRectangle, foregroundPen, currentAngle, RotationRadius, OrientationRadius);
                currentAngle += angle;
            }
        }

        /// <summary>
        /// Draws the radial segment from radius1 to radius2 out of Center along the angle in
        /// degrees, with both ends rounded to whole pixels.
        /// </summary>
        protected void paintRotatedLine(Graphics graphics, Rectangle clipRectangle, Pen pen, double angle, double radius1, double radius2)
        {
            // NOTE: Paint line of operation handle

            angle = angle / 180 * Math.PI;
            double cos = Math.Cos(angle);
            double sin = Math.Sin(angle);
            double x1 = Center.X + radius1 * cos;
            double x2 = Center.X + radius2 * cos;
            double y1 = Center.Y + radius1 * sin;
            double y2 = Center.Y + radius2 * sin;
            graphics.DrawLine(pen, new Point((int)Math.Round(x1), (int)Math.Round(y1)), new Point((int)Math.Round(x2), (int)Math.Round(y2)));
        }

        /// <summary>
        /// Draws a small triangle centred halfway between radius1 and radius2 along the angle. Its
        /// 10-unit base runs along the radial direction, and its apex lies 5 units to the side that
        /// right selects.
        /// </summary>
        protected void paintArrow(Graphics graphics, Rectangle clipRectangle, Pen pen, double angle, double radius1, double radius2, bool right)
        {
            // NOTE: Paint arrow inside the orientation ring

            angle = angle / 180 * Math.PI;
            double cos = Math.Cos(angle);
            double sin = Math.Sin(angle);
            Vector2D slope = new Vector2D(cos, sin).UnitVector;
            double x0 = Center.X + (radius1 + radius2) * cos / 2;
            double y0 = Center.Y + (radius1 + radius2) * sin / 2;
            double x1 = x0 - slope.X * 5;
            double x2 = x0 + slope.X * 5;
            double y1 = y0 - slope.Y * 5;
            double y2 = y0 + slope.Y * 5;
            double x3 = x0;
            double y3 = y0;
            if (right == true)
            {
                x3 -= slope.Y * 5;
                y3 += slope.X * 5;
            }
            else
            {
                x3 += slope.Y * 5;
                y3 -= slope.X * 5;
            }
            graphics.DrawLine(pen, new Point((int)Math.Round(x1), (int)Math.Round(y1)), new Point((int)Math.Round(x2), (int)Math.Round(y2)));
            graphics.DrawLine(pen, new Point((int)Math.Round(x1), (int)Math.Round(y1)), new Point((int)Math.Round(x3), (int)Math.Round(y3)));
            graphics.DrawLine(pen, new Point((int)Math.Round(x3), (int)Math.Round(y3)), new Point((int)Math.Round(x2), (int)Math.Round(y2)));
        }

        #endregion Methods


        #region Properties

        /// <summary>
        /// Radius of the ring, which is also where the angle line and the reference line end.
        /// </summary>
        public double RotationRadius
        {
            get { return m_rotationRadius; }
            set
            {
                double maxRadius = double.PositiveInfinity;


                // NOTE: The maximum rotation radius, it determines the boarder ring around the canvas boundary that is allowed for rotation.
                //       The maximum radius should more or less fill up the canvas to ensure the rotating line is within.

                maxRadius = Math.Max(CanvasImageBounds.Width, CanvasImageBounds.Height);


                // The value is limited to the larger canvas image side, then raised to at least
                // 50, so the lower limit wins on a small canvas. A value of 20 gives 50 and an
                // OrientationRadius of 55.
                m_rotationRadius = Math.Max(Math.Min(maxRadius, value), 50);


                // NOTE: Keep the distance between the two operation handles

                OrientationRadius = m_rotationRadius + 5;
            }
        }

        public Point2D Center
        {
            get { return m_center; }
            set
            {
                m_center = value;


                // Setting Center also moves the figure bounds along with it, using the current
                // OrientationRadius.
                setBounds(new Rectangle((int)Math.Round(Center.X - OrientationRadius), (int)Math.Round(Center.Y - OrientationRadius),
                    (int)Math.Round(2 * OrientationRadius), (int)(Math.Round(2 * OrientationRadius))));
            }
        }

        /// <summary>
        /// Data-space rectangle set by the tool. Its image-space middle is the pivot for
        /// initializeFigure and rotateFigure.
        /// </summary>
        public Rectangle ScopeBoundsInDataSpace { get; set; }

        #endregion Properties


        #region Members

        /// <summary>
        /// Direction of the tool's zero line in degrees, changed by the Orientate drag.
        /// </summary>
        public double Orientation;

        /// <summary>
        /// Angle as last read from the stored parameter; while Angle differs from it, a rotation is
        /// in progress.
        /// </summary>
        public double OriginalAngle;
        /// <summary>
        /// Current angle of the angle line relative to Orientation, in degrees.
        /// </summary>
        public double Angle;

        private ProjectionAxis m_oldProjectionAxis = ProjectionAxis.ALL;

        public double MoveHandleRadius = 10;

        private double m_rotationRadius = 50;
        public double OrientationRadius = 55;
        private Point2D m_center = Point2D.Zero;

        private bool m_initFigure = true;
        /// <summary>
        /// Scales and pivot from the previous initializeFigure call. The starting values of 1 and
        /// zero are replaced at the first reset.
        /// </summary>
        private double m_dataToImageWidth = 1;
        private double m_dataToImageHeight = 1;
        private Point2D m_rotationCenterInImageSpace = Point2D.Zero;

        #endregion Members
    }
}
