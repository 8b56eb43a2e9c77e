using calnera.objectstore.features;

namespace calnera.objectstore.featureprovider
{
  /// <summary>
  /// Feret diameters of the object projected along the z axis
  /// </summary>
  /// <seealso cref="calnera.objectstore.features.IFeature" />
  [GenerateIndexAccessor]
  public partial record FeretProjectionZPixelFeature() : IFeature
  {
    /// <summary>
    /// Gets the Feret diameter. [µm]
    /// </summary>
    [UnitlessFeatureMember("Feret (Max)", 0, ValueDataType.Double)]
    public required double FeretMax { get; init; }

    /// <summary>
    /// Gets the Feret Perpendicular diameter. [µm]
    /// </summary>
    [UnitlessFeatureMember("Feret Perpendicular (Max)", 1, ValueDataType.Double)]
    public required double FeretPerpendicularMax { get; init; }

    /// <summary>
    /// Gets the side ratio.
    /// </summary>
    [UnitlessFeatureMember("Side Ratio (Max)", 2, ValueDataType.Double)]
    public double RatioMax => FeretMax / FeretPerpendicularMax;

    /// <summary>
    /// Gets the angle in radians along the rotated feret diameter.[Rad]
    /// </summary>
    [UnitlessFeatureMember("Angle (Max)", 3, ValueDataType.Double)]
    public required double AngleMax { get; init; }

    /// <summary>
    /// Gets the area (product of feret diameter and perpendicular feret diameter). [µm]
    /// </summary>
    [UnitlessFeatureMember("Area (Max)", 4, ValueDataType.Double)]
    public double AreaMax => FeretMax * FeretPerpendicularMax;
    /// <summary>
    /// Gets the rotated feret box center along x axis. [µm]
    /// </summary>
    [UnitlessFeatureMember("Center X (Max)", 5, ValueDataType.Double)]
    public required double CenterXMax { get; init; }
    /// <summary>
    /// Gets the rotated feret box center along y axis. [µm]
    /// </summary>
    [UnitlessFeatureMember("Center Y (Max)", 6, ValueDataType.Double)]
    public required double CenterYMax { get; init; }
    
    /// <summary>
    /// Gets the Feret diameter. [µm]
    /// </summary>
    [UnitlessFeatureMember("Feret (Min)", 7, ValueDataType.Double)]
    public required double FeretMin { get; init; }

    /// <summary>
    /// Gets the Feret Perpendicular diameter. [µm]
    /// </summary>
    [UnitlessFeatureMember("Feret Perpendicular (Min)", 8, ValueDataType.Double)]
    public required double FeretPerpendicularMin { get; init; }

    /// <summary>
    /// Gets the side ratio.
    /// </summary>
    [UnitlessFeatureMember("Side Ratio (Min)", 9, ValueDataType.Double)]
    public double RatioMin => FeretMin / FeretPerpendicularMin;

    /// <summary>
    /// Gets the angle in radians along the rotated feret diameter.[Rad]
    /// </summary>
    [UnitlessFeatureMember("Angle (Min)", 10, ValueDataType.Double)]
    public required double AngleMin { get; init; }

    /// <summary>
    /// Gets the area (product of feret diameter and perpendicular feret diameter). [µm]
    /// </summary>
    [UnitlessFeatureMember("Area (Min)", 11, ValueDataType.Double)]
    public double AreaMin => FeretMin * FeretPerpendicularMin;
    /// <summary>
    /// Gets the rotated feret box center along x axis. [µm]
    /// </summary>
    [UnitlessFeatureMember("Center X (Min)", 12, ValueDataType.Double)]
    public required double CenterXMin { get; init; }
    /// <summary>
    /// Gets the rotated feret box center along y axis. [µm]
    /// </summary>
    [UnitlessFeatureMember("Center Y (Min)", 13, ValueDataType.Double)]
    public required double CenterYMin { get; init; }

    /// <summary>
    /// Gets the Feret diameter. [µm]
    /// </summary>
    [UnitlessFeatureMember("Feret (Min Bounding Box)", 14, ValueDataType.Double)]
    public required double FeretMinBoundingBox { get; init; }

    /// <summary>
    /// Gets the Feret Perpendicular diameter. [µm]
    /// </summary>
    [UnitlessFeatureMember("Feret Perpendicular (Min Bounding Box)", 15, ValueDataType.Double)]
    public required double FeretPerpendicularMinBoundingBox { get; init; }

    /// <summary>
    /// Gets the side ratio.
    /// </summary>
    [UnitlessFeatureMember("Side Ratio (Min Bounding Box)", 16, ValueDataType.Double)]
    public double RatioMinBoundingBox => FeretMinBoundingBox / FeretPerpendicularMinBoundingBox;

    /// <summary>
    /// Gets the angle in radians along the rotated feret diameter.[Rad]
    /// </summary>
    [UnitlessFeatureMember("Angle (Min Bounding Box)", 17, ValueDataType.Double)]
    public required double AngleMinBoundingBox { get; init; }

    /// <summary>
    /// Gets the area (product of feret diameter and perpendicular feret diameter). [µm]
    /// </summary>
    [UnitlessFeatureMember("Area (Min Bounding Box)", 18, ValueDataType.Double)]
    public double AreaMinBoundingBox => FeretMinBoundingBox * FeretPerpendicularMinBoundingBox;

    /// <summary>
    /// Gets the rotated feret box center along x axis. [µm]
    /// </summary>
    [UnitlessFeatureMember("Center X (Min Bounding Box)", 19, ValueDataType.Double)]
    public required double CenterXMinBoundingBox { get; init; }
    /// <summary>
    /// Gets the rotated feret box center along y axis. [µm]
    /// </summary>
    [UnitlessFeatureMember("Center Y (Min Bounding Box)", 20, ValueDataType.Double)]
    public required double CenterYMinBoundingBox { get; init; }

    /// <summary>
    /// Gets the Ratio Feret Min / Feret Max.
    /// </summary>
    [UnitlessFeatureMember("Feret Ratio (Min/Max)", 21, ValueDataType.Double)]
    public double FeretRatioMinMax => FeretMin / FeretMax;

    /// <summary>
    /// Gets the roundness which is 4 * Area / (Feret^2 * Pi)
    /// </summary>
    [UnitlessFeatureMember("Roundness", 22, ValueDataType.Double)]
    public required double Roundness { get; init; }

    /// <summary>
    /// Gets the circularity which is the square root of Roundness
    /// </summary>
    [UnitlessFeatureMember("Circularity", 23, ValueDataType.Double)]
    public double Circularity => Math.Sqrt(Roundness);
  }
}
