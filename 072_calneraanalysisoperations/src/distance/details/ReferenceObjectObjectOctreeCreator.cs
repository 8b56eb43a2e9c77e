/*
 * Builds an octree over reference objects from their padded bounds, with the pixel size as
 * per-axis scales. CalculateBounds unions all object bounds. Contains requires an object to lie
 * wholly inside a node in X, Y and Z, ignoring time.
 */
using System.Collections.Generic;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.math;


namespace calnera.analysisoperations.distance.details;


class ReferenceObjectObjectOctreeCreator : OctreeCreator<ReferenceObject>
{
    public static OctreeNode<ReferenceObject> CreateOctree(IEnumerable<ReferenceObject> objects, PixelSize pixelSize)
    {
        var creator = new ReferenceObjectObjectOctreeCreator();

        double[] scales =  [pixelSize.X,pixelSize.Y,pixelSize.Z];

        return creator.CreateTree(objects, scales);
    }

    protected override OctreeNodeBounds CalculateBounds(IEnumerable<ReferenceObject> objects)
    {
        ObjectBounds? bounds = null;

        using (var iter = objects.GetEnumerator())
        {
            // The first MoveNext result is not checked, so at least one object must be supplied.
            iter.MoveNext();

            bounds = iter.Current.Bounds;

            while (iter.MoveNext())
            {
                bounds = ObjectBounds.Union(bounds, iter.Current.Bounds);
            }
        }


        return new OctreeNodeBounds(bounds);
    }

    protected override bool Contains(OctreeNodeBounds bounds, ReferenceObject obj)
    {
        var objBounds = obj.Bounds;

        if (objBounds.X1 < bounds.X1) return false;
        if (bounds.X2 < objBounds.X2) return false;
        if (objBounds.Y1 < bounds.Y1) return false;
        if (bounds.Y2 < objBounds.Y2) return false;
        if (objBounds.Z1 < bounds.Z1) return false;
        if (bounds.Z2 < objBounds.Z2) return false;

        return true;
    }
}
