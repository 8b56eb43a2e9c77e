/*
 * Gives the same centroid as CenterGeometryFeatureDescriptor, expressed relative to the object's
 * image offset in X and Y. Z stays absolute. It is listed under the Advanced category.
 */
using calnera.objectstore.features;
using calnera.units;
using System.Threading;

namespace calnera.objectstore.featureprovider;

public class CenterGeometryLocalFeatureDescriptor : FeatureDescriptor<CenterFeature> {
	public const string ID = "calnera.analysis.features.geometric-centroid-local";

	public CenterGeometryLocalFeatureDescriptor()
		: base(ID, "Center of Geometry (Local)") {
		this.Categories = ["Advanced"];
	}

	public override CenterFeature CreateInstance(IFeatureContext context, long objectId, CancellationToken token) {
		var obj = context.GetObject(objectId);
		if (obj is null) return null;

		var centroid = CenterGeometryFeatureDescriptor.CalculateCentroid(context, obj);
		var pixelSize = context.GetPixelSize(obj);
		var offset = context.GetImageOffset(obj);

		// Only X and Y are shifted by the offset. For example, centroid X 110, offset X 100 and
		// pixel 0.5 µm give a pixel value of 10 and a length of (10 + 0.5) × 0.5 = 5.25 µm.
		var result = new CenterFeature {
			LengthX = Length.Micrometers((centroid.X - offset.X + 0.5) * pixelSize.X).Value,
			LengthY = Length.Micrometers((centroid.Y - offset.Y + 0.5) * pixelSize.Y).Value,
			LengthZ = Length.Micrometers((centroid.Z + 0.5) * pixelSize.Z).Value,
			PixelX = centroid.X - offset.X,
			PixelY = centroid.Y - offset.Y,
			PixelZ = centroid.Z
		};

		return result;
	}

	public override ObjectParts GetRequiredParts() => ObjectParts.Sizes | ObjectParts.Geometry | ObjectParts.Bounds;
}
