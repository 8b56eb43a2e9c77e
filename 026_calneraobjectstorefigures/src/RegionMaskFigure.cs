/*
 * A figure that shows a region mask as a filled and outlined graphics path. Whenever the mask or
 * the view transform changes, UpdatePath queues work on the UI thread. That work cancels any
 * pending build, builds polygons from the mask on a background task, and continues on the UI
 * context. There UpdatePathInternal maps the polygons to view coordinates, swaps in the new path
 * and updates the bounds. Hit tests and translation work on the mask itself, in stack coordinates,
 * with view input converted through the transform.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using calnera.browser.drawing;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;

namespace calnera.objectstore.figures
{
	public class RegionMaskFigure : Shape
	{
		#region members

		/// <summary>
		/// This path is replaced as a whole by each finished build, and the previous path is
		/// disposed.
		/// </summary>
		private GraphicsPath m_path;
		private Transform m_transform;
		private RegionMask m_regionMask = calnera.objectstore.regionmask.RegionMask.Empty;
		private IShapeStyle m_figureStyle = ShapeStyle.Default;

		#endregion

		#region creator

		public RegionMaskFigure(RegionMask mask)
		{
			ArgumentNullException.ThrowIfNull(mask);

			// Setting the property starts the first asynchronous path build.
			RegionMask = mask;

			Fill = true;
			UpdateVisuals();
		}

		public RegionMaskFigure(RegionMaskFigure other)
		{
			ArgumentNullException.ThrowIfNull(other);

			this.CustomLineStylePattern = other.CustomLineStylePattern;
			Fill = other.Fill;
			ForegroundColor = other.ForegroundColor;
			BackgroundColor = other.BackgroundColor;

			// The mask is copied so the two figures do not share it.
			RegionMask = RegionMaskOperations.Copy(other.RegionMask);
			setLocation(other.Location);
			
			// Setting the transform after the mask starts a second build that cancels the first;
			// this does not happen when the transform is null.
			Transform = other.Transform;

			UpdateVisuals();
		}

		#endregion

		#region properties

		public Transform Transform
		{
			get
			{
				return m_transform;
			}
			set
			{
				// Only a different reference triggers a rebuild; changing the same transform
				// object in place does not.
				if (!ReferenceEquals(m_transform, value))
				{
					m_transform = value;
					UpdatePath(m_regionMask);
					Invalidate();
				}
			}
		}
		public IShapeStyle FigureStyle
		{
			get
			{
				return m_figureStyle;
			}
			set
			{
				ArgumentNullException.ThrowIfNull(value);

				m_figureStyle = value;
				UpdateVisuals();
				Invalidate();
			}
		}

		protected void UpdateVisuals()
		{
			m_figureStyle.UpdateVisuals(this);
		}

		public RegionMask RegionMask
		{
			get
			{
				return m_regionMask;
			}
			set
			{
				m_regionMask = value;
				OnRegionMaskChanged();
			}
		}

		protected virtual void OnRegionMaskChanged()
		{
			UpdatePath(m_regionMask);
			Invalidate();
		}

		#endregion

		#region Path stuff

		/// <summary>
		/// A new source is created on each path update, and the previous one is cancelled so a
		/// stale continuation is dropped.
		/// </summary>
		private CancellationTokenSource cts = new CancellationTokenSource();

		private void UpdatePathInternal(Task<calnera.objectstore.geometry.Polygon[]> createPolygonsTask)
		{
			// A cancelled build leaves the current path and bounds as they are.
			if (createPolygonsTask.IsCanceled)
			{
				return;
			}

			GraphicsPath oldPath = null;
			// Alternate fill makes holes added as separate polygons show as gaps inside their
			// contour.
			GraphicsPath newPath = new GraphicsPath(FillMode.Alternate);

			Rectangle newBounds = Rectangle.Empty;

			foreach (calnera.objectstore.geometry.Polygon polygon in createPolygonsTask.Result)
			{
				// Null contours and contours with fewer than three points are skipped, along with
				// their holes.
				if (polygon.Contour?.Count() > 2)
				{
					List<Point2D> polyPoints = (m_transform != null) ? m_transform.ToView(polygon.Contour) : polygon.Contour;
					newPath.AddPolygon(ConvertPoints(polyPoints));

					if (polygon.Holes != null)
					{
						foreach (List<Point2D> hole in polygon.Holes)
						{
							if (hole.Count() > 2)
							{
								polyPoints = (m_transform != null) ? m_transform.ToView(hole) : hole;
								newPath.AddPolygon(ConvertPoints(polyPoints));
							}
						}
					}

					// Bounds are collected in stack coordinates from the untransformed contour and
					// mapped to view once, after the loop.
					Rectangle b = CalulateBounds(polygon.Contour);

					if (newBounds.IsEmpty)
					{
						newBounds = b;
					}
					else
					{
						newBounds = Rectangle.Union(newBounds, b);
					}
				}
			}

			// The new path is swapped in atomically before the old one is disposed, so no reader
			// sees a disposed path through the field.
			oldPath = Interlocked.Exchange(ref m_path, newPath);

			if (oldPath != null)
			{
				oldPath.Dispose();
			}

			if (m_transform != null)
			{
				newBounds = m_transform.ToView(newBounds);
			}

			// A change in bounds goes through setBounds; otherwise only a redraw is requested.
			if (Bounds != newBounds)
			{
				setBounds(newBounds);
			}
			else
			{
				Invalidate();
			}

			update();
		}

		private void UpdatePath(RegionMask mask)
		{
			// Runs on the UI thread so that replacing the token source and capturing the UI
			// synchronization context for the continuation happen there.
			BrowserUI.RunUI(() => {
				if (mask != null)
				{
					// A polygon outline is requested only when zoomed in past 1 on either axis.
					bool outlineNeeded = m_transform != null ? m_transform.ZoomX > 1 || m_transform.ZoomY > 1 : false;
					cts.Cancel();
					cts = new CancellationTokenSource();
					Task.Factory.StartNew<calnera.objectstore.geometry.Polygon[]>(() => {
						return RegionMaskToPolygonBuilder.GetPolygons(mask, outlineNeeded, cts.Token);
					}).ContinueWith(task => UpdatePathInternal(task), cts.Token, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
				}
			});
		}

		#endregion

		#region overrides

		protected override void fillShape(Graphics graphics, Rectangle clipRectangle)
		{
			if (m_path != null)
			{
				using (Brush brush = createBrush())
				{
					graphics.FillPath(brush, m_path);
				}
			}
		}

		protected override void outlineShape(Graphics graphics, Rectangle clipRectangle)
		{
			if (m_path != null)
			{
				using (Pen pen = createPen())
				{
					graphics.DrawPath(pen, m_path);
				}
			}
		}

		public override void translate(int dx, int dy)
		{
			if (m_regionMask != null)
			{
				if (m_transform != null)
				{
					// View deltas are divided by the zoom to get stack deltas. For example, dx 10
					// at zoom 2 becomes 5.
					dx = (int)Math.Round(dx / m_transform.ZoomX);
					dy = (int)Math.Round(dy / m_transform.ZoomY);
				}

				// The mask is moved directly and the path is rebuilt asynchronously;
				// OnRegionMaskChanged is not called.
				m_regionMask = RegionMask.Translate(m_regionMask, dx, dy);
				UpdatePath(m_regionMask);
			}

			base.translate(dx, dy);
		}

		public override bool intersects(Rectangle rect)
		{
			// A figure without a mask never intersects.
			if (m_regionMask == null)
			{
				return false;
			}

			// The view rectangle is mapped to stack coordinates so it can be compared with the
			// mask.
			Bounds2D b = new Bounds2D(rect.Left, rect.Top, rect.Right, rect.Bottom);

			if (m_transform != null)
			{
				b = m_transform.ToStack(b);
			}

			RectangleRegionMask rectMask = new RectangleRegionMask(b);

			return intersects(rectMask);
		}

		public bool intersects(RegionMask mask)
		{
			if (m_regionMask == null || mask == null)
			{
				return false;
			}

			return RegionMaskOperations.Intersect(m_regionMask, mask);
		}

		#endregion

		#region helper stuff

		/// <summary>
		/// Truncates each extreme to int. For points (1.7,2) and (5.2,6), x runs from 1 to 5,
		/// giving width 4 and height 4.
		/// </summary>
		private static Rectangle CalulateBounds(List<Point2D> points)
		{
			int x0 = int.MaxValue, y0 = int.MaxValue;
			int x1 = int.MinValue, y1 = int.MinValue;

			foreach (Point2D p in points)
			{
				if (p.X < x0)
				{
					x0 = (int)p.X;
				}
				if (p.X > x1)
				{
					x1 = (int)p.X;
				}

				if (p.Y < y0)
				{
					y0 = (int)p.Y;
				}
				if (p.Y > y1)
				{
					y1 = (int)p.Y;
				}
			}

			return new Rectangle(x0, y0, x1 - x0, y1 - y0);
		}

		private static Point[] ConvertPoints(List<Point2D> source)
		{
			Point[] outPoints = new Point[source.Count];

			for (int i = 0; i < source.Count; i++)
			{
				outPoints[i] = (Point)source[i];
			}

			return outPoints;
		}

		#endregion
	}
}
