/*
 * Defines a record that carries an object's circumference and roundness, each both calibrated and
 * in pixel form, and exposes the four doubles by index for generic feature access.
 */
using System.Globalization;

using calnera.ImageAbstraction;
using calnera.objectstore.features;
using calnera.objectstore.math;
using calnera.objectstore.regionmask;

using Microsoft.Extensions.Logging;


namespace calnera.objectstore.featureprovider
{
#pragma warning disable IDE0001
    /// <summary>
    /// Attribute indices 0 to 3 must match the switch cases below; Circumference is declared as a
    /// length, while the other three are unitless doubles.
    /// </summary>
    [GenerateIndexAccessor]
    public record CroftonFeature : IFeature
    {
        [LengthFeatureMember("Circumference", 0)]
        public double Circumference { get; init; }

        [UnitlessFeatureMember("Roundness", 1, ValueDataType.Double)]
        public double Roundness { get; init; }

        [UnitlessFeatureMember("Circumference (Pixel)", 2, ValueDataType.Double)]
        public double CircumferencePixel { get; init; }

        [UnitlessFeatureMember("RoundnessPixel", 3, ValueDataType.Double)]
        public double RoundnessPixel { get; init; }

        /// <summary>
        /// Throws for every index because the record holds no integer values.
        /// </summary>
        public long? GetInt64Value(int index)
        {
            throw new ArgumentOutOfRangeException(nameof(index));
        }

        public double GetDoubleValue(int index)
        {
            return index switch
            {
                0 => this.Circumference,
                1 => this.Roundness,
                2 => this.CircumferencePixel,
                3 => this.RoundnessPixel,
                _ => throw new ArgumentOutOfRangeException(nameof(index)),
            };
        }

        /// <summary>
        /// Formats with invariant culture, so the text does not depend on the current locale.
        /// </summary>
        public string GetStringValue(int index)
        {
            return index switch
            {
                0 => this.Circumference.ToString(CultureInfo.InvariantCulture),
                1 => this.Roundness.ToString(CultureInfo.InvariantCulture),
                2 => this.CircumferencePixel.ToString(CultureInfo.InvariantCulture),
                3 => this.RoundnessPixel.ToString(CultureInfo.InvariantCulture),
                _ => throw new ArgumentOutOfRangeException(nameof(index)),
            };
        }
    }
#pragma warning restore IDE0001
}
