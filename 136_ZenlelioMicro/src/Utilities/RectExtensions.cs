using System.Windows;

namespace Zenlelio.Micro.Utilities
{
    /// <summary>Geometry helpers on <see cref="Rect"/>.</summary>
    public static class RectExtensions
    {
        /// <summary>The centre point of the rectangle.</summary>
        public static Point Center(this Rect rect)
        {
            return new Point(rect.X + (rect.Width / 2), rect.Y + (rect.Height / 2));
        }
    }
}
