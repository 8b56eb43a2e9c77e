/*
 * Holds the four compactness values computed for one object and exposes them by index, as doubles
 * or as invariant-culture strings, in the order the member attributes give: roundness 0, convexity
 * 1, diameter 2, radius 3. The values are set once through required init properties, and radius is
 * derived from diameter on each read.
 */
using calnera.objectstore.features;
using calnera.units;
using System.Globalization;

namespace calnera.objectstore.featureprovider;

[GenerateIndexAccessor]
public record CompactnessProjectionZFeature : IFeature
{
    private readonly double roundnessConvex;
    private readonly double convexity;
    private readonly double diameter;

    [UnitlessFeatureMember("Roundness (Convex)", 0, ValueDataType.Double)]
    public required double RoundnessConvex { get => roundnessConvex; init => roundnessConvex = value; }

    [UnitlessFeatureMember("Convexity", 1, ValueDataType.Double)]
    public required double Convexity { get => convexity; init => convexity = value; }

    [LengthFeatureMember("Diameter", 2)]
    public required double Diameter { get => diameter; init => diameter = value; }

    [LengthFeatureMember("Radius", 3)]
    public double Radius { get => 0.5 * Diameter; }

    /// <summary>
    /// No member is an integer, so every index throws.
    /// </summary>
    public long? GetInt64Value(int index) => throw new System.ArgumentOutOfRangeException(nameof(index));

    public double GetDoubleValue(int index) => index switch
    {
        0 => RoundnessConvex,
        1 => Convexity,
        2 => Diameter,
        3 => Radius,
        _ => throw new System.ArgumentOutOfRangeException(nameof(index)),
    };

    /// <summary>
    /// Invariant culture keeps the decimal point the same on every locale, so 0.5 is always written
    /// as "0.5".
    /// </summary>
    public string GetStringValue(int index) => index switch
    {
        0 => RoundnessConvex.ToString(CultureInfo.InvariantCulture),
        1 => Convexity.ToString(CultureInfo.InvariantCulture),
        2 => Diameter.ToString(CultureInfo.InvariantCulture),
        3 => Radius.ToString(CultureInfo.InvariantCulture),
        _ => throw new System.ArgumentOutOfRangeException(nameof(index)),
    };
}
