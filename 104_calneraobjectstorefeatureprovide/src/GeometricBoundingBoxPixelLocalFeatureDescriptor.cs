/*
 * Combines the geometric box with image-local coordinates: for a ParentObject the union of its
 * geometry bounds replaces the stored bounds, and then the image offset is subtracted from X and
 * Y. Z stays as computed, and no +1 or scaling is applied. An unknown id gives null, and
 * GetRequiredParts asks for bounds, geometries and image information.
 */
using calnera.objectstore.features;
using System.Threading;

namespace calnera.objectstore.featureprovider;

public class GeometricBoundingBoxPixelLocalFeatureDescriptor : FeatureDescriptor<BoundingBoxPixelFeature>
{
    public const string ID = "calnera.analysis.features.geometric-bounding-box-pixel-local";
    public const string Name = "Geometric Bounding Box (Local, Pixel)";

    public GeometricBoundingBoxPixelLocalFeatureDescriptor()
        : base(ID, Name)
    {
        Categories = ["Advanced"];
    }

    public override BoundingBoxPixelFeature? CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
    {
        var storageObject = context.GetObject(objectId);
        if (storageObject == null)
        {
            return null;
        }

        var bounds = storageObject.Bounds;

        if (storageObject is ParentObject)
        {
            // Reuses the shared helper, which falls back to the stored bounds when the parent has
            // no geometries.
            bounds = GeometricBoundingBoxPixelFeatureDescriptor.GetGeometryBounds(storageObject);
        }

        var imageOffset = context.GetImageOffset(storageObject);

        return new BoundingBoxPixelFeature()
        {
            X1 = bounds.X1 - imageOffset.X,
            X2 = bounds.X2 - imageOffset.X,
            Y1 = bounds.Y1 - imageOffset.Y,
            Y2 = bounds.Y2 - imageOffset.Y,
            Z1 = bounds.Z1,
            Z2 = bounds.Z2,
        };
    }

    public override ObjectParts GetRequiredParts()
    {
        return ObjectParts.Bounds
            | ObjectParts.Geometries
            | ObjectParts.ImageInformation;
    }
}
