/*
 * Ellipse drawing tool. It creates an ellipse preview figure, keeps a reference to it, and sets
 * the preview's bounds from the previous and new drag points. Points that arrive before the
 * preview exists are ignored.
 */
using calnera.objectstore.figures;

namespace calnera.objectstoreui.tools {
    internal class DrawToolEllipse : DrawToolResizablePreview<EllipsePreviewFigure> {

        EllipsePreviewFigure m_ellipsePreviewFigure;

        public DrawToolEllipse(DrawToolModel model) : base(model) {
        }

        protected override void SetPoint(System.Drawing.Point previousPoint, System.Drawing.Point newPoint) {
            if (m_ellipsePreviewFigure == null) return;
            m_ellipsePreviewFigure.SetBounds(previousPoint, newPoint);
        }

        protected override EllipsePreviewFigure CreatePreviewFigure() {
            m_ellipsePreviewFigure = new EllipsePreviewFigure();
            return m_ellipsePreviewFigure;
        }
    }
}
