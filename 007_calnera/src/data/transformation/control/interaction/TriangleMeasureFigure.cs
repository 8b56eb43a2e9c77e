/*
 * Draws a right triangle between a start and an end point, with one label on the horizontal leg
 * and one on the vertical leg, for reading off translation or shear values. In translation mode
 * the labels show the point offsets scaled per axis; in shear mode they show the ratios dx/dy and
 * dy/dx. The wording depends on the inherited projection axis. calculateBounds fills in the label
 * text, size and position and sets the figure bounds, and paintFigure draws what it left, so it
 * has to run before painting.
 */
using System;
using System.Drawing;
using System.Linq;
using projection;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace calnera.data.transformation.control.interaction
{
    /// <summary>
    /// MeasureFigure to visualize translation and shear matrix values
    /// within the displayed image.
    /// </summary>
    class TriangleMeasureFigure : MeasureFigure
    {
        #region Fields

        /// <summary>
        /// Chooses between translation and shear for the value formulas and the label wording; it
        /// is set only by the constructor.
        /// </summary>
        private bool m_translationMode;

        /// <summary>
        /// Labels whose text, size and position calculateBounds fills in and paintFigure draws.
        /// </summary>
        private PositionedString xString = new PositionedString();
        private PositionedString yString = new PositionedString();

        #endregion

        #region Constructors

        public TriangleMeasureFigure(bool translationMode)
        {
            m_translationMode = translationMode;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Obtain the x-value of the triangle of the measure figure.
        /// Used to indicate the current matrix part in x-direction.
        /// </summary>
        /// <returns>Value of x (horizontal) triangle</returns>
        internal double getXValue()
        {
            if (m_translationMode == true)
            {
                // Pixel offset times the inherited scale, e.g. start X 10, end X 60, scale 0.5
                // gives 25.
                return (m_endPoint.X - m_startPoint.X) * m_scaleX;
            }
            else
            {
                // Ratio of dx to dy, e.g. dx 50 and dy 30 give 1.67. With equal Y values this
                // floating-point division by zero gives an infinity, or NaN if X is also equal.
                return ((double)(m_endPoint.X - m_startPoint.X)) / (m_endPoint.Y - m_startPoint.Y);
            }
        }

        /// <summary>
        /// Obtain the y-value of the triangle of the measure figure.
        /// Used to indicate the current matrix part in y-direction.
        /// </summary>
        /// <returns>Value of y (vertical) triangle</returns>
        internal double getYValue()
        {
            if (m_translationMode == true)
            {
                return (m_endPoint.Y - m_startPoint.Y) * m_scaleY;
            }
            else
            {
                // Inverse ratio, dy/dx, so dx 50 and dy 30 give 0.60.
                return ((double)(m_endPoint.Y - m_startPoint.Y)) / (m_endPoint.X - m_startPoint.X);
            }
        }

        /// <summary>
        /// Returns the text calculateBounds last wrote; before it has run, the label keeps its
        /// initial text.
        /// </summary>
        internal string getXString()
        {
            return xString.Text;
        }

        internal string getYString()
        {
            return yString.Text;
        }

        /// <summary>
        /// Make sure that figure is completely visible.
        /// </summary>
        internal override void calculateBounds()
        {
            // the figure becomes visible only once it is large enough
            if (!Visible)
            {
                int fontHeight = SystemFonts.DefaultFont.Height;
                // The larger of the two leg lengths must exceed three font heights, e.g. more than
                // 39 px for a 13 px font, before the figure appears; this method only ever sets
                // Visible to true.
                if (Math.Max(Math.Abs(m_startPoint.X - m_endPoint.X), Math.Abs(m_startPoint.Y - m_endPoint.Y)) > 3 * fontHeight)
                {
                    Visible = true;
                }
                else
                {
                    return;
                }
            }

            double XValue = getXValue();
            double YValue = getYValue();

            // Plain two-decimal numbers; an axis not matched by the switches below keeps them.
            xString.Text = string.Format("{0:0.00}", XValue);
            yString.Text = string.Format("{0:0.00}", YValue);

            // adjust text for translation case
            if (m_translationMode)
            {

                switch (m_projectionAxis)
                {
                    case (ProjectionAxis.XY):
                        xString.Text = string.Format("translation along x-axis of {0:0.00}px", XValue);
                        yString.Text = string.Format("translation along y-axis of {0:0.00}px", YValue);
                        break;
                    case (ProjectionAxis.XZ):
                        xString.Text = string.Format("translation along x-axis of {0:0.00}px", XValue);
                        yString.Text = string.Format("translation along z-axis of {0:0.00}px", YValue);
                        break;
                    case (ProjectionAxis.ZY):
                        xString.Text = string.Format("translation along y-axis of {0:0.00}px", XValue);
                        yString.Text = string.Format("translation along z-axis of {0:0.00}px", YValue);
                        break;
                }

            }
            // adjust text for shear case
            else 
            {

                switch (m_projectionAxis)
                {
                    case (ProjectionAxis.XY):
                        xString.Text = string.Format("shear x by y of {0:0.00}", XValue);
                        yString.Text = string.Format("shear y by x of {0:0.00}", YValue);
                        break;
                    case (ProjectionAxis.XZ):
                        xString.Text = string.Format("shear x by z of {0:0.00}", XValue);
                        yString.Text = string.Format("shear z by x of {0:0.00}", YValue);
                        break;
                    case (ProjectionAxis.ZY):
                        xString.Text = string.Format("shear y by z of {0:0.00}", XValue);
                        yString.Text = string.Format("shear z by y of {0:0.00}", YValue);
                        break;
                }

            }

            xString.Size = TextRenderer.MeasureText(xString.Text, SystemFonts.DefaultFont);
            yString.Size = TextRenderer.MeasureText(yString.Text, SystemFonts.DefaultFont);

            // Puts the x label on the side of the horizontal leg away from the triangle: with
            // start Y 100 and height 13, an end point below gives 87 (above the leg), one above
            // gives 100 (below it).
            int offsetY = (m_endPoint.Y > m_startPoint.Y) ? 0 : -1;

            // Centers the x label on the horizontal leg, e.g. X values 10 and 110 with width 40
            // give 40; the y label sits half a line height left of the vertical leg and centered
            // on its height.
            xString.Position = correctPosition((int)Math.Round((m_startPoint.X + m_endPoint.X - xString.Size.Width) / 2.0f),
                (int)Math.Round(m_startPoint.Y - (1 + offsetY) * xString.Size.Height), xString.Size);
            yString.Position = correctPosition((int)Math.Round(m_endPoint.X - xString.Size.Height / 2.0f),
                (int)Math.Round((m_startPoint.Y + m_endPoint.Y - yString.Size.Height) / 2.0f), yString.Size);

            // The bounds are the union of both points and both label rectangles, with left and top
            // held at or inside the canvas's left and top edges; width and height are measured
            // from those held values.
            int minX = Math.Max(m_canvasBounds.Left, Math.Min(Math.Min(m_startPoint.X, m_endPoint.X), Math.Min(xString.Left, yString.Left)));
            int minY = Math.Max(m_canvasBounds.Top, Math.Min(Math.Min(m_startPoint.Y, m_endPoint.Y), Math.Min(xString.Top, yString.Top)));
            int width = Math.Max(Math.Max(m_startPoint.X, m_endPoint.X), Math.Max(xString.Right, yString.Right)) - minX;
            int height = Math.Max(Math.Max(m_startPoint.Y, m_endPoint.Y), Math.Max(xString.Bottom, yString.Bottom)) - minY;

            setBounds(new Rectangle(minX, minY, width, height));
        }

        protected override void paintFigure(Graphics graphics, Rectangle clipRectangle)
        {
            // Base painting runs first, then the two legs meeting at the corner (end X, start Y),
            // the hypotenuse, and the labels last so they lie on top of the lines.
            base.paintFigure(graphics, clipRectangle);

            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            this.drawLine(graphics, clipRectangle, m_startPoint, new Point(m_endPoint.X, m_startPoint.Y));
            this.drawLine(graphics, clipRectangle, m_endPoint, new Point(m_endPoint.X, m_startPoint.Y));
            this.drawLine(graphics, clipRectangle, m_startPoint, m_endPoint);
            this.drawText(graphics, clipRectangle, xString);
            this.drawText(graphics, clipRectangle, yString);
        }

        #endregion
    }
}
