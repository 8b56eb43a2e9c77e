/*
 * Holds an object's stage-referenced center as three length values and three pixel coordinates,
 * all set once at construction. Callers read the values by index rather than by name. Indices 0 to
 * 5 follow the order numbers on the member attributes, and GetDoubleValue and GetStringValue map
 * each index to the same property. GetInt64Value throws for every index because the record has no
 * integer members.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.features;
using calnera.units;

namespace calnera.objectstore.featureprovider.metadata
{
    [GenerateIndexAccessorAttribute]
    public record CZICenterStageFeature : IFeature
    {
        [LengthFeatureMember("X", 0)]
        public double LengthX { get; init; }
        [LengthFeatureMember("Y", 1)]
        public double LengthY { get; init; }
        [LengthFeatureMember("Z", 2)]
        public double LengthZ { get; init; }
        [UnitlessFeatureMember("X (px)", 3, ValueDataType.Double)]
        public double PixelX { get; init; }
        [UnitlessFeatureMember("Y (px)", 4, ValueDataType.Double)]
        public double PixelY { get; init; }
        [UnitlessFeatureMember("Z (px)", 5, ValueDataType.Double)]
        public double PixelZ { get; init; }

        /// <summary>
        /// A switch with only a discard arm, so every index throws ArgumentOutOfRangeException.
        /// </summary>
        public long? GetInt64Value(int index) => index switch
        {
            _ => throw new ArgumentOutOfRangeException(nameof(index))
        };

        public double GetDoubleValue(int index) => index switch
        {
            0 => LengthX,
            1 => LengthY,
            2 => LengthZ,
            3 => PixelX,
            4 => PixelY,
            5 => PixelZ,
            _ => throw new ArgumentOutOfRangeException(nameof(index))
        };

        /// <summary>
        /// Invariant culture keeps '.' as the decimal separator whatever the current locale, for
        /// example "1005.25".
        /// </summary>
        public string GetStringValue(int index) => index switch
        {
            0 => LengthX.ToString(CultureInfo.InvariantCulture),
            1 => LengthY.ToString(CultureInfo.InvariantCulture),
            2 => LengthZ.ToString(CultureInfo.InvariantCulture),
            3 => PixelX.ToString(CultureInfo.InvariantCulture),
            4 => PixelY.ToString(CultureInfo.InvariantCulture),
            5 => PixelZ.ToString(CultureInfo.InvariantCulture),
            _ => throw new ArgumentOutOfRangeException(nameof(index))
        };
    }
}
