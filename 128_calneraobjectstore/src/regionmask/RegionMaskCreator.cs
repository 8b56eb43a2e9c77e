/*
 * Builds pixel and voxel masks for box, octagon and ball structuring elements around a center with
 * separate radii per axis. Boxes become full masks over rounded bounds, and balls go through
 * EllipseRegionMaskBuilder. Octagons are first built as regular integer shapes with a single
 * radius, then zoomed onto the rounded per-axis bounds. The 3D octagon is stacked from 2D
 * octagons, and the ellipsoid is assembled from one 2D ellipse per z plane.
 */
using calnera.objectstore.geometry;
using calnera.objectstore.math;
using System;

namespace calnera.objectstore.regionmask
{
	public class RegionMaskCreator
	{
		public static RegionMask CreateRegionMask(StructuringElement element, double centerX, double centerY, double radiusX, double radiusY)
		{
			switch (element)
			{
				case StructuringElement.Box:
					return RegionMask.Full(new Bounds2D
					{
						X1 = (int)Math.Round(centerX - radiusX),
						X2 = (int)Math.Round(centerX + radiusX),
						Y1 = (int)Math.Round(centerY - radiusY),
						Y2 = (int)Math.Round(centerY + radiusY),
					});

				case StructuringElement.Octagon:
					return CreateOctagon(centerX, centerY, radiusX, radiusY);

				case StructuringElement.Ball:
					return CreateEllipse(centerX, centerY, radiusX, radiusY);

				default:
					throw new NotImplementedException($"Unknown structuring element: {element}");
			}
		}

		public static RegionMask CreateEllipse(double centerX, double centerY, double radiusX, double radiusY)
		{
			return EllipseRegionMaskBuilder.GetRegionMask(centerX, centerY, radiusX, radiusY, 0);
		}

		public static RegionMask CreateOctagon(double centerX, double centerY, double radiusX, double radiusY)
		{
			// The octagon is built with the larger radius, rounded, and then scaled by Zoom onto
			// center ± each radius; for example, center 10 with radiusX 2 gives x bounds 8..12.
			var octagon = CreateOctagon((int)Math.Round(centerX), (int)Math.Round(centerY),
				(int)Math.Round(Math.Max(radiusX, radiusY)));

			return RegionMaskOperations.Zoom(octagon, octagon.Bounds, new Bounds2D
			{
				X1 = (int)Math.Round(centerX - radiusX),
				X2 = (int)Math.Round(centerX + radiusX),
				Y1 = (int)Math.Round(centerY - radiusY),
				Y2 = (int)Math.Round(centerY + radiusY),
			});
		}

		private static RegionMask CreateOctagon(int centerX, int centerY, int radius)
		{
			// A radius of 0 or 1 gives a plain square of side 2r+1.
			if (radius <= 1)
			{
				return RegionMask.Full(new Bounds2D
				{
					X1 = centerX - radius,
					X2 = centerX + radius,
					Y1 = centerY - radius,
					Y2 = centerY + radius,
				});
			}

			var scanlines = new Scanline[2 * radius + 1];
			// Rows are filled in pairs from top and bottom toward the middle, each given a
			// half-width that starts at ceil(r/2) and grows by one per row up to r; for r = 4 the
			// rows hold half-widths 2, 3, 4, 4, 4, 4, 4, 3, 2.
			int sideLength = (int)Math.Ceiling((double)radius / 2.0);
			for (int i = 0; i < radius; i++)
			{
				scanlines[i] = scanlines[scanlines.Length - (i + 1)] = Scanline.Full(centerX - sideLength, centerX + sideLength);
				sideLength = Math.Min(radius, sideLength + 1);
			}
			// The loop stops before the center row, so the center row copies the widest row above
			// it.
			scanlines[radius] = scanlines[radius - 1];

			// The center row is the widest, so its ends give the x bounds.
			return new RegionMask(new Bounds2D 
			{
				X1 = scanlines[radius].X1, 
				X2 = scanlines[radius].X2,
				Y1 = centerY - radius,
				Y2 = centerY + radius,
			}, scanlines);
		}

