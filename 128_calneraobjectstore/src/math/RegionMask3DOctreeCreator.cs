/*
 * Builds octrees of 3D region masks. Bounds come from each mask's X1 to Z2 box, and containment
 * uses the shared test in RegionMaskOctreeExtensions; CreateFullOctree exposes the object-free
 * grid builder.
 */
using calnera.objectstore.regionmask;
using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.objectstore.math
{
	public class RegionMask3DOctreeCreator : OctreeCreator<RegionMask3D>
	{
		protected override OctreeNodeBounds CalculateBounds(IEnumerable<RegionMask3D> objects)
		{
			OctreeNodeBounds bounds = RegionMaskOctreeExtensions.GetBounds(objects.First());
			foreach (RegionMask3D obj in objects.Skip(1))
			{
				// Widens the first mask's box to the union of all boxes, one axis at a time.
				bounds.X1 = Math.Min(bounds.X1, obj.X1);
				bounds.X2 = Math.Max(bounds.X2, obj.X2);
				bounds.Y1 = Math.Min(bounds.Y1, obj.Y1);
				bounds.Y2 = Math.Max(bounds.Y2, obj.Y2);
				bounds.Z1 = Math.Min(bounds.Z1, obj.Z1);
				bounds.Z2 = Math.Max(bounds.Z2, obj.Z2);
			}
			return bounds;
		}

		protected override bool Contains(OctreeNodeBounds bounds, RegionMask3D obj)
		{
			return RegionMaskOctreeExtensions.Contains(bounds, obj);
		}

		public static OctreeNode<RegionMask3D> CreateOctree(IEnumerable<RegionMask3D> objects)
		{
			return CreateOctree(objects, new double[] { 1.0, 1.0, 1.0 });
		}

		public static OctreeNode<RegionMask3D> CreateOctree(IEnumerable<RegionMask3D> objects, double[] pixelSize)
		{
			var creator = new RegionMask3DOctreeCreator();
			return creator.CreateTree(objects, pixelSize);
		}

		public static OctreeNode<RegionMask3D> CreateFullOctree(OctreeNodeBounds octreeNodeBounds, bool openRange)
		{
			var creator = new RegionMask3DOctreeCreator();
			// openRange stretches the outer cells to infinity, while the given bounds still set
			// the grid.
			return creator.CreateFullTree(octreeNodeBounds, openRange);
		}
	}
}
