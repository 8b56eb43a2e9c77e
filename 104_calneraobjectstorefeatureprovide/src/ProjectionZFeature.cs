/*
 * Holds the seven values of a projected shape measurement, reachable both by property and by
 * index. Each attribute gives a member its label and index, and the three getters map the same
 * indices back to the properties. Callers can therefore read any value generically: as a double,
 * as an invariant-culture string, or, for the single integer member, as Int64.
 */
using calnera.objectstore.features;
using System.Globalization;

namespace calnera.objectstore.featureprovider;


[GenerateIndexAccessor]
public record ProjectionZFeature : IFeature
{
    [AreaFeatureMember("Area (Voxel)", 0)]
    public double VoxelArea { get; init; }

    [LengthFeatureMember("Circumference (Voxel)", 1)]
    public double VoxelCircumference { get; init; }

    [UnitlessFeatureMember("Roundness (Voxel)", 2, ValueDataType.Double)]
    public double VoxelRoundness { get; init; }

    [AreaFeatureMember("Area (Mesh)", 3)]
    public double MeshArea { get; init; }

    [LengthFeatureMember("Circumference (Mesh)", 4)]
    public double MeshCircumference { get; init; }

    [UnitlessFeatureMember("Roundness (Mesh)", 5, ValueDataType.Double)]
    public double MeshRoundness { get; init; }

    /// <summary>
    /// VoxelCount is the only member declared Int64, so it is the only index GetInt64Value accepts.
    /// </summary>
    [UnitlessFeatureMember("VoxelCount", 6, ValueDataType.Int64)]
    public long VoxelCount { get; init; }

    public long? GetInt64Value(int index)
    {
        // Any index other than 6 throws, even the valid double indices 0 to 5.
        if (index == 6)
        {
            return VoxelCount;
        }
        throw new ArgumentOutOfRangeException(nameof(index));
    }

    public double GetDoubleValue(int index)
    {
        // Case numbers must match the attribute indices, so a new member needs the same index in
        // all three switches. Index 6 widens the long count to double.
        switch (index)
        {
            case 0:
                return VoxelArea;
            case 1:
                return VoxelCircumference;
            case 2:
                return VoxelRoundness;
            case 3:
                return MeshArea;
            case 4:
                return MeshCircumference;
            case 5:
                return MeshRoundness;
            case 6:
                return VoxelCount;
            default:
                throw new ArgumentOutOfRangeException(nameof(index));
        }
    }

    public string GetStringValue(int index)
    {
        // InvariantCulture keeps '.' as the decimal separator whatever the thread culture, so 2.5
        // stays "2.5" and never becomes "2,5".
        switch (index)
        {
            case 0:
                return VoxelArea.ToString(CultureInfo.InvariantCulture);
            case 1:
                return VoxelCircumference.ToString(CultureInfo.InvariantCulture);
            case 2:
                return VoxelRoundness.ToString(CultureInfo.InvariantCulture);
            case 3:
                return MeshArea.ToString(CultureInfo.InvariantCulture);
            case 4:
                return MeshCircumference.ToString(CultureInfo.InvariantCulture);
            case 5:
                return MeshRoundness.ToString(CultureInfo.InvariantCulture);
            case 6:
                return VoxelCount.ToString(CultureInfo.InvariantCulture);
            default:
                throw new ArgumentOutOfRangeException(nameof(index));
        }
    }
}
