/*
 * Computes the largest circle inscribed in a segment's combined geometry after its holes are
 * filled, and delivers it as an InnerDiskFeature through the shared FeatureCache singleton.
 * CalculateCacheValue and CreateFeatureFromCacheValue encode and decode the center and radius as
 * bytes. CalculateFeature runs the same steps directly on an object fetched from the context. Both
 * computing paths union all geometry masks, fill inclusions, call
 * InnerDiskFeatureDescriptor.CalculateDisk and shift the origin by half a pixel.
 */
using calnera.ImageAbstraction;
using calnera.objectstore.features;
using calnera.objectstore.featureprovider.utils;
using calnera.objectstore.regionmask;
using System.Text;
using System.Threading;
using calnera.units;

namespace calnera.objectstore.featureprovider;

public class InnerDiskWithoutHolesFeatureDescriptor : FeatureDescriptor<InnerDiskFeature>,
                                                       ICachableFeatureDescriptor<InnerDiskFeature> {
    public const string ID = "calnera.analysis.features.inner-disk-without-holes";

    public InnerDiskWithoutHolesFeatureDescriptor()
        : base(
            ID,
            "Maximum Inscribed Circle Projection (XY/Z, Filled Holes)") {
        Categories = ["WithoutHoles"];
    }

    public override string Group => "Segments";
    /// <summary>
    /// True: the result depends on the object's pixel size, which both computing paths read through
    /// context.GetPixelSize.
    /// </summary>
    public bool PixelSizeBased => true;

    /// <inheritdoc />
    public override ObjectParts GetRequiredParts() => ObjectParts.Metadata | ObjectParts.Geometry;

    /// <inheritdoc />
    public override bool IsObjectSupported(byte objectTypeID) =>
        objectTypeID == ObjectTypes.Segment;

    /// <inheritdoc />
    public override InnerDiskFeature CreateInstance(
        IFeatureContext context, long objectId, CancellationToken token) =>
        FeatureCache.Instance.GetFeature(this, objectId, context, token);

    /// <inheritdoc />
    public byte[] CalculateCacheValue(
        IFeatureContext context, StorageObject storageObject,
        CancellationToken token) {
        // A missing object, or one with no geometries, yields null rather than a disk.
        if (storageObject is null || storageObject.Geometries.Count == 0)
            return null;

        // Starts from the empty mask and unions each geometry's mask into it, so a segment with
        // several geometries is treated as one region.
        var regions = RegionMask.Empty;
        foreach (var geometry in storageObject.Geometries) {
            var geometryMask = geometry.GetRegionMask();
            regions = regions.Union(geometryMask);
        }

        // If every geometry mask is empty, there is no area to inscribe a circle in.
        if (regions.IsEmpty)
            return null;

        // Fill holes before computing inscribed circle
        regions = regions.FillInclusions();
        // The token is checked only after the fill, and cancellation is reported as null, the same
        // as having no result.
        if (token.IsCancellationRequested)
            return null;

        // Calculate inscribed circle
        var pixelSize = context.GetPixelSize(storageObject);

        var circle = InnerDiskFeatureDescriptor.CalculateDisk(
            regions,
            pixelSize,
            token);
        if (token.IsCancellationRequested || circle == null)
            return null;

        // The disk origin is moved by half a pixel on each axis; for example OriginX 10.0 with a
        // pixel width of 0.2 gives a center X of 10.1.
        var centerX = circle.OriginX + 0.5 * pixelSize.X;
        var centerY = circle.OriginY + 0.5 * pixelSize.Y;
        var radius = circle.Radius;

        // Writes variant 1 followed by three doubles in the order center X, center Y, radius,
        // which the decoder reads back in the same order. Values are stored before
        // Length.Micrometers is applied; that step happens on decode.
        return ValueConverter.GetBytes(
            1,
            new[] { centerX, centerY, radius });
    }

    /// <inheritdoc />
    public InnerDiskFeature CreateFeatureFromCacheValue(
        IFeatureContext context,
        long objectId, byte[] cacheValue) {
        // Expects variant 1 and 1 + 3 × 8 = 25 bytes, matching what CalculateCacheValue writes;
        // when IsValid is false, null is returned without reading.
        var reader = new ValueExtractor(cacheValue, 1, 1 + 3 * 8);
        if (!reader.IsValid)
            return null;

        var centerX = reader.GetDouble();
        var centerY = reader.GetDouble();
        var radius = reader.GetDouble();

        // Applying Length.Micrometers here lets decoded values match CalculateFeature, which
        // converts before building the feature.
        return new InnerDiskFeature {
            CenterX = Length.Micrometers(centerX).Value,
            CenterY = Length.Micrometers(centerY).Value,
            Radius = Length.Micrometers(radius).Value
        };
    }

    /// <inheritdoc />
    public InnerDiskFeature CalculateFeature(
        IFeatureContext context, long objectId,
        CancellationToken token) {
        // Only a SegmentObject with at least one geometry passes; any other object, or none,
        // yields null.
        if (context.GetObject(objectId) is not SegmentObject { Geometries.Count: > 0 } segment)
            return null;

        var regions = RegionMask.Empty;
        foreach (var geometry in segment.Geometries) {
            var geometryMask = geometry.GetRegionMask();
            regions = regions.Union(geometryMask);
        }

        if (regions.IsEmpty)
            return null;

        // Fill holes before computing inscribed circle
        regions = regions.FillInclusions();
        if (token.IsCancellationRequested)
            return null;

        // Calculate inscribed circle
        var pixelSize = context.GetPixelSize(segment);

        var circle = InnerDiskFeatureDescriptor.CalculateDisk(
            regions,
            pixelSize,
            token);
        if (token.IsCancellationRequested || circle == null)
            return null;

        // Uses the same half-pixel shift as CalculateCacheValue, but applies the micrometer
        // conversion immediately instead of on decode.
        var centerX = Length.Micrometers(circle.OriginX + 0.5 * pixelSize.X).Value;
        var centerY = Length.Micrometers(circle.OriginY + 0.5 * pixelSize.Y).Value;
        var radius = Length.Micrometers(circle.Radius).Value;

        return new InnerDiskFeature {
            CenterX = centerX,
            CenterY = centerY,
            Radius = radius
        };
    }
}
