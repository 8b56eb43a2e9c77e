/*
 * An open polyline drawing shape of integer points. Its bounds are the min and max of the points,
 * computed when it is built. Transform returns a transformed copy, and AddToPath adds the points
 * as connected lines; a single point is added as a 1x1 rectangle.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
// using calnera.objectstore.generic; (not in this code base; nothing of it is used here)
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;


namespace calnera.objectstore.figures
{
	internal class PolylineDrawingShape : IDrawingShape
	{
		private Point[] m_contour;
		private Rectangle m_bounds;

		/// <summary>
		/// Used only by Copy, which sets the fields directly and skips the bounds scan.
		/// </summary>
		private PolylineDrawingShape()
		{
		}

		public PolylineDrawingShape(Point[] contour)
		{
			// The caller's array is stored by reference and not copied.
			m_contour = contour;
			// An empty contour leaves the bounds at (0,0,0,0). Points (3,5), (1,8) and (4,2) give
			// left 1, top 2, right 4 and bottom 8.
			int x0 = 0, x1 = 0, y0 = 0, y1 = 0;

			if (contour.Length > 0)
			{
				x0 = x1 = contour[0].X;
				y0 = y1 = contour[0].Y;
			}

			for (int i = 1; i < contour.Length; i++)
			{
				x0 = Math.Min(x0, contour[i].X);
				x1 = Math.Max(x1, contour[i].X);
				y0 = Math.Min(y0, contour[i].Y);
				y1 = Math.Max(y1, contour[i].Y);
			}

			m_bounds = Rectangle.FromLTRB(x0, y0, x1, y1);
		}

		public IDrawingShape Transform(Transform t)
		{
			PolylineDrawingShape result = Copy();

			t.TransformPoints(result.m_contour);
			// The bounds come from the transformed rectangle, not from a new scan of the moved
			// points.
			result.m_bounds = t.TransformRectangle(m_bounds);

			return result;
		}

		public void AddToPath(GraphicsPath path)
		{
			if (m_contour != null)
			{
				switch (m_contour.Length)
				{
					case 0:
						return;
					case 1:
						path.AddRectangle(new Rectangle(m_contour[0].X, m_contour[0].Y, 1, 1));
						return;
					case 2:
						// Two points make a single line segment.
						path.AddLine(m_contour[0].X, m_contour[0].Y, m_contour[1].X, m_contour[1].Y);
						return;
					default:
						path.AddLines(m_contour);
						break;
				}
			}
		}

		private PolylineDrawingShape Copy()
		{
			return new PolylineDrawingShape
			{
				m_contour = m_contour.CopyArray(),
				m_bounds = m_bounds
			};
		}

		public Rectangle GetBounds()
		{
			return m_bounds;
		}
	}
}
