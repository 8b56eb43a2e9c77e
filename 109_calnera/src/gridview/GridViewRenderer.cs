/*
 * Paints a grid control: the header band, the visible data rows, the summary rows pinned to the
 * bottom, a no-content or loading message, and the outer border lines. It uses the colours, font
 * and text flags held in its public fields. RenderGridView drives the pass: it clips to the
 * display area, draws the header, then fetches each visible row through the page cache (or
 * straight from the model when there is none) and hands it to DrawRow. DrawRow fills the
 * background, draws grid lines and lets each visible column's cell renderer draw its content
 * through one shared CellRenderArgs object. Only at the end is the clip widened to the full client
 * area, for the border.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using calnera.gridview.cache;
using calnera.gridview.data;

namespace calnera.gridview
{
    public class GridViewRenderer
    {
        /// <summary>
        /// Sets the alpha byte to 0xFF so a hex RGB value becomes a fully opaque colour.
        /// </summary>
        private static Color FromRGB(uint value)
        {
            return Color.FromArgb((int)value | unchecked((int)0xFF000000));
        }

        public Color Border = SystemColors.ControlDark;
        public Color HeaderBackground = FromRGB(0xCFD6E5);
        public Color HeaderBackgroundAlt = FromRGB(0xCFE5E5);
        public Color HeaderText = Color.Black;

        public Color CellGrid = Color.FromArgb(219, 222, 225);
        public Color CellBackground = Color.White;
        public Color CellBackgroundAlt = Color.FromArgb(247, 247, 247);
        public Color CellText = Color.Black;
        public Color CellTextSelected = Color.White;
        public Color CellTextSelectedDim = Color.Black;
        public Color CellBackgroundSelected = FromRGB(0x3399FF);
        public Color CellBackgroundSelectedDim = FromRGB(0xCCCEDB);

        public Color SortGlyph = Color.FromArgb(165, 172, 181);

        public Color GroupBackground = Color.LightBlue;
        public Color GroupBackgroundSelected = FromRGB(0x3377CC);
        public Color GroupText = Color.Black;
        public Color GroupTextSelected = Color.White;

        public Color MessageBackground = Color.FromArgb(247, 247, 247);

        public Font Font;
        public Font NoContentFont;
        /// <summary>
        /// Base flags for header and cell text; column alignment flags are ORed in per cell.
        /// </summary>
        public TextFormatFlags TextFormat = TextFormatFlags.Left | TextFormatFlags.VerticalCenter |
            TextFormatFlags.GlyphOverhangPadding | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis |
            TextFormatFlags.PreserveGraphicsClipping | TextFormatFlags.NoPrefix;

        /// <summary>
        /// Scale factor for the sort glyph's size, its offset from the right edge and the text
        /// width reserved for it.
        /// </summary>
        public float ScaleY = 1f;
        /// <summary>
        /// When false, rows whose item is an IExpandableItem get group colours and one spanning
        /// text cell instead of per-column cells.
        /// </summary>
        public bool RenderGroupColumns = true;

        public void RenderGridView(PaintEventArgs e, GridView gridView)
        {
            var renderRect = gridView.DisplayRectangle;
            var clipRect = e.ClipRectangle;
            // Limits drawing to the part of the invalidated area inside the display rectangle, so
            // content stays inside it until the clip is reset for the border.
            clipRect.Intersect(renderRect);
            e.Graphics.SetClip(clipRect);

            var layoutData = gridView.LayoutData;
            var selection = gridView.Selection;
            var model = gridView.Model;
            var cache = gridView.PageCache;

            // A snapshot of the columns, passed to the cache and the model when row content is
            // loaded.
            var columns = gridView.Columns.ToArray();

            DrawHeader(e.Graphics, renderRect, layoutData);

            // No visible rows: shows the model's message, if any, in the message box;
            // NoContentFont falls back to Font.
            if (layoutData.LastPartialRow == -1)
            {
                /* draw message */
                var msg = model?.NoContentMessage;
                if (msg != null)
                {
                    var flags = TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter |
                        TextFormatFlags.WordBreak;
                    TextRenderer.DrawText(e.Graphics, msg, NoContentFont ?? Font,
                        layoutData.MessageBox, Color.DimGray, Color.White, flags);
                }
            }

            if (layoutData.Columns.Length > 0)
            {
                // One args object is reused for every row and cell, and each row and cell
                // overwrites its fields before rendering.
                var args = new CellRenderArgs { Graphics = e.Graphics, Font = Font, Renderer = this, Focus = gridView.Focused };
                int loadedRows = 0;
                // Counts the rows from FirstRow to LastPartialRow inclusive, so 10..29 gives 20;
                // rows not yet Finished are reported below as remaining.
                int totalRowCount = layoutData.LastPartialRow - layoutData.FirstRow + 1;
                for (int rowIndex = layoutData.FirstRow; rowIndex <= layoutData.LastPartialRow; rowIndex++)
                {
                    GridViewRow row = null;
                    GridViewPage page = null;
                    if (cache != null)
                    {
                        // Looks up the cache page that holds this row, loading it through the
                        // model when the cache has none.
                        if (page == null || page.GetDistance(rowIndex) > 0)
                        {
                            page = cache.FindPage(rowIndex);
                        }

                        if (page == null)
                        {
                            page = cache.LoadPage(rowIndex, model, columns);
                        }

                        row = page.GetRow(rowIndex);
                    }
                    else
                    {
                        // Without a cache, the row is built and filled from the model on every
                        // paint.
                        row = new GridViewRow(model.Items.GetItemAt(rowIndex));
                        model.GetContent(row, columns);
                    }
                    if (row.Finished)
                    {
                        loadedRows++;
                    }
                    args.Row = row;
                    args.RowIndex = rowIndex;
                    // RowIndex is the absolute row number, which also drives the alternating
                    // stripes in DrawRow.
                    args.RowIsSelected = selection.Contains(rowIndex);
                    DrawRow(args, renderRect, layoutData, columns);
                }

                // Summary items
                for (int i = 0; i < layoutData.SummaryRowCount; i++)
                {
                    // Summary rows reuse args with RowIndex as their position
                    // 0..SummaryRowCount-1. An item that is not a GridViewRow leaves Row null, and
                    // the row gets only its background.
                    var rowItem = model.SummaryItems.GetItemAt(i);
                    args.Row = rowItem as GridViewRow;
                    args.RowIsSelected = false;
                    args.RowIndex = i;
                    args.IsSummaryRow = true;
                    DrawRow(args, renderRect, layoutData, columns);
                }

                // Example: 20 visible rows with 15 finished gives "Loading features... 5 rows
                // remaining", drawn over the caching box.
                var lastPageRowCount = totalRowCount - loadedRows;
                if (lastPageRowCount > 0)
                {
                    var msg = "Loading features... " + lastPageRowCount + " rows remaining";
                    using (var brush = new SolidBrush(MessageBackground))
                    {
                        e.Graphics.FillRectangle(brush, layoutData.CachingTextBox);

                    }
                    var flags = TextFormatFlags.VerticalCenter;
                    TextRenderer.DrawText(e.Graphics, msg, Font, layoutData.CachingTextBox, CellText, MessageBackground, flags);
                }
            }
            using (var pen = new Pen(Border))
            {
                var gridRect = gridView.ClientRectangle;
                // The clip is reset to the whole client area so border lines outside the display
                // rectangle can be drawn.
                e.Graphics.SetClip(gridRect);
                /* top */
                e.Graphics.DrawLine(pen, gridRect.X, gridRect.Y, gridRect.Right - 1, gridRect.Y);
                /* bottom */
                e.Graphics.DrawLine(pen, gridRect.X, gridRect.Bottom - 1, gridRect.Right - 1, gridRect.Bottom - 1);
                if (layoutData.SummaryRowCount > 0)
                {
                    // A double line marks the top of the summary area, SummaryHeight above the
                    // display bottom.
                    int y = renderRect.Bottom - layoutData.SummaryHeight;
                    e.Graphics.DrawLine(pen, renderRect.X, y, renderRect.Right - 1, y);
                    e.Graphics.DrawLine(pen, renderRect.X, y - 1, renderRect.Right - 1, y - 1);
                }
            }
        }

        private void DrawHeader(Graphics graphics, Rectangle displayRect, GridViewLayoutData layoutData)
        {
            // The header band stops at the last visible column's right edge, or spans the display
            // when no column is visible (LastColumn -1).
            var headerRight = displayRect.Right;
            if (layoutData.LastColumn >= 0)
            {
                headerRight = Math.Min(headerRight, layoutData.Columns[layoutData.LastColumn].Right);
            }

            // Background
            using (var brush = new SolidBrush(HeaderBackground))
            {
                graphics.FillRectangle(brush, new Rectangle(0, 0, headerRight, layoutData.LineHeight));
            }

            using (var pen = new Pen(Border))
            {
                graphics.DrawLine(pen, 0, layoutData.LineHeight, headerRight - 1, layoutData.LineHeight);
                for (int i = layoutData.FirstColumn; i <= layoutData.LastColumn; i++)
                {
                    var layoutColumn = layoutData.Columns[i];
                    var column = layoutColumn.Column;

                    var headerBounds = new Rectangle(
                            layoutColumn.X - layoutData.OffsetX, 0, layoutColumn.Width, layoutData.LineHeight);
                    if (column.UseAlternateHeaderBackground)
                    {
                        using (var brush = new SolidBrush(HeaderBackgroundAlt))
                        {
                            // Inset by one pixel so the divider on the left stays visible.
                            graphics.FillRectangle(brush,
                                headerBounds.X + 1, headerBounds.Y, headerBounds.Width - 1, headerBounds.Height);
                        }
                    }

                    graphics.DrawLine(pen, headerBounds.Right, headerBounds.Top, headerBounds.Right, headerBounds.Bottom);

                    var textBounds = layoutData.GetContentBounds(headerBounds);
                    if (column.SortIndicator != SortOrder.None)
                    {
                        DrawSortGlyph(graphics, headerBounds, column.SortIndicator, column.Sorting);
                        // Reserves room for the glyph: 12 px at ScaleY 1, 18 px at 1.5.
                        textBounds.Width -= (int)(this.ScaleY * 12);
                    }
                    if (!string.IsNullOrWhiteSpace(column.HeaderText))
                    {
                        TextRenderer.DrawText(graphics, column.HeaderText, Font, textBounds, HeaderText, this.TextFormat);
                    }
                }
            }
        }

        private void DrawRow(CellRenderArgs e, Rectangle displayRect, GridViewLayoutData layoutData, GridViewColumn[] columns)
        {
            int offsetY;
            if (e.IsSummaryRow)
            {
                // Summary rows stack up from the bottom: with two of them, a display 300 high and
                // line height 17, row 0 starts at 266 and row 1 at 283.
                offsetY = displayRect.Height - layoutData.LineHeight * (layoutData.SummaryRowCount - e.RowIndex);
            }
            else
            {
                // Data rows start one line down because the header takes the first line: FirstRow
                // 10 and RowIndex 12 give 3 * 17 = 51.
                offsetY = (e.RowIndex - layoutData.FirstRow + 1) * layoutData.LineHeight;
            }
            var nextY = offsetY + layoutData.LineHeight;
            // Assumes LastColumn is a valid index into Columns.
            var right = Math.Min(displayRect.Right, layoutData.Columns[layoutData.LastColumn].Right);

            var rowItem = e.Row?.RowItem;
            var rowGroup = rowItem as IExpandableItem;
            if (rowGroup == null || this.RenderGroupColumns)
            {
                // Selection colours depend on focus. Unselected rows alternate by even and odd
                // absolute index, so the stripes move with the rows when scrolling.
                e.BackgroundColor = e.RowIsSelected ? (e.Focus ? CellBackgroundSelected : CellBackgroundSelectedDim) :
                    (e.RowIndex % 2 == 0 ? CellBackground : CellBackgroundAlt);
                e.TextColor = e.RowIsSelected ? (e.Focus ? CellTextSelected : CellTextSelectedDim) : CellText;
            }
            else
            {
                e.BackgroundColor = e.RowIsSelected ? GroupBackgroundSelected : GroupBackground;
                e.TextColor = e.RowIsSelected ? GroupTextSelected : GroupText;
            }
            using (var brush = new SolidBrush(e.BackgroundColor))
            {
                // An unselected fill starts one pixel down to keep the grid line above it. A
                // selected fill grows a pixel each way to cover the grid lines, which are then
                // skipped for that row.
                if (!e.RowIsSelected)
                {
                    e.Graphics.FillRectangle(brush,
                        new Rectangle(0, offsetY + 1, right, layoutData.LineHeight - 1));
                }
                else
                {
                    e.Graphics.FillRectangle(brush,
                        new Rectangle(0, offsetY, right + 1, layoutData.LineHeight + 1));
                }
            }

            using (var pen = new Pen(CellGrid))
            {
                if (!e.RowIsSelected)
                {
                    e.Graphics.DrawLine(pen, 0, nextY, right, nextY);
                }

                // Rows without an item get only a background; group rows draw per-column cells
                // only when RenderGroupColumns is set.
                bool renderCells = rowItem != null;
                if (rowGroup != null)
                {
                    renderCells = RenderGroupColumns;
                }
                if (renderCells)
                {
                    for (int i = layoutData.FirstColumn; i <= layoutData.LastColumn; i++)
                    {
                        var column = layoutData.Columns[i];
                        var cellBounds = new Rectangle(
                            column.X - layoutData.OffsetX, offsetY, column.Width, layoutData.LineHeight);
                        if (!e.RowIsSelected)
                        {
                            e.Graphics.DrawLine(pen, cellBounds.Right, cellBounds.Top + 1, cellBounds.Right, cellBounds.Bottom);
                        }

                        e.CellBounds = cellBounds;
                        e.CellContentBounds = layoutData.GetContentBounds(cellBounds);
                        e.Column = column.Column;
                        // Each column's own renderer draws the cell content from the filled args.
                        e.Column.Renderer.RenderContent(e);
                    }
                }
                else if (rowGroup != null && layoutData.FirstColumn == 0)
                {
                    // A group row shows its ToString text in one cell from the first column to the
                    // right edge, and only while the first column is scrolled into view.
                    var column = layoutData.Columns[layoutData.FirstColumn];
                    var cellBounds = new Rectangle(
                            column.X - layoutData.OffsetX, offsetY, right - (column.X - layoutData.OffsetX), layoutData.LineHeight);
                    if (!e.RowIsSelected)
                    {
                        e.Graphics.DrawLine(pen, cellBounds.Right, cellBounds.Top + 1, cellBounds.Right, cellBounds.Bottom);
                    }

                    var str = rowGroup.ToString();
                    if (!string.IsNullOrWhiteSpace(str))
                    {
                        var contentBounds = layoutData.GetContentBounds(cellBounds);
                        var flags = this.TextFormat | ToTextFormatFlags(column.Column.ContentAlignment);
                        TextRenderer.DrawText(e.Graphics, str, e.Font, contentBounds, e.TextColor, e.BackgroundColor, flags);
                    }
                }
            }
        }

        private void DrawSortGlyph(Graphics graphics, Rectangle cellBounds, SortOrder order, bool sorting)
        {
            if (order != SortOrder.None)
            {
                // A positive half-height for ascending and a negative one for descending flips the
                // triangle. At ScaleY 1, ascending gives the apex (x, y-2) over base points (x-4,
                // y+2) and (x+4, y+2), an upward arrow.
                var height = (int)Math.Round(this.ScaleY * (order == SortOrder.Ascending ? 2 : -2),
                    MidpointRounding.AwayFromZero);
                var x = (int)(cellBounds.Right - this.ScaleY * 8);
                var y = (int)(cellBounds.Top + cellBounds.Height / 2f);
                var points = new Point[]
                {
                    new Point(x, y - height),
                    new Point(x - height * 2, y + height),
                    new Point(x + height * 2, y + height)
                };
                using (var pen = new Pen(Border))
                {
                    using (var brush = new SolidBrush(Border))
                    {
                        // Filled unless Sorting is set, in which case only the outline is drawn.
                        if (!sorting)
                        {
                            graphics.FillPolygon(brush, points);
                        }
                        graphics.SmoothingMode = SmoothingMode.HighQuality;
                        graphics.DrawPolygon(pen, points);
                        // Smoothing goes back to Default afterwards, not to whatever mode was set
                        // before.
                        graphics.SmoothingMode = SmoothingMode.Default;
                    }
                }
            }
        }

        /// <summary>
        /// Maps only the horizontal part of an alignment; the vertical part comes from TextFormat,
        /// and an unmatched value gives no flags.
        /// </summary>
        public static TextFormatFlags ToTextFormatFlags(System.Drawing.ContentAlignment alignment)
        {
            var flags = (TextFormatFlags)0;
            switch (alignment)
            {
                case System.Drawing.ContentAlignment.TopLeft:
                case System.Drawing.ContentAlignment.MiddleLeft:
                case System.Drawing.ContentAlignment.BottomLeft:
                    flags |= TextFormatFlags.Left;
                    break;
                case System.Drawing.ContentAlignment.TopRight:
                case System.Drawing.ContentAlignment.MiddleRight:
                case System.Drawing.ContentAlignment.BottomRight:
                    flags |= TextFormatFlags.Right;
                    break;
                case System.Drawing.ContentAlignment.TopCenter:
                case System.Drawing.ContentAlignment.MiddleCenter:
                case System.Drawing.ContentAlignment.BottomCenter:
                    flags |= TextFormatFlags.HorizontalCenter;
                    break;
            }
            return flags;
        }
    }
}
