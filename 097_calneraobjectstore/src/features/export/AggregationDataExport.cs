/*
 * Writes aggregated data to a structured writer as one page: a header row, then each group's own
 * row followed by the rows of its items, as the options allow. Columns come from the data's column
 * list and can be narrowed by name. An optional leading RowType column labels group and item rows.
 * String cells are written as text, and long and double cells as numbers. Doubles are first
 * converted to their measure's default unit. Any other value, or a missing one, leaves its cell
 * unwritten.
 */
using calnera.objectstore.features.aggregation;
using calnera.objectstore.features.export;
using calnera.units;
using ExcelExport.Exporter;

using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.objectstore.features.export
{


    public record AggregationDataExportOptions
    {
        /// <summary>
        /// Include group items.
        /// </summary>
        public bool IncludeGroups { init; get; } = true;
        

        /// <summary>
        /// Include details of each group.
        /// </summary>
        public bool IncludeItems { init; get; } = true;

        /// <summary>
        /// If multiple object types are aggregated in the same data item, this property controls
        /// whether a "RowType" column is rendered on the worksheet that identifies the type of object
        /// represented by each row. The default is false.
        /// </summary>
        public bool IncludeRowTypeColumn { init; get; }

        /// <summary>
        /// Title of the exported page.
        /// </summary>
        public string? Title { init; get; } = "Aggregation Data";

        /// <summary>
        /// Names of columns to keep. Null keeps all columns, and an empty array keeps none.
        /// </summary>
        public string[]? IncludeColumns { init; get; }

        /// <summary>
        /// Names of columns to drop. These apply after IncludeColumns, so a name that appears in
        /// both lists is dropped.
        /// </summary>
        public string[]? ExcludeColumns { init; get; }
    }


    public class AggregationDataExport
    {
        /// <summary>
        /// Writes the document, the page, the header row and the data rows in that nesting, with
        /// each Start call matched by its End call.
        /// </summary>
        public void Run(AggregationData data, StructuredWriter writer, AggregationDataExportOptions options)
        {
            var cols = GetExportColumns(data.Columns, options);
            writer.StartDocument();

            writer.StartPage(options.Title);

            writer.StartRow();
            // col tracks the sheet column. It starts after the RowType column when that column is
            // present, so data headers line up with data cells.
            int col = 0;
            if (options.IncludeRowTypeColumn)
            {
                writer.StartCell(CellStyle.Text, col);
                writer.WriteValue("RowType");
                writer.EndCell();
                col++;
            }
            for (int c = 0; c < cols.Count; c++)
            {
                var dataCol = cols[c];
                writer.StartCell(CellStyle.Header, col);
                writer.WriteValue(AggregationData.GetHeaderDisplayName(dataCol));
                writer.EndCell();
                col++;
            }
            writer.EndRow();

            // Each group row comes before its own items. With both flags off, only the header row
            // is written.
            foreach (var group in data.Groups)
            {
                if (options.IncludeGroups)
                {
                    AddRow(writer, group, cols, options.IncludeRowTypeColumn);
                }
                if (options.IncludeItems)
                {
                    foreach (var item in group.Items)
                    {
                        AddRow(writer, item, cols, options.IncludeRowTypeColumn);
                    }
                }
            }
            writer.EndPage();
            writer.EndDocument();
        }

        private void AddRow(StructuredWriter writer, AggregationDataRow dataRow, IReadOnlyList<AggregationDataColumn> exportColumns, bool includeRowType)
        {
            writer.StartRow();
            int col = 0;
            if (includeRowType)
            {
                // Group rows are labelled Well and item rows Field.
                string value = dataRow is AggregationDataGroup ? "Well" : "Field";
                writer.StartCell(CellStyle.Text, col);
                writer.WriteValue(value);
                writer.EndCell();
                col++;
            }
            // col advances in the loop header, so a skipped cell still leaves the next value in
            // its own column.
            for (int c = 0; c < exportColumns.Count; c++, col++)
            {
                var dataCol = exportColumns[c];
                // A column missing from the row leaves cellValue null. Null matches none of the
                // cases below, so nothing is written.
                dataRow.Cells.TryGetValue(dataCol.Index, out object cellValue);
                string s = cellValue as string;
                if (s != null)
                {
                    writer.StartCell(CellStyle.Text, col);
                    writer.WriteValue(s);
                    writer.EndCell();
                    continue;
                }
                // NaN doubles are skipped, just like missing values.
                if (cellValue is double val)
                {
                    if (double.IsNaN(val))
                    {
                        continue;
                    }
                }
                else
                {
                    // Only long values are written here. A boxed int or any other type is skipped.
                    if (cellValue is not long num)
                    {
                        continue;
                    }
                    writer.StartCell(CellStyle.Number, col);
                    writer.WriteValue(num);
                    writer.EndCell();
                    continue;
                }
                // Unitless and unknown measures keep the raw value. Other values are divided by
                // the default unit factor, so 1500 with factor 1000 becomes 1.5.
                if (dataCol.MeasureInfo != null && dataCol.MeasureInfo != KnownMeasureInfos.Unitless)
                {
                    val /= dataCol.MeasureInfo.DefaultUnit.Factor;
                }
                writer.StartCell(CellStyle.Number, col);
                writer.WriteValue(val);
                writer.EndCell();
            }
            writer.EndRow();
        }

        private static IReadOnlyList<AggregationDataColumn> GetExportColumns(IReadOnlyList<AggregationDataColumn> columns, AggregationDataExportOptions options)
        {
            // With no filters, the input list is returned as it is, without a copy.
            if (options.IncludeColumns == null && options.ExcludeColumns == null)
            {
                return columns;
            }
            var list = (IEnumerable<AggregationDataColumn>)columns;
            if (options.IncludeColumns != null)
            {
                HashSet<string> include = options.IncludeColumns.ToHashSet();
                list = list.Where((AggregationDataColumn c) => include.Contains(c.Name));
            }
            if (options.ExcludeColumns != null)
            {
                HashSet<string> exclude = options.ExcludeColumns.ToHashSet();
                list = list.Where((AggregationDataColumn c) => !exclude.Contains(c.Name));
            }
            // Materialised once so the filters run a single time, keeping the data's column order.
            return list.ToList();
        }
    }
}
