/*
 * Computes a segment's volume with its holes filled, as a feature whose value can be cached.
 * CreateInstance hands the request to the shared FeatureCache. The two cache methods split the
 * work: CalculateCacheValue stores only the raw voxel count, and CreateFeatureFromCacheValue turns
 * that count into a volume using the object's document scope. CalculateFeature does both steps at
 * once without any cached bytes.
 */
using calnera.objectstore.features;
using calnera.objectstore.featureprovider.utils;
using calnera.ImageAbstraction;

namespace calnera.objectstore.featureprovider;

public class VolumeWithoutHolesFeatureDescriptor : FeatureDescriptor<VolumeFeature>, ICachableFeatureDescriptor<VolumeFeature>
{
    public const string ID = "calnera.analysis.features.volume-without-holes";

    public VolumeWithoutHolesFeatureDescriptor () : base(ID, "Volume (Filled Holes)")
    {
        this.Categories = new string[] { "WithoutHoles" };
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
        // Min, Max and RowData are the object parts the voxel counting reads.
        return ObjectParts.Min | ObjectParts.Max | ObjectParts.RowData;
    }

    public override Boolean IsObjectSupported (Byte objectTypeID)
    {
        return objectTypeID == ObjectTypes.Segment;
    }

    public override VolumeFeature CreateInstance (IFeatureContext context, Int64 objectId, CancellationToken token)
    {
        return FeatureCache.Instance.GetFeature<VolumeFeature> (this, objectId, context, token);
    }

    public Byte[] CalculateCacheValue (IFeatureContext context, StorageObject storageObject, CancellationToken token)
    {
        // If GetVoxelCount reports failure, the method returns null rather than a zero count.
        if (!VolumeCalculator.GetVoxelCount (storageObject, true, token, out var voxelCount))
            return null;

        // The count is stored as 8 little-endian bytes by ValueConverter.
        return ValueConverter.GetBytes (voxelCount);
    }

    public VolumeFeature CreateFeatureFromCacheValue (IFeatureContext context, Int64 objectId, Byte[] cacheValue)
    {
        var scope = context.GetDocumentScope (objectId);
        // Only the unscaled count is cached, so scaling by the document scope happens again on
        // each read.
        var voxelCount = ValueConverter.ToInt64 (cacheValue);
        return VolumeCalculator.GetVolume (voxelCount, scope);
    }

    public VolumeFeature CalculateFeature (IFeatureContext context, Int64 objectId, CancellationToken token)
    {
        var storageObject = context.GetObject (objectId);
        if (!VolumeCalculator.GetVoxelCount (storageObject, true, token, out var voxelCount))
            return null;

        return VolumeCalculator.GetVolume (voxelCount, context.GetDocumentScope (storageObject));
    }
}
