/*
 * Holds one Symmetry 2D result as three doubles and exposes them for generic value access by index
 * 0 to 2, the same indices the member attributes declare.
 */
using System;
using System.Globalization;
using calnera.objectstore.features;

namespace calnera.objectstore.featureprovider
{
    [GenerateIndexAccessor]
    public record Symmetry2DFeature : IFeature
    {
        [UnitlessFeatureMember("Length", 0, ValueDataType.Double)]
        public double Length { get; init; }

        [UnitlessFeatureMember("Orientation", 1, ValueDataType.Double)]
        public double Orientation { get; init; }

        [UnitlessFeatureMember("SD", 2, ValueDataType.Double)]
        public double SD { get; init; }

        public long? GetInt64Value(int index)
        {
            // Every member is a double, so no index has an integer value.
            throw new ArgumentOutOfRangeException(nameof(index));
        }

        public double GetDoubleValue(int index)
        {
            switch (index)
            {
                case 0:
                    return this.Length;
                case 1:
                    return this.Orientation;
                case 2:
                    return this.SD;
                default:
                    // Any index past 2 matches no member attribute.
                    throw new ArgumentOutOfRangeException(nameof(index));
            }
        }

        public string GetStringValue(int index)
        {
            switch (index)
            {
                case 0:
                    // Invariant culture keeps the decimal separator fixed, e.g. 0.5 is written
                    // "0.5" and never "0,5".
                    return this.Length.ToString(CultureInfo.InvariantCulture);
                case 1:
                    return this.Orientation.ToString(CultureInfo.InvariantCulture);
                case 2:
                    return this.SD.ToString(CultureInfo.InvariantCulture);
                default:
                    throw new ArgumentOutOfRangeException(nameof(index));
            }
        }
    }
}
