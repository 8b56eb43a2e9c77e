using System.Drawing;

namespace calnera.browser.ui
{
    /// <summary>Places windows on the screens of the desktop.</summary>
    public static class Screen
    {
        /// <summary>
        /// The bounds moved (and, where larger, shrunk) into the working area of the screen that
        /// holds most of them, so a window remembered on a screen that is gone opens visible.
        /// </summary>
        public static Rectangle FitOnScreen(Rectangle bounds)
        {
            Rectangle area = System.Windows.Forms.Screen.FromRectangle(bounds).WorkingArea;
            int width = System.Math.Min(bounds.Width, area.Width);
            int height = System.Math.Min(bounds.Height, area.Height);
            int x = System.Math.Max(area.Left, System.Math.Min(bounds.X, area.Right - width));
            int y = System.Math.Max(area.Top, System.Math.Min(bounds.Y, area.Bottom - height));
            return new Rectangle(x, y, width, height);
        }
    }
}
