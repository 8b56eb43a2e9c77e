/*
 * A closed, filled polyline figure in the default style, without start and end markers. It turns
 * its view points into a polygon region mask.
 */
using System.Collections.Generic;
using System.Drawing;
using calnera.browser.drawing;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;

namespace calnera.objectstore.figures
{
	public class PolygonPreviewFigure : PolylineAnnotationFigure, IRegionMaskProvider
	{
		public PolygonPreviewFigure()
			: base(0)
		{
			ShapeStyle.Default.UpdateVisuals(this);
			LineWidth = 2;
			Fill = true;
			Closed = true;
			DrawStartEndPoints = false;
		}

		public RegionMask GetRegionMask(Transform transformationInfo = null)
		{
			// The view points are copied into Point2D values, keeping their order.
			List<Point2D> points = new List<Point2D>(Points.Length);

			foreach (Point p in Points)
			{
				points.Add(new Point2D(p.X, p.Y));
			}

			if (transformationInfo != null)
			{
				// Mapping to stack coordinates happens before closing, so the closing point
				// compares against the transformed first point.
				points = Transform.ToStack(points, transformationInfo);
			}

			// close polygon if needed
			if (points[0] != points[points.Count - 1])
			{
				// Appending the first point closes the ring, as in (0,0),(4,0),(4,3) → …,(0,0).
				points.Add(points[0]);
			}

			// The closed list is validated into a polygon, and the builder turns that polygon into
			// a mask.
			Polygon p2 = PolygonValidator.CreatePolygon(points);

			return new PolygonRegionMaskBuilder().GetRegionMask(p2);
		}
	}
}
