/*
 * Holds an axis-aligned box as six stored corner values and derives its sizes, centres, XY area
 * and volume from them on each read. The attribute indices 0 to 13 fix each member's position, and
 * the record is partial and carries GenerateIndexAccessor.
 */
using calnera.objectstore.features;
using calnera.objectstore.geometry;

namespace calnera.objectstore.featureprovider;

[GenerateIndexAccessor]
public partial record BoundingBoxWorldFeature : IFeature
{
    [LengthFeatureMember("X1", 0)]
    public double X1 { get; init; }

    [LengthFeatureMember("X2", 1)]
    public double X2 { get; init; }

    [LengthFeatureMember("Y1", 2)]
    public double Y1 { get; init; }

    [LengthFeatureMember("Y2", 3)]
    public double Y2 { get; init; }

    [LengthFeatureMember("Z1", 4)]
    public double Z1 { get; init; }

    [LengthFeatureMember("Z2", 5)]
    public double Z2 { get; init; }

    /// <summary>
    /// Sizes are plain differences, so descriptors that store X2 as (last pixel + 1) times the
    /// factor get the full extent: X1=5 and X2=10 give SizeX 5 and CenterX 7.5.
    /// </summary>
    [LengthFeatureMember("SizeX", 6)]
    public double SizeX { get { return (X2 - X1); } }

    [LengthFeatureMember("SizeY", 7)]
    public double SizeY { get { return (Y2 - Y1); } }

    [LengthFeatureMember("SizeZ", 8)]
    public double SizeZ { get { return (Z2 - Z1); } }

    [LengthFeatureMember("CenterX", 9)]
    public double CenterX { get { return 0.5 * (X1 + X2); } }

    [LengthFeatureMember("CenterY", 10)]
    public double CenterY { get { return 0.5 * (Y1 + Y2); } }

    [LengthFeatureMember("CenterZ", 11)]
    public double CenterZ { get { return 0.5 * (Z1 + Z2); } }

    [AreaFeatureMember("AreaXY", 12)]
    public double AreaXY { get { return SizeX * SizeY; } }

    [VolumeFeatureMember("Volume", 13)]
    public double Volume { get { return SizeX * SizeY * SizeZ; } }
}
