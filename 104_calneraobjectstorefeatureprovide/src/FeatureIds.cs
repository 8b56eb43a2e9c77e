/*
 * Collects the string identifiers of the analysis features as public constants, grouped by kind:
 * bounding boxes, frame and centre, hierarchy, intensity and texture, neuron, track, and shape
 * measurements. Every value shares one dotted prefix and ends in a hyphenated name, and several
 * pairs differ only by a pixel, local or without-holes suffix. Because these are const,
 * referencing assemblies embed the string values at compile time, so a changed value only reaches
 * them once they are rebuilt.
 */
namespace calnera.objectstore.featureprovider;

public class FeatureIds
{
	/// <summary>
	/// Several values do not follow the constant name: this one and the next end in bounding-rect
	/// forms, and CenterBoundingBox, IntensityCentroid and ProjectionZ below also use other
	/// wording, so search by value as well as by name.
	/// </summary>
	public const string BoundingBoxPixel = "calnera.analysis.features.bounding-rect";
	public const string BoundingBoxWorld = "calnera.analysis.features.trail-bounding-rect";
	public const string BoundingBoxPixelLocal = "calnera.analysis.features.bounding-box-pixel-local";
	public const string BoundingBoxWorldLocal = "calnera.analysis.features.bounding-box-world-local";

	/// <summary>
	/// These are the same four pixel/world and global/local combinations as above, with geometric-
	/// in the value.
	/// </summary>
	public const string GeometricBoundingBoxPixel = "calnera.analysis.features.geometric-bounding-box-pixel";
	public const string GeometricBoundingBoxWorld = "calnera.analysis.features.geometric-bounding-box-world";
	public const string GeometricBoundingBoxPixelLocal = "calnera.analysis.features.geometric-bounding-box-pixel-local";
	public const string GeometricBoundingBoxWorldLocal = "calnera.analysis.features.geometric-bounding-box-world-local";

	public const string Frame = "calnera.analysis.features.frame";
	public const string Plane = "calnera.analysis.features.plane";
	public const string CenterBoundingBox = "calnera.analysis.features.location";
	public const string Oriented2DBoundingBox = "calnera.analysis.features.oriented-bounding-box-2d";
	public const string Oriented3DBoundingBox = "calnera.analysis.features.oriented-bounding-box-3d";
	public const string CenterGeometry = "calnera.analysis.features.geometric-centroid";
	public const string CenterGeometryLocal = "calnera.analysis.features.geometric-centroid-local";

	/// <summary>
	/// The childcount value has no hyphen, unlike children-ids and the other hierarchy values.
	/// </summary>
	public const string ChildCount = "calnera.analysis.features.childcount";
	public const string ChildrenIds = "calnera.analysis.features.children-ids";
	public const string ChildrenNames = "calnera.analysis.features.children-names";
	public const string ParentIds = "calnera.analysis.features.parent-ids";
	public const string FirstParentId = "calnera.analysis.features.first-parent-id";
	public const string ParentNames = "calnera.analysis.features.parent-names";

	public const string Intensities = "calnera.analysis.features.intensities";
	public const string IntensityCentroid = "calnera.analysis.features.center-of-mass";
	public const string Texture2D = "calnera.analysis.features.texture2d";
	public const string Symmetry2D = "calnera.analysis.features.symmetry2d";

	/// <summary>
	/// Neuron and track identifiers add a further dotted segment, neuron. or track., before the
	/// name, unlike the groups above.
	/// </summary>
	public const string NeuronComponents = "calnera.analysis.features.neuron.components";
	/// <summary>
	/// Advanced variants append .advanced as another dotted segment here, while
	/// TrackLineageAdvanced uses a hyphenated -advanced.
	/// </summary>
	public const string NeuronComponentsAdvanced = "calnera.analysis.features.neuron.components.advanced";
	public const string NeuronStructure = "calnera.analysis.features.neuron.structure";
	public const string NeuronVolume = "calnera.analysis.features.neuron.volume";
	public const string NeuronCenter = "calnera.analysis.features.neuron.center";
	public const string SpineCount = "calnera.analysis.features.neuron.spine-count";
	public const string SpineLength = "calnera.analysis.features.neuron.spine-length";
	public const string SpineNeckStatistics = "calnera.analysis.features.neuron.spine-neck-statistics";
	public const string SpineHeadStatistics = "calnera.analysis.features.neuron.spine-head-statistics";
	public const string SpineGeometricHeadStatistics = "calnera.analysis.features.neuron.spine-geometric-head-statistics";

