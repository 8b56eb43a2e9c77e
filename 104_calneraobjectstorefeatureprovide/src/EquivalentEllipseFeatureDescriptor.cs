/*
 * Turns the pixel-based equivalent ellipse of a segment's Z projection into length units. The
 * shape fit is delegated to EquivalentEllipsePixelFeatureDescriptor.CalculateFeature. Objects
 * without geometries, or a null result from that call, give null.
 */
namespace calnera.objectstore.featureprovider;

public class EquivalentEllipseFeatureDescriptor : Features.FeatureDescriptor<EquivalentEllipseFeature> {
    public const string ID = "calnera.analysis.features.equivalent-ellipse";

    public EquivalentEllipseFeatureDescriptor() : base(ID, "Equivalent Ellipse") { }

    public override string Group { get { return "Segments"; } }
    public override ObjectParts GetRequiredParts() { return ObjectParts.Primary | ObjectParts.Geometry; }
    public override bool IsObjectSupported(byte objectTypeID) { return objectTypeID == 30; }

    public override EquivalentEllipseFeature CreateInstance(Features.IFeatureContext context, long objectId, CancellationToken token) {
        if (context.GetObject(objectId) is not SegmentObject objekt) return null;
        if (objekt.Geometries is null || objekt.Geometries.Count == 0) return null;
        var mask = objekt.GetRegionMask().ZProjection();
        var pixelSize = context.GetPixelSize(objekt);
        var feature = EquivalentEllipsePixelFeatureDescriptor.CalculateFeature(mask, pixelSize, token);
        if (feature == null) return null;

        return new EquivalentEllipseFeature() {
            X = Length.Micrometers(feature.X + (.5 * pixelSize.X)).Value,
            Y = Length.Micrometers(feature.Y + (.5 * pixelSize.Y)).Value,
            Angle = feature.Angle,
            MajorAxis = Length.Micrometers(feature.MajorAxis).Value,
            MinorAxis = Length.Micrometers(feature.MinorAxis).Value
        };
    }
}
