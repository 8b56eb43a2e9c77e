/*
 * Measures a segment's perimeter by Crofton counting on its Z projection, with holes kept.
 * CreateInstance gets the object and pixel size from the context. It lets the static
 * CalculateCroftonCircumference count set pixels and missing neighbours in four directions. It
 * then weights those counts into a circumference and a roundness 4πA/P², once scaled by pixel size
 * and once in plain pixels. The filled-holes descriptor reuses the same static counter.
 */
namespace calnera.objectstore.featureprovider;

/// <summary>
/// calculate Crofton Projection of Xy/Z, include Holes, haa PixelSpace as well as World Distance
/// </summary>
public class CroftonFeatureDescriptor : FeatureDescriptor<CroftonFeature> {
    public const string ID = "calnera.analysis.features.crofton";

    public CroftonFeatureDescriptor() : base(ID, "Crofton Projection (XY/Z)") {
        Categories = ["Advanced"];
    }

    public override string Group { get { return "Segments"; } }
    public override ObjectParts GetRequiredParts() { return ObjectParts.Primary | ObjectParts.Geometry; }
    public override bool IsObjectSupported(byte objectTypeID) { return objectTypeID == 30; }

    public override CroftonFeature CreateInstance(Features.IFeatureContext context, long objectId, CancellationToken token) {
        var objekt = context.GetObject(objectId);
        if (objekt is null) return null;
        if (objekt.NumericTypeId != 30 && objekt.NumericTypeId != 20) return null;

        var pixelSize = context.GetPixelSize(objekt);
        // Root mean square of pixel width and height, used for the diagonal step; 0.3 by 0.4 gives
        // about 0.354.
        var k = Math.Sqrt((((pixelSize.X * pixelSize.X) + (pixelSize.Y * pixelSize.Y)) / 2));

        CalculateCroftonCircumference(objekt.GetRegionMask().ZProjection(), out var a, out var b, out var c, out var d);   // a=area, b=horizontal, c=vertical, d=diagonal counts in pixels
        var area = a * pixelSize.X * pixelSize.Y;
        var circumference = (PI / 4) * ((b * pixelSize.X) + (c * pixelSize.Y) + (d * k / Math.Sqrt(2)));   // disance in x and y and correction for diagonal
        // A single pixel gives b=1, c=1, d=2, so π/4·(2+√2) ≈ 2.68 and RoundnessPixel ≈ 1.75. An
        // empty mask makes both roundness values divide zero by zero.
        var circumferencePixel = (PI / 4) * (b + c + (d / Math.Sqrt(2)));

        return new CroftonFeature() {
            Circumference = Length.Micrometers(circumference).Value,
            CircumferencePixel = circumferencePixel,
            Roundness = 4 * PI * area / (circumference * circumference),   // distance in micron
            RoundnessPixel = 4 * PI * a / (circumferencePixel * circumferencePixel)       // distance in pixel
        };
    }

    /// <summary>
    /// Walks the mask row by row, keeping the previous, current and next scanline so each row is
    /// fetched once. For each set pixel it counts the area, a missing left neighbour, a missing
    /// pixel in the next row, and missing right diagonals in the previous and next rows.
    /// </summary>
    public static void CalculateCroftonCircumference(RegionMask mask, out long area, out long countHorizontal, out long countVertical, out long countDiagonal) {
        area = 0;
        countHorizontal = 0;
        countVertical = 0;
        countDiagonal = 0;

        var before = Scanline.Empty;
        var current = mask.GetScanLineAt(mask.Bounds.Y1);
        for (int y = mask.Bounds.Y1; y <= mask.Bounds.Y2; ++y) {
            // Row y+1 is read even on the last row, so the row past the bounds is queried too.
            var after = mask.GetScanLineAt(y + 1);
            foreach (var x in current) {
                area++;

                if (!current.Contains(x - 1)) countVertical++;
                if (!after.Contains(x)) countHorizontal++;
                if (!before.Contains(x + 1)) countDiagonal++;
                if (!after.Contains(x + 1)) countDiagonal++;
            }
            before = current;
            current = after;
        }
    }
}
