using System;
using System.Drawing;
using System.Drawing.Drawing2D;

/// <summary>
/// Drawing helper of the gallery stylers.
/// </summary>
internal static class Module1
{
    /// <summary>
    /// Fills the rectangle with the brush, its corners rounded with the given radius (the
    /// selection background of a gallery item).
    /// </summary>
    public static void FillRoundedRectangle(Graphics graphics, Brush brush, Rectangle rect, int radius)
    {
        int diameter = Math.Max(1, Math.Min(2 * radius, Math.Min(rect.Width, rect.Height)));
        using (var path = new GraphicsPath())
        {
            path.AddArc(rect.Left, rect.Top, diameter, diameter, 180, 90);
            path.AddArc(rect.Right - diameter, rect.Top, diameter, diameter, 270, 90);
            path.AddArc(rect.Right - diameter, rect.Bottom - diameter, diameter, diameter, 0, 90);
            path.AddArc(rect.Left, rect.Bottom - diameter, diameter, diameter, 90, 90);
            path.CloseFigure();
            graphics.FillPath(brush, path);
        }
    }
}
