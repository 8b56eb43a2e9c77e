/*
 * Carries the per-geometry coordinate strings of an object and exposes their joined form as its
 * single string member at index 0; numeric reads always throw.
 */
using System;
using calnera.objectstore.features;

namespace calnera.objectstore.featureprovider;

[GenerateIndexAccessor]
public partial record PointsForPolygonsFeature : IFeature
{
    public string[] WellKnownTextValues { get; init; }

    [UnitlessFeatureMember("Well-Known Text Representation", 0, ValueDataType.String)]
    public String WellKnownText => string.Join(", ", WellKnownTextValues);

    #region Value Convertions

    public long? GetInt64Value(int index)
    {
        throw new ArgumentOutOfRangeException(nameof(index));
    }

    public double GetDoubleValue(int index)
    {
        throw new ArgumentOutOfRangeException(nameof(index));
    }

    public string GetStringValue(int index)
    {
        switch (index)
        {
            case 0: return WellKnownText;
            default: throw new ArgumentOutOfRangeException(nameof(index));
        }
    }

    #endregion
}
