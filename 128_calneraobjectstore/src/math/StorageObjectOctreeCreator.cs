/*
 * Builds octrees directly over StorageObject items. A set is bounded by the union of its Bounds,
 * and each object goes only into a node whose box encloses it on all three axes.
 */
using System.Collections.Generic;
using System.Linq;

namespace calnera.objectstore.math
{
	public class StorageObjectOctreeCreator : OctreeCreator<StorageObject>
	{
		protected override OctreeNodeBounds CalculateBounds(IEnumerable<StorageObject> objects)
		{
			// Needs at least one object. CreateTree returns early on empty input, so that case
			// never reaches here.
			ObjectBounds bounds = objects.First().Bounds;
			foreach (StorageObject obj in objects.Skip(1))
			{
				bounds = ObjectBounds.Union(bounds, obj.Bounds);
			}
			return new OctreeNodeBounds(bounds);
		}

		protected override bool Contains(OctreeNodeBounds bounds, StorageObject obj)
		{
			ObjectBounds objBounds = obj.Bounds;
			if (objBounds.X1 < bounds.X1) { return false; }
			if (bounds.X2 < objBounds.X2) { return false; }
			if (objBounds.Y1 < bounds.Y1) { return false; }
			if (bounds.Y2 < objBounds.Y2) { return false; }
			if (objBounds.Z1 < bounds.Z1) { return false; }
			if (bounds.Z2 < objBounds.Z2) { return false; }
			return true;
		}

		public static OctreeNode<StorageObject> CreateOctree(IEnumerable<StorageObject> objects)
		{
			return CreateOctree(objects, new double[] { 1.0, 1.0, 1.0 });
		}

		public static OctreeNode<StorageObject> CreateOctree(IEnumerable<StorageObject> objects, double[] pixelSize)
		{
			var creator = new StorageObjectOctreeCreator();
			return creator.CreateTree(objects, pixelSize);
		}
	}
}
