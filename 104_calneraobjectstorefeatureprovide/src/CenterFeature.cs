/*
 * A read-only record of one object's centre point, in two forms. LengthX, LengthY and LengthZ hold
 * physical lengths, and PixelX, PixelY and PixelZ hold raw pixel coordinates. The feature members
 * are reached by the indices 0 to 5 given in their attributes. GetDoubleValue and GetStringValue
 * map those same indices to the properties.
 */
using System;
using calnera.objectstore.features;
using System.Globalization;
using calnera.units;

namespace calnera.objectstore.featureprovider
{
  [GenerateIndexAccessor]
  public record CenterFeature : IFeature
  {
    [LengthFeatureMember("X", 0)]
    public double LengthX { get; init; }

    [LengthFeatureMember("Y", 1)]
    public double LengthY { get; init; }

    [LengthFeatureMember("Z", 2)]
    public double LengthZ { get; init; }

    [UnitlessFeatureMember("X (px)", 3, ValueDataType.Float)]
    public double PixelX { get; init; }

    [UnitlessFeatureMember("Y (px)", 4, ValueDataType.Float)]
    public double PixelY { get; init; }

    [UnitlessFeatureMember("Z (px)", 5, ValueDataType.Float)]
    public double PixelZ { get; init; }

    /// <summary>
    /// No member of this record is an integer, so every index, including 0 to 5, throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public long? GetInt64Value(int index)
    {
      throw new ArgumentOutOfRangeException(nameof(index));
    }

    public double GetDoubleValue(int index)
    {
      switch (index)
      {
        case 0: return LengthX;
        case 1: return LengthY;
        case 2: return LengthZ;
        case 3: return PixelX;
        case 4: return PixelY;
        case 5: return PixelZ;
        default: throw new ArgumentOutOfRangeException(nameof(index));
      }
    }

    /// <summary>
    /// The invariant culture keeps the decimal separator a period whatever the thread culture, so
    /// 1.5 never comes out as "1,5".
    /// </summary>
    public string GetStringValue(int index)
    {
      switch (index)
      {
        case 0: return LengthX.ToString(CultureInfo.InvariantCulture);
        case 1: return LengthY.ToString(CultureInfo.InvariantCulture);
        case 2: return LengthZ.ToString(CultureInfo.InvariantCulture);
        case 3: return PixelX.ToString(CultureInfo.InvariantCulture);
        case 4: return PixelY.ToString(CultureInfo.InvariantCulture);
        case 5: return PixelZ.ToString(CultureInfo.InvariantCulture);
        default: throw new ArgumentOutOfRangeException(nameof(index));
      }
    }
  }
}
