/*
 * Holds plain data used when splitting objects: the object and 3D window of a split request, an
 * exception type for a split that cannot be made, and a pair of left/right masks with a shared
 * empty instance.
 */
using calnera.objectstore.math;
using calnera.objectstore.regionmask;

namespace calnera.objectstore.commands.convert
{
    public class ObjectSplit
    {
        public Rectangle3D SplitWindow;
        public long ObjectId;
    }

    internal class ImpossibleSplitException : System.Exception
    {
    }

    public class UndecidedRegionMask
    {
        public RegionMask LeftMask;
        public RegionMask RightMask;

        /// <summary>
        /// A single shared instance whose two masks are both RegionMask.Empty.
        /// </summary>
        public static UndecidedRegionMask Empty = new UndecidedRegionMask()
        {
            LeftMask = RegionMask.Empty,
            RightMask = RegionMask.Empty,
        };
    }
}
