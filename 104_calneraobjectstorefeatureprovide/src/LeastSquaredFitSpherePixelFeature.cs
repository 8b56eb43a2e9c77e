/*
 * Holds the centre and radius of a sphere fitted to a segment and exposes them by index for the
 * feature framework. Values are read through GetDoubleValue or GetStringValue with indices 0 to 4,
 * which match the attribute indices. The diameter is derived from the radius instead of being
 * stored.
 */
using System;
using System.Globalization;
using calnera.objectstore.features;

namespace calnera.objectstore.featureprovider;

[GenerateIndexAccessor]
public partial record LeastSquaredFitSpherePixelFeature : IFeature
{
    #region Members

    [UnitlessFeatureMember("X", 0, ValueDataType.Double)]
    public double X { get; init; }

    [UnitlessFeatureMember("Y", 1, ValueDataType.Double)]
    public double Y { get; init; }

    [UnitlessFeatureMember("Z", 2, ValueDataType.Double)]
    public double Z { get; init; }

    [UnitlessFeatureMember("Radius", 3, ValueDataType.Double)]
    public double Radius { get; init; }

    /// <summary>
    /// Computed on each read, so it always stays twice Radius; a radius of 3.25 reports 6.5.
    /// </summary>
    [UnitlessFeatureMember("Diameter", 4, ValueDataType.Double)]
    public double Diameter => 2 * Radius;

    #endregion

    #region Value Convertions

    /// <summary>
    /// Always throws, because no member here has an integer value type.
    /// </summary>
    public long? GetInt64Value(int index)
    {
        throw new ArgumentOutOfRangeException(nameof(index));
    }

    public double GetDoubleValue(int index)
    {
        switch (index)
        {
            case 0: return X;
            case 1: return Y;
            case 2: return Z;
            case 3: return Radius;
            case 4: return Diameter;
            default: throw new ArgumentOutOfRangeException(nameof(index));
        }
    }

    /// <summary>
    /// Uses invariant culture so a value such as 6.5 is written with a dot whatever the current
    /// locale.
    /// </summary>
    public string GetStringValue(int index)
    {
        switch (index)
        {
            case 0: return X.ToString(CultureInfo.InvariantCulture);
            case 1: return Y.ToString(CultureInfo.InvariantCulture);
            case 2: return Z.ToString(CultureInfo.InvariantCulture);
            case 3: return Radius.ToString(CultureInfo.InvariantCulture);
            case 4: return Diameter.ToString(CultureInfo.InvariantCulture);
            default: throw new ArgumentOutOfRangeException(nameof(index));
        }
    }

    #endregion
}
