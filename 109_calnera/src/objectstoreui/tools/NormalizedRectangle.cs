using System;
using System.Drawing;

namespace calnera.objectstoreui.tools
{
    public static class NormalizedRectangle
    {
        /// <summary>
        /// In Windows.Forms: A Rectangle width negative size will not draw in graphics Objects. 
        /// This function normalizes a rectangle by converting the minimum of its points to the top left point 
        /// and converts the length of the sides to positive values
        /// </summary>
        public static Rectangle FromPoints(Point a, Point b)
        {
            int left = Math.Min(a.X, b.X);
            int top = Math.Min(a.Y, b.Y);
            // Points (5,2) and (1,7) give left 1, top 2, width 4, height 5, whatever order they
            // come in.
            int width = Math.Max(a.X, b.X) - left;
            int height = Math.Max(a.Y, b.Y) - top;

            return new Rectangle(left, top, width, height);
        }
    }
}
