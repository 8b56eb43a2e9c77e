/*
 * Measures the angle of a dragged line for an interaction overlay. calculateBounds waits until the
 * drag is long enough. It then turns the angle from getArc into a caption whose wording depends on
 * the projection axis, places the caption next to the start point and sets the figure's bounds
 * around the line and caption. paintFigure draws a horizontal reference line, the measured line
 * and the caption, so the angle shown is the one between those two lines.
 */
using projection;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace calnera.data.transformation.control.interaction
{
    internal class ArcMeasureFigure : MeasureFigure
    {
        /// <summary>
        /// Turns the start-to-end direction into degrees with the sign flipped, flips it again on
        /// the coronal plane, and folds it into -90..90 so a line and its reverse give the same
        /// value. Example: start (0,0), end (-10,-10) gives atan2 of -135°, negated 135, minus 180
        /// gives -45.
        /// </summary>
        internal double getArc()
        {
            double x = m_endPoint.X - m_startPoint.X;
            double y = m_endPoint.Y - m_startPoint.Y;
            double arc = -180.0 * (Math.Atan2(y, x) / Math.PI);

            if (m_projectionAxis == ProjectionAxis.CoronalPlane)
            {
                arc = -arc;
            }

            if (arc < -90.0)
            {
                arc += 180.0;
            }
            else if (arc > 90.0)
            {
                arc -= 180.0;
            }
            return arc;
        }

        internal String getArcString()
        {
            return arcString.Text;
        }

        internal override void calculateBounds()
        {
            // The figure stays hidden until the points are more than three default font heights
            // apart on either axis; once shown, nothing here hides it again.
            if (!Visible)
            {
                int dist = SystemFonts.DefaultFont.Height;
                if (Math.Max(Math.Abs(m_startPoint.X - m_endPoint.X),
                    Math.Abs(m_startPoint.Y - m_endPoint.Y)) > 3 * dist)
                {
                    Visible = true;
                }
                else
                {
                    return;
                }
            }
            //calculate arc
            double arc = getArc();
            // Axes other than the three in the switch keep this plain degree caption.
            arcString.Text = String.Format("{0:0.00}°", arc);

            switch (m_projectionAxis)
            {
                case ProjectionAxis.Z:
                    arcString.Text = String.Format("rotation along z-axis of {0:0.00}°", arc);
                    break;
                case ProjectionAxis.CoronalPlane:
                    arcString.Text = String.Format("rotation along y-axis of {0:0.00}°", arc);
                    break;
                case ProjectionAxis.SagittalPlane:
                    arcString.Text = String.Format("rotation along x-axis of {0:0.00}°", arc);
                    break;
            }
            arcString.Size = TextRenderer.MeasureText(arcString.Text, SystemFonts.DefaultFont);
            //calculate text position
            bool rightOfStart = m_endPoint.X > m_startPoint.X;
            bool upFromStart = m_endPoint.Y > m_startPoint.Y;

            // The caption sits 15 px beside the start point and 5 px above or below it, toward the
            // end point. When it lies left of or above the start point, it is shifted by its own
            // width or height so that its far edge keeps the gap.
            double offsetX = rightOfStart ? 15 : -15;
            double offsetY = upFromStart ? 5 : -5;
            double newXToOldX = rightOfStart ? 0 : -1;
            double newYToOldY = upFromStart ? 0 : -1;

            arcString.Position = correctPosition(
                 (int)Math.Round(m_startPoint.X + offsetX + newXToOldX * arcString.Size.Width),
                 (int)Math.Round(m_startPoint.Y + offsetY + newYToOldY * arcString.Size.Height),
                 arcString.Size);

            // Bounds cover both points and the caption, with left and top clamped to the canvas;
            // right and bottom hold width and height.
            int left = Math.Max(m_canvasBounds.Left, Math.Min(Math.Min(m_startPoint.X, m_endPoint.X), arcString.Left));
            int top = Math.Max(m_canvasBounds.Top, Math.Min(Math.Min(m_startPoint.Y, m_endPoint.Y), arcString.Top));
            int right = Math.Max(Math.Max(m_startPoint.X, m_endPoint.X), arcString.Right) - left;
            int bottom = Math.Max(Math.Max(m_startPoint.Y, m_endPoint.Y), arcString.Bottom) - top;
            setBounds(new Rectangle(left, top, right, bottom));
        }
        protected override void paintFigure(Graphics graphics, Rectangle clipRectangle)
        {
            base.paintFigure(graphics, clipRectangle);
            graphics.SmoothingMode = SmoothingMode.AntiAlias;

            //calculate additional point
            drawLine(graphics, clipRectangle, m_startPoint, new Point(m_endPoint.X, m_startPoint.Y));
            drawLine(graphics, clipRectangle, m_startPoint, m_endPoint);

            //draw arc value
            drawText(graphics, clipRectangle, arcString);
        }

        private PositionedString arcString = new PositionedString();
    }
}
