/*
 * Measures segment volume. The cache holds only the voxel count, and CreateFeatureFromCacheValue
 * rebuilds volume and relative volume from that count and the object's document scope each time
 * they are read. The cached value therefore does not depend on pixel size, which is why
 * PixelSizeBased is false. CalculateFeature takes the same route directly, so both paths depend on
 * VolumeCalculator for the conversion.
 */
using calnera.objectstore.features;
using calnera.objectstore.featureprovider.utils;
using calnera.ImageAbstraction;

namespace calnera.objectstore.featureprovider;

public class VolumeFeatureDescriptor : FeatureDescriptor<VolumeFeature>, ICachableFeatureDescriptor<VolumeFeature>
{
    public const string ID = "calnera.analysis.features.volume";

    public VolumeFeatureDescriptor () : base(ID, "Volume")
    {
    }

    public override String Group
    {
        get { return "Segments"; }
    }

    public Boolean PixelSizeBased
    {
        get { return false; }
    }

    public override ObjectParts GetRequiredParts ()
    {
        return ObjectParts.Min | ObjectParts.Max | ObjectParts.RowData;
    }

    public override Boolean IsObjectSupported (Byte objectTypeID)
    {
        // Only objects of type Segment are supported.
        return objectTypeID == ObjectTypes.Segment;
    }

    public override VolumeFeature CreateInstance (IFeatureContext context, Int64 objectId, CancellationToken token)
    {
        return FeatureCache.Instance.GetFeature<VolumeFeature> (this, objectId, context, token);
    }

    public Byte[] CalculateCacheValue (IFeatureContext context, StorageObject storageObject, CancellationToken token)
    {
        // When VolumeCalculator cannot produce a voxel count, nothing is cached and null is
        // returned.
        if (!VolumeCalculator.GetVoxelCount (storageObject, false, token, out var voxelCount))
            return null;

        // The cache record is the single Int64 voxel count, which is 8 bytes.
        return ValueConverter.GetBytes (voxelCount);
    }

    public VolumeFeature CreateFeatureFromCacheValue (IFeatureContext context, Int64 objectId, Byte[] cacheValue)
    {
        if (cacheValue == null)
            return null;

        var scope = context.GetDocumentScope (objectId);
        var voxelCount = ValueConverter.ToInt64 (cacheValue);
        // Volume and relative volume are derived here from the count and the current document
        // scope, so they are not taken from the cache.
        return VolumeCalculator.GetVolume (voxelCount, scope);
    }

    public VolumeFeature CalculateFeature (IFeatureContext context, Int64 objectId, CancellationToken token)
    {
        var storageObject = context.GetObject (objectId);
        if (!VolumeCalculator.GetVoxelCount (storageObject, false, token, out var voxelCount))
            return null;

        // The document scope is looked up from the loaded object rather than from its ID, which is
        // how the cached path does it.
        return VolumeCalculator.GetVolume (voxelCount, context.GetDocumentScope (storageObject));
    }
}
