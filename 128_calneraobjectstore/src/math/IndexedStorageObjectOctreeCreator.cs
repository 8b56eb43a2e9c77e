/*
 * Builds an octree over StorageObject entries paired with an integer Index, so a tree lookup can
 * yield each object's position in the source. Bounds and containment come from the wrapped
 * object's Bounds, and OctreeCreator does the subdivision.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.objectstore.math
{
	public class IndexedStorageObject
	{
		public StorageObject Object;
		public int Index;
	}

	public class IndexedStorageObjectOctreeCreator : OctreeCreator<IndexedStorageObject>
	{
		protected override OctreeNodeBounds CalculateBounds(IEnumerable<IndexedStorageObject> objects)
		{
			// First() throws on an empty sequence. CreateTree returns early on empty input, so
			// this only ever sees at least one object.
			ObjectBounds bounds = objects.First().Object.Bounds;
			foreach (IndexedStorageObject obj in objects.Skip(1))
			{
				bounds = ObjectBounds.Union(bounds, obj.Object.Bounds);
			}
			return new OctreeNodeBounds(bounds);
		}

		protected override bool Contains(OctreeNodeBounds bounds, IndexedStorageObject obj)
		{
			ObjectBounds objBounds = obj.Object.Bounds;
			if (objBounds.X1 < bounds.X1) { return false; }
			if (bounds.X2 < objBounds.X2) { return false; }
			if (objBounds.Y1 < bounds.Y1) { return false; }
			if (bounds.Y2 < objBounds.Y2) { return false; }
			if (objBounds.Z1 < bounds.Z1) { return false; }
			if (bounds.Z2 < objBounds.Z2) { return false; }
			return true;
		}

		public static OctreeNode<IndexedStorageObject> CreateOctree(IEnumerable<IndexedStorageObject> objects, double[] pixelSize)
		{
			var creator = new IndexedStorageObjectOctreeCreator();
			return creator.CreateTree(objects, pixelSize);
		}
	}
}
