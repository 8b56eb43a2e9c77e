using System;
using System.Buffers;

using calnera.ImageAbstraction;
using calnera.objectstore.features;
using calnera.objectstore.regionmask;
using calnera.units;

namespace calnera.objectstore.featureprovider;

/// <summary>
/// This feature implements the Feret values of the Z projection in pixel units
/// </summary>
public class FeretProjectionZPixelFeatureDescriptor : FeatureDescriptor<FeretProjectionZPixelFeature>, ICachableFeatureDescriptor<FeretProjectionZPixelFeature>
{
    #region Constants
    /// <summary>Feature ID</summary>
    public const string ID = "calnera.analysis.features.feret-projected-pixel";

    /// <summary>
    /// Stored as the first byte of every cache value; bump it whenever the field list or order
    /// changes so that older cached bytes fail validation instead of being read into the wrong
    /// fields.
    /// </summary>
    private const byte CurrentVersion = 1;

    /// <summary>
    /// One version byte plus sixteen doubles of 8 bytes each, 129 bytes in all; this must match the
    /// argument count in CalculateCacheValue and the number of GetDouble calls in
    /// CreateFeatureFromCacheValue.
    /// </summary>
    private const int ResultSize =
        1 // Version
        + 8 // FeretMax
        + 8 // FeretPerpendicularMax
        + 8 // AngleMax
        + 8 // CenterXMax
        + 8 // CenterYMax
        + 8 // FeretMin
        + 8 // FeretPerpendicularMin
        + 8 // AngleMin
        + 8 // CenterXMin
        + 8 // CenterYMin
        + 8 // FeretMinBoundingBox
        + 8 // FeretPerpendicularMinBoundingBox
        + 8 // AngleMinBoundingBox
        + 8 // CenterXMinBoundingBox
        + 8 // CenterYMinBoundingBox
        + 8 // Roundness
        ;
    #endregion


    #region Constructor
    /// <summary>
    /// Initializes a new instance of the <see cref="FeretProjectionZPixelFeatureDescriptor" /> class.
    /// </summary>
    public FeretProjectionZPixelFeatureDescriptor()
        : base(ID, "Feret Projection (XY/Z, Pixel)")
    {
        // Lists this feature under the advanced category only; the computation is unaffected.
        Categories = new[] { "Advanced" };
    }
    #endregion


    #region IFeatureDescriptor implementation
    /// <summary>Feature Group</summary>
    public override string Group => "Segments";
    #endregion

    #region IFeatureDescriptor implementation

#pragma warning disable NX9998
    /// <summary>Whether the feature depends on the pixel size</summary>
    public bool PixelSizeBased => false;
#pragma warning restore NX9998

    /// <summary>Whether this feature is supported for the passed object type id.</summary>
    /// <param name="objectTypeID">Object type id of object to ask.</param>
    /// <returns>A value indicating whether this feature is supported.</returns>
    public override bool IsObjectSupported(byte objectTypeID) => objectTypeID == (byte) KnownObjectType.Voxel ? true : false;

    /// <summary>Which parts of feature container are required to calculate features of this feature descriptor. This allows optimization to not calculate BBox, Center of mass, pixel and voxel count if not needed, for examples.</summary>
    /// <returns>The feature container parts, which are required for calculation of this feature (ie. ObjectParts.Statistic).</returns>
    public override ObjectParts GetRequiredParts() => ObjectParts.Geometries;

    /// <summary>Creates a new feature instance.</summary>
    /// <param name="context">Feature context, which can access the object data.</param>
    /// <param name="objectId">Id of analysis object to access.</param>
    /// <param name="token">Cancellation token, which should be checked for cancelation, if calculation is time consuming.</param>
    /// <returns>Calculated feature instance or null in case of any error.</returns>
    public override FeretProjectionZPixelFeature CreateInstance(IFeatureContext context, long objectId, System.Threading.CancellationToken token)
    {
        // Goes through the shared cache, which either decodes stored bytes or calls
        // CalculateCacheValue; the result is null whenever the calculation returns null.
        return FeatureCache.Instance.GetFeature<FeretProjectionZPixelFeature>(this, objectId, context, token);
    }
    #endregion

    #region ICachableFeatureDescriptor implementation
    /// <summary>Calculates the cache value.</summary>
    /// <param name="context">The feature context.</param>
    /// <param name="storageObject">The object.</param>
    /// <param name="token">The cancellation token.</param>
    /// <returns>The calculate cache value or null.</returns>
    public byte[] CalculateCacheValue(IFeatureContext context, StorageObject storageObject, System.Threading.CancellationToken token)
    {
        // Always recomputes from the object; the cache decides whether this method is called at
        // all.
        FeretProjectionZPixelFeature? feature = CalculateFeature(context, storageObject.Id, token);
        if (feature == null)
            return null;

        // The argument order is the cache layout; it must match the read order in
        // CreateFeatureFromCacheValue exactly, because the doubles carry no field names.
        return utils.ValueConverter.GetBytes(CurrentVersion, feature.FeretMax, feature.FeretPerpendicularMax, feature.AngleMax,
            feature.CenterXMax, feature.CenterYMax, feature.FeretMin, feature.FeretPerpendicularMin, feature.AngleMin, feature.CenterXMin,
            feature.CenterYMin, feature.FeretMinBoundingBox, feature.FeretPerpendicularMinBoundingBox, feature.AngleMinBoundingBox,
            feature.CenterXMinBoundingBox, feature.CenterYMinBoundingBox, feature.Roundness);
    }

