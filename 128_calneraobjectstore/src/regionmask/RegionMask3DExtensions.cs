/*
 * Converts stored objects into 3D region masks and back. Every GetRegionMask overload funnels into
 * GetRegionMaskCore. That method either stacks the object's geometries or, when it has none, fills
 * the object's bounding box plane by plane. GetGeometries goes the other way, producing one
 * geometry per non-empty plane.
 */
namespace calnera.objectstore.regionmask
{
	using calnera.objectstore.geometry;
	using System;
	using System.Collections.Generic;
	using System.Linq;

	public static class RegionMask3DExtensions
	{
		public static RegionMask3D GetRegionMask(this StorageObject storageObject)
		{
			var bounds = storageObject.Bounds;
			return GetRegionMaskCore(bounds, storageObject.Geometries, bounds.Z1, bounds.Z2);
		}

		public static RegionMask3D GetRegionMask(this StorageObject storageObject, int z1, int z2)
		{
			return GetRegionMaskCore(storageObject.Bounds, storageObject.Geometries, z1, z2);
		}

		public static RegionMask3D GetRegionMask(this ObjectInfo objectInfo)
		{
			var bounds = objectInfo.Bounds;
			return GetRegionMaskCore(bounds, objectInfo.Geometries, bounds.Z1, bounds.Z2);
		}

		public static RegionMask3D GetRegionMask(this ObjectInfo objectInfo, int z1, int z2)
		{
			return GetRegionMaskCore(objectInfo.Bounds, objectInfo.Geometries, z1, z2);
		}

		public static RegionMask3D GetRegionMask(this ObjectBounds bounds, IEnumerable<calnera.objectstore.geometry.Geometry> geometries)
		{
			return GetRegionMaskCore(bounds, geometries, bounds.Z1, bounds.Z2);
		}

		private static RegionMask3D GetRegionMaskCore(ObjectBounds bounds, IEnumerable<calnera.objectstore.geometry.Geometry> geometries, int z1, int z2)
		{
			var regionMask3D = new RegionMask3D();
			if (geometries != null && geometries.Any())
			{
				foreach (var geom in geometries)
				{
					// Keeps a geometry if its z range overlaps [z1, z2] at all; for example, a
					// geometry spanning 3..7 passes for z1 = 6, z2 = 10. Its mask is placed at the
					// geometry's own Z1 and is not clipped to the requested range here.
					if (geom.Bounds.Z2 >= z1 && geom.Bounds.Z1 <= z2)
					{
						RegionMaskOperations3D.Union(regionMask3D, geom.GetRegionMask(), geom.Bounds.Z1);
					}
				}
			}
			else
			{
				// Without geometries the object is treated as a solid box, and the request is
				// clamped to its bounds. Bounds Z 0..10 with z1 = 5, z2 = 20 give planes 5..10,
				// and a request entirely outside the bounds leaves the mask empty.
				z1 = Math.Max(z1, bounds.Z1);
				z2 = Math.Min(z2, bounds.Z2);
				if (z1 <= z2)
				{
					var bounds2D = new Bounds2D
					{
						X1 = bounds.X1,
						X2 = bounds.X2,
						Y1 = bounds.Y1,
						Y2 = bounds.Y2,
					};
					var scanline = new Scanline(new ScanlineItem[] { new ScanlineItem { X1 = bounds.X1, X2 = bounds.X2 } });
					// Every row of the rectangle reuses the same one-segment scanline instance.
					var scanlines = Enumerable.Range(0, bounds.SizeY).Select((i) => scanline).ToArray();
					var mask = new RegionMask(bounds2D, scanlines);
					for (int z = z1; z <= z2; z++)
					{
						regionMask3D.Set(mask, z);
					}
				}
			}
			return regionMask3D;
		}

		public static IEnumerable<calnera.objectstore.geometry.Geometry> GetGeometries(this RegionMask3D mask)
		{
			for (int z = mask.Z1; z <= mask.Z2; z++)
			{
				var zMask = mask.GetRegionMask(z);
				if (!zMask.IsEmpty)
				{
					yield return new RegionMaskGeometry(zMask, z);
				}
			}
		}
	}
}
