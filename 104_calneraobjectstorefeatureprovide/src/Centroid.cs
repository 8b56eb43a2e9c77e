/*
 * Computes a centre point for markers, boxes, geometry sets and 3D region masks. Box centres are
 * midpoints. Mask-based centres use WeightCenter: GetCenter2D yields a mean X/Y and a pixel count
 * per mask, Combine sums coordinates scaled by those counts, and ToCenter divides by the total
 * weight.
 */
using System.Runtime.CompilerServices;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;

namespace calnera.objectstore.featureprovider;

public static partial class Centroid
{
	public struct Location
	{
		public double X;
		public double Y;
		public double Z;
	}

	/// <summary>
	/// Holds either a mean position with its weight or, as an accumulator starting at default,
	/// weighted coordinate sums.
	/// </summary>
	private struct WeightCenter
	{
		public double X;
		public double Y;
		public double Z;

		public double Weight;

		public void Combine(WeightCenter other)
		{
			X += other.X * other.Weight;
			Y += other.Y * other.Weight;
			Z += other.Z * other.Weight;
			Weight += other.Weight;
		}

		/// <summary>
		/// With zero total weight, such as when every mask is empty, the divisions give NaN.
		/// </summary>
		public Location ToCenter() => new() { X = X / Weight, Y = Y / Weight, Z = Z / Weight };
	}

	public static Location GetCentroid(MarkerObject marker)
	{
		PointFGeometry? firstPointGeometry = marker.Geometries?.OfType<PointFGeometry>().FirstOrDefault();
		if (firstPointGeometry is not null)
		{
			// The point's location is relative to the marker's lower bound corner.
			return new()
			{
				X = marker.Bounds.X1 + firstPointGeometry.Location.X,
				Y = marker.Bounds.Y1 + firstPointGeometry.Location.Y,
				Z = marker.Bounds.Z1 + firstPointGeometry.Location.Z,
			};
		}
		else
		{
			return GetCentroid(marker.Bounds);
		}
	}

	public static Location GetCentroid(ObjectBounds bounds)
	{
		return new()
		{
			X = (bounds.X1 + bounds.X2) * 0.5,
			Y = (bounds.Y1 + bounds.Y2) * 0.5,
			Z = (bounds.Z1 + bounds.Z2) * 0.5,
		};
	}

	public static Location GetCentroid(IEnumerable<Geometry> geometries)
	{
		WeightCenter sum = default;
		foreach (var geometry in geometries)
		{
			var weightCenter = ComputeCentroid(geometry);
			sum.Combine(weightCenter);
		}

		return sum.ToCenter();
	}

	public static Location GetCentroid(RegionMask3D regionMask)
	{
		WeightCenter sum = default;
		foreach (var (z, regionMask2D) in regionMask.RegionMasks)
		{
			var center = GetCenter2D(regionMask2D);
			center.Z = z;

			sum.Combine(center);
		}

		return sum.ToCenter();
	}

	private static WeightCenter ComputeCentroid(Geometry geometry)
	{
		// compute center 2D for each Z
		var regionMask = geometry.GetRegionMask();
		// compute combined center 2D for all Z
		var shape = GetCenter2D(regionMask);
		// compute Z for this weight center
		var bounds3D = geometry.Bounds;
		shape.Z = 0.5 * (bounds3D.Z1 + bounds3D.Z2);
		// The 2D mask is counted once per Z slice, so a weight of 10 with SizeZ 3 becomes 30.
		shape.Weight *= bounds3D.SizeZ;

		return shape;
	}

	private static WeightCenter GetCenter2D(RegionMask regionmask)
	{
		WeightCenter shape = default;
		if (regionmask.IsEmpty)
		{
			return shape;
		}

		for (int y = regionmask.Bounds.Y1; y <= regionmask.Bounds.Y2; y++)
		{
			var xValues = regionmask.GetScanLineAt(y);
			var weightCenter = 0;
			foreach (var x in xValues)
			{
				shape.X += x;
				weightCenter++;
			}

			shape.Weight += weightCenter;
			// Row 1 with x values 2 and 3 plus row 2 with x value 4 give weight 3, X 3 and Y 4/3
			// after normalizing.
			shape.Y += weightCenter * y;
		}

		// Normalize center
		shape.X /= shape.Weight;
		shape.Y /= shape.Weight;

		return shape;
	}
}