    /// <summary>Creates the feature from cached value.</summary>
    /// <param name="context">The context.</param>
    /// <param name="objectId">Object id.</param>
    /// <param name="cacheValue">The cache value.</param>
    /// <returns></returns>
    public FeretProjectionZPixelFeature CreateFeatureFromCacheValue(IFeatureContext context, long objectId, byte[] cacheValue)
    {
        // The extractor checks the version byte and the expected size; a stale or truncated value
        // yields null here rather than wrong numbers.
        utils.ValueExtractor value = new(cacheValue, CurrentVersion, ResultSize);
        if (!value.IsValid)
            return null;

        // Object initializers run in textual order, so each GetDouble call reads the next 8 bytes
        // in the same sequence that was written.
        return new FeretProjectionZPixelFeature
        {
            FeretMax = value.GetDouble(),
            FeretPerpendicularMax = value.GetDouble(),
            AngleMax = value.GetDouble(),
            CenterXMax = value.GetDouble(),
            CenterYMax = value.GetDouble(),
            FeretMin = value.GetDouble(),
            FeretPerpendicularMin = value.GetDouble(),
            AngleMin = value.GetDouble(),
            CenterXMin = value.GetDouble(),
            CenterYMin = value.GetDouble(),
            FeretMinBoundingBox = value.GetDouble(),
            FeretPerpendicularMinBoundingBox = value.GetDouble(),
            AngleMinBoundingBox = value.GetDouble(),
            CenterXMinBoundingBox = value.GetDouble(),
            CenterYMinBoundingBox = value.GetDouble(),
            Roundness = value.GetDouble()
        };
    }

    /// <summary>Internal method to calculate the feature, without using a cache.</summary>
    /// <param name="context">Feature context, which can access the object data.</param>
    /// <param name="objectId">Id of analysis object to access.</param>
    /// <param name="token">Cancellation token, which should be checked for cancelation, if calculation is time consuming.</param>
    /// <returns>Calculated object instance or null in case of any error.</returns>
    public FeretProjectionZPixelFeature? CalculateFeature(IFeatureContext context, long objectId, System.Threading.CancellationToken token)
    {
        var storageObject = context.GetObject(objectId);
        if (storageObject == null)
            return null;

        // Track and cluster voxel objects are rejected even though IsObjectSupported already
        // restricts the descriptor to plain voxel objects.
        if (storageObject.NumericTypeId is (byte) KnownObjectType.TrackVoxel or (byte) KnownObjectType.ClusterVoxel)
            return null;

        var geometryCollection = storageObject.Geometries;
        // An object without geometries has no region to project, so no feature is produced.
        if (geometryCollection.Count == 0)
            return null;

        // The default pixel size is used on purpose so every value comes out in pixel units,
        // whatever the calibration of the image, which is why PixelSizeBased is false.
        var pixelSize = PixelSize.Default;

        // Collapses the 3D mask along Z, so a pixel counts once however many slices it covers.
        var mask2D = storageObject.GetRegionMask().ZProjection();
        // Area of the projected outline in pixel units; with the default pixel size this is the
        // projected pixel count.
        var surfaceArea = pixelSize.X * pixelSize.Y * mask2D.GetVoxelCount();

        // caclulate feret values
        FeretProjectionZFeatureDescriptor.CalculateFerets(mask2D, pixelSize, out Feret maxFeret, out Feret minFeret, out Feret minFeretBoundingBox);
        // For the minimum Feret, Length and LengthPerpendicular are swapped and MinAngle is used,
        // unlike the max and bounding-box Ferets.
        return new FeretProjectionZPixelFeature
        {
            FeretMax = maxFeret.Length,
            FeretPerpendicularMax = maxFeret.LengthPerpendicular,
            AngleMax = Angle.RadiansHalfAngle(-maxFeret.Angle).Value,
            CenterXMax = maxFeret.CenterX,
            CenterYMax = maxFeret.CenterY,
            FeretMin = minFeret.LengthPerpendicular,
            FeretPerpendicularMin = minFeret.Length,
            AngleMin = Angle.RadiansHalfAngle(-minFeret.MinAngle).Value,
            CenterXMin = minFeret.CenterX,
            CenterYMin = minFeret.CenterY,

            FeretMinBoundingBox = minFeretBoundingBox.Length,
            FeretPerpendicularMinBoundingBox = minFeretBoundingBox.LengthPerpendicular,
            AngleMinBoundingBox = Angle.RadiansHalfAngle(-minFeretBoundingBox.Angle).Value,
            CenterXMinBoundingBox = minFeretBoundingBox.CenterX,
            CenterYMinBoundingBox = minFeretBoundingBox.CenterY,

            Roundness = surfaceArea * 4 / (Math.PI * maxFeret.Length * maxFeret.Length),
        };
    }
    #endregion
}
