/*
 * Declares a feature record for an inner disk in pixel units, storing center coordinates and
 * radius and exposing them by member index.
 */
using System.Diagnostics.CodeAnalysis;
using calnera.objectstore.features;
using calnera.units;
using calnera.units.arithmetic;
using calnera.objectstore.regionmask;
using calnera.ImageAbstraction;

namespace calnera.objectstore.featureprovider
{
    [GenerateIndexAccessor]
    public partial record InnerDiskPixelFeature: IFeature
    {
        [UnitlessFeatureMember("Center X", 0, ValueDataType.Float64)]
        public double CenterX { get; init; }

        [UnitlessFeatureMember("Center Y", 1, ValueDataType.Float64)]
        public double CenterY { get; init; }

        [UnitlessFeatureMember("Radius", 2, ValueDataType.Float64)]
        public double Radius { get; init; }

        /// <summary>
        /// Computed on each read with no init accessor, so it always equals twice Radius, e.g.
        /// radius 4.5 gives 9.
        /// </summary>
        [UnitlessFeatureMember("Diameter", 3, ValueDataType.Float64)]
        public double Diameter => Radius * 2;
    }
}
