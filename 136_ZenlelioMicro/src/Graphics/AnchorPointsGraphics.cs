using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;
using Color = System.Windows.Media.Color;
using System.Diagnostics.CodeAnalysis;

namespace Zenlelio.Micro.Graphics
{
	/// <summary>
	/// <see cref="GraphicElement"/> which represents anchor points.
	/// </summary>
	[GraphicElement(CategoryString, "Overlay")]
	public class AnchorPointsGraphics : GraphicElement
	{
		#region Constants

		[LocalizationKeyConstant(GroupKey = "GraphicElement")]
		private const string CategoryString = "AnchorPointsGraphics";
		#endregion
		#region Fields

		private double left;
		private double top;
		/// <summary>
		/// NaN means no size was set; RenderCore then falls back to the container extent.
		/// </summary>
		private double width = double.NaN;
		private double height = double.NaN;
		private object data;
		private double low;
		/// <summary>
		/// With low 0 and high 1, the stored X values map one-to-one into the range.
		/// </summary>
		private double high = 1.0;
		private double rangeLow;

		/// <summary>
		/// RangeHigh must differ from RangeLow, or RenderCore divides by zero and x becomes
		/// infinite or NaN.
		/// </summary>
		private double rangeHigh = 1.0;

		/// <summary>
		/// Contains the StreamGeomertries for a point in the <see cref="Data"/> collection.
		/// This is cached because of performance reasons.
		/// </summary>
		private Collection<StreamGeometry> anchorPoints = new Collection<StreamGeometry>();
		/// <summary>
		/// The Data value cast to PointCollection; this is the object whose Changed event is
		/// hooked, so it is kept to unhook it later.
		/// </summary>
		private PointCollection currentPoints = null;
		#endregion

		#region Constructors


		/// <summary>
		/// Initializes a new instance of the <see cref="AnchorPointsGraphics"/> class.
		/// </summary>
		public AnchorPointsGraphics()
			: base(CategoryString)
		{
			SetMetadata(new GraphicElementMetadata(GraphicElementMetadata.GraphicElementFeatures.HasLines | GraphicElementMetadata.GraphicElementFeatures.HasFill | GraphicElementMetadata.GraphicElementFeatures.HasText));
		}
		#endregion

		#region Public Properties

		/// <summary>
		/// Gets or sets the collection of x values which shall be displayed.
		/// </summary>
		/// <value>The data to display. Supported collection is <see cref="PointCollection"/>.</value>
		public object Data
		{
			get
			{
				return data;
			}

			set
			{
				if (data != value)
				{
					data = value;
					// Unhook the old collection before switching, so edits to a replaced
					// collection no longer trigger redraws.
					if (currentPoints != null && !currentPoints.IsFrozen)
					{
						try
						{
							currentPoints.Changed -= Points_Changed;
						}
						catch (ArgumentException)
						{
						}
					}

					currentPoints = data as PointCollection;
					// Frozen collections cannot change and cannot take handlers, so they are only
					// read. Any Data that is not a PointCollection leaves currentPoints null and
					// nothing is drawn.
					if (currentPoints != null && !currentPoints.IsFrozen)
					{
						currentPoints.Changed += Points_Changed;
					}

					OnVisualPropertyChanged("Data");
				}
			}
		}
		/// <summary>
		/// Gets or sets the x-coordinate of the bounding box where the graph shall be
		/// rendered.
		/// </summary>
		/// <value>The x-coordinate of the bounding box.</value>
		public double Left
		{
			get
			{
				return left;
			}

			set
			{
				if (left != value)
				{
					left = value;
					OnVisualPropertyChanged("Left");
				}
			}
		}

		/// <summary>
		/// Gets or sets the y-coordinate of the bounding box where the graph shall be
		/// rendered.
		/// </summary>
		/// <value>The y-coordinate of the bounding box.</value>
		public double Top
		{
			get
			{
				return top;
			}

			set
			{
				if (top != value)
				{
					top = value;
					OnVisualPropertyChanged("Top");
				}
			}
		}

		/// <summary>
		/// Gets or sets the Width of the bounding box where the graph shall be
		/// rendered.
		/// </summary>
		/// <value>The Width of the bounding box.</value>
		public double Width
		{
			get
			{
				return width;
			}

			set
			{
				if (width != value)
				{
					width = value;
					OnVisualPropertyChanged("Width");
				}
			}
		}

