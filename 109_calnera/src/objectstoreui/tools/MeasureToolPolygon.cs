/*
 * Measures the area of a clicked or freehand polygon. The base class collects an unlimited list of
 * points, since MaxPoints stays zero, and only a right click ends the measurement because mouse-up
 * finishing is off. The polygon is rasterized into a region mask, and the label reports the mask's
 * voxel count scaled by the pixel size, in square micrometers. When either zoom factor exceeds 1,
 * the drawn outline is traced back from that kind of mask, so the shape on screen shows the
 * covered pixels rather than the smooth polygon.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using calnera.browser;
using calnera.browser.drawing;
using calnera.objectstore.figures;
using System.Drawing.Drawing2D;
using calnera.objectstore.regionmask;
using calnera.objectstore.geometry;
using System.Threading;
using calnera.units;
using calnera.ImageAbstraction; // PixelSize

namespace calnera.objectstoreui.tools
{
    internal class MeasureToolPolygon : MeasureToolBase
    {
        private PathObjectFigure m_polygonFigure;

        public MeasureToolPolygon(MeasureToolModel model): base(model)
        {
        }

        protected override Figure createFigure()
        {
            m_polygonFigure = new PathObjectFigure(0L);
            m_polygonFigure.ForegroundColor = DefaultOutlineColor;
            m_polygonFigure.BackgroundColor = DefaultFillColor;
            m_polygonFigure.DrawTextShadow = true;
            m_polygonFigure.Fill = true;
            return m_polygonFigure;
        }

        protected override void updateFigure()
        {
            GraphicsPath path = new GraphicsPath();
            
            // Above zoom 1 the mask is turned back into contours and holes, and each is drawn; at
            // lower zoom the raw points are drawn directly.
            if (Transformation.ZoomX > 1 || Transformation.ZoomY > 1)
            {
                PolygonRegionMaskBuilder rmBuilder = new PolygonRegionMaskBuilder();
                RegionMask r = rmBuilder.GetRegionMask(PolygonValidator.CreatePolygon(Points.Select(p => new Point2D(p.X, p.Y)).ToList()));
                var pList = RegionMaskToPolygonBuilder.GetPolygons(r, true, default(CancellationToken));
                foreach (var p in pList)
                {
                    
                    // Contours and holes come out in stack coordinates and all go into one path;
                    // AddPolygon maps them to view space.
                    AddPolygon(path, p.Contour.Select(p => new Point(p.X, p.Y)).ToArray());
                    if (p.Holes != null)
                    {
                        foreach (var pHole in p.Holes)
                        {
                            AddPolygon(path, pHole.Select(p =>  new Point(p.X, p.Y)).ToArray());
                        }
                    }
                }
            }
            else
            {
                AddPolygon(path, Points.ToArray());
            }
            m_polygonFigure.Path = path;

            updateAreaText();
        }

        private void AddPolygon(GraphicsPath path, Point[] points)
        {
            // Fewer than three points enclose no area, so such lists add nothing; after the first
            // click the path stays empty.
            if (points.Length < 3)
            {
                return;
            }

            path.AddPolygon(Transformation.ToView(points).ToArray());
        }

        protected void updateAreaText()
        {
            // A bit odd to get document from viewerContext..
            if (m_viewerContext == null || m_polygonFigure == null)
            {
                return;
            }
            StackViewModel svm = m_viewerContext.getStackViewModel();
            if (svm == null || svm.getDocument() == null)
            {
                return;
            }

            // Fewer than three points enclose no area, so the label is blanked.
            if (Points.Count < 3)
            {
                m_polygonFigure.Text = string.Empty;
                return;
            }

            List<Point2D> points = new List<Point2D>(Points.Count);
            points.AddRange(Points.Select(p => new Point2D(p.X, p.Y)));


            // The area counts the pixels covered by the rasterized polygon instead of applying a
            // polygon area formula to the points.
            Polygon poly = PolygonValidator.CreatePolygon(points);
            PolygonRegionMaskBuilder builder = new PolygonRegionMaskBuilder();
            var mask = builder.GetRegionMask(poly);

            double value = mask.GetVoxelCount();
            PixelSize zoom = svm.getScope().PixelSize;
            // Example: 100 covered voxels at pixel size 0.5 by 0.5 give 25 square micrometers,
            // shown with up to two decimals.
            UnitValue um = Area.SquareMicroMeters(Math.Abs(value) * zoom.X * zoom.Y).AsUnitValue();
            m_polygonFigure.Text = string.Format("{0} {1}", um.NumericValue.ToString("0.##"), um.Symbol);
        }
    }
}
