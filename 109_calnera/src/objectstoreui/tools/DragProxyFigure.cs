/*
 * Draws a non-editable outline that looks selected and is filled with the current object tool
 * selection colors. The bounds constructor traces a rectangle through its corners, and the
 * parameterless constructor leaves the points to be set later.
 */
using calnera.browser.drawing;
using calnera.objectstore.geometry;
using Drawing = System.Drawing;

namespace calnera.objectstoreui.tools
{
    class DragProxyFigure : PolylineAnnotationFigure
    {
        public DragProxyFigure() : base(0)
        {
            UpdateVisuals();
        }

        public DragProxyFigure(Bounds2D bounds) : base(0)
        {
            UpdateVisuals();
            // The fifth point repeats the first, so the outline returns to where it started. For
            // X1=0, Y1=0, X2=4, Y2=3 the points run (0,0), (4,0), (4,3), (0,3), (0,0).
            Points = [
                new Drawing.Point(bounds.X1, bounds.Y1),
                new Drawing.Point(bounds.X2, bounds.Y1),
                new Drawing.Point(bounds.X2, bounds.Y2),
                new Drawing.Point(bounds.X1, bounds.Y2),
                new Drawing.Point(bounds.X1, bounds.Y1)];
        }

        private void UpdateVisuals()
        {
            ForegroundColor = ObjectToolsFigureStyle.Current.SelectionOutlineColor;
            BackgroundColor = ObjectToolsFigureStyle.Current.SelectionFillColor;
            LineWidth = 2f;
            Fill = true;
            Closed = true;
            Selected = true;
            EditMode = ObjectEditMode.NotEditable;
            DrawStartEndPoints = false;
        }
    }
}
