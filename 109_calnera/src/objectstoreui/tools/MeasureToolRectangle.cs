/*
 * Measures an axis-aligned rectangle spanned by two corner points. The base class keeps at most
 * two points and finishes on mouse-up. This class draws the filled rectangle between them and
 * labels it with its area in square micrometers. Corners can be dragged in any direction, because
 * the rectangle is rebuilt from the minimum and maximum of each axis.
 */
using System;
using calnera.browser;
using calnera.browser.drawing;
using calnera.ImageAbstraction;
using calnera.units;

namespace calnera.objectstoreui.tools
{
    internal class MeasureToolRectangle: MeasureToolBase
    {
        private RectangleAnnotationFigure m_rectangleFigure;

        public MeasureToolRectangle(MeasureToolModel model)
            : base(model)
        {
            AutoFinishOnMouseUp = true;
            MaxPoints = 2;
        }

        protected override Figure createFigure()
        {
            m_rectangleFigure = new RectangleAnnotationFigure(0L);
            m_rectangleFigure.ForegroundColor = DefaultOutlineColor;
            m_rectangleFigure.BackgroundColor = DefaultFillColor;
            m_rectangleFigure.DrawTextShadow = true;
            m_rectangleFigure.Fill = true;
            return m_rectangleFigure;
        }

        protected override void updateFigure()
        {
            if (Points.Count > 0)
            {
                // Corners are mapped from stack to view space; a single point yields a zero-size
                // rectangle at that spot.
                System.Drawing.Point a = Transformation.ToView(Points[0], false);
                System.Drawing.Point b = a;
                if (Points.Count > 1)
                {
                    b = Transformation.ToView(Points[1], false);
                }
                // Min and max normalize the corners: a at (50, 10) and b at (20, 30) give x 20, y
                // 10, width 30 and height 20.
                m_rectangleFigure.RectangleRegion = new System.Drawing.Rectangle(
                    Math.Min(a.X, b.X), Math.Min(a.Y, b.Y),
                        Math.Max(a.X, b.X) - Math.Min(a.X, b.X),
                            Math.Max(a.Y, b.Y) - Math.Min(a.Y, b.Y));

                updateAreaText();
            }
        }

        protected void updateAreaText()
        {
            // A bit odd to get document from viewerContext..
            if (m_viewerContext == null || m_rectangleFigure == null)
            {
                return;
            }
            StackViewModel svm = m_viewerContext.getStackViewModel();
            if (svm == null || svm.getDocument() == null)
            {
                return;
            }

            // With a single corner there is no area, so the label is cleared.
            if (Points.Count < 2)
            {
                m_rectangleFigure.Text = string.Empty;
                return;
            }

            System.Drawing.Point p1 = Points[0];
            System.Drawing.Point p2 = Points[1];

            PixelSize zoom = svm.getScope().PixelSize;
            // Area is the corner-to-corner span times the pixel size per axis: points 4 and 5
            // pixels apart at pixel size 0.5 give 2 by 2.5, or 5 square micrometers.
            double dx = (Math.Abs(p2.X - p1.X) * zoom.X);
            double dy = (Math.Abs(p2.Y - p1.Y) * zoom.Y);
            UnitValue um = Area.SquareMicroMeters(Math.Abs(dx * dy)).AsUnitValue();
            m_rectangleFigure.Text = string.Format("{0} {1}", um.NumericValue.ToString("0.##"), um.Symbol);
        }

    }
}
