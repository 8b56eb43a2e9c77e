/*
 * Keeps a left and a right 3D region mask in step, storing each plane's left/right pair at a depth
 * z and reading it back as a pair.
 */
using calnera.objectstore.regionmask;

using System;
using System.Linq;

namespace calnera.objectstore.commands.convert
{
    class UndecidedRegionMask3D
    {
        public RegionMask3D LeftMask = new();
        public RegionMask3D RightMask = new();

        /// <summary>
        /// Lowest z held by either mask; for example, left Z1 3 and right Z1 1 gives 1.
        /// </summary>
        public int Z1
        {
            get { return Math.Min(LeftMask.Z1, RightMask.Z1); }
        }
        public int Z2
        {
            get { return Math.Max(LeftMask.Z2, RightMask.Z2); }
        }

        internal void Set(UndecidedRegionMask planeMask, int z)
        {
            LeftMask.Set(planeMask.LeftMask, z, false);
            RightMask.Set(planeMask.RightMask, z, false);
        }

        /// <summary>
        /// Builds a new pair from both masks' planes at z.
        /// </summary>
        internal UndecidedRegionMask GetRegionMask(int z)
        {
            return new()
            {
                LeftMask = LeftMask.GetRegionMask(z),
                RightMask = RightMask.GetRegionMask(z),
            };
        }
    }

    class UndecidedRegionComponentMask3D : ZComponentList<UndecidedRegionMask>
    {
    }
}
