using System.Windows;
using System.Windows.Media;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>Makes the brush of a <see cref="FillStyle"/>: solid, or a hatch of foreground lines on the background.</summary>
    public static class FillBrush
    {
        /// <summary>The brush of the style; null for <see cref="FillStyle.None"/>.</summary>
        public static Brush Create(Brush foreground, Brush background, FillStyle style)
        {
            switch (style)
            {
                case FillStyle.None:
                    return null;
                case FillStyle.Solid:
                    return foreground;
            }

            const double tile = 8.0;
            GeometryGroup lines = new GeometryGroup();
            if (style == FillStyle.HorizontalLine || style == FillStyle.Cross)
            {
                lines.Children.Add(new LineGeometry(new Point(0, tile / 2), new Point(tile, tile / 2)));
            }

            if (style == FillStyle.VerticalLine || style == FillStyle.Cross)
            {
                lines.Children.Add(new LineGeometry(new Point(tile / 2, 0), new Point(tile / 2, tile)));
            }

            if (style == FillStyle.DownwardsDiagonal || style == FillStyle.DiagonalCross)
            {
                lines.Children.Add(new LineGeometry(new Point(0, 0), new Point(tile, tile)));
            }

            if (style == FillStyle.UpwardsDiagonal || style == FillStyle.DiagonalCross)
            {
                lines.Children.Add(new LineGeometry(new Point(0, tile), new Point(tile, 0)));
            }

            DrawingGroup drawing = new DrawingGroup();
            drawing.Children.Add(new GeometryDrawing(background, null, new RectangleGeometry(new Rect(0, 0, tile, tile))));
            drawing.Children.Add(new GeometryDrawing(null, new Pen(foreground, 1.0), lines));
            DrawingBrush brush = new DrawingBrush(drawing)
            {
                TileMode = TileMode.Tile,
                Viewport = new Rect(0, 0, tile, tile),
                ViewportUnits = BrushMappingMode.Absolute,
            };
            brush.Freeze();
            return brush;
        }
    }
}
