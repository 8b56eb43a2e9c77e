/*
 * Scales a rectangle's position and size in place by a factor, each cast truncating toward zero;
 * for example, X 5 at factor 1.5 becomes 7.
 */
using System.Drawing;

namespace calnera.analysis.utils
{
    public static class RectangleExtensions
    {
        public static void Zoom(this ref Rectangle rect, double factor)
        {
            rect.X = (int)(rect.X * factor);
            rect.Y = (int)(rect.Y * factor);
            rect.Width = (int)(rect.Width * factor);
            rect.Height = (int)(rect.Height * factor);
        }
    }
}
