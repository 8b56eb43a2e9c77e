/*
 * Measures the outer surface area of 3D mask objects in two ways, by summing exposed voxel faces
 * and by building a marching-cubes mesh, and returns both as a SurfaceAreaFeature. As with the
 * sphericity descriptors, CreateInstance goes through the shared FeatureCache, the cache methods
 * write and read a 16-byte record, and CalculateFeature measures directly. The static
 * CalculateSurfaceArea is also called by the sphericity descriptors, so it is shared. The second
 * descriptor fills enclosed holes before measuring.
 */
using calnera.ImageAbstraction;
using calnera.objectstore.features;
using calnera.objectstore.featureprovider.utils;
using calnera.objectstore.regionmask;

namespace calnera.objectstore.featureprovider;

[GenerateIndexAccessor]
public partial record SurfaceAreaFeature : IFeature
{
    [AreaFeatureMember("Surface Area (Voxel)", 0)]
    public required double VoxelArea { get; init; }

    [AreaFeatureMember("Surface Area (Mesh)", 1)]
    public required double MeshArea { get; init; }
}

/// <summary>
/// Measures the mask as stored. Its static CalculateSurfaceArea gives the voxel-face area used here
/// and by both sphericity descriptors.
/// </summary>
public class SurfaceAreaFeatureDescriptor : FeatureDescriptor<SurfaceAreaFeature>,
    ICachableFeatureDescriptor<SurfaceAreaFeature>
{
    public const string ID = "calnera.analysis.features.surface-area";

    public SurfaceAreaFeatureDescriptor() : base(ID, "Surface Area") { }

    public override string Group => "Segments";

    public bool PixelSizeBased => true;

    public override ObjectParts GetRequiredParts()
    {
        return ObjectParts.Shape | ObjectParts.Volume | ObjectParts.Area;
    }

    public override bool IsObjectSupported(Byte objectTypeID)
    {
        // Only StorageMask is reported as supported, although the calculation methods also accept
        // ImageMetaMask.
        return objectTypeID == StorageObjectType.StorageMask;
    }

    public override SurfaceAreaFeature? CreateInstance(IFeatureContext context, Int64 objectId, CancellationToken token)
    {
        // Uses the shared FeatureCache with this descriptor; CalculateFeature is the uncached
        // equivalent.
        return FeatureCache.Instance.GetFeature(this, objectId, context, token);
    }

    /// <summary>
    /// 16 value = 2*double (8 byte each)
    /// </summary>
    public Byte[]? CalculateCacheValue(IFeatureContext context, StorageObject? storageObject, CancellationToken token)
    {
        if(storageObject == null)
        {
            return null;
        }

        // Objects that are neither mask kind produce null instead of cache bytes.
        if(storageObject.NumericTypeId != StorageObjectType.StorageMask && storageObject.NumericTypeId != StorageObjectType.ImageMetaMask)
        {
            return null;
        }

        var pixelSize = context.GetPixelSize(storageObject);
        var regionMask = storageObject.GetRegionMask();

        var voxelSurfaceArea = CalculateSurfaceArea(regionMask, pixelSize);
        // Only the mesh surface area is kept, and the mesh volume is discarded.
        MarchingCubesBasedFeatureCalculator.CalculateMarchingCubeFeature(regionMask, pixelSize, token, out _, out var meshSurfaceArea);

        // The byte layout is voxel area at offset 0 and mesh area at offset 8.
        return ValueConverter.GetBytes(voxelSurfaceArea, meshSurfaceArea);
    }

    public SurfaceAreaFeature? CreateFeatureFromCacheValue(IFeatureContext context, Int64 objectId, Byte[]? cacheValue)
    {
        if(cacheValue == null)
        {
            return null;
        }

        // Any length other than 16 bytes gives null, which keeps both fixed-offset reads inside
        // the array.
        if(cacheValue.Length != 2 * sizeof(double))
        {
            return null;
        }

        var voxelSurfaceArea = ValueConverter.ToDouble(cacheValue, 0);
        var meshSurfaceArea = ValueConverter.ToDouble(cacheValue, 8);

        return new SurfaceAreaFeature()
        {
            VoxelArea = units.Area.SquareMicroMeters(voxelSurfaceArea).Value,
            MeshArea = units.Area.SquareMicroMeters(meshSurfaceArea).Value,
        };
    }

    /// <summary>
    /// Runs the same checks and measurements as CalculateCacheValue but returns the record directly
    /// without caching.
    /// </summary>
    public SurfaceAreaFeature? CalculateFeature(IFeatureContext context, Int64 objectId, CancellationToken token)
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

        var voxelSurfaceArea = CalculateSurfaceArea(regionMask, pixelSize);
        MarchingCubesBasedFeatureCalculator.CalculateMarchingCubeFeature(regionMask, pixelSize, token, out _, out var meshSurfaceArea);

        return new SurfaceAreaFeature()
        {
            VoxelArea = units.Area.SquareMicroMeters(voxelSurfaceArea).Value,
            MeshArea = units.Area.SquareMicroMeters(meshSurfaceArea).Value,
        };
    }

    /// <summary>
    /// Adds up the area of every voxel face that lies between inside and outside. Side faces come
    /// from the in-plane perimeter of each slice, and top and bottom faces from voxels that differ
    /// between neighbouring slices. The result is in physical units through pixelSize.
    /// </summary>
    public static Double CalculateSurfaceArea(RegionMask3D mask, PixelSize pixelSize)
    {
        var xyArea = 0.0d;
        var zFaces = 0L;

        // The loop starts one slice below Z1 and compares each slice with the one above, so it
        // runs up to the comparison of Z2 with Z2+1. Taken with the slices just outside the Z1..Z2
        // range as empty, this counts the bottom cap of slice Z1 and the top cap of slice Z2.
        for(var z = mask.Z1 - 1; z <= mask.Z2; z++)
        {
            xyArea += ProjectionZFeatureDescriptor.CalculateCircumference(mask.GetRegionMask(z), pixelSize);
            // A voxel set in only one of two neighbouring slices has an exposed horizontal face
            // between them, so the size of the symmetric difference is the number of such faces.
            zFaces += RegionMaskOperations.SymmetricDifference(mask.GetRegionMask(z), mask.GetRegionMask(z + 1)).GetVoxelCount();
        }

        // In-plane perimeter times slice thickness gives the side wall area, and each horizontal
        // face adds X·Y. For example, one unit voxel gives zFaces = 2; if CalculateCircumference
        // returns 4 for it, the area is 4·1 + 2·1 = 6.
        return xyArea * pixelSize.Z + zFaces * pixelSize.X * pixelSize.Y;
    }
}

