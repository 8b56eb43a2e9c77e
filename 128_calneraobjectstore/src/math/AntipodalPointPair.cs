/*
 * Holds two vertex indices of a convex hull, as produced by its antipodal scan; the indices are
 * reduced modulo the contour length, so index n+1 is stored as 1.
 */
namespace calnera.objectstore.math
{
    public class AntipodalPointPair
    {
        public ConvexHull2D ConvexHull { get; init; }
        public int Index1 { get; init; }
        public int Index2 { get; init; }

        public Point2D Point1 => ConvexHull.GetPoint(Index1);
        public Point2D Point2 => ConvexHull.GetPoint(Index2);

        public AntipodalPointPair(ConvexHull2D convexHull, int index1, int index2)
        {
            ConvexHull = convexHull;
            Index1 = index1 % ConvexHull.Contour.Length;
            Index2 = index2 % ConvexHull.Contour.Length;
        }
    }
}
