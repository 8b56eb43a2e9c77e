/*
 * Tracks the bounding rectangle of a convex hull with four calipers, one per extreme vertex. The
 * first constructor finds the axis-aligned extremes. NextRectangle picks the caliper whose next
 * hull edge makes the smallest angle with its direction and advances only that index. It then
 * builds a rectangle rotated by that angle through the second constructor, which measures sizes on
 * rotated points.
 */
using System;
using System.Linq;

namespace calnera.objectstore.math
{
    public class DualRotatingCaliperRectangle
    {
        public ConvexHull2D ConvexHull { get; init; }

        public int IndexMinX { get; init; }
        public int IndexMaxX { get; init; }
        public int IndexMinY { get; init; }
        public int IndexMaxY { get; init; }

        /// <summary>
        /// Angle in radians, passed to Math.Sin and Math.Cos; it is zero for the axis-aligned
        /// starting rectangle.
        /// </summary>
        public double Rotation { get; init; }

        public Point2D PointMinX { get; init; }
        public Point2D PointMaxX { get; init; }
        public Point2D PointMinY { get; init; }
        public Point2D PointMaxY { get; init; }

        public double SizeX { get; init; }
        public double SizeY { get; init; }
        public double MinSize => Math.Min(SizeX, SizeY);
        public double Area { get; init; }

        public DualRotatingCaliperRectangle(ConvexHull2D convexHull)
        {
            ConvexHull = convexHull;

            Rotation = 0;

            double minX = double.PositiveInfinity;
            double maxX = double.NegativeInfinity;
            double minY = double.PositiveInfinity;
            double maxY = double.NegativeInfinity;
            for (int i = 0; i < convexHull.Contour.Length; i++)
            {
                var p = convexHull.GetPoint(i);
                // Strict comparisons keep the first index on ties.
                if (p.X < minX)
                {
                    minX = p.X;
                    IndexMinX = i;
                }
                if (p.X > maxX)
                {
                    maxX = p.X;
                    IndexMaxX = i;
                }

                if (p.Y < minY)
                {
                    minY = p.Y;
                    IndexMinY = i;
                }
                if (p.Y > maxY)
                {
                    maxY = p.Y;
                    IndexMaxY = i;
                }
            }

            PointMinX = convexHull.GetPoint(IndexMinX);
            PointMaxX = convexHull.GetPoint(IndexMaxX);
            PointMinY = convexHull.GetPoint(IndexMinY);
            PointMaxY = convexHull.GetPoint(IndexMaxY);

            // Sizes are axis-aligned extents. For example, x in [1,4] and y in [2,7] give SizeX 3,
            // SizeY 5 and Area 15.
            SizeX = PointMaxX.X - PointMinX.X;
            SizeY = PointMaxY.Y - PointMinY.Y;

            Area = SizeX * SizeY;
        }

        public DualRotatingCaliperRectangle(ConvexHull2D convexHull, int indexMinX, int indexMaxX, int indexMinY, int indexMaxY, double rotation)
        {
            ConvexHull = convexHull;
            IndexMinX = indexMinX;
            IndexMaxX = indexMaxX;
            IndexMinY = indexMinY;
            IndexMaxY = indexMaxY;

            Rotation = rotation;
            // Only the four extreme points are rotated, counter-clockwise by Rotation, and SizeX
            // and SizeY come from their rotated coordinates alone.
            var sin = Math.Sin(Rotation);
            var cos = Math.Cos(Rotation);

            PointMinX = RotatePoint(convexHull.GetPoint(IndexMinX), sin, cos);
            PointMaxX = RotatePoint(convexHull.GetPoint(IndexMaxX), sin, cos);
            PointMinY = RotatePoint(convexHull.GetPoint(IndexMinY), sin, cos);
            PointMaxY = RotatePoint(convexHull.GetPoint(IndexMaxY), sin, cos);

            SizeX = PointMaxX.X - PointMinX.X;
            SizeY = PointMaxY.Y - PointMinY.Y;

            Area = SizeX * SizeY;
        }

        public DualRotatingCaliperRectangle NextRectangle()
        {
            // Each angle is taken between the edge leaving an extreme vertex and that caliper's
            // direction; GetPoint wraps index+1 past the last vertex.
            var angles = new double[] {
                Vector2D.AngleBetween(ConvexHull.GetPoint(IndexMinX + 1) - ConvexHull.GetPoint(IndexMinX), Vector2D.Up),
                Vector2D.AngleBetween(ConvexHull.GetPoint(IndexMaxX + 1) - ConvexHull.GetPoint(IndexMaxX), Vector2D.Down),
                Vector2D.AngleBetween(ConvexHull.GetPoint(IndexMinY + 1) - ConvexHull.GetPoint(IndexMinY), Vector2D.Left),
                Vector2D.AngleBetween(ConvexHull.GetPoint(IndexMaxY + 1) - ConvexHull.GetPoint(IndexMaxY), Vector2D.Right)
            };

            // This is a linear minimum search; on equal angles the earlier caliper, starting with
            // min x, wins.
            var rotation = angles[0];
            var min = 0;
            for (int i = 1; i < 4; i++)
            {
                if (angles[i] < rotation)
                {
                    rotation = angles[i];
                    min = i;
                }
            }

            var indexMinX = IndexMinX;
            var indexMaxX = IndexMaxX;
            var indexMinY = IndexMinY;
            var indexMaxY = IndexMaxY;
            // The new rectangle receives this smallest angle as its Rotation.
            var rot = rotation;
            switch (min)
            {
                case 0:
                    // The index advance wraps modulo the contour length; for example, on a 6-point
                    // hull index 5 becomes 0.
                    indexMinX = (IndexMinX + 1) % ConvexHull.Contour.Length;
                    break;
                case 1:
                    indexMaxX = (IndexMaxX + 1) % ConvexHull.Contour.Length;
                    break;
                case 2:
                    indexMinY = (IndexMinY + 1) % ConvexHull.Contour.Length;
                    break;
                case 3:
                    indexMaxY = (IndexMaxY + 1) % ConvexHull.Contour.Length;
                    break;
            }

            return new DualRotatingCaliperRectangle(ConvexHull, indexMinX, indexMaxX, indexMinY, indexMaxY, rot);
        }

        /// <summary>
        /// Counter-clockwise rotation: (1,0) rotated by 90° becomes (0,1).
        /// </summary>
        private Point2D RotatePoint(Point2D point, double sin, double cos)
        {
            var x = point.X * cos - point.Y * sin;
            var y = point.X * sin + point.Y * cos;
            return new Point2D(x, y);
        }
    }
}
