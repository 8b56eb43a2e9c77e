using System.Drawing;

namespace calnera.objectstoreui.tools
{
    public static class RectangleExtensions
    {
        /// <summary>
        /// Center of rectangle
        /// </summary>
        public static Point Center(this Rectangle r)
        {
            // Integer division truncates toward zero, so a 3-wide rectangle at X 0 gives center X
            // 1.
            return new Point((r.Left + r.Right) / 2, (r.Top + r.Bottom) / 2);
        }

        /// <summary>
        /// Create a rectangle in which given point is at the center
        /// </summary>
        /// <param name="r">This rectangle's size is used</param>
        /// <param name="point">Point to center around</param>
        /// <returns>Rectangle</returns>
        public static Rectangle CenterAtPoint(this Rectangle r, Point point)
        {
            // Odd sizes shift the rectangle up-left: width 5 around X 10 starts at X 8 and spans 8
            // to 12.
            return new Rectangle(point.X - r.Width /2, point.Y - r.Height / 2, r.Width, r.Height);
        }
    }
}
