/*
 * Rectangular preview in the current selection colors that reports its area as a rectangular
 * region mask, mapping its view bounds to stack coordinates when a transform is given.
 */
using calnera.objectstore.regionmask;
using Drawing = System.Drawing;
using calnera.browser.drawing;
using calnera.objectstore.geometry;
using calnera.objectstore.figures;

namespace calnera.objectstoreui.tools
{
    class RectanglePreviewFigure : RectangleAnnotationFigure, IRegionMaskProvider
    {
        public RectanglePreviewFigure() : base(0)
        {
            ForegroundColor = ObjectToolsFigureStyle.Current.SelectionOutlineColor;
            BackgroundColor = ObjectToolsFigureStyle.Current.SelectionFillColor;
            LineWidth = 2f;
            Fill = true;
        }

        /// <summary>
        /// With no transform, the view bounds are used unchanged.
        /// </summary>
        public RegionMask GetRegionMask(Transform? transform = default)
        {
            Bounds2D bounds = new(Bounds.Left, Bounds.Top, Bounds.Right, Bounds.Bottom);
            if (transform != null)
                bounds = transform.ToStack(bounds);
            var regionMask = new RectangleRegionMask(bounds);
            return regionMask;
        }
    }
}
