/*
 * Holds a computed aggregation result, a list of columns plus groups of rows whose cells are keyed
 * by column index, and turns it into two views. CreateHeatmap reads one column for every group and
 * item, optionally dividing by the unit factor and rounding, and records the value range. ToTable
 * builds a DataTable with one typed column per aggregation column and a row per group followed by
 * its items. It scales numeric cells and converts position-like text into sortable types.
 * AggregationDataRow and its group and item subclasses store the cells that the provider fills.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using calnera.objectstore.features.aggregation.columnTypes;
using calnera.units;
using calnera.units.dimensions;
using calnera.objectstore.aggregation;

namespace calnera.objectstore.features.aggregation
{
    public class AggregationData
    {
        /// <summary>
        /// Columns
        /// </summary>
        public required IReadOnlyList<AggregationDataColumn> Columns { get; init; }
        /// <summary>
        /// Groups
        /// </summary>
        public required IReadOnlyList<AggregationDataGroup> Groups { get; init; }
        /// <summary>
        /// Create heatmap without scaling
        /// </summary>
        public HeatmapData CreateHeatmap(int column, bool includeItemsInRange = false)
        {
            // Factor 1 and no decimal places leave each value as stored; only missing values are
            // turned into NaN.
            return CreateHeatmap(column, 1, null, includeItemsInRange);
        }
        /// <summary>
        /// Create scaled heatmap
        /// </summary>
        public HeatmapData CreateScaledHeatmap(int column, int? decimalPlaces, bool includeItemsInRange = false)
        {
            // calcualte scaling
            double scalingFactor = Columns[column]?.MeasureInfo?.DefaultUnit?.Factor ?? 1;
            // recalculate heatmap with scaling
            return CreateHeatmap(column, scalingFactor, decimalPlaces, includeItemsInRange);
        }
        /// <summary>
        /// Builds one HeatMapGroup per group in Groups order, each with its items in order; column
        /// is an index into Columns and into each row's cells.
        /// </summary>
        private HeatmapData CreateHeatmap(int column, double scaleFactor, int? decimalPlaces, bool includeItemsInRange = false)
        {
            var groups = new List<HeatMapGroup>(Groups.Count);
            foreach (var group in Groups)
            {
                var items = new List<HeatMapItem>(group.Items.Count);
                foreach (var item in group.Items)
                {
                    // A missing or non-double cell gives null, which stays null through the
                    // division and becomes NaN; e.g. a cell of 2500 with factor 1000 gives 2.5,
                    // and a cell of 1234 with decimalPlaces 1 gives 1.234, then 1.2.
                    double value = item.GetValue(column) / scaleFactor ?? double.NaN;
                    if (decimalPlaces != null && !double.IsNaN(value))
                    {
                        value = Math.Round(value, decimalPlaces.Value);
                    }
                    items.Add(new HeatMapItem
                    {
                        Name = item.ItemName,
                        Value = value
                    });
                }
                // The group's own cell is converted the same way as its items' cells and does not
                // depend on the item values.
                double groupValue = group.GetValue(column) / scaleFactor ?? double.NaN;
                if (decimalPlaces != null && !double.IsNaN(groupValue))
                {
                    groupValue = Math.Round(groupValue, decimalPlaces.Value);
                }
                var data = new HeatMapGroup
                {
                    Name = group.GroupName,
                    Value = groupValue,
                    Items = items
                };
                groups.Add(data);
            }

            // Starting at the opposite extremes lets the first non-NaN value set both bounds; NaN
            // values are skipped because Math.Min and Math.Max would return NaN.
            var min = double.MaxValue;
            var max = double.MinValue;
            foreach (var group in groups)
            {
                if (!double.IsNaN(group.Value))
                {
                    min = Math.Min(min, group.Value);
                    max = Math.Max(max, group.Value);
                }
                // Item values widen the range only when includeItemsInRange is set; otherwise Min
                // and Max span the group values alone.
                if (includeItemsInRange)
                {
                    foreach (var item in group.Items)
                    {
                        if (!double.IsNaN(item.Value))
                        {
                            min = Math.Min(min, item.Value);
                            max = Math.Max(max, item.Value);
                        }
                    }
                }
            }

            // If no value was found, the sentinels are still in place and Min and Max are both
            // reported as 0.0, e.g. for an empty Groups list or an all-NaN column.
            return new HeatmapData
            {
                Min = min == double.MaxValue ? 0.0 : min,
                Max = max == double.MinValue ? 0.0 : max,
                Column = Columns[column],
                Groups = groups
            };
        }

        /// <summary>
        /// convert to data table
        /// </summary>
        public DataTable ToTable()
        {
            // Data column ordinals 0 to Columns.Count-1 follow the Columns list, so AddTableRow
            // can write each cell by its integer key; this relies on each column's Index matching
            // its position.
            var table = new DataTable("Aggregation");

            // First columns
            var tableColumnScaling = new Dictionary<int, double>();
            // tableColumnTypes is keyed by list position, while tableColumnScaling below is keyed
            // by column.Index; both are looked up with cell keys.
            var tableColumnTypes = new Dictionary<int, TableColumnTypes>();
            for (int i = 0; i < Columns.Count; i++)
            {
                var column = Columns[i];
                // Columns without MeasureInfo hold text; the name checks below override this for
                // the well, field and stage position columns.
                Type columnType = column.MeasureInfo == null ? typeof(string) : typeof(double);
                // Handle well column
                if (column.Name == "Well")
                {
                    columnType = typeof(ExcelStylePosition);
                    tableColumnTypes[i] = TableColumnTypes.ExcelStylePosition;
                }
                if (column.Name == "Field")
                {
                    // not sortable as number but as string (e.g. 0010 before 0002)
                    columnType = typeof(NumericString);
                    tableColumnTypes[i] = TableColumnTypes.NumericString;
                }
                if (column.Name == "Stage position")
                {
                    columnType = typeof(StagePosition);
                    tableColumnTypes[i] = TableColumnTypes.StagePosition;
                }

                // Count column will show as long
                if (column is AggregationCountColumn)
                {
                    // This check comes last, so a count column is stored as long even if its name
                    // matched one of the cases above.
                    columnType = typeof(long);
                }

                // The DataTable column name is sanitized, while the caption keeps the readable
                // name with its unit.
                string columnName = ConvertToAllowedColumnName(column.Name);
                var dataColumn = table.Columns.Add(columnName, columnType);
                dataColumn.Caption = GetHeaderDisplayName(column);

                // Only columns with a real unit are scaled; unitless and text columns are written
                // unscaled.
                if (column.MeasureInfo != null && column.MeasureInfo != KnownMeasureInfos.Unitless)
                {
                    tableColumnScaling[column.Index] = column.MeasureInfo.DefaultUnit.Factor;
                }
            }

            // Added after the data columns so they don't shift the ordinals used while rows are
            // filled.
            var rowTypesColumn = table.Columns.Add("RowType", typeof(string));
            var rowDataColumn = table.Columns.Add("RowData", typeof(AggregationDataRow));
            foreach (var group in Groups)
            {
                // Each group row is followed directly by its item rows, so the table keeps the
                // grouping order.
                AddTableRow(table, group, tableColumnScaling, tableColumnTypes);

                foreach (var item in group.Items)
                {
                    AddTableRow(table, item, tableColumnScaling, tableColumnTypes);
                }
            }

            // Moved to the front only after all rows are filled, since AddTableRow writes data
            // cells by ordinal; RowType becomes column 0 and RowData column 1.
            rowTypesColumn.SetOrdinal(0);
            rowDataColumn.SetOrdinal(1);

            // Marks all added rows as unchanged.
            table.AcceptChanges();

            return table;
        }

        /// <summary>
        /// Appends the default unit symbol in parentheses for columns whose measure is set and not
        /// unitless; other columns keep their bare name.
        /// </summary>
        public static string GetHeaderDisplayName(AggregationDataColumn column)
        {
            if (column.MeasureInfo != null && column.MeasureInfo != KnownMeasureInfos.Unitless)
            {
                return column.Name + " (" + column.MeasureInfo.DefaultUnit.Symbol + ")";
            }
            else
            {
                return column.Name;
            }
        }
        /// <summary>
        /// Drops commas, periods and square brackets, turns each slash into a backslash and keeps
        /// every other character, whitespace included; e.g. Area/Count [a.b] becomes Area\Count ab.
        /// </summary>
        public static string ConvertToAllowedColumnName(string input)
        {
            // Allowed columns are
            // - any non whitespace character
            // - except: ,.[]
            // Special case: "/" is changed to "\"
            // Special case: "-" allowed in column names, but it's not recommended to use it
            ReadOnlySpan<char> span = input.AsSpan();
            StringBuilder sb = new StringBuilder(span.Length);
            for (int i = 0; i < span.Length; i++)
            {
                char c = span[i];
                switch (c)
                {
                    // continue skips the Append at the end of the loop, so the character is
                    // removed.
                    case ',' or '.' or '[' or ']':
                        {
                            continue;
                        }
                    case '-':
                        {
                            break;
                        }
                    case '/':
                        {
                            // The replacement is appended here, and continue skips the shared
                            // Append so the slash itself is not added.
                            sb.Append('\\');
                            continue;
                        }
                    default:
                        {
                            break;
                        }

                }
                sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Writes one row: RowType is Well for a group and Field for an item, RowData holds the row
        /// object, and each cell goes to the table column whose ordinal equals its key.
        /// </summary>
        private void AddTableRow(
            DataTable table,
            AggregationDataRow data,
            Dictionary<int, double> scaling,
            Dictionary<int, TableColumnTypes> customColumTypes)
        {
            var row = table.NewRow();
            row["RowType"] = data is AggregationDataGroup ? "Well" : "Field";
            row["RowData"] = data;
            foreach (var cell in data.Cells)
            {
                // Scaled columns accept only doubles: a value of 5000 with factor 1000 becomes 5,
                // while NaN, null or any non-double value becomes DBNull.
                if (scaling.TryGetValue(cell.Key, out var factor))
                {
                    // Double with scaling
                    if (cell.Value is double value)
                    {
                        if (!double.IsNaN(value))
                        {
                            row[cell.Key] = value / factor;
                        }
                        else
                        {
                            row[cell.Key] = DBNull.Value;
                        }
                    }
                    else
                    {
                        // Handle those cases at sure to have the right input for filtering later (string input is not suited for numeric comparisons)
                        row[cell.Key] = DBNull.Value;
                    }
                }
                else
                {
                    if (cell.Value is double doubleValue)
                    {
                        // Unscaled doubles are stored as they are, with NaN turned into DBNull.
                        row[cell.Key] = double.IsNaN(doubleValue) ? DBNull.Value : doubleValue;
                    }
                    else
                    {
                        // A key without a registered type leaves customColumType at the enum's
                        // default value, which the switch then handles like any other value.
                        customColumTypes.TryGetValue(cell.Key, out var customColumType);
                        switch (customColumType)
                        {
                            // Only a boxed long is kept; anything else is written as DBNull.
                            case TableColumnTypes.Long:
                                //NULL means missing value
                                row[cell.Key] = (object?)(cell.Value as long?) ?? DBNull.Value;
                                break;

                            case TableColumnTypes.LongFromString:
                                // Unparsable or null text becomes 0 rather than DBNull.
                                row[cell.Key] = long.TryParse((cell.Value as string), out var longValue) ? longValue : 0;
                                break;

                            case TableColumnTypes.ExcelStylePosition:
                                // Null text is passed to the parser as an empty string.
                                row[cell.Key] = ExcelStylePosition.FromString((cell.Value as string) ?? string.Empty);
                                break;

                            case TableColumnTypes.NumericString:
                                // NumericString receives the text even when it is null.
                                row[cell.Key] = new NumericString((cell.Value as string));
                                break;

                            case TableColumnTypes.StagePosition:
                                row[cell.Key] = StagePosition.FromString((cell.Value as string) ?? string.Empty);
                                break;

                            default:
                                // Other values, such as metadata text, are stored directly, with
                                // null turned into DBNull.
                                row[cell.Key] = cell.Value ?? DBNull.Value;
                                break;
                        }
                    }
                }
            }
            table.Rows.Add(row);
        }
    }

    /// <summary>
    /// Base for group and item rows; Cells maps a column index to a double, a string or null, as
    /// written by SetValue and SetText.
    /// </summary>
    public class AggregationDataRow
    {
        public Dictionary<int, object> Cells { get; } = new Dictionary<int, object>();
        /// <summary>
        /// Returns a value only for a stored double; a missing key, a null cell or text all give
        /// null.
        /// </summary>
        public double? GetValue(int column)
        {
            if (Cells.TryGetValue(column, out var value) && value is double doubleValue)
            {
                return doubleValue;
            }
            return null;
        }
        internal void SetValue(int columnIndex, double? value)
        {
            // A null value is stored as a null cell, which GetValue and the table both treat as
            // missing.
            Cells[columnIndex] = value;
        }
        internal void SetText(int columnIndex, string? text)
        {
            Cells[columnIndex] = text;
        }
    }
    public class AggregationDataGroup : AggregationDataRow
    {
        /// <summary>
        /// Group Name, e.g. well
        /// </summary>
        public required string GroupName { get; init; }
        /// <summary>
        /// Items, e.g. fields
        /// </summary>
        public required IReadOnlyList<AggregationDataItem> Items { get; init; }
    }
    /// <summary>
    /// Carries its own GroupName, which the provider uses to collect items into an
    /// AggregationDataGroup.
    /// </summary>
    public class AggregationDataItem : AggregationDataRow
    {
        /// <summary>
        /// Group Name, e.g. well
        /// </summary>
        public required string GroupName { get; init; }
        /// <summary>
        /// Item Name, e.g. field
        /// </summary>
        public required string ItemName { get; init; }
        /// <summary>
        /// Region
        /// </summary>
        public required AggregationRegion Region { get; init; }
    }

    /// <summary>
    /// Min and Max come from CreateHeatmap and include item values only when it was called with
    /// includeItemsInRange.
    /// </summary>
    public class HeatmapData
    {
        /// <summary>
        /// Minimum value of all groups and items in the heatmap
        /// </summary>
        public required double Min { get; init; }
        /// <summary>
        /// Maximum value of all groups and items in the heatmap
        /// </summary>
        public required double Max { get; init; }
        /// <summary>
        /// Column to show in heatmap
        /// </summary>
        public required AggregationDataColumn Column { get; init; }
        /// <summary>
        /// Well Nodes ("Group")
        /// </summary>
        public required IReadOnlyList<HeatMapGroup> Groups { get; init; }
    }
    public class HeatMapGroup
    {
        public required string Name { get; init; }
        public required double Value { get; init; }
        public required IReadOnlyList<HeatMapItem> Items { get; init; }
    }
    public struct HeatMapItem
    {
        public string Name { get; init; }
        public double Value { get; init; }
    }
}
