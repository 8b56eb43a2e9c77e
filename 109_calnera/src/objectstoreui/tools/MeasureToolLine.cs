/*
 * Measures a straight distance. The base class keeps at most two points and finishes on mouse-up,
 * and this class draws them as a two-point polyline labelled with the length. The label is
 * recomputed on every redraw from the stack-space points and the scope's pixel size, so it follows
 * pixel size changes.
 */
using System;
using System.Drawing;
using System.Linq;
using calnera.browser;
using calnera.browser.drawing;
using calnera.browser.util;
using calnera.objectstore;
using static calnera.browser.ViewerContext;
using calnera.objectstore.figures;
using calnera.ImageAbstraction;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using calnera.objectstore.geometry;
using System.Windows.Forms;
using calnera.units;

namespace calnera.objectstoreui.tools
{
    internal class MeasureToolLine: MeasureToolBase
    {
        private PolylineAnnotationFigure m_lineFigure;

        public MeasureToolLine(MeasureToolModel model): base(model)
        {
            // With two points and mouse-up finishing, a single press, drag and release measures
            // one segment.
            AutoFinishOnMouseUp = true;
            MaxPoints = 2;
        }

        protected override Figure createFigure()
        {
            m_lineFigure = new PolylineAnnotationFigure(0L);
            m_lineFigure.ForegroundColor = DefaultOutlineColor;
            m_lineFigure.BackgroundColor = DefaultFillColor;
            m_lineFigure.DrawTextShadow = true;
            m_lineFigure.LineWidth = 2f;
            return m_lineFigure;
        }
        protected override void updateFigure()
        {
            if (Points.Count > 0)
            {
                // Points are stored in stack space, so both ends are mapped to view space; with
                // only one point the line collapses onto it, which keeps the figure drawable after
                // the first click.
                calnera.objectstore.geometry.Point2D p1 = Transform.ToView((calnera.objectstore.geometry.Point2D)Points[0], Transformation, true);
                calnera.objectstore.geometry.Point2D p2 = p1;
                if (Points.Count > 1)
                {
                    p2 = Transform.ToView((calnera.objectstore.geometry.Point2D)Points[1], Transformation, true);
                }
                m_lineFigure.Points = new Point[] { (Point)p1, (Point)p2 };
                updateDistanceText();
            }
        }

        /// <summary>
        /// Example: ends 3 and 4 pixels apart at pixel size 0.5 in both axes give dx 1.5, dy 2, and
        /// a length of 2.5 treated as micrometers, shown with up to two decimals.
        /// </summary>
        protected void updateDistanceText()
        {
            // A bit odd to get document from viewerContext..
            if (m_viewerContext == null || m_lineFigure == null)
            {
                return;
            }
            StackViewModel svm = m_viewerContext.getStackViewModel();
            if (svm == null || svm.getDocument() == null)
            {
                return;
            }

            // A lone point has no length, so the label is blanked.
            if (Points.Count < 2)
            {
                m_lineFigure.Text = string.Empty;
                return;
            }

            Point p1 = Points[0];
            Point p2 = Points[1];

            // The pixel size scales each axis separately before combining, so non-square pixels
            // are measured correctly.
            PixelSize zoom = svm.getScope().PixelSize;
            double dx = (Math.Abs(p2.X - p1.X) * zoom.X);
            double dy = (Math.Abs(p2.Y - p1.Y) * zoom.Y);
            UnitValue um = Length.Micrometers(Math.Sqrt(dx * dx + dy * dy)).AsUnitValue();
            m_lineFigure.Text = string.Format("{0} {1}", um.NumericValue.ToString("0.##"), um.Symbol);
        }


    }
}
