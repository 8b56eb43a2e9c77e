using System.Windows;
using System.Windows.Media;

using calnera.ImageAbstraction;

namespace DeepLearningTrainer
{
    internal static class GradientBrushExtensions
    {
        private const int Stops = 32;

        /// <summary>
        /// A left-to-right brush of the channel's gradient; with the checkerboard, transparent parts
        /// of the gradient show a grey-white checkerboard underneath.
        /// </summary>
        public static Brush CreateBrush(this ColorGradient gradient, bool createCheckerboard)
        {
            var collection = new GradientStopCollection(Stops);
            for (int i = 0; i < Stops; i++)
            {
                float offset = i / (float)(Stops - 1);
                System.Drawing.Color color = gradient == null ? System.Drawing.Color.Black : gradient.GetRgbValue(offset);
                collection.Add(new GradientStop(Color.FromArgb(color.A, color.R, color.G, color.B), offset));
            }
            Brush brush = new LinearGradientBrush(collection, new Point(0, 0), new Point(1, 0));
            if (createCheckerboard)
            {
                var squares = new GeometryGroup();
                squares.Children.Add(new RectangleGeometry(new Rect(0, 0, 4, 4)));
                squares.Children.Add(new RectangleGeometry(new Rect(4, 4, 4, 4)));
                var checkerboard = new DrawingGroup();
                checkerboard.Children.Add(new GeometryDrawing(Brushes.White, null, new RectangleGeometry(new Rect(0, 0, 8, 8))));
                checkerboard.Children.Add(new GeometryDrawing(Brushes.LightGray, null, squares));
                var tiles = new DrawingBrush(checkerboard) { TileMode = TileMode.Tile, Viewport = new Rect(0, 0, 8, 8), ViewportUnits = BrushMappingMode.Absolute };

                var layers = new DrawingGroup();
                layers.Children.Add(new GeometryDrawing(tiles, null, new RectangleGeometry(new Rect(0, 0, 1, 1))));
                layers.Children.Add(new GeometryDrawing(brush, null, new RectangleGeometry(new Rect(0, 0, 1, 1))));
                brush = new DrawingBrush(layers) { Stretch = Stretch.Fill };
            }
            brush.Freeze();
            return brush;
        }
    }
}
