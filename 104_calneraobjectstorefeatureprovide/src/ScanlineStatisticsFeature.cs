/*
 * Stores scanline-based position statistics of an object: the first and last X, Y and Z
 * coordinates, plus a total item count. Values are readable by property or by index. Every member
 * is declared Int64, so all seven indices are valid for each of the three getters. The getters
 * share the index-to-property mapping set by the attributes.
 */
using calnera.objectstore.features;
using System.Globalization;

namespace calnera.objectstore.featureprovider;


[GenerateIndexAccessor]
public record ScanlineStatisticsFeature : IFeature
{
    /// <summary>
    /// Coordinates are held as int but declared Int64; the getters widen them.
    /// </summary>
    [UnitlessFeatureMember("First X", 0, ValueDataType.Int64)]
    public int FirstX { get; init; }

    [UnitlessFeatureMember("First Y", 1, ValueDataType.Int64)]
    public int FirstY { get; init; }

    [UnitlessFeatureMember("First Z", 2, ValueDataType.Int64)]
    public int FirstZ { get; init; }

    [UnitlessFeatureMember("Last X", 3, ValueDataType.Int64)]
    public int LastX { get; init; }

    [UnitlessFeatureMember("Last Y", 4, ValueDataType.Int64)]
    public int LastY { get; init; }

    [UnitlessFeatureMember("Last Z", 5, ValueDataType.Int64)]
    public int LastZ { get; init; }

    /// <summary>
    /// ItemCount is long because the descriptors fill it with a sum over every scanline of every
    /// layer.
    /// </summary>
    [UnitlessFeatureMember("# Items", 6, ValueDataType.Int64)]
    public long ItemCount { get; init; }

    public long? GetInt64Value(int index)
    {
        // Case numbers mirror the attribute indices, so a new member needs the same index in all
        // three switches. Unknown indices throw ArgumentOutOfRangeException.
        switch (index)
        {
            case 0:
                return FirstX;
            case 1:
                return FirstY;
            case 2:
                return FirstZ;
            case 3:
                return LastX;
            case 4:
                return LastY;
            case 5:
                return LastZ;
            case 6:
                return ItemCount;
            default:
                throw new ArgumentOutOfRangeException(nameof(index));
        }
    }

    public double GetDoubleValue(int index)
    {
        // Uses the same mapping as GetInt64Value; int coordinates convert to double without loss.
        switch (index)
        {
            case 0:
                return FirstX;
            case 1:
                return FirstY;
            case 2:
                return FirstZ;
            case 3:
                return LastX;
            case 4:
                return LastY;
            case 5:
                return LastZ;
            case 6:
                return ItemCount;
            default:
                throw new ArgumentOutOfRangeException(nameof(index));
        }
    }

    public string GetStringValue(int index)
    {
        // InvariantCulture makes the text independent of the thread culture, so stored or compared
        // strings match across machines.
        switch (index)
        {
            case 0:
                return FirstX.ToString(CultureInfo.InvariantCulture);
            case 1:
                return FirstY.ToString(CultureInfo.InvariantCulture);
            case 2:
                return FirstZ.ToString(CultureInfo.InvariantCulture);
            case 3:
                return LastX.ToString(CultureInfo.InvariantCulture);
            case 4:
                return LastY.ToString(CultureInfo.InvariantCulture);
            case 5:
                return LastZ.ToString(CultureInfo.InvariantCulture);
            case 6:
                return ItemCount.ToString(CultureInfo.InvariantCulture);
            default:
                throw new ArgumentOutOfRangeException(nameof(index));
        }
    }
}
