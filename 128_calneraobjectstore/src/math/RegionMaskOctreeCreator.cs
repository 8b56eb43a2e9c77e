/*
 * Builds octrees of 2D region masks, treating each mask as a flat box at z = 0. Containment
 * compares only X and Y.
 */
using calnera.objectstore.regionmask;
using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.objectstore.math
{
	public class RegionMaskOctreeCreator : OctreeCreator<RegionMask>
	{
		protected override OctreeNodeBounds CalculateBounds(IEnumerable<RegionMask> objects)
		{
			// Z1 and Z2 come from GetBounds at 0 and the loop never changes them, so the root's Z
			// range stays at 0 to 0.
			OctreeNodeBounds bounds = RegionMaskOctreeExtensions.GetBounds(objects.First(), 0);
			foreach (var obj in objects.Skip(1))
			{
				bounds.X1 = Math.Min(bounds.X1, obj.Bounds.X1);
				bounds.X2 = Math.Max(bounds.X2, obj.Bounds.X2);
				bounds.Y1 = Math.Min(bounds.Y1, obj.Bounds.Y1);
				bounds.Y2 = Math.Max(bounds.Y2, obj.Bounds.Y2);
			}

			return bounds;
		}

		protected override bool Contains(OctreeNodeBounds bounds, RegionMask obj)
		{
			if (obj.Bounds.X1 < bounds.X1) { return false; }
			if (bounds.X2 < obj.Bounds.X2) { return false; }
			if (obj.Bounds.Y1 < bounds.Y1) { return false; }
			if (bounds.Y2 < obj.Bounds.Y2) { return false; }
			return true;
		}

		public static OctreeNode<RegionMask> CreateOctree(IEnumerable<RegionMask> objects)
		{
			// Three factors are passed even for 2D masks, one for each axis of the node bounds.
			return CreateOctree(objects, new double[] { 1.0, 1.0, 1.0 });
		}

		public static OctreeNode<RegionMask> CreateOctree(IEnumerable<RegionMask> objects, double[] pixelSize)
		{
			var creator = new RegionMaskOctreeCreator();
			return creator.CreateTree(objects, pixelSize);
		}
	}
}
