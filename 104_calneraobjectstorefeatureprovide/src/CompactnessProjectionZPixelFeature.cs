/*
 * Holds the results of the pixel projection compactness computation as four indexed members;
 * Radius is not stored but derived, so a Diameter of 4.0 gives a Radius of 2.0.
 */
using calnera.objectstore.features;
using System;

namespace calnera.objectstore.featureprovider
{
  [GenerateIndexAccessor]
  public partial record CompactnessProjectionZPixelFeature : IFeature
  {
    [UnitlessFeatureMember("Roundness (Convex)", 0, ValueDataType.Double)]
    public double RoundnessConvex { get; init; }

    [UnitlessFeatureMember("Convexity", 1, ValueDataType.Double)]
    public double Convexity { get; init; }

    [UnitlessFeatureMember("Diameter", 2, ValueDataType.Double)]
    public double Diameter { get; init; }

    [UnitlessFeatureMember("Radius", 3, ValueDataType.Double)]
    public double Radius => 0.5 * Diameter;
  }
}
