/*
 * Adapts region masks to octree node bounds so octrees can be queried with a mask, filled by
 * adding masks, and tested for containment. 2D masks become a zero-thickness slice at a chosen z.
 */
using calnera.objectstore.regionmask;
using System;
using System.Collections.Generic;

namespace calnera.objectstore.math
{
	public static class RegionMaskOctreeExtensions
    {
		/// <summary>
		/// Defaults to a range of 1.8 with results sorted by distance, and places the 2D mask at z
		/// = 0.
		/// </summary>
		public static IEnumerable<OctreeNodeWithDistance<RegionMask>> GetNodesInRange(this OctreeNode<RegionMask> octree, RegionMask mask, double maxDistance=1.8, bool sortByDistance=true)
		{
			return octree.GetNodesInRange(GetBounds(mask, 0), maxDistance, sortByDistance);
		}

		public static OctreeNodeBounds GetBounds(this RegionMask mask, int z = 0)
		{
			return new OctreeNodeBounds { X1 = mask.Bounds.X1, X2 = mask.Bounds.X2, Y1 = mask.Bounds.Y1, Y2 = mask.Bounds.Y2, Z1=z, Z2=z };
		}


		public static IEnumerable<OctreeNodeWithDistance<RegionMask3D>> GetNodesInRange(this OctreeNode<RegionMask3D> octree, RegionMask3D mask, double maxDistance = 1.8, bool sortByDistance = true)
		{
			return octree.GetNodesInRange(GetBounds(mask), maxDistance, sortByDistance);
		}

		public static OctreeNodeBounds GetBounds(this RegionMask3D mask)
		{
			return new OctreeNodeBounds { X1 = mask.X1, X2 = mask.X2, Y1 = mask.Y1, Y2 = mask.Y2, Z1 = mask.Z1, Z2 = mask.Z2 };
		}

		public static bool Contains(OctreeNodeBounds bounds, RegionMask3D obj)
		{
			// A box holds the mask only if it encloses it on all three axes. Touching edges still
			// count, since only a strict overshoot fails.
			if (obj.X1 < bounds.X1) { return false; }
			if (bounds.X2 < obj.X2) { return false; }
			if (obj.Y1 < bounds.Y1) { return false; }
			if (bounds.Y2 < obj.Y2) { return false; }
			if (obj.Z1 < bounds.Z1) { return false; }
			if (bounds.Z2 < obj.Z2) { return false; }
			return true;
		}

		/// <summary>
		/// Lets a 3D octree be queried with a 2D mask by placing the mask at slice z.
		/// </summary>
		public static IEnumerable<OctreeNodeWithDistance<RegionMask3D>> GetNodesInRange(this OctreeNode<RegionMask3D> octree, RegionMask mask, int z, double maxDistance = 1.8, bool sortByDistance = true)
		{
			return octree.GetNodesInRange(GetBounds(mask, z), maxDistance, sortByDistance);
		}

		public static void Add(this OctreeNode<RegionMask3D> octree, RegionMask3D mask)
		{
			octree.Add(mask, (Func<OctreeNodeBounds, RegionMask3D, bool>)Contains);
		}
	}
}
