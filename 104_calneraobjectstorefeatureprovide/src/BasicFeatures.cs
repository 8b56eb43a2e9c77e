/*
 * Fills a caller-supplied FeatureRegistry with the basic feature set: twenty-one descriptors, each
 * a new instance, go in through RegisterFeature, then one descriptor factory goes in through
 * RegisterFeatureDescriptorFactory. The class is static and keeps no state, so the registry alone
 * holds the result. A second call on the same registry passes fresh instances again, and how the
 * registry handles that depends on the registry.
 */
using calnera.objectstore.features;

namespace calnera.objectstore.featureprovider;

internal static class BasicFeatures
{
	/// <summary>
	/// Register all basic features
	/// </summary>
	public static void RegisterAll(FeatureRegistry featureRegistry)
	{
		// register basic features ------------------------------
		featureRegistry.RegisterFeature(new BoundingBoxPixelFeatureDescriptor());
		// Pixel and world variants each come in a global and a Local form, giving four
		// bounding-box descriptors in this group.
		featureRegistry.RegisterFeature(new BoundingBoxWorldFeatureDescriptor());
		featureRegistry.RegisterFeature(new BoundingBoxPixelLocalFeatureDescriptor());
		featureRegistry.RegisterFeature(new BoundingBoxWorldLocalFeatureDescriptor());

		// The Geometric group repeats the same four pixel/world and global/local combinations as
		// the group above.
		featureRegistry.RegisterFeature(new GeometricBoundingBoxPixelFeatureDescriptor());
		featureRegistry.RegisterFeature(new GeometricBoundingBoxWorldFeatureDescriptor());
		featureRegistry.RegisterFeature(new GeometricBoundingBoxPixelLocalFeatureDescriptor());
		featureRegistry.RegisterFeature(new GeometricBoundingBoxWorldLocalFeatureDescriptor());

		// Descriptors for frame, plane, the 2D and 3D oriented boxes, and the geometric centre in
		// global and local form.
		featureRegistry.RegisterFeature(new FrameFeatureDescriptor());
		featureRegistry.RegisterFeature(new PlaneFeatureDescriptor());
		featureRegistry.RegisterFeature(new CenterBoundingBoxFeatureDescriptor());
		featureRegistry.RegisterFeature(new Oriented2DBoundingBoxFeatureDescriptor());
		featureRegistry.RegisterFeature(new Oriented3DBoundingBoxFeatureDescriptor());
		featureRegistry.RegisterFeature(new CenterGeometryFeatureDescriptor());
		featureRegistry.RegisterFeature(new CenterGeometryLocalFeatureDescriptor());

		// Descriptors for child and parent relations: counts, ids and names.
		featureRegistry.RegisterFeature(new ChildCountFeatureDescriptor());
		featureRegistry.RegisterFeature(new ChildrenIdsFeatureDescriptor());
		featureRegistry.RegisterFeature(new ChildrenNamesFeatureDescriptor());
		featureRegistry.RegisterFeature(new ParentIdsFeatureDescriptor());
		featureRegistry.RegisterFeature(new FirstParentIdFeatureDescriptor());
		featureRegistry.RegisterFeature(new ParentNamesFeatureDescriptor());

		// This entry is a factory rather than a single descriptor, unlike every other entry here,
		// so it goes through a separate registry method.
		featureRegistry.RegisterFeatureDescriptorFactory(new IsFrameTouchedFeatureDescriptorFactory());
	}
}
