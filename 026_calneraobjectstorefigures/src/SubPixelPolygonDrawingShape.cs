/*
 * A polygon drawing shape that keeps float points scaled from polygon coordinates, so paths keep
 * sub-pixel precision. Its integer bounds are widened outward to whole pixels. It is built from a
 * polygon and a scale factor, and Transform returns a moved copy while the original stays as it
 * is. AddToPath adds the contour and every hole of at least three points as separate polygons on
 * one path. One- and two-point contours become a 1x1 rectangle or a back-and-forth polygon.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
// using calnera.objectstore.generic; (not in this code base; nothing of it is used here)
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;


namespace calnera.objectstore.figures
{
	internal class SubPixelPolygonDrawingShape : IDrawingShape
	{
		private Rectangle  m_bounds;
		private PointF[] m_contour;
		private PointF[][] m_holes;

		public static SubPixelPolygonDrawingShape FromPolygon(Polygon polygon, float scaling)
		{
			var bounds = polygon.GetBounds();

			// A polygon without bounds gives no shape, so callers must handle null.
			if (!bounds.HasValue)
				return null;

			// Min edges are floored and max edges are ceiled so the bounds cover the scaled
			// points. With X1 1.3, X2 4.1 and scaling 2, left is 2 and right is 9.
			return new SubPixelPolygonDrawingShape
			{
				m_bounds = Rectangle.FromLTRB(
					(int)Math.Floor(bounds.Value.X1 * scaling),
					(int)Math.Floor(bounds.Value.Y1 * scaling),
					(int)Math.Ceiling(bounds.Value.X2 * scaling),
					(int)Math.Ceiling(bounds.Value.Y2 * scaling)),
				m_contour = ConvertPoints(polygon.Contour, scaling),
				m_holes = ConvertPoints(polygon.Holes, scaling)
			};
		}

		#region helper stuff

		private static PointF[] ConvertPoints(List<Point2D> source, float scaling)
		{
			PointF[] outPoints = new PointF[source.Count];

			for (int i = 0; i < source.Count; i++)
			{
				// Each coordinate is multiplied by the scale and kept as a float, without
				// rounding.
				outPoints[i] = new PointF(source[i].X * scaling, source[i].Y * scaling);
			}

			return outPoints;
		}

		private static PointF[][] ConvertPoints(List<List<Point2D>> source, float scaling)
		{
			if (source == null)
			{
				// Null holes become an empty array, so Copy and AddToPath can loop over them.
				return new PointF[0][];
			}

			PointF[][] result = new PointF[source.Count][];

			for (int i = 0; i < source.Count; i++)
			{
				result[i] = ConvertPoints(source[i], scaling);
			}

			return result;
		}

		/// <summary>
		/// The point arrays are duplicated so transforming the copy leaves this shape's points as
		/// they were.
		/// </summary>
		private SubPixelPolygonDrawingShape Copy()
		{
			return new SubPixelPolygonDrawingShape
			{
				m_contour = m_contour.CopyArray(),
				m_holes = m_holes.CopyArrays(),
				m_bounds = m_bounds
			};
		}

		public IDrawingShape Transform(Transform t)
		{
			SubPixelPolygonDrawingShape result = Copy();

			t.TransformPoints(result.m_contour);

			if (result.m_holes != null)
			{
				foreach (PointF[] p in result.m_holes)
				{
					t.TransformPoints(p);
				}
			}

			// The bounds come from transforming the stored integer rectangle, not from the moved
			// float points.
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
						// A single point becomes a 1x1 rectangle at its exact float position.
						path.AddRectangle(new RectangleF(m_contour[0].X, m_contour[0].Y, 1, 1));
						return;
					case 2:
						// Equal points draw one pixel. Distinct points form the closed triangle
						// p0, p1, p0, drawn as a segment.
						if (m_contour[0] == m_contour[1])
						{
							path.AddRectangle(new RectangleF(m_contour[0].X, m_contour[0].Y, 1, 1));
						}
						else
						{
							// hack for AddPolygon because it doesn't allow one dimensinonal paths
							PointF[] points = new PointF[] { m_contour[0], m_contour[1], m_contour[0] };
							path.AddPolygon(points);
						}
						return;
					default:
						// Holes are extra figures on the same path. Null holes and those with
						// fewer than three points are skipped.
						path.AddPolygon(m_contour);

						if (m_holes != null)
						{
							foreach (PointF[] hole in m_holes)
							{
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