		public static RegionMask3D CreateRegionMask(StructuringElement element, double centerX, double centerY, double centerZ, double radiusX, double radiusY, double radiusZ)
		{
			// A z radius below one yields one plane at the rounded center z that holds the 2D mask
			// of the same element.
			if (radiusZ < 1.0)
			{
				var mask = new RegionMask3D();
				mask.Set(CreateRegionMask(element, centerX, centerY, radiusX, radiusY), (int)Math.Round(centerZ), false);
				return mask;
			}

			switch (element)
			{
				case StructuringElement.Box:
					return RegionMask3D.Full(new GeometryBounds
					{
						X1 = (int)Math.Round(centerX - radiusX),
						X2 = (int)Math.Round(centerX + radiusX),
						Y1 = (int)Math.Round(centerY - radiusY),
						Y2 = (int)Math.Round(centerY + radiusY),
						Z1 = (int)Math.Round(centerZ - radiusZ),
						Z2 = (int)Math.Round(centerZ + radiusZ),
					});

				case StructuringElement.Octagon:
					return CreateOctagon(centerX, centerY, centerZ, radiusX, radiusY, radiusZ);

				case StructuringElement.Ball:
					return CreateEllipsoid(centerX, centerY, centerZ, radiusX, radiusY, radiusZ);

				default:
					throw new NotImplementedException($"Unknown structuring element: {element}");
			}
		}

		public static RegionMask3D CreateEllipsoid(double centerX, double centerY, double centerZ, double radiusX, double radiusY, double radiusZ)
		{
			var mask = new RegionMask3D();

			// The dispatcher never passes radiusZ below one, so this branch only serves direct
			// calls; it places the plane at the floored z rather than the rounded one.
			if (radiusZ <= 0.0)
			{
				mask.Set(CreateEllipse(centerX, centerY, radiusX, radiusY), (int)Math.Floor(centerZ), false);
				return mask;
			}

			// Both ellipses use z as their second axis, one in the x-z plane and one in the y-z
			// plane; the loop index named y is therefore a z plane.
			var xBuilder = new EllipseRegionMaskBuilder(centerX, centerZ, radiusX, radiusZ, 0);
			var yBuilder = new EllipseRegionMaskBuilder(centerY, centerZ, radiusY, radiusZ, 0);
			xBuilder.GetMaxYRange(out var maxYStart, out var maxYEnd);
			for (int y = maxYStart; y <= maxYEnd; y++)
			{
				// At each z, the x and y ranges of the two cross sections set that plane's
				// ellipse: centered on each range's midpoint, with radii of half each range's
				// length. A plane is skipped when either builder reports no range.
				if (xBuilder.GetXRange(y, out var startX, out var endX) && yBuilder.GetXRange(y, out var startY, out var endY))
				{
					var scanline = EllipseRegionMaskBuilder.GetRegionMask((startX + endX) / 2.0, (startY + endY) / 2.0, (endX - startX) / 2.0, (endY - startY) / 2.0, 0);
					mask.Set(scanline, y, false);
				}
			}

			return mask;
		}

		public static RegionMask3D CreateOctagon(double centerX, double centerY, double centerZ, double radiusX, double radiusY, double radiusZ)
		{
			// The largest of the three radii is rounded and used for a cube-shaped octagon, which
			// Zoom then scales onto center ± each radius.
			var octagon = CreateOctagon((int)Math.Round(centerX), (int)Math.Round(centerY), (int)Math.Round(centerZ),
				(int)Math.Round(Math.Max(radiusX, Math.Max(radiusY, radiusZ))));

			return RegionMaskOperations3D.Zoom(octagon, new GeometryBounds
			{
				X1 = (int)Math.Round(centerX - radiusX),
				X2 = (int)Math.Round(centerX + radiusX),
				Y1 = (int)Math.Round(centerY - radiusY),
				Y2 = (int)Math.Round(centerY + radiusY),
				Z1 = (int)Math.Round(centerZ - radiusZ),
				Z2 = (int)Math.Round(centerZ + radiusZ),
			});
		}

		private static RegionMask3D CreateOctagon(int centerX, int centerY, int centerZ, int radius)
		{
			if (radius <= 1)
			{
				return RegionMask3D.Full(new GeometryBounds
				{
					X1 = centerX - radius,
					X2 = centerX + radius,
					Y1 = centerY - radius,
					Y2 = centerY + radius,
					Z1 = centerZ - radius,
					Z2 = centerZ + radius,
				});
			}

			var octagon = new RegionMask3D();
			// Planes are filled in pairs from the outermost inward, each with a 2D octagon whose
			// radius starts at ceil(r/2) and grows to r; for r = 4 they use 2, 3, 4, 4. For r = 2
			// the outer planes get radius 1, which is a full 3×3 square.
			int sideLength = (int)Math.Ceiling((double)radius / 2.0);
			for (int i = 0; i < radius; i++)
			{
				var plane = CreateOctagon(centerX, centerY, sideLength);

				octagon.Set(plane, centerZ + i - radius, true);
				octagon.Set(plane, centerZ + radius - i, true);

				sideLength = Math.Min(radius, sideLength + 1);
			}
			// The center plane copies the plane just below it, which has the largest radius.
			octagon.Set(octagon.GetRegionMask(centerZ - 1), centerZ, true);

			return octagon;
		}
	}
}