		/// <summary>
		/// Gets or sets the Height of the bounding box where the graph shall be
		/// rendered.
		/// </summary>
		/// <value>The Height of the bounding box.</value>
		public double Height
		{
			get
			{
				return height;
			}

			set
			{
				if (height != value)
				{
					height = value;
					OnVisualPropertyChanged("Height");
				}
			}
		}

		/// <summary>
		/// Gets or sets the low value  for the min value of the plotted anchor points.
		/// </summary>
		/// <value>The Lowest value for the plotted process of anchor points</value>
		public double Low
		{
			get
			{
				return low;
			}

			set
			{
				if (low != value)
				{
					low = value;
					// Low, High, RangeLow and RangeHigh only mark the element as modified; they do
					// not raise a visual change the way Data and the bounds do.
					this.SetModified();
				}
			}
		}

		/// <summary>
		/// Gets or sets the high value for the max value of the plotted anchor points.
		/// </summary>
		/// <value>The highest value for the plotted process of anchor points</value>
		public double High
		{
			get
			{
				return high;
			}

			set
			{
				if (high != value)
				{
					high = value;
					this.SetModified();
				}
			}
		}

		/// <summary>
		/// Gets or sets the lower bound where the plotted anchor points should reach maximum size.
		/// </summary>
		/// <value>Range lowest value for the plotted process of anchor points</value>
		public double RangeLow
		{
			get
			{
				return rangeLow;
			}

			set
			{
				if (rangeLow != value)
				{
					rangeLow = value;
					this.SetModified();
				}
			}
		}

