/*
 * Orders aggregation items by group name in Excel-style position order, then by item name as
 * numeric strings when the group names compare equal. A null item passes null names to both
 * comparisons.
 */
using calnera.objectstore.features.aggregation.columnTypes;

namespace calnera.objectstore.features.aggregation;

internal class AggregationDataItemComparer: IComparer<AggregationDataItem>
{
    internal static readonly AggregationDataItemComparer Instance = new();

    public int Compare(AggregationDataItem? x, AggregationDataItem? y)
    {
        var value = ExcelStylePosition.Compare(x?.GroupName, y?.GroupName);

        if (value == 0)
        {
            value = NumericString.Compare(x?.ItemName, y?.ItemName);
        }

        return value;
    }
}
