/*
 * An axis-aligned box with inclusive integer-style extents, scalable to physical units. Its
 * box-to-box gap distance is used by octree range queries.
 */
using System;
using System.Linq;

namespace calnera.objectstore.math
{
    public class OctreeNodeBounds
    {
        public double X1;
        public double X2;
        public double Y1;
        public double Y2;
        public double Z1;
        public double Z2;

        /// <summary>
        /// The +1 counts both ends; for example, X1 2 and X2 5 give SizeX 4.
        /// </summary>
        public double SizeX => X2 - X1 + 1;
        public double SizeY => Y2 - Y1 + 1;
        public double SizeZ => Z2 - Z1 + 1;

        public OctreeNodeBounds()
        {
        }

        public OctreeNodeBounds(ObjectBounds bounds)
        {
            this.X1 = bounds.X1;
            this.X2 = bounds.X2;
            this.Y1 = bounds.Y1;
            this.Y2 = bounds.Y2;
            this.Z1 = bounds.Z1;
            this.Z2 = bounds.Z2;
        }

        /// <summary>
        /// pixelSize needs at least three entries, one per axis in x, y, z order.
        /// </summary>
        public OctreeNodeBounds(ObjectBounds bounds, double[] pixelSize)
        {
            this.X1 = bounds.X1 * pixelSize[0];
            this.X2 = bounds.X2 * pixelSize[0];
            this.Y1 = bounds.Y1 * pixelSize[1];
            this.Y2 = bounds.Y2 * pixelSize[1];
            this.Z1 = bounds.Z1 * pixelSize[2];
            this.Z2 = bounds.Z2 * pixelSize[2];
        }

        public void Multiply(double[] pixelSize)
        {
            X1 *= pixelSize[0];
            X2 *= pixelSize[0];
            Y1 *= pixelSize[1];
            Y2 *= pixelSize[1];
            Z1 *= pixelSize[2];
            Z2 *= pixelSize[2];
        }

        public double Distance(OctreeNodeBounds bounds)
        {
            // Nodes in the same subtree should have x1, y1, z1 <= x2, y2, z2.
            double maxx1 = Math.Max(X1, bounds.X1);
            double maxy1 = Math.Max(Y1, bounds.Y1);
            double maxz1 = Math.Max(Z1, bounds.Z1);
            double minx2 = Math.Min(X2, bounds.X2);
            double miny2 = Math.Min(Y2, bounds.Y2);
            double minz2 = Math.Min(Z2, bounds.Z2);

            // Boxes that merely touch on an axis fall through here, but their gaps are then zero
            // and the result is still 0.
            if ((minx2 > maxx1) && (miny2 > maxy1) && (minz2 > maxz1))
            {
                // Rectangles intersect in all dimensions.
                return 0;
            }

            // Each axis contributes its gap, or 0 if the ranges overlap. Example: x ranges [0,2]
            // and [5,7], y ranges [0,1] and [5,6], with z overlapping, give dx 3, dy 4 and
            // distance 5.
            var dx = Math.Max(0, maxx1 - minx2);
            var dy = Math.Max(0, maxy1 - miny2);
            var dz = Math.Max(0, maxz1 - minz2);

            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }
    }
}
