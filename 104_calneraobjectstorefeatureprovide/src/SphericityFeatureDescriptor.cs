/*
 * Computes sphericity for 3D mask objects in two ways, once from voxel counts and face areas and
 * once from a marching-cubes mesh, and packs both results with the mesh volume into one
 * SphericityFeature. Each descriptor can work in two ways: CreateInstance goes through the shared
 * FeatureCache, and CalculateCacheValue and CreateFeatureFromCacheValue write and read a fixed
 * 24-byte record; CalculateFeature runs the same measurement directly. The second descriptor fills
 * enclosed holes in the mask before measuring and is otherwise the same. Voxel surface area comes
 * from SurfaceAreaFeatureDescriptor.CalculateSurfaceArea, so changes there shift the voxel
 * sphericity here.
 */
using calnera.ImageAbstraction;
using calnera.objectstore.features;
using calnera.objectstore.featureprovider.utils;
using calnera.objectstore.regionmask;

namespace calnera.objectstore.featureprovider;

[GenerateIndexAccessor]
public partial record SphericityFeature : IFeature
{
    [UnitlessFeatureMember("Sphericity (Voxel)", 0)]
    public required double VoxelSphericity { get; init; }

    [UnitlessFeatureMember("Sphericity (Mesh)", 1)]
    public required double MeshSphericity { get; init; }

    /// <summary>
    /// Both the cached and the direct path fill this with the marching-cubes mesh volume. The
    /// voxel-count volume is used only inside the voxel sphericity and is not kept.
    /// </summary>
    [VolumeFeatureMember("Volume (Mesh)", 2)]
    public required double Volume { get; init; }
}

