/*
 * Describes an axis-aligned 2D rectangle by its top-left corner and size. Y grows downward, so the
 * bottom corners sit at Y + Height.
 */
namespace calnera.objectstore.math
{
	public struct Rectangle2D
	{
		public double X;
		public double Y;
		public double Width;
		public double Height;

		public Rectangle2D(double x, double y, double width, double height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}

		public Point2D TopLeft
		{
			get
			{
				return new Point2D(X, Y);
			}
		}

		public Point2D TopRight
		{
			get
			{
				return new Point2D(X + Width, Y);
			}
		}

		public Point2D BottomLeft
		{
			get
			{
				return new Point2D(X, Y + Height);
			}
		}

		public Point2D BottomRight
		{
			get
			{
				return new Point2D(X + Width, Y + Height);
			}
		}

		/// <summary>
		/// Compares all four fields exactly with no tolerance, so a NaN field never matches.
		/// </summary>
		public bool EqualsRectangle(Rectangle2D rect)
		{
			if (this.X != rect.X) { return false; }
			if (this.Y != rect.Y) { return false; }
			if (this.Width != rect.Width) { return false; }
			if (this.Height != rect.Height) { return false; }
			return true;
		}



	}
}
