/*
 * Holds a fitted circle's center and radius as unitless float feature members at indices 0 to 2,
 * plus a diameter at index 3 that is computed as twice the radius.
 */
using calnera.objectstore.features;

namespace calnera.objectstore.featureprovider
{
    [GenerateIndexAccessor]
    public partial record LeastSquaredFitCirclePixelFeature : IFeature
    {
        [UnitlessFeatureMember("X", 0, ValueDataType.Float)]
        public double X { get; init; }

        [UnitlessFeatureMember("Y", 1, ValueDataType.Float)]
        public double Y { get; init; }

        [UnitlessFeatureMember("Radius", 2, ValueDataType.Float)]
        public double Radius { get; init; }

        [UnitlessFeatureMember("Diameter", 3, ValueDataType.Float)]
        public double Diameter => 2 * Radius;
    }
}
