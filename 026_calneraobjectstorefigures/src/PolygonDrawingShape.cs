/*
 * A polygon drawing shape holding an integer contour, hole point arrays and a bounding rectangle,
 * built from polygon geometry. Transform works on a copy, so each call returns a new shape and
 * leaves the original unchanged. AddToPath adds the contour and every hole of at least three
 * points as separate polygons on one path. Contours of one or two points become a 1x1 rectangle or
 * a back-and-forth polygon, because a polygon cannot be added from fewer points.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
// using calnera.objectstore.generic; (not in this code base; nothing of it is used here)
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;

namespace calnera.objectstore.figures
{
	internal class PolygonDrawingShape : IDrawingShape
	{
		Rectangle m_bounds;
		Point[] m_contour;
		Point[][] m_holes;

		public static PolygonDrawingShape FromGeometry(PolygonGeometry polygonGeometry)
		{
			Bounds2D bounds = polygonGeometry.Bounds.Bounds2D;
			
			return new PolygonDrawingShape
			{
				m_bounds = Rectangle.FromLTRB(bounds.X1, bounds.Y1, bounds.X2, bounds.Y2),
				m_contour = ConvertPoints(polygonGeometry.Polygon.Contour),
				m_holes = ConvertPoints(polygonGeometry.Polygon.Holes)
			};
		}

		#region helper stuff

		private static Point[] ConvertPoints(List<Point2D> source)
		{
			Point[] outPoints = new Point[source.Count];

			for (int i = 0; i < source.Count; i++)
			{
				// Depends on the explicit Point2D-to-Point conversion.
				outPoints[i] = (Point)source[i];
			}

			return outPoints;
		}

		private static Point[][] ConvertPoints(List<List<Point2D>> source)
		{
			// Null holes become an empty array, so Copy and AddToPath can loop over them.
			if (source == null)
			{
				return new Point[0][];
			}

			Point[][] result = new Point[source.Count][];

			for (int i = 0; i < source.Count; i++)
			{
				result[i] = ConvertPoints(source[i]);
			}

			return result;
		}

		/// <summary>
		/// The point arrays are duplicated so that transforming the copy cannot move this shape's
		/// points; the rectangle is a value type and copies by assignment.
		/// </summary>
		private PolygonDrawingShape Copy()
		{
			return new PolygonDrawingShape
			{
				m_contour = m_contour.CopyArray(),
				m_holes = m_holes.CopyArrays(),
				m_bounds = m_bounds
			};
		}

		public IDrawingShape Transform(Transform t)
		{
			PolygonDrawingShape result = Copy();

			// The copy's contour and each hole are transformed in place, and this shape keeps its
			// own arrays.
			t.TransformPoints(result.m_contour);

			if (result.m_holes != null)
			{
				foreach (Point[] p in result.m_holes)
				{
					t.TransformPoints(p);
				}
			}

			// The bounds come from transforming the stored rectangle, not from the moved points.
			result.m_bounds = t.TransformRectangle(m_bounds);
			return result;
		}

		#endregion

		public void AddToPath(GraphicsPath path)
		{
			if (m_contour != null)
			{
				int pointsCount = m_contour.Length;
				switch (pointsCount)
				{
					case 0:
						return;
					case 1:
						// A single point is drawn as a one-pixel rectangle.
						path.AddRectangle( new Rectangle(m_contour[0].X, m_contour[0].Y, 1, 1));
						return;
					case 2:
						// Two equal points become one pixel. Two distinct points form the closed
						// triangle p0, p1, p0, which draws as a segment.
						if (m_contour[0] == m_contour[1])
						{
							path.AddRectangle(new Rectangle(m_contour[0].X, m_contour[0].Y, 1, 1));
						}
						else
						{
							// hack for AddPolygon because it doesn't allow one dimensinonal paths
							Point[] points = new Point[] { m_contour[0], m_contour[1], m_contour[0] };
							path.AddPolygon(points);
						}
						return;
					default:
						// Holes are added as extra figures on the same path. Whether they cut out
						// area depends on the path's fill mode.
						path.AddPolygon(m_contour);

						if (m_holes != null)
						{
							foreach (Point[] hole in m_holes)
							{
								// Null holes, and holes with fewer than three points, are skipped.
								if (hole != null && hole.Length > 2)
								{
									path.AddPolygon(hole);
								}
							}
						}

						break;
				}
			}
		}

		public Rectangle GetBounds()
		{
			return m_bounds;
		}
	}
}
