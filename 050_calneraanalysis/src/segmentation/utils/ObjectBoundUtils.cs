/*
 * Extension methods that compare and convert 3D box bounds between the block, geometry, mask and
 * image-region types. The tests are axis-by-axis interval checks where both ends are inclusive.
 * The conversions copy Left/Right, Top/Bottom and Front/Back into X, Y and Z pairs, and
 * ToSelection also adds a single time point.
 */
using calnera.objectstore.geometry;
using calnera.analysis.core;
using calnera.objectstore;
using calnera.objectstore.regionmask;
using calnera.processing.data;

namespace calnera.analysis.segmentation.utils
{
    public static class ObjectBoundUtils
    {
        /// <summary>
        /// The point lies inside only if every coordinate is within its inclusive range, so points
        /// on a face count as contained.
        /// </summary>
        public static bool Contains(this BlockBounds bounds, Point3D point)
        {
            if (point.X < bounds.X1) return false;
            if (point.X > bounds.X2) return false;
            if (point.Y < bounds.Y1) return false;
            if (point.Y > bounds.Y2) return false;
            if (point.Z < bounds.Z1) return false;
            if (point.Z > bounds.Z2) return false;
            return true;
        }

        /// <summary>
        /// The boxes are separate only if they are apart on some axis; boxes that merely touch,
        /// such as bounds.X2 equal to region.X1, count as overlapping.
        /// </summary>
        public static bool Overlaps(this Bounds4D region, GeometryBounds bounds)
        {
            if (bounds.X2 < region.X1) return false;
            if (region.X2 < bounds.X1) return false;
            if (bounds.Y2 < region.Y1) return false;
            if (region.Y2 < bounds.Y1) return false;
            if (bounds.Z2 < region.Z1) return false;
            if (region.Z2 < bounds.Z1) return false;
            return true;
        }

        /// <summary>
        /// Same inclusive test as above, with the region's Left/Right, Top/Bottom and Front/Back
        /// matched against the mask's X, Y and Z extents.
        /// </summary>
        public static bool Overlaps(this ImageRegion region, SimpleRegionMask3DBuilder mask)
        {
            if (mask.X2 < region.Left) return false;
            if (region.Right < mask.X1) return false;
            if (mask.Y2 < region.Top) return false;
            if (region.Bottom < mask.Y1) return false;
            if (mask.Z2 < region.Front) return false;
            if (region.Back < mask.Z1) return false;
            return true;
        }

        /// <summary>
        /// The result starts as origin's bounds, and on each chosen axis one end is taken from
        /// target. With origin X 0..99 and target X 80..179, cropUpper gives 0..179 and the lower
        /// case gives 80..99.
        /// </summary>
        public static GeometryBounds GetCroppingBounds(this ImageRegion origin, ImageRegion target, bool xAxis, bool yAxis, bool zAxis, bool cropUpper)
        {
            int X1 = origin.Left;
            int X2 = origin.Right;
            int Y1 = origin.Top;
            int Y2 = origin.Bottom;
            int Z1 = origin.Front;
            int Z2 = origin.Back;

            if (cropUpper)
            {
                if (xAxis) X2 = target.Right;
                if (yAxis) Y2 = target.Bottom;
                if (zAxis) Z2 = target.Back;
            }
            else
            {
                if (xAxis) X1 = target.Left;
                if (yAxis) Y1 = target.Top;
                if (zAxis) Z1 = target.Front;
            }

            return new GeometryBounds() { X1 = X1, X2 = X2, Y1 = Y1, Y2 = Y2, Z1 = Z1, Z2 = Z2 };
        }

        public static GeometryBounds ToGeometryBounds(this ImageRegion region)
        {
            return new GeometryBounds() { X1 = region.Left, X2 = region.Right, Y1 = region.Top, Y2 = region.Bottom, Z1 = region.Front, Z2 = region.Back };
        }

        public static GeometryBounds ToGeometryBounds(this BlockBounds Bounds)
        {
            return new GeometryBounds() { X1 = Bounds.X1, X2 = Bounds.X2, Y1 = Bounds.Y1, Y2 = Bounds.Y2, Z1 = Bounds.Z1, Z2 = Bounds.Z2 };
        }

        /// <summary>
        /// The time bounds are t to t, so the selection covers one frame.
        /// </summary>
        public static Selection ToSelection(this ImageRegion region, int t)
        {
            SelectionBounds selectionBounds = new SelectionBounds();
            selectionBounds.X1 = region.Left;
            selectionBounds.X2 = region.Right;
            selectionBounds.Y1 = region.Top;
            selectionBounds.Y2 = region.Bottom;
            selectionBounds.Z1 = region.Front;
            selectionBounds.Z2 = region.Back;
            selectionBounds.T1 = t;
            selectionBounds.T2 = t;
            Selection Selection = new Selection();
            Selection.SetBounds(selectionBounds);
            return Selection;
        }
    }
}