/// <summary>
/// Measures the mask as stored, without changing it. Its cached bytes and its direct result carry
/// the same three values in the same order.
/// </summary>
public class SphericityFeatureDescriptor : FeatureDescriptor<SphericityFeature>,
    ICachableFeatureDescriptor<SphericityFeature>
{
    public const string ID = "calnera.analysis.features.sphericity";

    public SphericityFeatureDescriptor() : base(ID, "Sphericity") { }
    public override string Group => "Segments";

    /// <summary>
    /// True because voxel volume, both surface areas and the mesh scale with the physical voxel
    /// size, so the results change when the pixel size changes.
    /// </summary>
    public bool PixelSizeBased => true;

    public override ObjectParts GetRequiredParts()
    {
        return ObjectParts.Shape | ObjectParts.Volume | ObjectParts.Area;
    }

    /// <summary>
    /// Reports support only for StorageMask. The calculation methods below also accept
    /// ImageMetaMask objects and return null for every other type.
    /// </summary>
    public override bool IsObjectSupported(Byte objectTypeID)
    {
        return objectTypeID == StorageObjectType.StorageMask;
    }

    /// <summary>
    /// Hands the request to the shared FeatureCache with this descriptor instead of measuring.
    /// CalculateFeature is the path that measures directly.
    /// </summary>
    public override SphericityFeature? CreateInstance(IFeatureContext context, Int64 objectId, CancellationToken token)
    {
        return FeatureCache.Instance.GetFeature(this, objectId, context, token);
    }


    /// <summary>
    /// 24 value => 3*double (8 byte each)
    /// </summary>
    public Byte[]? CalculateCacheValue(IFeatureContext context, StorageObject? storageObject, CancellationToken token)
    {
        if(storageObject == null)
        {
            return null;
        }

        // Any object that is neither kind of mask yields null, and no cache bytes are written for
        // it.
        if(storageObject.NumericTypeId != StorageObjectType.StorageMask && storageObject.NumericTypeId != StorageObjectType.ImageMetaMask)
        {
            return null;
        }

        var pixelSize = context.GetPixelSize(storageObject);
        var regionMask = storageObject.GetRegionMask();

        // Physical volume is the voxel count times the voxel dimensions. For example, 1000 voxels
        // of 0.5 × 0.5 × 2 give 500.
        var volume = regionMask.GetVoxelCount() * pixelSize.X * pixelSize.Y * pixelSize.Z;
        var surfaceArea = SurfaceAreaFeatureDescriptor.CalculateSurfaceArea(regionMask, pixelSize);
        MarchingCubesBasedFeatureCalculator.CalculateMarchingCubeFeature(regionMask, pixelSize, token, out var meshVolume, out var meshSurfaceArea);

        // π^(1/3)·(6V)^(2/3)/A equals 1 for a perfect sphere, because with V = 4/3·π·r³ the
        // numerator becomes 4·π·r², which is its surface area. Less compact shapes score lower. A
        // surface area of zero makes the double division return Infinity or NaN rather than throw.
        var voxelSphericity = Math.Pow(Math.PI, 1.0 / 3.0) * Math.Pow(6 * volume, 2.0 / 3.0) / surfaceArea;
        var meshSphericity = Math.Pow(Math.PI, 1.0 / 3.0) * Math.Pow(6 * meshVolume, 2.0 / 3.0) / meshSurfaceArea;


        // The byte layout is voxel sphericity at offset 0, mesh sphericity at 8 and mesh volume at
        // 16. CreateFeatureFromCacheValue reads the values back at those same offsets.
        return ValueConverter.GetBytes(voxelSphericity, meshSphericity, meshVolume);
    }

    public SphericityFeature? CreateFeatureFromCacheValue(IFeatureContext context, Int64 objectId, Byte[]? cacheValue)
    {
        if(cacheValue == null)
        {
            return null;
        }

        // Byte arrays of any length other than exactly 24 are refused with null, so the
        // fixed-offset reads below never go past the end.
        if(cacheValue.Length != 3 * sizeof(double))
        {
            return null;
        }

        var voxelSphericity = ValueConverter.ToDouble(cacheValue, 0);
        var meshSphericity = ValueConverter.ToDouble(cacheValue, 8);
        var volume = ValueConverter.ToDouble(cacheValue, 16);

        return new SphericityFeature()
        {
            VoxelSphericity = voxelSphericity,
            MeshSphericity = meshSphericity,
            Volume = units.Volume.CubicMicroMeters(volume).Value,
        };
    }

    /// <summary>
    /// Does the same type checks and measurements as CalculateCacheValue, but returns the record
    /// directly and never goes through the cache.
    /// </summary>
    public SphericityFeature? CalculateFeature(IFeatureContext context, Int64 objectId, CancellationToken token)
    {
        var storageObject = context.GetObject(objectId);
        if(storageObject == null)
        {
            return null;
        }

        if(storageObject.NumericTypeId != StorageObjectType.StorageMask && storageObject.NumericTypeId != StorageObjectType.ImageMetaMask)
        {
            return null;
        }

        var pixelSize = context.GetPixelSize(storageObject);
        var regionMask = storageObject.GetRegionMask();

        var volume = regionMask.GetVoxelCount() * pixelSize.X * pixelSize.Y * pixelSize.Z;
        var surfaceArea = SurfaceAreaFeatureDescriptor.CalculateSurfaceArea(regionMask, pixelSize);
        MarchingCubesBasedFeatureCalculator.CalculateMarchingCubeFeature(regionMask, pixelSize, token, out var meshVolume, out var meshSurfaceArea);

        var voxelSphericity = Math.Pow(Math.PI, 1.0 / 3.0) * Math.Pow(6 * volume, 2.0 / 3.0) / surfaceArea;
        var meshSphericity = Math.Pow(Math.PI, 1.0 / 3.0) * Math.Pow(6 * meshVolume, 2.0 / 3.0) / meshSurfaceArea;

        return new SphericityFeature()
        {
            VoxelSphericity = voxelSphericity,
            MeshSphericity = meshSphericity,
            Volume = units.Volume.CubicMicroMeters(meshVolume).Value,
        };
    }
}

