/*
 * Lays children out in a uniform grid whose columns and rows are sized by content: each column is
 * as wide as its widest visible child and each row as tall as its tallest, rather than making
 * every cell equal. Measure records these sizes in two lists, and Arrange uses the lists from the
 * last measure to offset and size each child. Children fill cells left to right, then top to
 * bottom, and any beyond the last row share cells in the last row.
 */
namespace Vision.Wpf.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls.Primitives;

    public class UniformCellGrid : UniformGrid
    {
        private List<double>? columnWidths;
        private List<double>? rowHeights;

        /// <summary>
        /// Rows and Columns default to 1, affect both measure and arrange, and are coerced so that
        /// 0 becomes 1.
        /// </summary>
        static UniformCellGrid()
        {
            ColumnsProperty.OverrideMetadata(typeof(UniformCellGrid),
                new FrameworkPropertyMetadata(1,
                    FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsMeasure,
                    null, CoerceRowsAndColumns));
            RowsProperty.OverrideMetadata(typeof(UniformCellGrid),
                new FrameworkPropertyMetadata(1,
                    FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsMeasure,
                    null, CoerceRowsAndColumns));
        }

        private static object CoerceRowsAndColumns(DependencyObject d, object baseValue)
        {
            int value = (int)baseValue;
            // In UniformGrid, 0 means automatic sizing; turning it into 1 keeps the index math
            // from dividing by zero.
            if (value == 0)
            {
                return 1;
            }
            return value;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            int rows = Rows;
            int columns = Columns;
            // Both lists are reset on each measure, with one zero entry per column and per row.
            columnWidths = Enumerable.Repeat(0.0, Columns).ToList();
            rowHeights = Enumerable.Repeat(0.0, Rows).ToList();
            for (int i = 0; i < InternalChildren.Count; i++)
            {
                UIElement internalChild = InternalChildren[i];
                int rowByIndex = GetRowByIndex(i, rows, columns);
                int columnByIndex = GetColumnByIndex(i, columns);
                internalChild.Measure(constraint);
                // Hidden and collapsed children count as Size.Empty, whose negative-infinity width
                // and height never exceed the stored values, so they do not widen their cell.
                Size childSize = internalChild.Visibility == Visibility.Visible ? internalChild.DesiredSize : Size.Empty;
                if (childSize.Width > columnWidths[columnByIndex])
                {
                    columnWidths[columnByIndex] = childSize.Width;
                }
                if (childSize.Height > rowHeights[rowByIndex])
                {
                    rowHeights[rowByIndex] = childSize.Height;
                }
            }
            // The desired size is the sum of all column widths and all row heights, independent of
            // the constraint.
            return new Size(columnWidths.Sum(), rowHeights.Sum());
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            int rows = Rows;
            int columns = Columns;
            if (columns == 0 || rows == 0)
            {
                return arrangeSize;
            }
            for (int i = 0; i < InternalChildren.Count; i++)
            {
                UIElement internalChild = InternalChildren[i];
                // Only collapsed children are skipped; hidden ones are still arranged in their
                // cell.
                if (internalChild.Visibility == Visibility.Collapsed)
                {
                    continue;
                }
                int rowByIndex = GetRowByIndex(i, rows, columns);
                int columnByIndex = GetColumnByIndex(i, columns);
                // Offsets are sums of all earlier rows and columns. Example: widths [10, 20, 30]
                // place column 2 at x = 30.
                double y = rowHeights.Take(rowByIndex).Sum();
                double x = columnWidths.Take(columnByIndex).Sum();
                Rect finalRect = new(x, y, columnWidths[columnByIndex], rowHeights[rowByIndex]);
                internalChild.Arrange(finalRect);
            }
            return new Size(columnWidths.Sum(), rowHeights.Sum());
        }

        #region Private Methods

        private int GetRowByIndex(int index, int rows, int columns)
        {
            // The row is index / columns, clamped to the last row. Example: with 3 columns and 2
            // rows, index 4 gives row 1, and index 7 gives 2, clamped to 1.
            return Math.Min(columns == 0 ? 1 : index / columns, rows - 1);
        }

        private int GetColumnByIndex(int index, int columns)
        {
            // The column is index modulo columns. Example: index 7 with 3 columns gives column 1,
            // so it shares the cell of index 4.
            return columns != 0 ? index % columns : 1;
        }

        #endregion
    }
}
