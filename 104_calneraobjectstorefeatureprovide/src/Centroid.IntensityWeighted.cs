using calnera.ImageAbstraction;
using calnera.objectstore.geometry;

namespace calnera.objectstore.featureprovider;

public static partial class Centroid
{
	/// <summary>
	/// The intensity-weighted centre of a geometry's mask: each set pixel counts with its grey value, read from a buffer
	/// of the geometry's bounds (row by row from X1, Y1). Z is the middle of the geometry's planes; the area is the sum of
	/// the weights. A mask without weight gives a centre of 0 and area 0, which its caller leaves out of its weighted sum.
	/// </summary>
	public static unsafe void CalculateRegionMaskCentroid<TPixel>(Geometry geometry, IntPtr buffer, out double centerX, out double centerY, out double centerZ, out double area)
		where TPixel : unmanaged, IPixel<TPixel>
	{
		var bounds = geometry.Bounds;
		var mask = geometry.GetRegionMask();
		TPixel* pixels = (TPixel*)buffer;
		double sumX = 0, sumY = 0, weight = 0;
		if (!mask.IsEmpty)
		{
			for (int y = mask.Bounds.Y1; y <= mask.Bounds.Y2; y++)
			{
				if (y < bounds.Y1 || y > bounds.Y2)
					continue;
				foreach (int x in mask.GetScanLineAt(y))
				{
					if (x < bounds.X1 || x > bounds.X2)
						continue;
					double value = pixels[(y - bounds.Y1) * bounds.SizeX + (x - bounds.X1)].AverageGrayValue;
					sumX += x * value;
					sumY += y * value;
					weight += value;
				}
			}
		}

		area = weight;
		centerX = weight != 0 ? sumX / weight : 0;
		centerY = weight != 0 ? sumY / weight : 0;
		centerZ = 0.5 * (bounds.Z1 + bounds.Z2);
	}
}
