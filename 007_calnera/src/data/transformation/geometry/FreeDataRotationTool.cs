/*
 * Turns mouse input on the canvas into changes of the rotation figure and writes the finished
 * angle back to the tool's parameters. update reloads Angle and OriginalAngle from the parameter
 * of the current projection axis and sets the scope rectangle. A left press chooses Move,
 * Orientate or Rotate by where it hits. Moves then change the figure relative to values saved at
 * the press, and the release applies the last position and commits the angle for Rotate only. The
 * Y-axis angle is stored with the opposite sign of the figure's angle wherever a value passes
 * between them.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
// using calnera.image; (not in this code base; nothing of it is used here)
using calnera.objectstore;
using calnera.objectstore.math;
using projection;
// using calnera.data.transformation.control.events; (not in this code base; nothing of it is used here)
using calnera.data.transformation.control.interaction;
// using calnera.data.transformation.parameter; (not in this code base; nothing of it is used here)


namespace calnera.data.transformation.geometry
{
    internal class FreeDataRotationTool : DataTransformationConfigurationTool
    {

        #region Methods

        /// <summary>
        /// The created figure is also kept here so that the handlers can reach its rotation
        /// members.
        /// </summary>
        protected override DataTransformationConfigurationFigure createFigure()
        {
            m_rotationFigure = new FreeDataRotationFigure();


            return m_rotationFigure;
        }

        public override void update()
        {
            // NOTE: Ensure only valid parameters are used

            base.update();


            // Nothing is synced while the figure, the properties or the preview's original image
            // are missing.
            if (m_rotationFigure == null || m_properties == null || m_previewRange == null ||
                m_previewRange.OriginalRange == null ||
                m_previewRange.OriginalRange.Image == null)
                return;


            Rectangle transformedRange = Rectangle.Empty;


            // With the projection shown, the scope spans the transformed range with planes counted
            // from 0. Otherwise it spans the original range from its lowest to its highest plane.
            if (m_showProjection == true)
            {
                transformedRange = m_previewRange.TransformedRange.Bounds;


                switch (m_previewRange.ProjectionAxis)
                {
                    case ProjectionAxis.Z:
                        // Angle and OriginalAngle are set equal, which removes the reference line
                        // and makes a later rotateFigure move nothing.
                        m_rotationFigure.Angle = m_rotationFigure.OriginalAngle = getValue<double>((int)FreeDataRotationPropertyName.AngleAroundZ);
                        // For Z, the scope's horizontal extent comes from the rows (Top, Height)
                        // and its vertical extent from the planes.
                        transformedRange = new Rectangle(transformedRange.Top, 0, transformedRange.Height,
                            m_previewRange.TransformedRange.Planes);
                        break;

                    case ProjectionAxis.Y:
                        // Y is negated here and again in setFigureAngle and performRotation, so a
                        // stored value read back gives the same figure angle.
                        m_rotationFigure.Angle = m_rotationFigure.OriginalAngle = (-getValue<double>((int)FreeDataRotationPropertyName.AngleAroundY));
                        transformedRange = new Rectangle(transformedRange.Left, 0, transformedRange.Width,
                            m_previewRange.TransformedRange.Planes);
                        break;

                    case ProjectionAxis.X:
                        // For X, the range bounds are used as they are.
                        m_rotationFigure.Angle = m_rotationFigure.OriginalAngle = getValue<double>((int)FreeDataRotationPropertyName.AngleAroundX);
                        break;
                }
            }
            else
            {
                transformedRange = m_previewRange.OriginalRange.Bounds;


                switch (m_previewRange.ProjectionAxis)
                {
                    case ProjectionAxis.Z:
                        m_rotationFigure.Angle = m_rotationFigure.OriginalAngle = getValue<double>((int)FreeDataRotationPropertyName.AngleAroundZ);
                        // The plane extent runs from the lowest to the highest plane inclusive:
                        // planes {3, 4, 7} give y 3 and height 5. At least one plane is needed,
                        // because LINQ Min and Max throw on an empty sequence.
                        transformedRange = new Rectangle(transformedRange.Top, m_previewRange.OriginalRange.Planes.Min(),
                            transformedRange.Height, m_previewRange.OriginalRange.Planes.Max() - m_previewRange.OriginalRange.Planes.Min() + 1);
                        break;

                    case ProjectionAxis.Y:
                        m_rotationFigure.Angle = m_rotationFigure.OriginalAngle = (-getValue<double>((int)FreeDataRotationPropertyName.AngleAroundY));
                        transformedRange = new Rectangle(transformedRange.Left, m_previewRange.OriginalRange.Planes.Min(),
                            transformedRange.Width, m_previewRange.OriginalRange.Planes.Max() - m_previewRange.OriginalRange.Planes.Min() + 1);
                    break;

                    case ProjectionAxis.X:
                        m_rotationFigure.Angle = m_rotationFigure.OriginalAngle = getValue<double>((int)FreeDataRotationPropertyName.AngleAroundX);
                        break;
                }
            }


            // Setting the scope changes the pivot that initializeFigure uses on the next paint.
            m_rotationFigure.ScopeBoundsInDataSpace = transformedRange;
            m_rotationFigure.Invalidate();
            m_rotationFigure.update();
        }

        /// <summary>
        /// Sets the figure angle from outside the mouse handlers. When final is set and the
        /// projection is shown, Center is swung as well.
        /// </summary>
        public void setFigureAngle(ProjectionAxis axis, double angle, bool final)
        {
            if (m_previewRange == null)
                return;
            if (m_rotationFigure == null)
                return;


            // The projection is switched first if needed. If the request did not take effect, the
            // angle is ignored.
            if (m_previewRange.ProjectionAxis != axis)
            {
                requestProjectionAxisChange(axis);
                if (m_previewRange.ProjectionAxis != axis)
                    return;
            }


            if (axis == ProjectionAxis.Y)
                angle = -angle;


            m_rotationFigure.Angle = angle;
            // rotateFigure reads Angle - OriginalAngle, so it must run after Angle is set and
            // before the tool's update reloads OriginalAngle.
            if (final == true && m_showProjection == true)
                m_rotationFigure.rotateFigure();


            m_rotationFigure.Invalidate();
            m_rotationFigure.update();
        }

        #endregion Methods


        #region Message Handlers

        /// <summary>
        /// Only the left button starts an operation; the middle button is ignored and other buttons
        /// do nothing here.
        /// </summary>
        public override void onMouseDown(object sender, MouseEventArgs args)
        {
            if (m_canvas == null || m_rotationFigure == null)
                return;
            if (args.Button == MouseButtons.Middle)
                return;


            if (MouseButtons.Left == args.Button)
            {
                m_operation = determineRotationOperation(args.X, args.Y);


                // The saved starting values let onMouseMove apply changes as differences from the
                // press, so the figure does not jump to the pointer.
                if (m_operation != RotationOperation.None)
                {
                    m_startOrientation = m_rotationFigure.Orientation;
                    m_startAngle = m_rotationFigure.getAngle(args.X, args.Y);
                    m_startRadius = m_rotationFigure.RotationRadius;
                    m_startDistance = Point2D.Distance(m_rotationFigure.Center, new Point2D(args.X, args.Y));
                }
            }
        }

        public override void onMouseMove(object sender, MouseEventArgs args)
        {
            if (m_canvas == null || m_rotationFigure == null)
                return;
            if (args.Button == MouseButtons.Middle)
                return;


            // While an operation runs, it is applied and the figure repainted; otherwise only the
            // hover cursor is refreshed.
            if (m_operation != RotationOperation.None)
            {
                switch (m_operation)
                {
                    case RotationOperation.Move:
                        // Move follows the pointer, limited to the canvas image bounds rather than
                        // the inset that clamp uses.
                        m_rotationFigure.Center = new Point2D(
                            Math.Max(m_rotationFigure.CanvasImageBounds.Left, Math.Min(m_rotationFigure.CanvasImageBounds.Right, args.X)),
                            Math.Max(m_rotationFigure.CanvasImageBounds.Top, Math.Min(m_rotationFigure.CanvasImageBounds.Bottom, args.Y)));
                    break;

                    case RotationOperation.Orientate:
                        // Orientation turns by the pointer's angular travel since the press: a
                        // start of 30 with the pointer going from 10 to 40 gives 60.
                        m_rotationFigure.Orientation = m_rotationFigure.trimAngle(m_startOrientation +
                            (m_rotationFigure.getAngle(args.X, args.Y) - m_startAngle));
                        // The radius grows by the pointer's radial travel: start radius 100, press
                        // distance 105 and current distance 125 give 120, before the setter's
                        // limits apply.
                        m_rotationFigure.RotationRadius = m_startRadius + Point2D.Distance(m_rotationFigure.Center, new Point2D(args.X, args.Y)) - m_startDistance;
                        determineRotationCursor(args.X, args.Y);
                    break;

                    case RotationOperation.Rotate:
                        // Rotate takes the pointer's direction relative to Orientation directly,
                        // not as a difference from the press.
                        m_rotationFigure.Angle = m_rotationFigure.getRotationAngle(args.X, args.Y);
                        m_rotationFigure.RotationRadius = m_startRadius + Point2D.Distance(m_rotationFigure.Center, new Point2D(args.X, args.Y)) - m_startDistance;
                        determineRotationCursor(args.X, args.Y);
                    break;
                }


                m_rotationFigure.Invalidate();
                m_rotationFigure.update();
            }
            else
            {
                // The returned operation is discarded; only the cursor update matters while
                // hovering.
                determineRotationOperation(args.X, args.Y);
            }
        }

        public override void onMouseUp(object sender, MouseEventArgs args)
        {
            if (m_canvas == null || m_rotationFigure == null)
                return;
            if (args.Button == MouseButtons.Middle)
                return;


            if (m_operation != RotationOperation.None)
            {
                // Replays the release position as a final move, so the last pointer position is
                // applied even without a move event before it.
                onMouseMove(sender, args);
                // Only Rotate writes the stored parameter; Move and Orientate change just the
                // figure.
                if (m_operation == RotationOperation.Rotate)
                    performRotation();
                m_operation = RotationOperation.None;
            }
        }

        public override void onMouseClick(object sender, MouseEventArgs args)
        {
        }

        #endregion Message Handlers


        #region Methods

        /// <summary>
        /// Hit test: a distance below MoveHandleRadius means Move. Within OrientationRadius, the
        /// pointer must be within 5 degrees of a line: the reference line with Shift held for
        /// Orientate, otherwise the angle line for Rotate. The matching cursor is set as well.
        /// </summary>
        private RotationOperation determineRotationOperation(int x, int y)
        {
            // NOTE: Determine operation at mouse position

            RotationOperation operation = RotationOperation.None;
            double distance = Point2D.Distance(m_rotationFigure.Center, new Point2D(x, y));
            double angle = m_rotationFigure.getRotationAngle(x, y);


            if (distance < m_rotationFigure.MoveHandleRadius)
            {
                operation = RotationOperation.Move;
            }
            else if (distance < m_rotationFigure.OrientationRadius)
            {
                if (Control.ModifierKeys.HasFlag(Keys.Shift))
                {
                    // The reference is the stored angle when the projection is shown, otherwise
                    // Orientation itself (relative angle 0), matching the line that
                    // paintRotationTool draws.
                    double original = 0;
                    if (m_showProjection == true)
                        original = m_rotationFigure.OriginalAngle;


                    if (Math.Abs(angle - original) < 5)
                        operation = RotationOperation.Orientate;
                }
                else
                {
                    if (Math.Abs(angle - m_rotationFigure.Angle) < 5)
                        operation = RotationOperation.Rotate;
                }
            }


            switch (operation)
            {
                case RotationOperation.None:
                    m_canvas.Cursor = DefaultCursor;
                break;

                case RotationOperation.Move:
                    m_canvas.Cursor = Cursors.SizeAll;
                break;

                case RotationOperation.Orientate:
                case RotationOperation.Rotate:
                    determineRotationCursor(x, y);
                break;
            }


            return operation;
        }

        /// <summary>
        /// Picks a resize cursor across the radial direction, that is along the drag around the
        /// ring, in eight 45-degree sectors centred on multiples of 45. A pointer at 0 (right of
        /// Center) gives SizeNS, and one at 100 gives SizeWE.
        /// </summary>
        private void determineRotationCursor(int x, int y)
        {
            // NOTE: Determine cursor at mouse position

            double angle = m_rotationFigure.getAngle(x, y);


            if (angle < -180 + 22.5)
                m_canvas.Cursor = Cursors.SizeNS;

            else if (angle < -90 - 22.5)
                m_canvas.Cursor = Cursors.SizeNESW;

            else if (angle < -90 + 22.5)
                m_canvas.Cursor = Cursors.SizeWE;

            else if (angle < 0 - 22.5)
                m_canvas.Cursor = Cursors.SizeNWSE;

            else if (angle < 0 + 22.5)
                m_canvas.Cursor = Cursors.SizeNS;

            else if (angle < 90 - 22.5)
                m_canvas.Cursor = Cursors.SizeNESW;

            else if (angle < 90 + 22.5)
                m_canvas.Cursor = Cursors.SizeWE;

            else if (angle < 180 - 22.5)
                m_canvas.Cursor = Cursors.SizeNWSE;

            else
                m_canvas.Cursor = Cursors.SizeNS;
        }

        /// <summary>
        /// Commits the figure's angle to the parameter of the current projection axis.
        /// </summary>
        private void performRotation()
        {
            // NOTE: Apply rotation to parameters

            if (m_previewRange == null)
                return;


            // Center is swung first, while OriginalAngle still holds the previously stored angle.
            if (m_showProjection == true)
                m_rotationFigure.rotateFigure();


            // Axis values other than Z, Y and X, such as ALL, write no parameter.
            switch (m_previewRange.ProjectionAxis)
            {
                case ProjectionAxis.Z:
                    setValue<double>((int)FreeDataRotationPropertyName.AngleAroundZ, m_rotationFigure.Angle);
                break;

                case ProjectionAxis.Y:
                    setValue<double>((int)FreeDataRotationPropertyName.AngleAroundY, (-m_rotationFigure.Angle));
                break;

                case ProjectionAxis.X:
                    setValue<double>((int)FreeDataRotationPropertyName.AngleAroundX, m_rotationFigure.Angle);
                break;
            }
        }

        #endregion Methods


        #region Members

        private FreeDataRotationFigure m_rotationFigure;
        /// <summary>
        /// Figure values captured at the left press, used for the difference-based dragging.
        /// </summary>
        private double m_startOrientation;
        private double m_startAngle;
        private double m_startRadius;
        private double m_startDistance;

        /// <summary>
        /// Operation chosen at the press; it is None between a release and the next press.
        /// </summary>
        private RotationOperation m_operation = RotationOperation.None;

        #endregion Members
    }
}
