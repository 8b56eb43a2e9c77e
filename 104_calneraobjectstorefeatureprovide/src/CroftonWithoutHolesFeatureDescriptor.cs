/*
 * Computes the same Crofton perimeter and roundness as the descriptor that keeps holes. Here,
 * though, inclusions in the Z-projected mask are filled before counting, so hole edges add nothing
 * to the circumference and hole pixels count as area. The counting is delegated to
 * CroftonFeatureDescriptor.CalculateCroftonCircumference, so both descriptors use identical edge
 * weights.
 */
namespace calnera.objectstore.featureprovider;

/// <summary>
/// calculate Crofton Projection of Xy/Z, without Holes, haa PixelSpace as well as World Distance
/// </summary>
public class CroftonWithoutHolesFeatureDescriptor : FeatureDescriptor<CroftonFeature> {
    public const string ID = "calnera.analysis.features.crofton-without-holes";

    public CroftonWithoutHolesFeatureDescriptor() : base(ID, "Crofton Projection (XY/Z, Filled Holes)") {
        Categories = ["Advanced", "WithoutHoles"];
    }

    public override string Group { get { return "Segments"; } }
    public override ObjectParts GetRequiredParts() { return ObjectParts.Primary | ObjectParts.Geometry; }
    public override bool IsObjectSupported(byte objectTypeID) { return objectTypeID == 30; }

    public override CroftonFeature CreateInstance(Features.IFeatureContext context, long objectId, CancellationToken token) {
        var objekt = context.GetObject(objectId);
        if (objekt is null) return null;
        // An object that cannot be fetched, or whose numeric type is neither 30 nor 20, yields
        // null rather than a feature.
        if (objekt.NumericTypeId != 30 && objekt.NumericTypeId != 20) return null;

        var pixelSize = context.GetPixelSize(objekt);
        var k = Math.Sqrt((((pixelSize.X * pixelSize.X) + (pixelSize.Y * pixelSize.Y)) / 2));

        // A ring with a hole therefore gets a shorter circumference and a larger area here, which
        // raises its roundness compared with the version that keeps holes.
        CroftonFeatureDescriptor.CalculateCroftonCircumference(objekt.GetRegionMask().ZProjection().FillInclusions(), out var a, out var b, out var c, out var d);    // a=area, b=horizontal, c=vertical, d=diagonal counts in pixels
        var area = a * pixelSize.X * pixelSize.Y;
        var circumference = (PI / 4) * ((b * pixelSize.X) + (c * pixelSize.Y) + (d * k / Math.Sqrt(2)));   // disance in x and y and correction for diagonal
        var circumferencePixel = (PI / 4) * (b + c + (d / Math.Sqrt(2)));

        return new CroftonFeature() {
            Circumference = Length.Micrometers(circumference).Value,
            CircumferencePixel = circumferencePixel,
            Roundness = 4 * PI * area / (circumference * circumference),   // distance in micron
            RoundnessPixel = 4 * PI * a / (circumferencePixel * circumferencePixel)       // distance in pixel
        };
    }
}
