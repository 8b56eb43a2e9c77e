/*
 * Stores convex area and volume by index and derives Sphericity as π^(1/3)·(6V)^(2/3)/A; for a
 * unit sphere, V = 4π/3 and A = 4π, which gives exactly 1.
 */
using calnera.objectstore.features;
using System;

namespace calnera.objectstore.featureprovider
{
  [GenerateIndexAccessor]
  public partial record ConvexPixelFeature : IFeature
  {
    [UnitlessFeatureMember("Surface Area (Convex)", 0, ValueDataType.Double)]
    public double Area { get; init; }

    [UnitlessFeatureMember("Volume (Convex)", 1, ValueDataType.Double)]
    public double Volume { get; init; }

    [UnitlessFeatureMember("Sphericity (Convex)", 2, ValueDataType.Double)]
    public double Sphericity => Math.Pow(Math.PI, 1.0 / 3) * Math.Pow(6 * Volume, 2.0 / 3) / Area;
  }
}
