/*
 * Computes the min, max, mean and standard deviation of a 3D segment's cross-section area. Each
 * plane mask's voxel count goes into a DoubleAggregator, and after Finish the statistics are
 * scaled by pixel width times height. Non-segment objects and masks that are not RegionMask3D
 * return null.
 */
namespace calnera.objectstore.featureprovider;

public class CrossSectionAreaFeatureDescriptor : Features.FeatureDescriptor<CrossSectionAreaFeature> {
    public const string ID = "calnera.analysis.features.cross-section-area";

    public CrossSectionAreaFeatureDescriptor() : base(ID, "Plane-wise Cross Section Area") { }

    public override string Group { get { return "Segments"; } }
    public override ObjectParts GetRequiredParts() { return ObjectParts.Primary | ObjectParts.Geometry; }
    public override bool IsObjectSupported(byte objectTypeID) { return objectTypeID == 30; }

    public override CrossSectionAreaFeature CreateInstance(Features.IFeatureContext context, long objectId, CancellationToken token) {
        if (context.GetObject(objectId) is not SegmentObject objekt) return null;
        if (objekt.GetRegionMask() is not RegionMask3D mask) return null;
        var aggregator = new DoubleAggregator();
        foreach (var kvp in mask.RegionMasks) {
            aggregator.Aggregate(kvp.Value.GetVoxelCount());
        }
        if (aggregator.Finish()) {
            var pixelSize = context.GetPixelSize(objekt);
            return new CrossSectionAreaFeature() {
                AreaMin = calnera.units.Area.SquareMicroMeters(aggregator.Min * pixelSize.X * pixelSize.Y).Value,
                AreaMax = calnera.units.Area.SquareMicroMeters(aggregator.Max * pixelSize.X * pixelSize.Y).Value,
                AreaAvg = calnera.units.Area.SquareMicroMeters(aggregator.Avg * pixelSize.X * pixelSize.Y).Value,
                AreaSD = calnera.units.Area.SquareMicroMeters(aggregator.SD * pixelSize.X * pixelSize.Y).Value,
            };
        }
        // When Finish reports false, a record with every area left at zero is returned instead of
        // null.
        return new CrossSectionAreaFeature();
    }
}
