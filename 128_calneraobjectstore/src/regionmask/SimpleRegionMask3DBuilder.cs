/*
 * Accumulates a 3D mask plane by plane from scanline segments, keeping XY bounds alongside the z
 * range inherited from ZList, and converts the result to a RegionMask3D. Segments arrive through
 * AddScanlineItem and whole builders through Add. Both write the plane dictionary directly and
 * widen the bounds without ever shrinking them.
 */
namespace calnera.objectstore.regionmask
{
	using System;
	using System.Collections.Generic;

	public class SimpleRegionMask3DBuilder : ZList<SimpleRegionMaskBuilder>
	{
		public int X1 = int.MaxValue;
		public int X2 = int.MinValue;
		public int Y1 = int.MaxValue;
		public int Y2 = int.MinValue;

		public override SimpleRegionMaskBuilder EmptyObject()
		{
			return SimpleRegionMaskBuilder.Empty;
		}

		public override bool IsObjectEmpty(SimpleRegionMaskBuilder mask)
		{
			// A plane counts as empty when it is missing or its y range is inverted.
			if (mask == null) return true;
			return mask.Y2 < mask.Y1;
		}

		protected override void UpdateBounds(SimpleRegionMaskBuilder mask)
		{
			X1 = Math.Min(X1, mask.X1);
			X2 = Math.Max(X2, mask.X2);
			Y1 = Math.Min(Y1, mask.Y1);
			Y2 = Math.Max(Y2, mask.Y2);
		}

		/// <summary>
		/// Resets all six bounds to their empty sentinels and rebuilds them from the stored planes,
		/// which is needed after a plane is removed or replaced.
		/// </summary>
		protected override void RevalidateBounds()
		{
			X1 = int.MaxValue;
			X2 = int.MinValue;
			Y1 = int.MaxValue;
			Y2 = int.MinValue;
			Z1 = int.MaxValue;
			Z2 = int.MinValue;
			foreach (var (z, mask) in RegionMasks)
			{
				UpdateBounds(mask);
				Z1 = Math.Min(Z1, z);
				Z2 = Math.Max(Z2, z);
			}
		}

		public RegionMask3D GetRegionMask3D()
		{
			var result = new RegionMask3D();
			foreach (var (z, mask) in RegionMasks)
			{
				result.Set(mask.GetRegionMask(), z);
			}
			return result;
		}

		public IEnumerable<ScanlineItem> GetScanline(int y, int z)
		{
			return GetRegionMask(z).GetScanline(y);
		}

		public void Add(SimpleRegionMask3DBuilder component)
		{
			X1 = Math.Min(X1, component.X1);
			X2 = Math.Max(X2, component.X2);
			Y1 = Math.Min(Y1, component.Y1);
			Y2 = Math.Max(Y2, component.Y2);
			Z1 = Math.Min(Z1, component.Z1);
			Z2 = Math.Max(Z2, component.Z2);
			for (int z = component.Z1; z <= component.Z2; z++)
			{
				if (component.m_dictionary.TryGetValue(z, out var compMask))
				{
					// A plane absent here takes the component's builder object itself, not a copy;
					// an existing plane absorbs it instead.
					if (!m_dictionary.TryGetValue(z, out var currentMask))
					{
						m_dictionary[z] = compMask;
					}
					else
					{
						currentMask.Add(compMask);
					}
				}
			}
		}

		public void AddScanlineItem(int y, int z, ScanlineItem currentItem)
		{
			// The plane builder is created on first use of z. On an empty builder, a segment 4..9
			// at y = 2, z = 3 sets X1 = 4, X2 = 9, Y1 = Y2 = 2 and Z1 = Z2 = 3.
			if (!m_dictionary.TryGetValue(z, out var mask))
			{
				mask = new SimpleRegionMaskBuilder();
				m_dictionary[z] = mask;
			}
			mask.AddScanlineItem(y, currentItem);
			X1 = Math.Min(X1, currentItem.X1);
			X2 = Math.Max(X2, currentItem.X2);
			Y1 = Math.Min(Y1, y);
			Y2 = Math.Max(Y2, y);
			Z1 = Math.Min(Z1, z);
			Z2 = Math.Max(Z2, z);
		}
	}
}
