/*
 * Adds the grid column and row index to the standard mouse button, click count, position and wheel
 * delta.
 */
using System.Windows.Forms;

namespace calnera.gridview
{
    public class GridViewMouseEventArgs : MouseEventArgs
    {
        public GridViewMouseEventArgs(int columnIndex, int rowIndex, MouseButtons button, int clicks, int x, int y, int delta)
            : base(button, clicks, x, y, delta)
        {
            this.ColumnIndex = columnIndex;
            this.RowIndex = rowIndex;
        }

        public int ColumnIndex { get; private set; }
        public int RowIndex { get; private set; }
    }
}
