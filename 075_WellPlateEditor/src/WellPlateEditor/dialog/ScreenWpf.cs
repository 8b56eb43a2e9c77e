using System.Windows;

namespace Vision.Wpf.Controls
{
    /// <summary>Keeps WPF windows on the screen.</summary>
    internal static class ScreenWpf
    {
        /// <summary>
        /// Moves (and if need be shrinks) the window so that it lies within the work area of the
        /// screen.
        /// </summary>
        public static void FitOnScreen(Window window)
        {
            Rect area = SystemParameters.WorkArea;
            if (window.ActualWidth > area.Width)
                window.Width = area.Width;
            if (window.ActualHeight > area.Height)
                window.Height = area.Height;
            double width = System.Math.Min(window.ActualWidth, area.Width);
            double height = System.Math.Min(window.ActualHeight, area.Height);
            window.Left = System.Math.Max(area.Left, System.Math.Min(window.Left, area.Right - width));
            window.Top = System.Math.Max(area.Top, System.Math.Min(window.Top, area.Bottom - height));
        }
    }
}
