using System.Globalization;

namespace calnera.objectstore.features;

/// <summary>
/// Provides access to well known feature ids.
/// </summary>
public static class KnownFeatures
{
    /// <summary>
    /// The intensity of some objects.
    /// </summary>
    public const string Intensities = "calnera.analysis.features.intensities";

    /// <summary>
    /// The intensity centroid weighted by the competed intensities of one object
    /// </summary>
    public const string IntensityCentroid = "calnera.analysis.features.center-of-mass";

    /// <summary>
    /// The projected geometry of some objects.
    /// </summary>
    public const string ProjectedGeometry = "calnera.analysis.features.projected-geometry";

    /// <summary>
    /// The ids of all track segments this object contains.
    /// </summary>
    public const string TrackSegmentIds = "calnera.analysis.features.track-segment-ids";

    /// <summary>
    /// Actually just a container feature that can hold tags.
    /// </summary>
    public const string Tags = "calnera.analysis.features.tags";

    /// <summary>
    /// The type of the object.
    /// </summary>
    public const string Type = "calnera.analysis.features.type";

    /// <summary>
    /// The points of some objects as a array og points.
    /// </summary>
    public const string PointsForPolygons = "calnera.analysis.features.points";

    /// <summary>
    /// The object style.
    /// </summary>
    public const string ObjectStyle = "calnera.analysis.features.objectestyle";

    /// <summary>
    /// The stored object style
    /// </summary>
    public const string StoredObjectStyle = "calnera.analysis.features.storedobjectstyle";

    /// <summary>
    /// The frame this object is located on.
    /// </summary>
    public const string Frame = "calnera.analysis.features.frame";

    /// <summary>
    /// The plane this object is located on.
    /// </summary>
    public const string Plane = "calnera.analysis.features.plane";

    /// <summary>
    /// The count of children.
    /// </summary>
    public const string ChildCount = "calnera.analysis.features.childcount";

    /// <summary>
    /// The ids of the children.
    /// </summary>
    public const string ChildrenIds = "calnera.analysis.features.children-ids";

    /// <summary>
    /// The names of the children.
    /// </summary>
    public const string ChildrenNames = "calnera.analysis.features.children-names";

    /// <summary>
    /// The ids of the parents.
    /// </summary>
    public const string ParentIds = "calnera.analysis.features.parent-ids";

    /// <summary>
    /// The names of the parents.
    /// </summary>
    public const string ParentNames = "calnera.analysis.features.parent-names";

    /// <summary>
    /// The bounding box of the object in pixels.
    /// </summary>
    public const string BoundingBoxPixel = "calnera.analysis.features.bounding-rect";

    /// <summary>
    /// The bounding box of the object in world coordinates.
    /// </summary>
    public const string BoundingBoxWorld = "calnera.analysis.features.trail-bounding-rect";

    /// <summary>
    /// The objectstores well position feature.
    /// </summary>
    public const string WellPosition = "calnera.analysis.features.well";

    /// <summary>
    /// The Metadata Image feature
    /// </summary>
    public const string MetadataImage = "calnera.analysis.features.scope";
    /// <summary>
    /// The scope and CZI image metadata features are both listed among the export-only ids below.
    /// </summary>
    public const string MetadataImageCZI = "calnera.analysis.features.czi.metadata.image";

    /// <summary>
    /// Features that are always visible on object tables.
    /// </summary>
    public static FeatureValueReference[] FixedUIFeatures => [new FeatureValueReference("calnera.analysis.features.name", 0)];

    /// <summary>
    /// The default features that are visible on object tables.
    /// </summary>
    public static FeatureValueReference[] DefaultUIFeatures => [new FeatureValueReference(Type, 0), new FeatureValueReference("calnera.analysis.features.name", 0)];

    /// <summary>
    /// Features whose value can be exported.
    /// </summary>
    public static string[] ExportOnlyIds => [ProjectedGeometry, TrackSegmentIds, PointsForPolygons, WellPosition, MetadataImage, MetadataImageCZI];

    /// <summary>
    /// Features that aren't visible for customers.
    /// </summary>
    public static string[] DeveloperFeatures => [StoredObjectStyle];

    /// <summary>
    /// These are the default features that are exported when no other are selected.
    /// </summary>
    public static FeatureValueReference[] DefaultExportFeatures => [new FeatureValueReference("id", 0), new FeatureValueReference("calnera.analysis.features.name", 0)];

    /// <summary>
    /// Returns the feature id for the indexed variant of the given feature.
    /// An indexed variant is used when the feature is a dictionary, like for intensites when there is one intensity per channel.
    /// </summary>
    /// <param name="baseId">The id of the feature.</param>
    /// <param name="channel">The index to use.</param>
    public static string GetChannelFeatureId(string baseId, int channel)
    {
        // Invariant culture keeps the index free of locale-specific digits, so channel 2 of
        // Intensities always becomes "calnera.analysis.features.intensities[2]", whatever the UI
        // culture is.
        return baseId + "[" + channel.ToString(CultureInfo.InvariantCulture) + "]";
    }
}
