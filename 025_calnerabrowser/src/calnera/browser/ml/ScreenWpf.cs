using System;
using System.Windows;

namespace calnera.browser.ui
{
    /// <summary>Keeps WPF windows of the program on the screen's work area.</summary>
    public static class ScreenWpf
    {
        /// <summary>
        /// Moves (and if need be shrinks) the window so that it lies within the work area.
        /// </summary>
        public static void FitOnScreen(Window window)
        {
            Rect area = SystemParameters.WorkArea;
            if (window.ActualWidth > area.Width)
                window.Width = area.Width;
            if (window.ActualHeight > area.Height)
                window.Height = area.Height;
            double width = Math.Min(window.ActualWidth, area.Width);
            double height = Math.Min(window.ActualHeight, area.Height);
            window.Left = Math.Max(area.Left, Math.Min(window.Left, area.Right - width));
            window.Top = Math.Max(area.Top, Math.Min(window.Top, area.Bottom - height));
        }

        /// <summary>
        /// Gives a window larger than the work area the work area's size and position.
        /// </summary>
        public static void ResizeToScreen(Window window)
        {
            Rect area = SystemParameters.WorkArea;
            window.Width = Math.Min(window.Width, area.Width);
            window.Height = Math.Min(window.Height, area.Height);
            FitOnScreen(window);
        }
    }
}
