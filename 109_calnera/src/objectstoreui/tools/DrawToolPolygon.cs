/*
 * Builds a polygon preview point by point: each SetPoint call appends the new point to the figure
 * created by CreatePreviewFigure, seeding the list with the previous point on the first call.
 */
using System.Drawing;
using System.Linq;

using calnera.browser.drawing;
using calnera.objectstore.figures;

namespace calnera.objectstoreui.tools
{
    internal class DrawToolPolygon : DrawToolResizablePreview<PolygonPreviewFigure>
    {
        private PolygonPreviewFigure m_polylinePreviewFigure;

        public DrawToolPolygon(DrawToolModel model)
            : base(model)
        {
        }

        protected override void SetPoint(Point previousPoint, Point newPoint)
        {
            // Points that arrive before a preview figure exists are dropped.
            if (m_polylinePreviewFigure == null)
                return;

            var pts = m_polylinePreviewFigure.Points.ToList();
            // For example, an empty figure with SetPoint(A, B) gives [A, B], and a following
            // SetPoint(B, C) gives [A, B, C], because previousPoint is ignored once points exist.
            if (pts.Count == 0)
                pts.Add(previousPoint);

            pts.Add(newPoint);
            m_polylinePreviewFigure.Points = pts.ToArray();
            m_polylinePreviewFigure.ZoomBasePoints = pts.ToArray();
        }

        protected override PolygonPreviewFigure CreatePreviewFigure()
        {
            m_polylinePreviewFigure = new PolygonPreviewFigure();
            return m_polylinePreviewFigure;
        }
    }
}
