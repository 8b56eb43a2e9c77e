/*
 * Builds a fill brush from two points and two colors. It makes a linear gradient when both the
 * points and the colors differ, and a solid brush in the first color otherwise.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace calnera.objectstore.figures
{
	internal class BrushUtils
	{
		private static bool CanUseGradient(Point p1, Point p2, Color c1, Color c2)
		{
			if (p1.X == p2.X && p1.Y == p2.Y)
			{
				return false;
			}
			if (c1 == c2)
			{
				return false;
			}

			return true;
		}

		public static Brush CreateBrush(Point p1, Point p2, Color c1, Color c2)
		{
			if (CanUseGradient(p1, p2, c1, c2))
			{
				int dx = p2.X - p1.X;
				int dy = p2.Y - p1.Y;

				// The gradient runs from the origin to the offset and is then moved onto p1.
				// Mirrored tiling repeats it past the segment. For example, p1 (10,10) and p2
				// (20,30) give a gradient from (0,0) to (10,20), shifted by (10,10).
				LinearGradientBrush brush = new LinearGradientBrush(new Point(0, 0), new Point(dx, dy), c1, c2);
				brush.WrapMode = WrapMode.TileFlipXY;
				brush.TranslateTransform(p1.X, p1.Y, MatrixOrder.Append);
				return brush;
			}
			else
			{
				return new SolidBrush(c1);
			}
		}
	}
}
