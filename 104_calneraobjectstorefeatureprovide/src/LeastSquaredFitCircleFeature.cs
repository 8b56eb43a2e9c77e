using System;
using System.Globalization;
using calnera.objectstore.features;

namespace calnera.objectstore.featureprovider
{
    /// <summary>
    /// A feature that displays the properties of a circle
    /// </summary>
    [GenerateIndexAccessorAttribute]
    public record LeastSquaredFitCircleFeature : IFeature
    {

        /// <summary>
        /// X-Coordinate of the center of the circle
        /// </summary>
        [LengthFeatureMember("X", 0)]
        public double X { get; init; }

        /// <summary>
        /// Y-Coordinate of the center of the circle
        /// </summary>
        [LengthFeatureMember("Y", 1)]
        public double Y { get; init; }

        /// <summary>
        /// The radius of the circle
        /// </summary>
        [LengthFeatureMember("Radius", 2)]
        public double Radius { get; init; }

        /// <summary>
        /// The diameter of the circle
        /// </summary>
        [LengthFeatureMember("Diameter", 3)]
        public double Diameter => 2 * Radius;


        /// <summary>
        /// No member of this record is an integer, so every index is out of range.
        /// </summary>
        public long? GetInt64Value(int index)
        {
            switch (index)
            {
                default: throw new ArgumentOutOfRangeException(nameof(index));
            }
        }

        /// <summary>
        /// The indices follow the LengthFeatureMember ordinals 0 to 3; both switches must stay in
        /// step with those attributes.
        /// </summary>
        public double GetDoubleValue(int index)
        {
            switch (index)
            {
                case 0: return X;
                case 1: return Y;
                case 2: return Radius;
                case 3: return Diameter;
                default: throw new ArgumentOutOfRangeException(nameof(index));
            }
        }

        public string GetStringValue(int index)
        {
            switch (index)
            {
                // The invariant culture keeps the decimal separator independent of the machine's
                // locale.
                case 0: return X.ToString(CultureInfo.InvariantCulture);
                case 1: return Y.ToString(CultureInfo.InvariantCulture);
                case 2: return Radius.ToString(CultureInfo.InvariantCulture);
                case 3: return Diameter.ToString(CultureInfo.InvariantCulture);
                default: throw new ArgumentOutOfRangeException(nameof(index));
            }
        }
    }
}
