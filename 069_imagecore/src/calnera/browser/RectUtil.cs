using System;
using System.Drawing;

namespace calnera.browser
{
	/// <summary>
	/// RectUtil is a utility class for <see cref="System.Drawing.Rectangle"/>.
	/// </summary>
	public static class RectUtil
	{
		/// <summary>
		/// Checks if a rectangle is empty (i.e. if no point is contained within the rectangle).
		/// </summary>
		/// <param name="rect"></param>
		/// <returns></returns>
		public static bool IsEmpty(Rectangle rect)
		{
			// Only zero width or height counts as empty here. A negative size is not treated as
			// empty, so normalize first if sizes can be negative.
			return rect.Width == 0 || rect.Height == 0;
		}

		/// <summary>
		/// Normalize the rectangle so Width and Height are always positive.
		/// </summary>
		/// <param name="rect"></param>
		public static void Normalize(ref Rectangle rect)
		{
			// A negative width means X is the right edge. Moving X to Right first keeps the same
			// span; for example X=10, Width=-4 becomes X=6, Width=4.
			if (rect.Width < 0)
			{
				rect.X = rect.Right;
				rect.Width = -rect.Width;
			}

			if (rect.Height < 0)
			{
				rect.Y = rect.Bottom;
				rect.Height = -rect.Height;
			}
		}


		/// <summary>
		/// Set Left edge of rectangle (A shortcut for X and Width properties)
		/// </summary>
		/// <param name="rect"></param>
		/// <param name="value"></param>
		public static void SetLeft(ref Rectangle rect, int value)
		{
			// Right has to be read before X changes because it is derived from X + Width. This
			// keeps the right edge fixed while the left edge moves.
			int old = rect.Right;
			rect.X = value;
			rect.Width = old - value;
		}

		/// <summary>
		/// Sets the Right edge of a rectangle. 
		/// </summary>
		/// <param name="rect"></param>
		/// <param name="value"></param>
		public static void SetRight(ref Rectangle rect, int value)
		{
			rect.Width = value - rect.X;
		}

		/// <summary>
		/// Sets the Top edge of a rectangle.
		/// </summary>
		/// <param name="rect"></param>
		/// <param name="value"></param>
		public static void SetTop(ref Rectangle rect, int value)
		{
			int old = rect.Bottom;
			rect.Y = value;
			rect.Height = old - value;
		}

		/// <summary>
		/// Sets the Bottom edge of a rectangle.
		/// </summary>
		/// <param name="rect"></param>
		/// <param name="value"></param>
		public static void SetBottom(ref Rectangle rect, int value)
		{
			rect.Height = value - rect.Y;
		}

		/// <summary>
		/// Zooms rectangle (simple multiplication)
		/// </summary>
		/// <param name="rect"></param>
		/// <param name="factor"></param>
		public static void Zoom(this ref Rectangle rect, double factor)
		{
			// Each value is truncated toward zero, not rounded. For example, X=3 with factor 0.5
			// gives 1, so edges can drift by a pixel after zooming.
			rect.X      = (int)(rect.X      * factor);
			rect.Y      = (int)(rect.Y      * factor);
			rect.Width  = (int)(rect.Width  * factor);
			rect.Height = (int)(rect.Height * factor);
		}

		/// <summary>
		/// Zooms the rectangle horizontal and vertical independent.
		/// </summary>
		/// <param name="rect"></param>
		/// <param name="zoomX"></param>
		/// <param name="zoomY"></param>
		public static void Zoom(ref Rectangle rect, double zoomX, double zoomY)
		{
			rect.X      = (int)(rect.X      * zoomX);
			rect.Y      = (int)(rect.Y      * zoomY);
			rect.Width  = (int)(rect.Width  * zoomX);
			rect.Height = (int)(rect.Height * zoomY);
		}

		/// <summary>
		/// Gets the difference between two rectangles, e.g.: For redrawing of a rectangle, 
		/// where large parts are still valid.
		/// The result may be one rectangle in some special cases (when r2 is smaller than r1)
		/// </summary>
		/// <param name="r1">your basic rectangle</param>
		/// <param name="r2">rectangle to subtract from r1</param>
		/// <returns>a list of 0..4 result rectangles</returns>
		public static Rectangle[] GetDifference(ref Rectangle r1, ref Rectangle r2)
		{
			// r1 comes back unchanged when the two rectangles do not overlap.
			if (!r1.IntersectsWith(r2))
			{
				return new [] {r1}; // they have no intersection! 
			}
			if (r2.Contains(r1))
			{
				return new Rectangle[0]; // the difference is empty!
			}

			Rectangle top, bottom, left, right;
			top = new Rectangle();
			bottom = new Rectangle();
			left = new Rectangle();
			right = new Rectangle();
			
			int count = 0;

			// we keep left and right extension to the original rectangle - this 
			// will often generate larger dirty rectangles. If you might not want to have that 
			// extension it is still possible to adapt the code. (GetIntersectionWithTopAndBottom)
			int top_height = r2.Y - r1.Y;
			if(top_height > 0)
			{
				top    = new Rectangle(r1.X, r1.Y, r1.Width, top_height);
				count++;
			}

			int bottom_height = r1.Bottom - r2.Bottom;
			if(bottom_height > 0 && r2.Bottom < r1.Bottom)
			{
				bottom = new Rectangle(r1.X, r2.Bottom, r1.Width, bottom_height);
				count++;
			}

			// intersect horizontal lines, get the intersection with top an bottom lines
			int topIntersect = Math.Max(r2.Y, r1.Y);
			int intersectHeight = Math.Min(r2.Bottom, r1.Bottom) - topIntersect;

			int left_width = r2.X - r1.X;
			// The left strip needs a positive height. The right strip has no such check, but after
			// the intersection test above the overlap height is always positive.
			if(left_width > 0 && intersectHeight > 0)
			{
				left = new Rectangle(r1.X, topIntersect, left_width, intersectHeight);
				count++;
			}

			int right_width = r1.Right - r2.Right;
			if(right_width > 0)
			{
				right = new Rectangle(r2.Right, topIntersect, right_width, intersectHeight);
				count++;
			}

			// Slots are filled from the end backwards with the same count, so the result order is
			// top, left, right, bottom, with only the parts that exist. For example, with
			// r1=(0,0,10,10) and r2=(2,2,4,4) the result is top (0,0,10,2), left (0,2,2,4), right
			// (6,2,4,4) and bottom (0,6,10,4).
			Rectangle[] rects = new Rectangle[count];

			if (!bottom.IsEmpty)
			{
				rects[--count] = bottom;
			}
			if (!right.IsEmpty)
			{
				rects[--count] = right;
			}
			if (!left.IsEmpty)
			{
				rects[--count] = left;
			}
			if(!top.IsEmpty)
			{
				rects[--count] = top;
			}

			return rects;
		}
	}
}