/// <summary>
/// Same as SurfaceAreaFeatureDescriptor, but measures the mask after its enclosed inclusions are
/// filled, so the surfaces of internal cavities are left out.
/// </summary>
public class SurfaceAreaWithoutHolesFeatureDescriptor : FeatureDescriptor<SurfaceAreaFeature>,
    ICachableFeatureDescriptor<SurfaceAreaFeature>
{
    public const string ID = "calnera.analysis.features.surface-area-without-holes";

    public SurfaceAreaWithoutHolesFeatureDescriptor() : base(ID, "Surface Area (Filled Holes)")
    {
        // Puts this descriptor in the "WithoutHoles" category, together with the filled-hole
        // sphericity descriptor.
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

    public override SurfaceAreaFeature? CreateInstance(IFeatureContext context, Int64 objectId, CancellationToken token)
    {
        return FeatureCache.Instance.GetFeature(this, objectId, context, token);
    }

    /// <summary>
    /// 16 value = 2*double (8 byte each)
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
        // Inclusions are filled before both measurements, so the voxel and mesh areas describe the
        // same filled shape.
        var regionMask = RegionMaskOperations3D.FillInclusions(storageObject.GetRegionMask(), false, token);

        var voxelSurfaceArea = SurfaceAreaFeatureDescriptor.CalculateSurfaceArea(regionMask, pixelSize);
        MarchingCubesBasedFeatureCalculator.CalculateMarchingCubeFeature(regionMask, pixelSize, token, out _, out var meshSurfaceArea);

        return ValueConverter.GetBytes(voxelSurfaceArea, meshSurfaceArea);
    }

    public SurfaceAreaFeature? CreateFeatureFromCacheValue(IFeatureContext context, Int64 objectId, Byte[]? cacheValue)
    {
        if(cacheValue == null)
        {
            return null;
        }

        if(cacheValue.Length != 2 * sizeof(double))
        {
            return null;
        }

        var voxelSurfaceArea = ValueConverter.ToDouble(cacheValue, 0);
        var meshSurfaceArea = ValueConverter.ToDouble(cacheValue, 8);

        return new SurfaceAreaFeature()
        {
            VoxelArea = units.Area.SquareMicroMeters(voxelSurfaceArea).Value,
            MeshArea = units.Area.SquareMicroMeters(meshSurfaceArea).Value,
        };
    }

    public SurfaceAreaFeature? CalculateFeature(IFeatureContext context, Int64 objectId, CancellationToken token)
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
        // Fills inclusions the same way as the cached path, so the direct result and the cached
        // result agree.
        var regionMask = RegionMaskOperations3D.FillInclusions(storageObject.GetRegionMask(), false, token);

        var voxelSurfaceArea = SurfaceAreaFeatureDescriptor.CalculateSurfaceArea(regionMask, pixelSize);
        MarchingCubesBasedFeatureCalculator.CalculateMarchingCubeFeature(regionMask, pixelSize, token, out _, out var meshSurfaceArea);

        return new SurfaceAreaFeature()
        {
            VoxelArea = units.Area.SquareMicroMeters(voxelSurfaceArea).Value,
            MeshArea = units.Area.SquareMicroMeters(meshSurfaceArea).Value,
        };
    }
}
