/*
 * Computes the largest sphere inscribed in a segment's region mask and reports it in raw pixel
 * coordinates. The two descriptors differ in their ID, name and categories, and the second fills
 * the mask's inclusions before the search. Both pass PixelSize.Default to
 * InnerSphereFeatureDescriptor.CalculateSphere and copy its result with no unit conversion and no
 * half-pixel shift. CreateInstance goes through the shared FeatureCache; CalculateCacheValue and
 * CreateFeatureFromCacheValue encode and decode the four values as bytes, while CalculateFeature
 * computes them directly. Both produce the InnerSpherePixelFeature record.
 */
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using calnera.ImageAbstraction;
using calnera.objectstore.features;
using calnera.objectstore.featureprovider.utils;
using calnera.objectstore.regionmask;

namespace calnera.objectstore.featureprovider;

/// <summary>
///     Descriptor for inner sphere features in pixel space (no unit conversion).
///     Use the <see cref="InnerSpherePixelWithoutHolesFeatureDescriptor"/> feature
///     with holes filled.
/// </summary>
public class InnerSpherePixelFeatureDescriptor : FeatureDescriptor<InnerSpherePixelFeature>,
                                                 ICachableFeatureDescriptor<
                                                     InnerSpherePixelFeature> {
    public const string ID = "calnera.analysis.features.inner-sphere-pixel";

    public InnerSpherePixelFeatureDescriptor()
        : base(
            ID, "Maximum Inscribed Sphere (Pixel)") {
        Categories = ["Advanced"];
    }

    public override string Group => "Segments";
    /// <summary>
    /// False: the sphere is computed with PixelSize.Default rather than the object's own pixel
    /// size, and only the Geometry part is requested.
    /// </summary>
    public bool PixelSizeBased => false;

    /// <inheritdoc />
    public override ObjectParts GetRequiredParts() => ObjectParts.Geometry;

    /// <inheritdoc />
    public override bool IsObjectSupported(byte objectTypeID) =>
        objectTypeID == ObjectTypes.Segment;

    /// <inheritdoc />
    public override InnerSpherePixelFeature CreateInstance(
        IFeatureContext context, long objectId, CancellationToken token) =>
        FeatureCache.Instance.GetFeature(this, objectId, context, token);

    /// <inheritdoc />
    public byte[] CalculateCacheValue(IFeatureContext context, StorageObject storageObject,
        CancellationToken token) {
        // A missing object, or one without geometries, yields null.
        if (storageObject is null || storageObject.Geometries.Count == 0)
            return null;

        // Takes the object's own combined mask instead of unioning geometries one by one; a null
        // or empty mask yields null.
        var mask = storageObject.GetRegionMask();
        if (mask is null)
            return null;

        if (mask.IsEmpty)
            return null;

        var sphere = InnerSphereFeatureDescriptor.CalculateSphere(mask,
            PixelSize.Default, // note that we do not apply any pixel size here
            token);

        // Cancellation and a failed search both give null, so no partial result is cached.
        if (token.IsCancellationRequested || sphere == null)
            return null;

        // Sphere values are copied unchanged, so an OriginX of 12 and a Radius of 3.5 are stored
        // as exactly those numbers.
        var centerX = sphere.OriginX;
        var centerY = sphere.OriginY;
        var centerZ = sphere.OriginZ;
        var radius = sphere.Radius;

        // Writes variant 1 and four doubles in the order center X, Y, Z, radius;
        // CreateFeatureFromCacheValue reads them back in that order.
        return ValueConverter.GetBytes(1, [centerX, centerY, centerZ, radius]);
    }

    /// <inheritdoc />
    public InnerSpherePixelFeature CreateFeatureFromCacheValue(IFeatureContext context,
        long objectId, byte[] cacheValue) {
        var reader = new ValueExtractor(cacheValue, 1, 33); // variant + 4 doubles = 33 bytes
        // If the bytes do not pass the ValueExtractor check, null is returned before any read.
        if (!reader.IsValid)
            return null;

        // Read values directly in pixel space (no unit conversion)
        var centerX = reader.GetDouble();
        var centerY = reader.GetDouble();
        var centerZ = reader.GetDouble();
        var radius = reader.GetDouble();

        return new InnerSpherePixelFeature {
            CenterX = centerX,
            CenterY = centerY,
            CenterZ = centerZ,
            Radius = radius
        };
    }

    /// <inheritdoc />
    public InnerSpherePixelFeature CalculateFeature(IFeatureContext context, long objectId,
        CancellationToken token) {
        // Only a SegmentObject with at least one geometry passes; anything else yields null.
        if (context.GetObject(objectId) is not SegmentObject { Geometries.Count: > 0 } segment)
            return null;

        var mask = segment.GetRegionMask();
        if (mask is null)
            return null;

        if (mask.IsEmpty)
            return null;

        var sphere = InnerSphereFeatureDescriptor.CalculateSphere(mask,
            PixelSize.Default, // note that we do not apply any pixel size here
            token);

        // Cancellation and a missing sphere are both reported as null.
        if (token.IsCancellationRequested || sphere == null)
            return null;

        // Return values directly in pixel space (no unit conversion)
        var centerX = sphere.OriginX;
        var centerY = sphere.OriginY;
        var centerZ = sphere.OriginZ;
        var radius = sphere.Radius;

        return new InnerSpherePixelFeature {
            CenterX = centerX,
            CenterY = centerY,
            CenterZ = centerZ,
            Radius = radius
        };
    }
}

