/*
 * Holds six two-dimensional shape measures of an object's projection, three from counting voxels
 * and three from a marching-squares mesh, and serves them by index 0 to 5 in attribute order. Both
 * projection descriptors produce this record and differ only in how they prepare the mask.
 */
using System;
using System.Globalization;
using calnera.objectstore.features;
using calnera.ImageAbstraction;

namespace calnera.objectstore.featureprovider;

[GenerateIndexAccessor]
public partial record ProjectionZPixelFeature : IFeature
{
    public ProjectionZPixelFeature()
    {
    }

    [UnitlessFeatureMember("Area (Voxel)", 0, ValueDataType.Double)]
    public double VoxelArea { get; init; }

    [UnitlessFeatureMember("Circumference (Voxel)", 1, ValueDataType.Double)]
    public double VoxelCircumference { get; init; }

    /// <summary>
    /// Stored rather than derived here: the descriptors compute it as 4πA/P² from the voxel area
    /// and voxel circumference.
    /// </summary>
    [UnitlessFeatureMember("Roundness (Voxel)", 2, ValueDataType.Double)]
    public double VoxelRoundness { get; init; }

    [UnitlessFeatureMember("Area (Mesh)", 3, ValueDataType.Double)]
    public double MeshArea { get; init; }

    [UnitlessFeatureMember("Circumference (Mesh)", 4, ValueDataType.Double)]
    public double MeshCircumference { get; init; }

    [UnitlessFeatureMember("Roundness (Mesh)", 5, ValueDataType.Double)]
    public double MeshRoundness { get; init; }

    #region Value Convertions

    /// <summary>
    /// Always throws, because every member is a double.
    /// </summary>
    public long? GetInt64Value(int index)
    {
        throw new ArgumentOutOfRangeException(nameof(index));
    }

    public double GetDoubleValue(int index)
    {
        // Index order must match the UnitlessFeatureMember indices, so adding a member means
        // updating both switches.
        switch (index)
        {
            case 0:
                return VoxelArea;
            case 1:
                return VoxelCircumference;
            case 2:
                return VoxelRoundness;
            case 3:
                return MeshArea;
            case 4:
                return MeshCircumference;
            case 5:
                return MeshRoundness;
            default:
                throw new ArgumentOutOfRangeException(nameof(index));
        }
    }

    /// <summary>
    /// Invariant culture keeps the decimal separator a dot regardless of locale.
    /// </summary>
    public string GetStringValue(int index)
    {
        switch (index)
        {
            case 0: return VoxelArea.ToString(CultureInfo.InvariantCulture);
            case 1: return VoxelCircumference.ToString(CultureInfo.InvariantCulture);
            case 2: return VoxelRoundness.ToString(CultureInfo.InvariantCulture);
            case 3: return MeshArea.ToString(CultureInfo.InvariantCulture);
            case 4: return MeshCircumference.ToString(CultureInfo.InvariantCulture);
            case 5: return MeshRoundness.ToString(CultureInfo.InvariantCulture);
            default: throw new ArgumentOutOfRangeException(nameof(index));
        }
    }

    #endregion
}
