/*
 * Holds the geometry the grid computes and the renderer reads: line height, cell padding,
 * per-column positions, the visible column and row ranges, the horizontal scroll offset, the
 * summary row space and the rectangles for the no-content and loading messages. It also holds the
 * record of what a point hits.
 */
using System.Drawing;
using System.Windows.Forms;

namespace calnera.gridview
{
    internal class GridViewHitInfo
    {
        /// <summary>
        /// -1 means the point lies over no column or row; the flags tell which area was hit.
        /// </summary>
        public int ColumnIndex = -1;
        public int RowIndex = -1;
        public bool HeaderResize;
        public bool HeaderRow;
        public bool DataRow;
        public bool SummaryRow;
    }

    public class GridViewLayoutData
    {
        /// <summary>
        /// Height of the header and of every data and summary row, in pixels.
        /// </summary>
        public int LineHeight = 17;
        public Padding CellPadding = new Padding(3);
        public GridViewLayoutColumn[] Columns = new GridViewLayoutColumn[0];

        /// <summary>
        /// Horizontal scroll in pixels, subtracted from each column's X when drawing; FirstColumn
        /// and LastColumn are inclusive indexes into Columns.
        /// </summary>
        public int OffsetX;
        public int FirstColumn;
        public int LastColumn;

        public int FirstRow;
        public int LastFullRow;
        /// <summary>
        /// -1 when no row is visible; the renderer then draws the no-content message.
        /// </summary>
        public int LastPartialRow;

        public int SummaryRowCount;
        public int SummaryHeight;

        public Size GridSize;
        public Size ClientSize;
        public Size DisplaySize;
        public Rectangle MessageBox;
        public Rectangle CachingTextBox;

        /// <summary>
        /// Shrinks a cell by the padding: cell (10, 20, 80, 17) with padding 3 gives (13, 23, 74,
        /// 11).
        /// </summary>
        public Rectangle GetContentBounds(Rectangle cellBounds)
        {
            return new Rectangle(
                cellBounds.X + this.CellPadding.Left,
                cellBounds.Y + this.CellPadding.Top,
                cellBounds.Width - this.CellPadding.Horizontal,
                cellBounds.Height - this.CellPadding.Vertical);
        }
    }

    public class GridViewLayoutColumn
    {
        public int ColumnIndex { get; set; }
        /// <summary>
        /// Position before scrolling is applied.
        /// </summary>
        public int X { get; set; }
        public int Width { get; set; }
        public int Right => X + Width;
        public GridViewColumn Column;
    }
}
