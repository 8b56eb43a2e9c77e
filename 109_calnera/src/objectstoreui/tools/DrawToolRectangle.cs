/*
 * Previews a rectangle spanned by two points, replacing its bounds on every SetPoint call so that
 * only the latest pair counts.
 */
using calnera.browser.drawing;

namespace calnera.objectstoreui.tools;

internal class DrawToolRectangle : DrawToolResizablePreview<RectanglePreviewFigure>
{
    private RectanglePreviewFigure m_previewFigure;

    public DrawToolRectangle(DrawToolModel model) : base(model)
    {
    }

    protected override void SetPoint(System.Drawing.Point previousPoint, System.Drawing.Point newPoint)
    {
        // Calls that arrive before CreatePreviewFigure has run are ignored.
        if (m_previewFigure == null)
            return;


        m_previewFigure.SetBounds(previousPoint, newPoint);

    }

    protected override RectanglePreviewFigure CreatePreviewFigure()
    {
        m_previewFigure = new RectanglePreviewFigure();
        return m_previewFigure;
    }
}