	public const string TrackLength = "calnera.analysis.features.track.length";
	public const string TrackDisplacement = "calnera.analysis.features.track.displacement";
	public const string TrackStraightness = "calnera.analysis.features.track.straightness";
	public const string TrackSpeed = "calnera.analysis.features.track.speed";
	public const string TrackSegmentCount = "calnera.analysis.features.track.segment-count";
	public const string TrackLineage = "calnera.analysis.features.track.lineage";
	public const string TrackLineageAdvanced = "calnera.analysis.features.track.lineage-advanced";
	public const string TrackCellCycle = "calnera.analysis.features.track.cell-cylce";
	public const string TrackMeanSquaredDisplacement = "calnera.analysis.features.track.mean-squared-displacement";
	public const string TrackSuccessiveMeanSquaredDisplacement = "calnera.analysis.features.track.successive-mean-squared-displacement";
	public const string TrackSegmentIds = "calnera.analysis.features.track.segment-ids";
	public const string TrackCenterType = "calnera.analysis.features.track.center-type";

	/// <summary>
	/// Volume, surface area, sphericity, projection and Crofton values each have a counterpart
	/// ending in -without-holes.
	/// </summary>
	public const string Volume = "calnera.analysis.features.volume";
	public const string VolumeWithoutHoles = "calnera.analysis.features.volume-without-holes";

	public const string SurfaceArea = "calnera.analysis.features.surface-area";
	public const string SurfaceAreaWithoutHoles = "calnera.analysis.features.surface-area-without-holes";

	public const string Sphericity = "calnera.analysis.features.sphericity";
	public const string SphericityWithoutHoles = "calnera.analysis.features.sphericity-without-holes";

	/// <summary>
	/// Projection values cover all four combinations of plain or -pixel and with or without holes,
	/// while most later pairs vary only by a -pixel suffix.
	/// </summary>
	public const string ProjectionZ = "calnera.analysis.features.projected-properties";
	public const string ProjectionZWithoutHoles = "calnera.analysis.features.projected-properties-without-holes";
	public const string ProjectionZPixel = "calnera.analysis.features.projected-properties-pixel";
	public const string ProjectionZPixelWithoutHoles = "calnera.analysis.features.projected-properties-pixel-without-holes";

	public const string FiberLengthProjectionZ = "calnera.analysis.features.fiber-length-projected";
	public const string FiberLengthProjectionZPixel = "calnera.analysis.features.fiber-length-projected-pixel";

	/// <summary>
	/// HolesProjectionZ differs from Holes by -projected, the wording most other ProjectionZ values
	/// also carry.
	/// </summary>
	public const string Holes = "calnera.analysis.features.holes";
	public const string HolesProjectionZ = "calnera.analysis.features.holes-projected";

	/// <summary>
	/// PointsForPolygons maps to the short value points.
	/// </summary>
	public const string PointsForPolygons = "calnera.analysis.features.points";

	public const string FeretProjectionZ = "calnera.analysis.features.feret-projected";
	public const string FeretProjectionZPixel = "calnera.analysis.features.feret-projected-pixel";

	public const string ConvexProjectionZ = "calnera.analysis.features.convex-projected-properties";
	public const string ConvexProjectionZPixel = "calnera.analysis.features.convex-projected-properties-pixel";

	/// <summary>
	/// Scanline statistics use a -local suffix, matching the Local variants of the box and centroid
	/// identifiers.
	/// </summary>
	public const string ScanlineStatistics = "calnera.analysis.features.scanline-stats";
	public const string ScanlineStatisticsLocal = "calnera.analysis.features.scanline-stats-local";

	public const string Crofton = "calnera.analysis.features.crofton";
	public const string CroftonWithoutHoles = "calnera.analysis.features.crofton-without-holes";

	public const string CompactnessProjectionZ = "calnera.analysis.features.compactness";
	public const string CompactnessProjectionZPixel = "calnera.analysis.features.compactness-pixel";

	public const string EquivalentEllipse = "calnera.analysis.features.equivalent-ellipse";
	public const string EquivalentEllipsePixel = "calnera.analysis.features.equivalent-ellipse-pixel";

	/// <summary>
	/// Circle and sphere fits each have a pixel variant, giving four identifiers.
	/// </summary>
	public const string LeastSquaredFitCircle = "calnera.analysis.features.least-squared-fit-circle";
	public const string LeastSquaredFitCirclePixel = "calnera.analysis.features.least-squared-fit-circle-pixel";
	public const string LeastSquaredFitSphere = "calnera.analysis.features.least-squared-fit-sphere";
	public const string LeastSquaredFitSpherePixel = "calnera.analysis.features.least-squared-fit-sphere-pixel";
}