/// <summary>
/// Identical to SphericityFeatureDescriptor except that every measurement runs on the mask after
/// its enclosed inclusions are filled. It has its own ID and display name.
/// </summary>
public class SphericityWithoutHolesFeatureDescriptor : FeatureDescriptor<SphericityFeature>,
    ICachableFeatureDescriptor<SphericityFeature>
{
    public const string ID = "calnera.analysis.features.sphericity-without-holes";

    public SphericityWithoutHolesFeatureDescriptor() : base(ID, "Sphericity (Filled Holes)")
    {
        // Adds this descriptor to the "WithoutHoles" category, together with the filled-hole
        // surface area descriptor.
        Categories = ["WithoutHoles"];
    }

    public override string Group => "Segments";
    public bool PixelSizeBased => true;

    public override ObjectParts GetRequiredParts()
    {
        return ObjectParts.Shape | ObjectParts.Volume | ObjectParts.Area;
    }

    public override bool IsObjectSupported(Byte objectTypeID)
    {
        return objectTypeID == StorageObjectType.StorageMask;
    }

    public override SphericityFeature? CreateInstance(IFeatureContext context, Int64 objectId, CancellationToken token)
    {
        return FeatureCache.Instance.GetFeature(this, objectId, context, token);
    }


    /// <summary>
    /// 24 value => 3*double (8 byte each)
    /// </summary>
    public Byte[]? CalculateCacheValue(IFeatureContext context, StorageObject? storageObject, CancellationToken token)
    {
        if(storageObject == null)
        {
            return null;
        }

        if(storageObject.NumericTypeId != StorageObjectType.StorageMask && storageObject.NumericTypeId != StorageObjectType.ImageMetaMask)
        {
            return null;
        }

        var pixelSize = context.GetPixelSize(storageObject);
        // Filling inclusions first means internal cavities add to neither volume nor surface area.
        // This usually raises sphericity compared with the plain descriptor for hollow objects.
        var regionMask = RegionMaskOperations3D.FillInclusions(storageObject.GetRegionMask(), false, token);

        var volume = regionMask.GetVoxelCount() * pixelSize.X * pixelSize.Y * pixelSize.Z;
        var surfaceArea = SurfaceAreaFeatureDescriptor.CalculateSurfaceArea(regionMask, pixelSize);
        MarchingCubesBasedFeatureCalculator.CalculateMarchingCubeFeature(regionMask, pixelSize, token, out var meshVolume, out var meshSurfaceArea);

        var voxelSphericity = Math.Pow(Math.PI, 1.0 / 3.0) * Math.Pow(6 * volume, 2.0 / 3.0) / surfaceArea;
        var meshSphericity = Math.Pow(Math.PI, 1.0 / 3.0) * Math.Pow(6 * meshVolume, 2.0 / 3.0) / meshSurfaceArea;


        return ValueConverter.GetBytes(voxelSphericity, meshSphericity, meshVolume);
    }

    public SphericityFeature? CreateFeatureFromCacheValue(IFeatureContext context, Int64 objectId, Byte[]? cacheValue)
    {
        if(cacheValue == null)
        {
            return null;
        }

        if(cacheValue.Length != 3 * sizeof(double))
        {
            return null;
        }

        var voxelSphericity = ValueConverter.ToDouble(cacheValue, 0);
        var meshSphericity = ValueConverter.ToDouble(cacheValue, 8);
        var volume = ValueConverter.ToDouble(cacheValue, 16);

        return new SphericityFeature()
        {
            VoxelSphericity = voxelSphericity,
            MeshSphericity = meshSphericity,
            Volume = units.Volume.CubicMicroMeters(volume).Value,
        };
    }

    public SphericityFeature? CalculateFeature(IFeatureContext context, Int64 objectId, CancellationToken token)
    {
        var storageObject = context.GetObject(objectId);
        if(storageObject == null)
        {
            return null;
        }

        if(storageObject.NumericTypeId != StorageObjectType.StorageMask && storageObject.NumericTypeId != StorageObjectType.ImageMetaMask)
        {
            return null;
        }

        var pixelSize = context.GetPixelSize(storageObject);
        var regionMask = RegionMaskOperations3D.FillInclusions(storageObject.GetRegionMask(), false, token);

        var volume = regionMask.GetVoxelCount() * pixelSize.X * pixelSize.Y * pixelSize.Z;
        var surfaceArea = SurfaceAreaFeatureDescriptor.CalculateSurfaceArea(regionMask, pixelSize);
        MarchingCubesBasedFeatureCalculator.CalculateMarchingCubeFeature(regionMask, pixelSize, token, out var meshVolume, out var meshSurfaceArea);

        var voxelSphericity = Math.Pow(Math.PI, 1.0 / 3.0) * Math.Pow(6 * volume, 2.0 / 3.0) / surfaceArea;
        var meshSphericity = Math.Pow(Math.PI, 1.0 / 3.0) * Math.Pow(6 * meshVolume, 2.0 / 3.0) / meshSurfaceArea;

        return new SphericityFeature()
        {
            VoxelSphericity = voxelSphericity,
            MeshSphericity = meshSphericity,
            Volume = units.Volume.CubicMicroMeters(meshVolume).Value,
        };
    }
}
