/*
 * An object figure drawn from a collection of drawing shapes. The collection's combined path is
 * filled with the base brush, outlined, hit-tested and intersected with rectangles; a null path
 * makes drawing and hit-testing do nothing. When the figure is selected, the selection style flags
 * add a dark shadow stroke, an outset halo and a thicker selection outline, drawn in that order so
 * each later stroke sits on top. Transform moves the shapes and recomputes the object bounds,
 * widening them by the transformed custom bounds when those are set. Changing the selection style
 * or anti-aliasing invalidates the figure.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using calnera.browser.drawing;

namespace calnera.objectstore.figures
{
	internal partial class DrawingObjectFigure : ObjectFigure
	{
		#region Defaults

		/// <summary>
		/// These defaults are static and writable, so a change affects every figure drawn after it.
		/// </summary>
		public static Color ObjectSelectionColor = Color.FromArgb(255, 255, 255, 0);
		public static Color ObjectSelectionShadowColor = Color.FromArgb(180, 0, 0, 0);

		public static int ObjectOutlineWidth = 1;
		public static int ObjectSelectionOutlineWidth = 2;
		/// <summary>
		/// The shadow pen width is the outline width times this factor: 1 * 2.5 gives 2.5 pixels.
		/// </summary>
		public static float ObjectSelectionShadowWidthFactor = 2.5f;

		#endregion

		#region members

		SelectionStyle m_selectionStyle;
		bool m_antiAlias;

		protected ShapeCollection m_shapes;
		/// <summary>
		/// Empty means the object bounds come from the shapes alone.
		/// </summary>
		protected Rectangle m_customBounds = Rectangle.Empty;

		#endregion

		#region Constructor

		internal DrawingObjectFigure(long objectId, IDrawingShape[] source, bool isParent = false) :
			this(objectId, source, Rectangle.Empty, isParent)
		{
		}

		internal DrawingObjectFigure(long objectId, IDrawingShape[] source, Rectangle customBounds, bool isParent = false) :
			base(objectId, isParent)
		{
			m_shapes = new ShapeCollection(source);
			// New figures start with only the Outline selection flag and with anti-aliasing on.
			m_selectionStyle = SelectionStyle.Outline;
			m_antiAlias = true;
			m_customBounds = customBounds;
		}

		#endregion

		#region Transform

		public virtual void Transform(Transform transform)
		{
			// The stored custom bounds are never changed here; each call transforms the original
			// rectangle again and unions it with the shapes' new bounds.
			m_shapes.Transform(transform);
			// The object figure bounds need to be updated due to transformation
			this.ObjectBounds = m_customBounds.IsEmpty ? m_shapes.Bounds : Rectangle.Union(transform.TransformRectangle(m_customBounds), m_shapes.Bounds);
		}

		#endregion

		#region Properties

		public SelectionStyle SelectionStyle
		{
			get
			{
				return m_selectionStyle;
			}
			set
			{
				m_selectionStyle = value;
				Invalidate();
			}
		}

		public bool AntiAlias
		{
			get
			{
				return m_antiAlias;
			}
			set
			{
				m_antiAlias = value;
				Invalidate();
			}
		}

		#endregion

		#region Overrides

		override protected void fillShape(Graphics graphics, Rectangle clipRectangle)
		{
			GraphicsPath graphicsPath = m_shapes.Path;

			if (graphicsPath != null)
			{
				using (Brush brush = createBrush())
				{
					graphics.FillPath(brush, graphicsPath);
				}
			}
		}

		override protected void outlineShape(Graphics graphics, Rectangle clipRectangle)
		{
			GraphicsPath graphicsPath = m_shapes.Path;

			if (graphicsPath != null)
			{
				// The caller's smoothing mode is saved and restored afterwards. This stops a
				// non-anti-aliased figure from changing the mode for later drawing on the same
				// Graphics.
				SmoothingMode smoothingMode = graphics.SmoothingMode;

				if (!m_antiAlias)
				{
					graphics.SmoothingMode = SmoothingMode.None;
				}

				// A selected figure gets, in order: a shadow under the outline, then a halo, then
				// either the selection outline or the normal outline.
				if (Selected)
				{
					if (this.SelectionStyle.HasFlag(SelectionStyle.OutlineShadow))
					{
						drawOutlineShadow(graphics, graphicsPath, ObjectOutlineWidth);
					}

					if (this.SelectionStyle.HasFlag(SelectionStyle.Halo))
					{
						drawHalo(graphics, graphicsPath);
					}

					// Without the Outline flag, a selected figure still gets the normal outline on
					// top of any shadow or halo.
					if (this.SelectionStyle.HasFlag(SelectionStyle.Outline))
					{
						using (Pen pen = CreateSelectionOutlinePen())
						{
							graphics.DrawPath(pen, graphicsPath);
						}
					}
					else
					{
						using (Pen pen = CreateOutlinePen())
						{
							graphics.DrawPath(pen, graphicsPath);
						}
					}
				}
				else
				{
					using (Pen pen = CreateOutlinePen())
					{
						graphics.DrawPath(pen, graphicsPath);
					}
				}

				if (graphics.SmoothingMode != smoothingMode)
				{
					graphics.SmoothingMode = smoothingMode;
				}
			}

			// The bounding-box border depends only on the style flag. It is drawn for unselected
			// figures too, and even when the path is null.
			if ((this.SelectionStyle & SelectionStyle.BoundingBox) == SelectionStyle.BoundingBox)
			{
				DrawSelectionBorder(graphics);
			}
		}

		protected void drawOutlineShadow(Graphics graphics, GraphicsPath path, float outlineWidth)
		{
			if (path == null)
			{
				return;
			}

			// A bevel join and centred alignment make a wide, dark stroke that shows on both sides
			// of the later outline.
			using (Pen shadowPen = new Pen(ObjectSelectionShadowColor)
			{
				LineJoin = LineJoin.Bevel,
				DashStyle = DashStyle.Solid,
				Width = outlineWidth * ObjectSelectionShadowWidthFactor,
				Alignment = PenAlignment.Center
			})
			{
				graphics.DrawPath(shadowPen, path);
			}
		}

		protected void drawHalo(Graphics graphics, GraphicsPath path)
		{
			if (path == null)
			{
				return;
			}

			// With the default widths the halo pen is 3 pixels, one wider than the selection
			// outline, and it is aligned outward.
			using (Pen haloPen = new Pen(ObjectSelectionColor)
			{
				DashStyle = DashStyle.Solid,
				Width = (ObjectSelectionOutlineWidth + 1),
				Alignment = PenAlignment.Outset
			})
			{
				graphics.DrawPath(haloPen, path);
			}
		}
		
		public override ObjectMouseCursor getMouseCursor(Point mouseLocation)
		{
			return ObjectMouseCursor.Default;
		}

		/// <summary>
		/// Keeps the colour and style from the base pen and forces the standard outline width.
		/// </summary>
		protected Pen CreateOutlinePen()
		{
			Pen pen = createPen();
			pen.Width = ObjectOutlineWidth;
			return pen;
		}

		protected Pen CreateSelectionOutlinePen()
		{
			return new Pen(ObjectSelectionColor, ObjectSelectionOutlineWidth)
			{
				LineJoin = LineJoin.Bevel,
				DashStyle = DashStyle.Solid,
				Alignment = PenAlignment.Center
			};
		}

		public override bool Contains(Point location)
		{
			GraphicsPath path = m_shapes.Path;

			// IsVisible tests the filled interior of the path, so a point inside the shape counts
			// as contained.
			return path != null && path.IsVisible(location);
		}

		public override GraphicsPath GetOutlinePath()
		{
			return m_shapes.Path;
		}

		public override bool intersects(Rectangle rectangle)
		{
			GraphicsPath path = m_shapes.Path;

			if (path == null)
			{
				// With no path, the base class rectangle test decides.
				return base.intersects(rectangle);
			}
			else
			{
				// The region is built from the path and disposed after the test. IsVisible is true
				// when any part of the rectangle overlaps it.
				using (Region region = new Region(path))
				{
					return region.IsVisible(rectangle);
				}
			}
		}

		#endregion
	}
}
