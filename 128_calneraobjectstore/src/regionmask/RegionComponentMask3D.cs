/*
 * Holds per-z lists of 2D masks, and two orderings for 3D masks based on their lowest corner.
 */
namespace calnera.objectstore.regionmask
{
	using System.Collections.Generic;

	public class RegionComponentMask3D : ZComponentList<RegionMask> { }

	public class RegionMask3DComparer : IComparer<RegionMask3D>
	{
		/// <summary>
		/// Sorts by Z1, then Y1, then X1, all ascending. Masks with the same corner compare equal
		/// even if their shapes differ.
		/// </summary>
		public int Compare(RegionMask3D x, RegionMask3D y)
		{
			if (x.Z1 > y.Z1) return 1;
			if (x.Z1 < y.Z1) return -1;
			if (x.Y1 > y.Y1) return 1;
			if (x.Y1 < y.Y1) return -1;
			if (x.X1 > y.X1) return 1;
			if (x.X1 < y.X1) return -1;
			return 0;
		}
	}

	public class RegionMask3DXYComparer : IComparer<RegionMask3D>
	{
		public int Compare(RegionMask3D x, RegionMask3D y)
		{
			if (x.Y1 > y.Y1) return 1;
			if (x.Y1 < y.Y1) return -1;
			if (x.X1 > y.X1) return 1;
			if (x.X1 < y.X1) return -1;
			return 0;
		}
	}
}
