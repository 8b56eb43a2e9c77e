/*
 * Computes an object's centre of geometry in pixel coordinates and in micrometres. CreateInstance
 * loads the object, gets a pixel centroid from CalculateCentroid, and scales it by the object's
 * pixel size. CalculateCentroid picks a method by object type: markers directly, traces from a
 * region mask built from their layout, and everything else from geometries or, failing that,
 * bounds. The local-coordinate descriptor reuses CalculateCentroid.
 */
using System.Threading;
using calnera.ImageAbstraction;
using calnera.objectstore.features;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using calnera.units;

namespace calnera.objectstore.featureprovider;

public class CenterGeometryFeatureDescriptor : FeatureDescriptor<CenterFeature> {
	public const string ID = "calnera.analysis.features.geometric-centroid";
	public const string FeatureName = "Center of Geometry";

	public CenterGeometryFeatureDescriptor()
		: base(ID, "Center of Geometry") { }

	public override CenterFeature CreateInstance(IFeatureContext context, long objectId, CancellationToken token) {
		var obj = context.GetObject(objectId);
		// A missing object yields no feature rather than an exception.
		if (obj is null) return null;

		var centroid = CalculateCentroid(context, obj);
		var pixelSize = context.GetPixelSize(obj);

		// Half a pixel is added before scaling, so pixel index 10 with a 0.2 µm pixel gives (10 +
		// 0.5) × 0.2 = 2.1 µm. The Pixel values keep the unshifted centroid.
		var result = new CenterFeature {
			LengthX = Length.Micrometers((centroid.X + 0.5) * pixelSize.X).Value,
			LengthY = Length.Micrometers((centroid.Y + 0.5) * pixelSize.Y).Value,
			LengthZ = Length.Micrometers((centroid.Z + 0.5) * pixelSize.Z).Value,
			PixelX = centroid.X,
			PixelY = centroid.Y,
			PixelZ = centroid.Z
		};

		return result;
	}

	/// <summary>
	/// Sizes, geometry and bounds are requested because the pixel size and both fallback centroid
	/// paths read them.
	/// </summary>
	public override ObjectParts GetRequiredParts() => ObjectParts.Sizes | ObjectParts.Geometry | ObjectParts.Bounds;

	/// <summary>
	/// Internal and static so CenterGeometryLocalFeatureDescriptor gets identical centroids. Types
	/// not matched above fall through to the geometry-or-bounds path.
	/// </summary>
	internal static Centroid.Location CalculateCentroid(IFeatureContext context, StorageObject storageObject) {
		switch (storageObject) {
			case MarkerObject markerObject:
				return Centroid.GetCentroid(markerObject);

			case TraceObject traceObject:
				return CreateTraceBasedCentroid(context, traceObject);

			default:
				return CreateGeometryOrBoundsBasedCentroid(storageObject);
		}
	}

	private static Centroid.Location CreateTraceBasedCentroid(IFeatureContext context, TraceObject traceObject) {
		// A layout already on the object is reused. Otherwise it is fetched from the store and
		// written back to the object, so later calls on the same object skip the lookup.
		var layout = traceObject.Layout ?? context.GetCommands().GetTraceLayout(traceObject.Id);
		if (layout is null) return CreateGeometryOrBoundsBasedCentroid(traceObject);

		traceObject.Layout = layout;
		if (layout.Trace is null)
			return CreateGeometryOrBoundsBasedCentroid(traceObject);

		IImage5D documentScope = context.GetDocumentScope(traceObject);
		// With no document scope, the default pixel size still lets the mask be built.
		PixelSize pixelSize = documentScope?.PixelSize ?? PixelSize.Default;

		var builder = new TraceRegionMaskBuilder([pixelSize.X, pixelSize.Y, pixelSize.Z]);
		RegionMask3D mask = builder.GetRegionMask(layout.Trace);
		return Centroid.GetCentroid(mask);
	}

	/// <summary>
	/// Geometries are preferred. Bounds are the fallback only when the object has no geometries.
	/// </summary>
	private static Centroid.Location CreateGeometryOrBoundsBasedCentroid(StorageObject storageObject) {
		if (storageObject.Geometries.Count > 0)
			return Centroid.GetCentroid(storageObject.Geometries);

		return Centroid.GetCentroid(storageObject.Bounds);
	}
}
