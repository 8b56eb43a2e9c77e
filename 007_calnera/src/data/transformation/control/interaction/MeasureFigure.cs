/*
 * Base for figures that draw a measurement between a start and an end point over a canvas;
 * subclasses supply calculateBounds and their painting, using the shadowed line, rectangle and
 * text helpers here. Canvas image bounds must be set before data bounds, because setDataBounds
 * derives the data-per-pixel scale from them. setStart hides the figure until setEnd supplies the
 * second point and recomputes bounds, and setProjectionAxis or clear resets both points.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using Color = System.Drawing.Color;
using Rectangle = System.Drawing.Rectangle;

namespace calnera.data.transformation.control.interaction
{
    internal abstract class MeasureFigure : calnera.browser.drawing.Figure
    {
        /*************************************************************
        *   Variables
        */
        protected projection.ProjectionAxis m_projectionAxis;
        protected Rectangle m_canvasBounds;
        protected Rectangle m_canvasImageBounds;
        protected Rectangle m_dataBounds;
        protected DashStyle m_lineStyle;
        protected Point m_startPoint;
        protected Point m_endPoint;
        protected float m_lineWidth = 1;
        protected Color m_shadow = Color.FromArgb(255, 100, 100, 100);
        protected double m_scaleX;
        protected double m_scaleY;


        /*************************************************************
        *   Methods
        */
        internal abstract void calculateBounds();

        internal void setCanvasBounds(Rectangle bounds)
        {
            m_canvasBounds = bounds;
        }

        internal void setCanvasImageBounds(Rectangle bounds)
        {
            m_canvasImageBounds = bounds;
        }

        internal void setDataBounds(Rectangle bounds)
        {
            m_dataBounds = bounds;
            // Data units per image pixel, e.g. data 1000 wide over an image 500 pixels wide gives
            // 2.0; a zero image size yields an infinite or NaN scale, not an exception.
            m_scaleX = ((double)m_dataBounds.Width)/m_canvasImageBounds.Width;
            m_scaleY = ((double)m_dataBounds.Height) / m_canvasImageBounds.Height;
        }

        internal void setProjectionAxis(projection.ProjectionAxis axis)
        {
            m_projectionAxis = axis;
            clear();
        }

        /// <summary>
        /// Starting a new measurement hides the figure, so no earlier measurement is shown before
        /// setEnd runs.
        /// </summary>
        internal void setStart(Point point)
        {
            m_startPoint = point;
            Visible = false;
            update();
        }

        internal void setEnd(Point point)
        {
            m_endPoint = point;
            calculateBounds();
            update();
        }

        internal void clear()
        {
            m_startPoint = m_endPoint = Point.Empty;
            Visible = false;
            update();
        }

        /// <summary>
        /// Keeps the string 5 pixels inside the canvas; the right and bottom limits win when the
        /// text is larger than the canvas. E.g. canvas 0..200 wide, string 50 wide, x 180 becomes
        /// 145.
        /// </summary>
        protected Point correctPosition(int x, int y, SizeF stringSize)
        {
            x = System.Math.Max(x, m_canvasBounds.X + 5);
            y = System.Math.Max(y, m_canvasBounds.Y + 5);

            x = System.Math.Min(x, (int)(m_canvasBounds.Right - stringSize.Width - 5));
            y = System.Math.Min(y, (int)(m_canvasBounds.Bottom - stringSize.Height - 5));
            return new Point(x, y);
        }

        protected void drawText(Graphics graphics, Rectangle clipRectangle, PositionedString arcString)
        {
            drawText(graphics, clipRectangle, arcString.Position, arcString.Text);
        }

        protected void drawText(Graphics graphics, Rectangle clipRectangle, Point point, string text)
        {
            using Brush shadow = createShadowBrush();
            // Nine copies offset by -1..1 pixels in each direction form a shadow outline behind
            // the foreground text drawn afterwards.
            for (int x = -1; x <= 1; x++)
            {
                for (int y = -1; y <= 1; y++)
                {
                    graphics.DrawString(text, SystemFonts.DefaultFont, shadow, point.X + x, point.Y + y);
                }
            }

            using Brush brush = new SolidBrush(ForegroundColor);
            graphics.DrawString(text, SystemFonts.DefaultFont, brush, point);
        }
        

        /// <summary>
        /// The 2-pixel shadow pen is drawn first so the foreground pen, with m_lineWidth and
        /// m_lineStyle, lies on top of it.
        /// </summary>
        protected void drawRect(Graphics graphics, Rectangle clipRectangle, Rectangle rect)
        {
            using Pen shadow = createShadowPen();
            graphics.DrawRectangle(shadow, rect);

            using Pen pen = createPen();
            graphics.DrawRectangle(pen, rect);
        }

        protected void drawLine(Graphics graphics, Rectangle clipRectangle, Point startPoint, Point endPoint)
        {
            using Pen shadow = createShadowPen();
            // Same shadow-then-foreground order as drawRect, so the line keeps a dark outline.
            graphics.DrawLine(shadow, startPoint, endPoint);

            using Pen pen = createPen();
            graphics.DrawLine(pen, startPoint, endPoint);
        }

        protected Pen createPen()
        {
            Pen p = new Pen(ForegroundColor, m_lineWidth);
            p.DashStyle = m_lineStyle;
            return p;
        }

        protected Brush createBrush()
        {
            return new SolidBrush(BackgroundColor);
        }

        protected Pen createShadowPen()
        {
            Pen shadow = new Pen(m_shadow, 2);
            shadow.SetLineCap(LineCap.RoundAnchor, LineCap.RoundAnchor, DashCap.Round);
            return shadow;
        }

        protected Brush createShadowBrush()
        {
            return new SolidBrush(m_shadow);
        }
    }
}
