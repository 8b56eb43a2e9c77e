using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Vision.Wpf.Controls
{
    /// <summary>
    /// Draws the block-selection rectangle of a GridItemPicker from the point where the drag
    /// started to the current pointer position, both in the picker's coordinates.
    /// </summary>
    internal class SelectionAdorner : Adorner
    {
        private readonly Point start;
        private Point current;
        private readonly Pen pen;
        private readonly Brush fill;

        public SelectionAdorner(UIElement adornedElement, Point start)
            : base(adornedElement)
        {
            this.start = start;
            current = start;
            IsHitTestVisible = false;

            var stroke = SystemColors.HighlightBrush.Clone();
            stroke.Freeze();
            pen = new Pen(stroke, 1);
            pen.Freeze();
            var area = SystemColors.HighlightBrush.Clone();
            area.Opacity = 0.2;
            area.Freeze();
            fill = area;
        }

        /// <summary>
        /// Moves the free corner of the rectangle and redraws it.
        /// </summary>
        public void Update(Point position)
        {
            current = position;
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(fill, pen, new Rect(start, current));
        }
    }
}
