/*
 * Measures a dragged rectangle and reports its corners in image coordinates. The get*Value methods
 * take the edges from the two drag points in either order, subtract the image's offset on the
 * canvas and multiply by the scale factors. calculateBounds turns these values into two corner
 * captions and sizes the figure around the rectangle and captions. paintFigure then draws the
 * rectangle and both captions.
 */
using projection;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace calnera.data.transformation.control.interaction
{
    internal class AreaMeasureFigure : MeasureFigure
    {
        /// <summary>
        /// Example: start (110,20), end (10,80), image origin (10,0) and scale 0.5 give left 0, top
        /// 10, right 50, bottom 40.
        /// </summary>
        internal double getLeftValue()
        {
            return (Math.Min(m_startPoint.X, m_endPoint.X) - m_canvasImageBounds.Left) * m_scaleX;
        }
        internal double getTopValue()
        {
            return (Math.Min(m_startPoint.Y, m_endPoint.Y) - m_canvasImageBounds.Top) * m_scaleY;
        }
        internal double getRightValue()
        {
            return (Math.Max(m_startPoint.X, m_endPoint.X) - m_canvasImageBounds.Left) * m_scaleX;
        }
        internal double getBottomValue()
        {
            return (Math.Max(m_startPoint.Y, m_endPoint.Y) - m_canvasImageBounds.Top) * m_scaleY;
        }
        /// <summary>
        /// Width and height are scaled from the absolute point distance and rounded on their own.
        /// They can therefore differ by one from the rounded right minus the rounded left.
        /// </summary>
        internal Rectangle getRectangle()
        {
            return new Rectangle(
                (int)Math.Round(getLeftValue()),
                (int)Math.Round(getTopValue()),
                (int)Math.Round(Math.Abs(m_startPoint.X - m_endPoint.X) * m_scaleX),
                (int)Math.Round(Math.Abs(m_startPoint.Y - m_endPoint.Y) * m_scaleY)
                );
        }
        internal override void calculateBounds()
        {
            // The figure stays hidden until the points are more than three default font heights
            // apart on either axis, and nothing here hides it again.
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
            //update coordinates
            double left = getLeftValue();
            double right = getRightValue();
            double top = getTopValue();
            double bottom = getBottomValue();
            topLeftString.Text = String.Format("{0:0.00}, {1:0.00}", left, top);
            bottomRightString.Text = String.Format("{0:0.00}, {1:0.00}", right, bottom);
            //update sizes
            topLeftString.Size = TextRenderer.MeasureText(topLeftString.Text, SystemFonts.DefaultFont);
            bottomRightString.Size = TextRenderer.MeasureText(bottomRightString.Text, SystemFonts.DefaultFont);

            //update positions
            int minX = Math.Min(m_startPoint.X, m_endPoint.X);
            int maxX = Math.Max(m_startPoint.X, m_endPoint.X);
            int minY = Math.Min(m_startPoint.Y, m_endPoint.Y);
            int maxY = Math.Max(m_startPoint.Y, m_endPoint.Y);

            // The top-left caption ends 5 px left of and 2 px above the upper left corner. The
            // bottom-right caption starts 5 px right of and 2 px below the lower right corner.
            topLeftString.Position = correctPosition((int)Math.Ceiling(minX - topLeftString.Size.Width) - 5,
                                                     (int)Math.Ceiling(minY - topLeftString.Size.Height) - 2,
                                                     topLeftString.Size);
            bottomRightString.Position = correctPosition(maxX + 5, maxY + 2, bottomRightString.Size);
            // left, top, right and bottom are reused here in canvas pixels for the union of the
            // rectangle and both captions, clamped at the canvas's left and top, with right and
            // bottom turned into width and height.
            left = Math.Max(m_canvasBounds.Left, Math.Min(Math.Min(m_startPoint.X, m_endPoint.X), Math.Min(topLeftString.Left, bottomRightString.Left)));
            top = Math.Max(m_canvasBounds.Top, Math.Min(Math.Min(m_startPoint.Y, m_endPoint.Y), Math.Min(topLeftString.Top, bottomRightString.Top)));
            right = Math.Max(Math.Max(m_startPoint.X, m_endPoint.X), Math.Max(topLeftString.Right, bottomRightString.Right)) - left;
            bottom = Math.Max(Math.Max(m_startPoint.Y, m_endPoint.Y), Math.Max(topLeftString.Bottom, bottomRightString.Bottom)) - top;
            setBounds(new Rectangle((int)left, (int)top, (int)right, (int)bottom));
        }
        protected override void paintFigure(Graphics graphics, Rectangle clipRectangle)
        {
            base.paintFigure(graphics, clipRectangle);
            graphics.SmoothingMode = SmoothingMode.AntiAlias;

            //draw rectangle
            int minX = Math.Min(m_startPoint.X, m_endPoint.X);
            int maxX = Math.Max(m_startPoint.X, m_endPoint.X);
            int minY = Math.Min(m_startPoint.Y, m_endPoint.Y);
            int maxY = Math.Max(m_startPoint.Y, m_endPoint.Y);
            // Normalising the points means a drag in any direction gives a non-negative width and
            // height.
            drawRect(graphics, clipRectangle, new Rectangle(minX, minY, maxX - minX, maxY - minY));

            //draw texts
            drawText(graphics, clipRectangle, topLeftString);
            drawText(graphics, clipRectangle, bottomRightString);
        }

        private PositionedString topLeftString = new PositionedString();
        private PositionedString bottomRightString = new PositionedString();
    }
}
