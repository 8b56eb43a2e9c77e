/*
 * A circle drawing shape with a centre and a radius. It is added to a path as an ellipse, and its
 * integer bounding box comes from centre ± radius.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace calnera.objectstore.figures
{
	internal class CentroidShape : IDrawingShape
	{
		protected float m_x, m_y, m_radius;

		public CentroidShape(float x, float y, float radius)
		{
			m_x = x;
			m_y = y;
			m_radius = radius;
		}

		public void AddToPath(GraphicsPath path)
		{
			path.AddEllipse(Rectangle.FromLTRB((int)(m_x - m_radius), (int)(m_y - m_radius), (int)(m_x + m_radius), (int)(m_y + m_radius)));
		}

		public virtual IDrawingShape Transform(Transform t)
		{
			// Transforms the centre and a point one unit off it, then takes their midpoint,
			// truncated to int, as the new centre.
			PointF[] points = { new PointF(m_x, m_y), new PointF(m_x + 1, m_y + 1) };
			t.TransformPoints(points);
			var newX = (int)((points[0].X + points[1].X) / 2);
			var newY = (int)((points[0].Y + points[1].Y) / 2);

			// The radius shrinks when zoomed out but never grows. Zoom 0.5 turns radius 4 into 2,
			// while zoom 3 keeps it at 4.
			var zoomFactor = Math.Min(t.ZoomX, t.ZoomY);
			var newRadius = m_radius * (zoomFactor < 1 ? (float)zoomFactor : 1);

			return new CentroidShape(newX, newY, newRadius);
		}

		public Rectangle GetBounds()
		{
			return Rectangle.FromLTRB((int)(m_x - m_radius), (int)(m_y - m_radius), (int)(m_x + m_radius), (int)(m_y + m_radius));
		}

	}
}
