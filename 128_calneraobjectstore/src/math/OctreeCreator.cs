/*
 * Turns a set of objects into a tree of axis-aligned boxes. Each node is halved on every axis
 * longer than MinimumNodeResolution, and each object sinks into the first child that fully holds
 * it; objects that straddle children stay on the parent. Subclasses supply how to bound a set of
 * objects and when a box holds one. CreateTree builds this from objects and then applies pixelSize
 * to each node's bounds, while CreateFullTree builds an object-free grid down to the minimum
 * resolution.
 */
using calnera.objectstore.regionmask;
using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.objectstore.math
{
	public abstract class OctreeCreator<ObjectType>
	{
		/// <summary>
		/// An axis is split only when its size is above this, so a side of 32 or less stays whole.
		/// </summary>
		protected static int MinimumNodeResolution = 32;

		protected OctreeNode<ObjectType> CreateTree(IEnumerable<ObjectType> objects, double[] pixelSize)
		{
			if (!objects.Any()) { return new OctreeNode<ObjectType>(); }
			OctreeNode<ObjectType> node = new OctreeNode<ObjectType>
			{
				Bounds = CalculateBounds(objects),
				Objects = objects.ToList()
			};
			InitNode(node, pixelSize);
			return node;
		}

		protected OctreeNode<ObjectType> CreateFullTree(OctreeNodeBounds octreeNodeBounds, bool openRange)
		{
			// With openRange the root spans all space. The finite octreeNodeBounds still drive the
			// subdivision, and only the outermost cells inherit the infinite edges.
			OctreeNode<ObjectType> node = new OctreeNode<ObjectType> { Bounds = openRange ? new OctreeNodeBounds() { X1 = Double.NegativeInfinity, X2 = Double.PositiveInfinity, Y1 = Double.NegativeInfinity, Y2 = Double.PositiveInfinity, Z1 = Double.NegativeInfinity, Z2 = Double.PositiveInfinity } : octreeNodeBounds };
			InitNode(node, octreeNodeBounds);
			return node;
		}

		protected abstract OctreeNodeBounds CalculateBounds(IEnumerable<ObjectType> objects);
		private void InitNode(OctreeNode<ObjectType> node, double[] pixelSize)
		{
			if (node.Objects.Count > 1)
			{
				InitChildNodes(node);
				DistributeObjects(node);
			}
			else if (node.Objects.Count == 1)
			{
				// A leaf with a single object has its bounds reset to that object's own bounds
				// instead of keeping its grid cell.
				node.Bounds = CalculateBounds(node.Objects);
			}
			// Multiply with pixelSize runs after this node's objects were distributed, and each
			// child gets it in its own call. So every containment test sees bounds from before
			// this call.
			node.Bounds.Multiply(pixelSize);
			foreach (var child in node.ChildNodes)
			{
				InitNode(child, pixelSize);
			}
		}

		private void InitNode(OctreeNode<ObjectType> node, OctreeNodeBounds boundsToSubdivide)
		{
			var resX = (boundsToSubdivide.SizeX > MinimumNodeResolution) ? 2 : 1;
			var resY = (boundsToSubdivide.SizeY > MinimumNodeResolution) ? 2 : 1;
			var resZ = (boundsToSubdivide.SizeZ > MinimumNodeResolution) ? 2 : 1;
			var count = resX * resY * resZ;
			if (count == 1) { return; }

			var intervalX = (int)Math.Ceiling((double)boundsToSubdivide.SizeX / resX);
			var intervalY = (int)Math.Ceiling((double)boundsToSubdivide.SizeY / resY);
			var intervalZ = (int)Math.Ceiling((double)boundsToSubdivide.SizeZ / resZ);

			node.ChildNodes = new OctreeNode<ObjectType>[count];
			int childNodeCount = 0;
			double x1 = boundsToSubdivide.X1;
			for (int x = 0; x < resX; x++)
			{
				double y1 = boundsToSubdivide.Y1;
				for (int y = 0; y < resY; y++)
				{
					double z1 = boundsToSubdivide.Z1;
					for (int z = 0; z < resZ; z++)
					{
						// A cell at the first or last index on an axis takes the node's own edge
						// there, which is infinite for an open range. The recursive call meanwhile
						// keeps subdividing the finite grid cell.
						node.ChildNodes[childNodeCount] = new OctreeNode<ObjectType>()
						{
							Bounds = new OctreeNodeBounds { X1 = (x == 0) ? node.Bounds.X1 : x1, X2 = (x == resX-1) ? node.Bounds.X2 : x1 + intervalX, Y1 = (y == 0) ? node.Bounds.Y1 : y1, Y2 = (y == resY-1) ? node.Bounds.Y2 : y1 + intervalY, Z1 = (z == 0) ? node.Bounds.Z1 : z1, Z2 = (z == resZ-1) ? node.Bounds.Z2 : z1 + intervalZ }
						};

						InitNode(node.ChildNodes[childNodeCount], new OctreeNodeBounds { X1 = x1, X2 = x1 + intervalX, Y1 = y1, Y2 = y1 + intervalY, Z1 = z1, Z2 = z1 + intervalZ });
						childNodeCount++;
						z1 += intervalZ;
					}
					y1 += intervalY;
				}
				x1 += intervalX;
			}
		}

		private void InitChildNodes(OctreeNode<ObjectType> node)
		{
			var resX = (node.Bounds.SizeX > MinimumNodeResolution) ? 2 : 1;
			var resY = (node.Bounds.SizeY > MinimumNodeResolution) ? 2 : 1;
			var resZ = (node.Bounds.SizeZ > MinimumNodeResolution) ? 2 : 1;
			var count = resX * resY * resZ;
			if (count == 1) { return; }

			// Example: if SizeX is 33, Ceiling gives an interval of 17, so the two children span
			// 34 units starting at X1.
			var intervalX = (int)Math.Ceiling((double)node.Bounds.SizeX / resX);
			var intervalY = (int)Math.Ceiling((double)node.Bounds.SizeY / resY);
			var intervalZ = (int)Math.Ceiling((double)node.Bounds.SizeZ / resZ);

			node.ChildNodes = new OctreeNode<ObjectType>[count];
			int childNodeCount = 0;
			double x1 = node.Bounds.X1;
			for (int x = 0; x < resX; x++)
			{
				double y1 = node.Bounds.Y1;
				for (int y = 0; y < resY; y++)
				{
					double z1 = node.Bounds.Z1;
					for (int z = 0; z < resZ; z++)
					{
						node.ChildNodes[childNodeCount++] = new OctreeNode<ObjectType>()
						{
							Bounds = new OctreeNodeBounds { X1 = x1, X2 = x1 + intervalX, Y1 = y1, Y2 = y1 + intervalY, Z1 = z1, Z2 = z1 + intervalZ }
						};
						z1 += intervalZ;
					}
					y1 += intervalY;
				}
				x1 += intervalX;
			}
		}

		private void DistributeObjects(OctreeNode<ObjectType> node)
		{
			if (node.ChildNodes.Length == 0) { return; }

			var leftRegionMasks = new List<ObjectType>();
			foreach (var obj in node.Objects)
			{
				bool objUsed = false;
				// An object touching a shared edge may fit two children. The first child in x,
				// then y, then z loop order takes it.
				foreach (var child in node.ChildNodes)
				{
					if (Contains(child.Bounds, obj))
					{
						child.Objects.Add(obj);
						objUsed = true;
						break;
					}
				}
				if (!objUsed)
				{
					leftRegionMasks.Add(obj);
				}
			}

			node.Objects = leftRegionMasks;
			// Children that received nothing are dropped, so every child enters InitNode with at
			// least one object.
			node.ChildNodes = node.ChildNodes.Where(child => child.Objects.Any()).ToArray();
		}




		protected abstract bool Contains(OctreeNodeBounds bounds, ObjectType obj);
	}
}
