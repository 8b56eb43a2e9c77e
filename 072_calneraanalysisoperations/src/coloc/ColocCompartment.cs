/*
 * Builds an octree over compartment items, each holding a reference object's id, region mask,
 * padded bounds, an optional distance geometry and a list of child ids. CreateOctree passes the
 * pixel size as per-axis scales to the OctreeCreator base. The CalculateBounds and Contains
 * overrides size the nodes and decide whether an item fits wholly within a node.
 */
using System.Collections.Generic;
using System.Linq;
using calnera.analysisoperations.coloc;
using calnera.analysisoperations.distance.details;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.math;
using calnera.objectstore.regionmask;
using calnera.units;


namespace calnera.analysisoperations.coloc;

class CompartmentItem
{
    public CompartmentItem(ObjectInfo info)
    {
        this.ReferenceObject = info.Id;
        this.ReferenceGeometry = info.GetRegionMask();
        // Adding 1 to each spatial upper bound makes a source range 3..5 become X1 3, X2 6, a
        // width of 3; time bounds are copied unchanged.
        this.ReferenceBounds = new ObjectBounds
        {
            X1 = info.Bounds.X1,
            X2 = info.Bounds.X2 + 1,
            Y1 = info.Bounds.Y1,
            Y2 = info.Bounds.Y2 + 1,
            Z1 = info.Bounds.Z1,
            Z2 = info.Bounds.Z2 + 1,
            T1 = info.Bounds.T1,
            T2 = info.Bounds.T2
        };
    }

    public long ReferenceObject { get; }

    public ObjectBounds ReferenceBounds { get; }

    public RegionMask3D ReferenceGeometry { get; }

    public DistanceGeometry? ReferenceDistanceGeometry { get; set; }

    public List<long> Children { get; } = [];
}

class CompartmentOctreeCreator : OctreeCreator<CompartmentItem>
{
    public static OctreeNode<CompartmentItem> CreateOctree(IEnumerable<CompartmentItem> items, PixelSize pixelSize)
    {
        double[] scales = [pixelSize.X, pixelSize.Y, pixelSize.Z];

        var creator = new CompartmentOctreeCreator();

        return creator.CreateTree(items, scales);
    }

    protected override OctreeNodeBounds CalculateBounds(IEnumerable<CompartmentItem> objects)
    {
        // First() throws on an empty sequence, so at least one item is required; the union grows
        // from that item.
        ObjectBounds objBounds = objects.First().ReferenceBounds;

        foreach (var obj in objects.Skip(1))
        {
            objBounds = ObjectBounds.Union(objBounds, obj.ReferenceBounds);
        }

        return new OctreeNodeBounds(objBounds);
    }

    /// <summary>
    /// Only X, Y and Z are tested, so time bounds never keep an item out of a node.
    /// </summary>
    protected override bool Contains(OctreeNodeBounds bounds, CompartmentItem obj)
    {
        var aBounds = obj.ReferenceBounds;
        if (aBounds.X1 < bounds.X1) return false;
        if (bounds.X2 < aBounds.X2) return false;
        if (aBounds.Y1 < bounds.Y1) return false;
        if (bounds.Y2 < aBounds.Y2) return false;
        if (aBounds.Z1 < bounds.Z1) return false;
        if (bounds.Z2 < aBounds.Z2) return false;

        return true;
    }
}
