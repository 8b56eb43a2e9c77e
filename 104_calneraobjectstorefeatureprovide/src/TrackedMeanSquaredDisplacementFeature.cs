/*
 * Holds the mean squared displacement of a tracked object per axis and in total, as doubles
 * readable by index 0 to 3. The members carry AreaFeatureMember attributes instead of unitless
 * ones, and integer reads are not supported.
 */
using calnera.objectstore.features;

using System.Globalization;

namespace calnera.objectstore.featureprovider;

[GenerateIndexAccessor]
public record TrackedMeanSquaredDisplacementFeature : IFeature
{
    [AreaFeatureMember("X Displacement", 0)]
    public double X { get; init; }

    [AreaFeatureMember("Y Displacement", 1)]
    public double Y { get; init; }

    [AreaFeatureMember("Z Displacement", 2)]
    public double Z { get; init; }

    [AreaFeatureMember("Total Displacement", 3)]
    public double Total { get; init; }

    /// <summary>
    /// No member is an integer, so every index, valid or not, throws ArgumentOutOfRangeException.
    /// </summary>
    public long? GetInt64Value(int index)
    {
        throw new ArgumentOutOfRangeException(nameof(index));
    }

    public double GetDoubleValue(int index)
    {
        return index switch
        {
            0 => X,
            1 => Y,
            2 => Z,
            3 => Total,
            _ => throw new ArgumentOutOfRangeException(nameof(index))
        };
    }

    /// <summary>
    /// Formatting a double with InvariantCulture always uses a period as the decimal separator, for
    /// example 2.5 rather than 2,5.
    /// </summary>
    public string GetStringValue(int index)
    {
        return index switch
        {
            0 => X.ToString(CultureInfo.InvariantCulture),
            1 => Y.ToString(CultureInfo.InvariantCulture),
            2 => Z.ToString(CultureInfo.InvariantCulture),
            3 => Total.ToString(CultureInfo.InvariantCulture),
            _ => throw new ArgumentOutOfRangeException(nameof(index))
        };
    }
}
