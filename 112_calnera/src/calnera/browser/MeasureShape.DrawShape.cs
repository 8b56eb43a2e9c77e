using System;
using System.Drawing;
using calnera.ImageAbstraction;
using calnera.support;

namespace calnera.browser;

public partial class MeasureShape
{
    /// <summary>Wanted length of the bar on screen, in pixels; the bar takes the nearest 1, 2 or 5 times a power of ten below it.</summary>
    private const double PreferredBarLength = 100.0;

    /// <summary>
    /// Draws the measure bar in the bottom right corner of the region, 10 pixels from its edges:
    /// a bar of a round physical length (1, 2 or 5 times a power of ten, in µm of the image's
    /// pixel size at the horizontal zoom) with its length written above it. Nothing is drawn
    /// for an image without a pixel size.
    /// </summary>
    protected void DrawShape(Graphics graphics, ViewerContext context, Rectangle zoomedStackRect, Rectangle regionRect, double zoomX, double zoomY)
    {
        StackViewModel stackViewModel = ((StackViewModelEventHandler)context).getStackViewModel();
        IImage5D scope = stackViewModel?.getScope();
        if (graphics == null || scope == null || zoomX <= 0)
            return;
        double micrometersPerScreenPixel = scope.PixelSize.X / zoomX;
        if (!(micrometersPerScreenPixel > 0) || double.IsInfinity(micrometersPerScreenPixel))
            return;

        double wanted = PreferredBarLength * micrometersPerScreenPixel;
        double power = Math.Pow(10, Math.Floor(Math.Log10(wanted)));
        double length = power;
        foreach (double step in new[] { 2.0, 5.0, 10.0 })
            if (power * step <= wanted)
                length = power * step;
        int barLength = Math.Max(1, (int)Math.Round(length / micrometersPerScreenPixel));

        Rectangle area = Rectangle.Intersect(regionRect, zoomedStackRect.IsEmpty ? regionRect : Rectangle.Union(regionRect, zoomedStackRect));
        area.Inflate(-10, -10);
        int barHeight = Math.Max(1, (int)Math.Round(LineWidth));
        var bar = new Rectangle(area.Right - barLength, area.Bottom - barHeight, barLength, barHeight);

        string text = Module1.FormatValue(length * 1e-6, ValueFormat.EFormatType.Distance, 0);
        using (var brush = new SolidBrush(ForegroundColor))
        using (var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Far })
        {
            graphics.FillRectangle(brush, bar);
            graphics.DrawString(text, SystemFonts.DefaultFont, brush, new RectangleF(bar.X - 40, bar.Y - 30, bar.Width + 80, 26), format);
        }
    }
}