/// <summary>
///     Inner sphere features in pixel space (no unit conversion, holes filled).
///     All values are expressed in pixel coordinates rather than micrometers.
/// </summary>
public class InnerSpherePixelWithoutHolesFeatureDescriptor : FeatureDescriptor<
    InnerSpherePixelFeature>,
    ICachableFeatureDescriptor<InnerSpherePixelFeature> {
    public const string ID = "calnera.analysis.features.inner-sphere-pixel-without-holes";

    public InnerSpherePixelWithoutHolesFeatureDescriptor()
        : base(
            ID, "Maximum Inscribed Sphere (Pixel, Filled Holes)") {
        Categories = ["Advanced", "WithoutHoles"];
    }

    public override string Group => "Segments";
    public bool PixelSizeBased => false;

    /// <inheritdoc />
    public override ObjectParts GetRequiredParts() => ObjectParts.Geometry;

    /// <inheritdoc />
    public override bool IsObjectSupported(byte objectTypeID) =>
        objectTypeID == ObjectTypes.Segment;

    /// <inheritdoc />
    public override InnerSpherePixelFeature CreateInstance(
        IFeatureContext context, long objectId, CancellationToken token) =>
        FeatureCache.Instance.GetFeature(this, objectId, context, token);

    /// <inheritdoc />
    public byte[] CalculateCacheValue(IFeatureContext context, StorageObject storageObject,
        CancellationToken token) {
        if (storageObject is null || storageObject.Geometries.Count == 0)
            return null;

        // A null or empty mask stops here, before the fill runs.
        var mask = storageObject.GetRegionMask();
        if (mask is null)
            return null;

        if (mask.IsEmpty)
            return null;

        // Fill holes before computing the sphere
        mask = mask.FillInclusions(is2D: false, token: token);
        // The fill receives the token; if the token is cancelled afterward, null is returned
        // before the sphere search starts.
        if (token.IsCancellationRequested)
            return null;

        // The search runs on the filled mask, so holes the fill closed count as inside the
        // segment.
        var sphere = InnerSphereFeatureDescriptor.CalculateSphere(mask,
            PixelSize.Default, // note that pixel size is not used
            token);

        if (token.IsCancellationRequested || sphere == null)
            return null;

        // Return values directly in pixel space (no unit conversion)
        var centerX = sphere.OriginX;
        var centerY = sphere.OriginY;
        var centerZ = sphere.OriginZ;
        var radius = sphere.Radius;

        // Uses the same variant and four-double layout as InnerSpherePixelFeatureDescriptor.
        return ValueConverter.GetBytes(1, [centerX, centerY, centerZ, radius]);
    }

    /// <inheritdoc />
    public InnerSpherePixelFeature CreateFeatureFromCacheValue(IFeatureContext context,
        long objectId, byte[] cacheValue) {
        var reader = new ValueExtractor(cacheValue, 1, 33); // variant + 4 doubles = 33 bytes
        // If the bytes fail the layout check, null is returned without reading.
        if (!reader.IsValid)
            return null;

        // Read values directly in pixel space (no unit conversion)
        var centerX = reader.GetDouble();
        var centerY = reader.GetDouble();
        var centerZ = reader.GetDouble();
        var radius = reader.GetDouble();

        return new InnerSpherePixelFeature {
            CenterX = centerX,
            CenterY = centerY,
            CenterZ = centerZ,
            Radius = radius
        };
    }

    /// <inheritdoc />
    public InnerSpherePixelFeature CalculateFeature(IFeatureContext context, long objectId,
        CancellationToken token) {
        // Same gate as the first descriptor: the object must be a SegmentObject with at least one
        // geometry.
        if (context.GetObject(objectId) is not SegmentObject { Geometries.Count: > 0 } segment)
            return null;

        var mask = segment.GetRegionMask();
        if (mask is null)
            return null;

        if (mask.IsEmpty)
            return null;

        // Fill holes before computing the sphere
        mask = mask.FillInclusions(is2D: false, token: token);
        // Cancellation during or after the fill ends the computation with null.
        if (token.IsCancellationRequested)
            return null;

        var sphere = InnerSphereFeatureDescriptor.CalculateSphere(mask,
            PixelSize.Default, // note that pixel size is not applied
            token);

        if (token.IsCancellationRequested || sphere == null)
            return null;

        // Return values directly in pixel space (no unit conversion)
        var centerX = sphere.OriginX;
        var centerY = sphere.OriginY;
        var centerZ = sphere.OriginZ;
        var radius = sphere.Radius;

        return new InnerSpherePixelFeature {
            CenterX = centerX,
            CenterY = centerY,
            CenterZ = centerZ,
            Radius = radius
        };
    }
}

[GenerateIndexAccessor]
public partial record InnerSpherePixelFeature : IFeature {
    /// <summary>
    /// Unitless members keep values in pixels, unlike the length members of InnerSphereFeature;
    /// indices 0 to 4 fix the member order.
    /// </summary>
    [UnitlessFeatureMember("Center X", 0, ValueDataType.Double)]
    public double CenterX { get; init; }

    [UnitlessFeatureMember("Center Y", 1, ValueDataType.Double)]
    public double CenterY { get; init; }

    [UnitlessFeatureMember("Center Z", 2, ValueDataType.Double)]
    public double CenterZ { get; init; }

    [UnitlessFeatureMember("Radius", 3, ValueDataType.Double)]
    public double Radius { get; init; }

    /// <summary>
    /// Derived, never cached: a radius of 3.5 pixels gives a diameter of 7.
    /// </summary>
    [UnitlessFeatureMember("Diameter", 4, ValueDataType.Double)]
    public double Diameter => 2 * Radius;
}