		/// <summary>
		/// Gets or sets the upper bound where the plotted anchor points should reach maximum size.
		/// </summary>
		/// <value>Range highest value for the plotted process of anchor points</value>
		public double RangeHigh
		{
			get
			{
				return rangeHigh;
			}

			set
			{
				if (rangeHigh != value)
				{
					rangeHigh = value;
					this.SetModified();
				}
			}
		}
		#endregion
		#region Public methods
		/// <summary>
		/// Perform a hit test on an anchor point at position pt.
		/// </summary>
		/// <param name="pt">Position to perform the hit test in model space of the <see cref= "GraphicsContainer"/></param>
		/// <returns>-1 if no hit; otherwise, index of the breakpoint being hit.</returns>
		[SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Not a type on this context. Due to naming convention of UpdateTouchControlValue")]
		public int HitTest(Point pt)
		{
			// anchorPoints is filled only in RenderCore, so before the first render this always
			// returns -1.
			if (currentPoints == null)
			{
				return -1;
			}

			// A 2-unit stroke widens the hit area a little beyond each square's edge.
			var strokePen = new Pen(null, 2);
			foreach (var anchorPoint in anchorPoints)
			{
				if (anchorPoint != null)
				{
					if (anchorPoint.FillContains(pt) || anchorPoint.StrokeContains(strokePen, pt))
					{
						// Matches by reference, which gives the same index as the point's index in
						// Data because RenderCore inserts in point order.
						int i = anchorPoints.IndexOf(anchorPoint);
						return i;
					}
				}
			}

			return -1;
		}
		#endregion

		#region Protected methods
		/// <summary>
		/// Transforms the core.
		/// </summary>
		/// <param name="transform">The transform.</param>
		protected override void TransformCore(Transform transform)
		{
			if (transform == null)
			{
				return;
			}

			// Both corners are transformed and the box is rebuilt from their min and max, so a
			// mirroring transform still gives a positive size. Rotation is not kept; the result is
			// an axis-aligned box.
			var first = transform.Transform(new Point(Left, Top));
			var second = transform.Transform(new Point(Left + Width, Top + Height));
			Left = first.X < second.X ? first.X : second.X;
			Top = first.Y < second.Y ? first.Y : second.Y;
			Width = Math.Abs(second.X - first.X);
			Height = Math.Abs(second.Y - first.Y);
		}

		/// <summary>
		/// Initializes the bounding box at the given start point.
		/// </summary>
		/// <param name="startPoint">The start point.</param>
		protected override void InitCore(Point startPoint)
		{
			Left = startPoint.X;
			Top = startPoint.Y;
			// Sizes are in model units.
			Width = 256; // Some sane default
			Height = 128;
		}

		/// <summary>
		/// Renders the anchor points.
		/// </summary>
		/// <param name="drawingContext">Drawing context for rendering the anchor points.</param>
		/// <param name="renderContext">Current render context.</param>
		protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
		{
			// Cleared first so hit tests never see squares from a previous point set or layout.
			anchorPoints.Clear();
			var points = this.currentPoints;
			// With no size set (NaN or 0), the box uses the container extent and starts at Left,
			// Top.
			var width = double.IsNaN(this.Width) || (this.Width == 0) ? renderContext.ContainerExtent.Width : this.Width;
			var height = double.IsNaN(this.Height) || (this.Height == 0) ? renderContext.ContainerExtent.Height : this.Height;
			if (points == null || width == 0 || height == 0)
			{
				return;
			}

			Rect rect = new Rect(this.Left, this.Top, width, height);
			double barWidth = 16;
			double barHeight = 16;

			// Clipped to the box, so points mapped outside the range are not drawn, though they
			// can still be hit.
			drawingContext.PushClip(new RectangleGeometry(rect));

			for (int i = 0; i < points.Count; i++)
			{
				// The names are swapped: Stroke outlines the outer square and Background fills it,
				// while the fill brush fills the inner square.
				var fillBrush = this.Stroke;
				var penColor = this.Background;
				var brushColor = this.GetFillBrush();
				// X is first mapped from 0..1 into low..high, then placed within
				// rangeLow..rangeHigh across the width. For example, X 0.5 with low 0 and high 10
				// gives 5; with range 0..20 and width 200 that is 100 from Left.
				double x = low + (points[i].X * (high - low));
				x = this.Left + (width * (x - rangeLow) / (rangeHigh - rangeLow));
				// Y is flipped so that 0 is at the bottom and 1 at the top; for example, Y 0.25
				// with height 128 gives 96 below Top.
				double y = this.Top + ((1 - points[i].Y) * height);

				var rectGeometry = new StreamGeometry();
				using (var ctx = rectGeometry.Open())

				{
					// Half of 16, so the hit square is 16x16 and larger than the 8x8 outer mark
					// that is drawn.
					double size = .5;
					double barX = size * barWidth;
					double barY = size * barHeight;
					ctx.BeginFigure(new Point(x - barX, y - barY), true/* is filled */, true/* is closed */);
					ctx.LineTo(new Point(x + barX, y - barY), true/* is stroked */, false/* is smooth join */);
					ctx.LineTo(new Point(x + barX, y + barY), true/* is stroked */, false/* is smooth join */);
					ctx.LineTo(new Point(x - barX, y + barY), true/* is stroked */, false/* is smooth join */);
				}

				rectGeometry.Freeze();
				// Only this larger square is cached for hit testing; the outer and inner squares
				// are only drawn.
				anchorPoints.Insert(i, rectGeometry);

				var outerGeometry = new StreamGeometry();
				using (var ctx = outerGeometry.Open())
				{
					// Outer mark 8x8 (±4); the inner mark at .13 is about 4.16x4.16.
					double size = .25;
					double barX = size * barWidth;
					double barY = size * barHeight;
					ctx.BeginFigure(new Point(x - barX, y - barY), true/* is filled */, true/* is closed */);
					ctx.LineTo(new Point(x + barX, y - barY), true/* is stroked */, false/* is smooth join */);
					ctx.LineTo(new Point(x + barX, y + barY), true/* is stroked */, false/* is smooth join */);
					ctx.LineTo(new Point(x - barX, y + barY), true/* is stroked */, false/* is smooth join */);
				}

				outerGeometry.Freeze();

				var innerGeometry = new StreamGeometry();
				using (var ctx = innerGeometry.Open())
				{
					double size = .13;
					double barX = size * barWidth;
					double barY = size * barHeight;
					ctx.BeginFigure(new Point(x - barX, y - barY), true/* is filled */, true/* is closed */);
					ctx.LineTo(new Point(x + barX, y - barY), true/* is stroked */, false/* is smooth join */);
					ctx.LineTo(new Point(x + barX, y + barY), true/* is stroked */, false/* is smooth join */);
					ctx.LineTo(new Point(x - barX, y + barY), true/* is stroked */, false/* is smooth join */);
				}

				innerGeometry.Freeze();

				drawingContext.DrawGeometry(penColor, new Pen(fillBrush, 1), outerGeometry);
				drawingContext.DrawGeometry(brushColor, null, innerGeometry);
			}

			// Pops the clip pushed before the loop; it must pair with the PushClip.
			drawingContext.Pop();
		}

		/// <summary>
		/// Renders the adorner layer content.
		/// </summary>
		/// <param name="drawingContext">The drawing context used to display content on the adorner layer.</param>
		/// <param name="renderContext">Current render context.</param>
		protected override void RenderAdornerLayerCore(DrawingContext drawingContext, RenderContext renderContext)
		{
			var brush = SharedResources.HandleBrush;
			var handlePen = this.GetHandlePen(renderContext);

			drawingContext.PushOpacity(0.5);

			drawingContext.DrawEllipse(brush, handlePen, new Point(Left, Top), this.HandleSize, this.HandleSize);
			drawingContext.DrawEllipse(brush, handlePen, new Point(Left + (Width / 2.0), Top), this.HandleSize, this.HandleSize);
			drawingContext.DrawEllipse(brush, handlePen, new Point(Left + Width, Top), this.HandleSize, this.HandleSize);
			drawingContext.DrawEllipse(brush, handlePen, new Point(Left, Top + (Height / 2.0)), this.HandleSize, this.HandleSize);
			drawingContext.DrawEllipse(brush, handlePen, new Point(Left + (Width / 2.0), Top + (Height / 2.0)), this.HandleSize, this.HandleSize);
			drawingContext.DrawEllipse(brush, handlePen, new Point(Left + Width, Top + (Height / 2.0)), this.HandleSize, this.HandleSize);
			drawingContext.DrawEllipse(brush, handlePen, new Point(Left, Top + Height), this.HandleSize, this.HandleSize);
			drawingContext.DrawEllipse(brush, handlePen, new Point(Left + (Width / 2.0), Top + Height), this.HandleSize, this.HandleSize);
			drawingContext.DrawEllipse(brush, handlePen, new Point(Left + Width, Top + Height), this.HandleSize, this.HandleSize);
			drawingContext.Pop();
		}

		/// <summary>
		/// Gets a collection of handels available for this element with the current state.
		/// </summary>
		/// <returns>The available handlers.</returns>
		protected override HandleCollection GetHandlesCore()
		{
			var result = new HandleCollection();

			// Handle ids follow a 3x3 grid read row by row, 1 to 9 with 5 in the centre; 0 is the
			// whole box. They are added out of order here, but each id still matches its position.
			result.Add(new Handle(this, 1, new EllipseGeometry(new Point(Left, Top), this.HandleSize, this.HandleSize), GetRotatedCursor(Cursors.SizeNWSE)));
			result.Add(new Handle(this, 2, new EllipseGeometry(new Point(Left + (Width / 2.0), Top), this.HandleSize, this.HandleSize), GetRotatedCursor(Cursors.SizeNS)));
			result.Add(new Handle(this, 3, new EllipseGeometry(new Point(Left + Width, Top), this.HandleSize, this.HandleSize), GetRotatedCursor(Cursors.SizeNESW)));
			result.Add(new Handle(this, 4, new EllipseGeometry(new Point(Left, Top + (Height / 2.0)), this.HandleSize, this.HandleSize), GetRotatedCursor(Cursors.SizeWE)));
			result.Add(new Handle(this, 5, new EllipseGeometry(new Point(Left + (Width / 2.0), Top + (Height / 2.0)), this.HandleSize, this.HandleSize), MoveCursor));
			result.Add(new Handle(this, 6, new EllipseGeometry(new Point(Left + Width, Top + (Height / 2.0)), this.HandleSize, this.HandleSize), GetRotatedCursor(Cursors.SizeWE)));
			result.Add(new Handle(this, 8, new EllipseGeometry(new Point(Left + (Width / 2.0), Top + Height), this.HandleSize, this.HandleSize), GetRotatedCursor(Cursors.SizeNS)));
			result.Add(new Handle(this, 9, new EllipseGeometry(new Point(Left + Width, Top + Height), this.HandleSize, this.HandleSize), GetRotatedCursor(Cursors.SizeNWSE)));
			result.Add(new Handle(this, 7, new EllipseGeometry(new Point(Left, Top + Height), this.HandleSize, this.HandleSize), GetRotatedCursor(Cursors.SizeNESW)));

			// Move the graphics.
			result.Add(new Handle(this, 0, new RectangleGeometry(new Rect(Left, Top, Width, Height)), MoveCursor));

			return result;
		}

		/// <summary>
		/// Intersectses the with core.
		/// </summary>
		/// <param name="rect">The rectangle.</param>
		/// <returns>True, if graphics intersects with rectangle; false, otherwise</returns>
		protected override bool IntersectsRectCore(RotatedRect rect)
		{
			// Uses the stored Width and Height, so with NaN sizes the box never intersects, even
			// though it renders at the container extent.
			return rect.IntersectsWith(new Rect(Left, Top, Width, Height));
		}
		#endregion

		#region Private methods

		private void Points_Changed(object sender, EventArgs e)
		{
			OnVisualPropertyChanged("Data");
		}
		#endregion
	}
}
