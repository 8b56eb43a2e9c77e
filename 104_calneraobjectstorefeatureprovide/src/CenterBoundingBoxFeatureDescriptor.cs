/*
 * Computes the centre of an object's bounding box both in pixel coordinates and as a length. The
 * pixel centre is the midpoint of the stored bounds on each axis. The length shifts that midpoint
 * by half a pixel and multiplies it by the context's pixel size. An unknown object id returns
 * null.
 */
using calnera.objectstore.features;
using calnera.units;
using System.Threading;

namespace calnera.objectstore.featureprovider;

public class CenterBoundingBoxFeatureDescriptor : FeatureDescriptor<CenterBoundingBoxFeature>
{
    public const string ID = "calnera.analysis.features.location";
    public const string FeatureName = "Center of Bounding Box";

    public CenterBoundingBoxFeatureDescriptor()
        : base(ID, FeatureName)
    {
    }

    public override CenterBoundingBoxFeature? CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
    {
        var storageObject = context.GetObject(objectId);
        if (storageObject == null)
        {
            return null;
        }

        // get center pixel position relative to image origin
        var objectBounds = storageObject.Bounds;
        var pixelSize = context.GetPixelSize(storageObject);

        // The midpoint may be fractional: X1=10 and X2=19 give pixelX 14.5.
        var pixelX = (objectBounds.X1 + objectBounds.X2) * .5;
        var pixelY = (objectBounds.Y1 + objectBounds.Y2) * .5;
        var pixelZ = (objectBounds.Z1 + objectBounds.Z2) * .5;

        // Adding 0.5 moves to the middle of the pixel: 14.5 becomes 15, and with a pixel size of
        // 0.5 the length is Micrometers(7.5).
        var lengthX = Length.Micrometers((pixelX + 0.5) * pixelSize.X); // assume measurement in the middle of each pixel
        var lengthY = Length.Micrometers((pixelY + 0.5) * pixelSize.Y);
        var lengthZ = Length.Micrometers((pixelZ + 0.5) * pixelSize.Z);

        return new CenterBoundingBoxFeature()
        {
            PixelX = pixelX,
            PixelY = pixelY,
            PixelZ = pixelZ,
            LengthX = lengthX.Value,
            LengthY = lengthY.Value,
            LengthZ = lengthZ.Value,
        };
    }

    public override ObjectParts GetRequiredParts()
    {
        return ObjectParts.Bounds | ObjectParts.ImageInformation;
    }
}
