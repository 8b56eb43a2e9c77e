/*
 * Registers every volume and shape descriptor and descriptor factory of this provider with the
 * given registry in one call. Most features are registered as single fixed descriptors, while
 * fiber length and compactness are registered as factories that can create parameterised
 * descriptors.
 */
using calnera.objectstore.features;

namespace calnera.objectstore.featureprovider;

public static class VolumeFeatures
{
    public static void RegisterAll(FeatureRegistry featureRegistry)
    {
        // RegisterFeature adds one ready descriptor, whereas RegisterFeatureDescriptorFactory adds
        // a factory; the compactness factory, for example, supplies four default descriptors and
        // builds more from JSON or parameter objects.
        featureRegistry.RegisterFeature(new VolumeFeatureDescriptor());
        featureRegistry.RegisterFeature(new VolumeWithoutHolesFeatureDescriptor());
        featureRegistry.RegisterFeature(new SurfaceAreaFeatureDescriptor());
        featureRegistry.RegisterFeature(new SurfaceAreaWithoutHolesFeatureDescriptor());
        featureRegistry.RegisterFeature(new SphericityFeatureDescriptor());
        featureRegistry.RegisterFeature(new SphericityWithoutHolesFeatureDescriptor());
        // Many features come in named pairs or sets of four, plain and WithoutHoles plus Pixel
        // variants; each is a separate descriptor and is registered on its own.
        featureRegistry.RegisterFeature(new ProjectionZFeatureDescriptor());
        featureRegistry.RegisterFeature(new ProjectionZWithoutHolesFeatureDescriptor());
        featureRegistry.RegisterFeature(new ProjectionZPixelFeatureDescriptor());
        featureRegistry.RegisterFeature(new ProjectionZPixelWithoutHolesFeatureDescriptor());
        // Fiber length uses factories like compactness, so its descriptors come from the factory
        // rather than being constructed here.
        featureRegistry.RegisterFeatureDescriptorFactory(new FiberLengthProjectionZFeatureDescriptorFactory());
        featureRegistry.RegisterFeatureDescriptorFactory(new FiberLengthProjectionZPixelFeatureDescriptorFactory());
        featureRegistry.RegisterFeature(new HolesFeatureDescriptor());
        featureRegistry.RegisterFeature(new HolesProjectionZFeatureDescriptor());
        featureRegistry.RegisterFeature(new PointsForPolygonsFeatureDescriptor());
        featureRegistry.RegisterFeature(new FeretMaxFeatureDescriptor());
        featureRegistry.RegisterFeature(new FeretProjectionZFeatureDescriptor());
        featureRegistry.RegisterFeature(new FeretProjectionZPixelFeatureDescriptor());

        // Convex projection features are registered here; the compactness descriptors resolve
        // "calnera.analysis.features.convex-projected-properties" from the registry when they
        // compute.
        featureRegistry.RegisterFeature(new ConvexProjectionZFeatureDescriptor());
        featureRegistry.RegisterFeature(new ConvexProjectionZPixelFeatureDescriptor());

        featureRegistry.RegisterFeature(new ScanlineStatisticsFeatureDescriptor());
        featureRegistry.RegisterFeature(new ScanlineStatisticsLocalFeatureDescriptor());

        featureRegistry.RegisterFeature(new CroftonFeatureDescriptor());
        featureRegistry.RegisterFeature(new CroftonWithoutHolesFeatureDescriptor());

        // The compactness descriptors resolve their dependencies through FeatureRegistry.Instance,
        // not through this parameter, so their lookups succeed only when the two are the same
        // registry.
        featureRegistry.RegisterFeatureDescriptorFactory(new CompactnessProjectionZFeatureDescriptorFactory());
        featureRegistry.RegisterFeatureDescriptorFactory(new CompactnessProjectionZPixelFeatureDescriptorFactory());

        featureRegistry.RegisterFeature(new EquivalentEllipseFeatureDescriptor());
        featureRegistry.RegisterFeature(new EquivalentEllipsePixelFeatureDescriptor());

        featureRegistry.RegisterFeature(new LeastSquaredFitCircleFeatureDescriptor());
        featureRegistry.RegisterFeature(new LeastSquaredFitCirclePixelFeatureDescriptor());
        featureRegistry.RegisterFeature(new LeastSquaredFitSphereFeatureDescriptor());
        featureRegistry.RegisterFeature(new LeastSquaredFitSpherePixelFeatureDescriptor());

        // Convex Feature
        featureRegistry.RegisterFeature(new ConvexFeatureDescriptor());
        featureRegistry.RegisterFeature(new ConvexPixelFeatureDescriptor());

        // CrossSectionAreas
        featureRegistry.RegisterFeature(new CrossSectionAreaFeatureDescriptor());

        // Inner disk and inner sphere each register all four combinations of Pixel and
        // WithoutHoles.
        featureRegistry.RegisterFeature(new InnerDiskFeatureDescriptor());
        featureRegistry.RegisterFeature(new InnerDiskWithoutHolesFeatureDescriptor());
        featureRegistry.RegisterFeature(new InnerDiskPixelFeatureDescriptor());
        featureRegistry.RegisterFeature(new InnerDiskPixelWithoutHolesFeatureDescriptor());

        featureRegistry.RegisterFeature(new InnerSphereFeatureDescriptor());
        featureRegistry.RegisterFeature(new InnerSphereWithoutHolesFeatureDescriptor());
        featureRegistry.RegisterFeature(new InnerSpherePixelFeatureDescriptor());
        featureRegistry.RegisterFeature(new InnerSpherePixelWithoutHolesFeatureDescriptor());
    }
}
