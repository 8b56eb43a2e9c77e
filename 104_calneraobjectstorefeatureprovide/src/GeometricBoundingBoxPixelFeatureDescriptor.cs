/*
 * Produces a pixel bounding box that, for ParentObject instances, is the union of the object's
 * geometry bounds rather than its stored bounds. Other objects, and parents without geometries,
 * report their stored Bounds unchanged. GetGeometryBounds is internal static and is also called by
 * the three other geometric descriptors, so a change to it affects all four.
 */
using calnera.objectstore.features;
using calnera.objectstore.geometry;
using System.Linq;
using System.Threading;

namespace calnera.objectstore.featureprovider;

public class GeometricBoundingBoxPixelFeatureDescriptor : FeatureDescriptor<BoundingBoxPixelFeature>
{
    public const string ID = "calnera.analysis.features.geometric-bounding-box-pixel";

    public GeometricBoundingBoxPixelFeatureDescriptor()
        : base(ID, "Geometric Bounding Box (Pixel)")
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
            bounds = GetGeometryBounds(storageObject);
        }

        return new BoundingBoxPixelFeature()
        {
            X1 = bounds.X1,
            X2 = bounds.X2,
            Y1 = bounds.Y1,
            Y2 = bounds.Y2,
            Z1 = bounds.Z1,
            Z2 = bounds.Z2,
        };
    }

    public override ObjectParts GetRequiredParts()
    {
        return ObjectParts.Bounds | ObjectParts.Geometries;
    }

    /// <summary>
    /// Unions the bounds of every geometry into one box and converts it to ObjectBounds. A null or
    /// empty geometry list falls back to the object's stored Bounds, so the loop always sees at
    /// least one geometry and geometryBounds is set after it.
    /// </summary>
    internal static ObjectBounds GetGeometryBounds(StorageObject storageObject)
    {
        var geometries = storageObject.Geometries;

        if (geometries is null || !geometries.Any())
        {
            return storageObject.Bounds;
        }

        GeometryBounds? geometryBounds = null;

        foreach (var geometry in geometries)
        {
            if (geometryBounds == null)
            {
                // The first geometry seeds the accumulator through Copy(), and each later geometry
                // is merged into it with Union.
                geometryBounds = geometry.Bounds.Copy();
            }
            else
            {
                geometryBounds.Union(geometry.Bounds);
            }
        }

        return new ObjectBounds()
        {
            X1 = geometryBounds.X1,
            X2 = geometryBounds.X2,
            Y1 = geometryBounds.Y1,
            Y2 = geometryBounds.Y2,
            Z1 = geometryBounds.Z1,
            Z2 = geometryBounds.Z2,
        };
    }
}
