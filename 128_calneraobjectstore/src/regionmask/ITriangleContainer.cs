/*
 * Declares an internal sink that receives triangles of three indexed 3D points, together with
 * shared hull state, and reports its count.
 */
namespace calnera.objectstore.regionmask
{
    internal interface ITriangleContainer
    {
        void AddTriangle(ConvexHull3DState state, Point3DWithIndex p1, Point3DWithIndex p2, Point3DWithIndex p3);
        int Count { get; }
    }
}
