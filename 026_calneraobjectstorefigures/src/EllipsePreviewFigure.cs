/*
 * An ellipse figure in the default style, with a 2-pixel line and fill. It turns its view bounds
 * into an ellipse region mask.
 */
using calnera.browser.drawing;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;

namespace calnera.objectstore.figures
{
	public class EllipsePreviewFigure : EllipseAnnotationFigure, IRegionMaskProvider
	{
		public EllipsePreviewFigure()
			: base(0)
		{
			ShapeStyle.Default.UpdateVisuals(this);
			LineWidth = 2;
			Fill = true;
		}

		public RegionMask GetRegionMask(Transform transform)
		{
			Bounds2D b = new Bounds2D(this.Bounds.Left, this.Bounds.Top, this.Bounds.Right, this.Bounds.Bottom);

			if (transform != null)
			{
				// With a transform, the view bounds are first mapped to stack coordinates, so the
				// mask is in the stack's space.
				b = transform.ToStack(b);
			}

			return EllipseRegionMaskBuilder.GetRegionMask(b);
		}
	}
}
