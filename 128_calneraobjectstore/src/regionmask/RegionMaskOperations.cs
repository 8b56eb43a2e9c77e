/*
 * Implements set algebra, morphology, connectivity, splitting, scaling and buffer conversion for
 * region masks stored as per-row scanlines of sorted, inclusive [X1, X2] runs. Mask-level methods
 * walk the rows in Y, fetch each row with GetScanLineAt, and delegate to a scanline-level overload
 * of the same name. Results are assembled through ScanlineBuilder or SimpleRegionMaskBuilder, or
 * by filling a Scanline array indexed from Bounds.Y1. Most mask methods first short-circuit on
 * empty inputs or disjoint bounds and then return an input or RegionMask.Empty. Callers must
 * therefore not assume a fresh instance.
 */
using calnera.objectstore.common.system;
using calnera.objectstore.geometry;
using calnera.objectstore.math;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace calnera.objectstore.regionmask
{
	public static class RegionMaskOperations
	{
		/// <summary>
		/// Compares only the four bounds coordinates; the pixels inside are not examined.
		/// </summary>
		public static bool AreEqualInBounds(RegionMask mask1, RegionMask mask2)
		{
			if (mask1.Bounds.X1 != mask2.Bounds.X1)
			{
				return false;
			}
			if (mask1.Bounds.X2 != mask2.Bounds.X2)
			{
				return false;
			}
			if (mask1.Bounds.Y1 != mask2.Bounds.Y1)
			{
				return false;
			}
			if (mask1.Bounds.Y2 != mask2.Bounds.Y2)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Returns false if either argument is null, including when both are. Two empty masks are
		/// equal whatever their bounds. Otherwise the bounds must match and then every row from Y1
		/// to Y2 is compared run by run.
		/// </summary>
		public static bool AreEqual(RegionMask maskA, RegionMask maskB)
		{
			if (maskA == null || maskB == null)
			{
				return false;
			}
			if (maskA.IsEmpty)
			{
				return maskB.IsEmpty;
			}
			if (maskB.IsEmpty)
			{
				return false;
			}
			if (!AreEqualInBounds(maskA, maskB))
			{
				return false;
			}
			for (int i = maskA.Bounds.Y1; i <= maskA.Bounds.Y2; i++)
			{
				if (!AreEqual(maskA.GetScanLineAt(i), maskB.GetScanLineAt(i)))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Compares the run arrays item by item, so equality means the same number of runs with
		/// identical X1 and X2 in the same order.
		/// </summary>
		public static bool AreEqual(Scanline lineA, Scanline lineB)
		{
			if (lineA == null || lineB == null)
			{
				return false;
			}
			if (lineA.Items.Length != lineB.Items.Length)
			{
				return false;
			}
			for (int i = 0; i < lineA.Items.Length; i++)
			{
				if (!AreEqual(lineA.Items[i], lineB.Items[i]))
				{
					return false;
				}
			}
			return true;
		}

		public static bool AreEqual(ScanlineItem item1, ScanlineItem item2)
		{
			if (item1.X1 != item2.X1)
			{
				return false;
			}
			if (item1.X2 != item2.X2)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Builds the merged rows in three bands over the united bounds. Rows above the later start
		/// come from the mask that starts first. Rows shared by both are merged with the scanline
		/// Union. Rows below the earlier end come from the mask that ends last. Example: A covers
		/// rows 0..4 and B covers rows 2..7; rows 0 and 1 come from A, rows 2..4 are merged, and
		/// rows 5..7 come from B.
		/// </summary>
		public static RegionMask Union(RegionMask maskA, RegionMask maskB)
		{
			// Returning the other argument means the result may be the same instance as an input.
			if (maskA.Count == 0)
			{
				return maskB;
			}
			if (maskB.Count == 0)
			{
				return maskA;
			}
			Bounds2D bounds2D = Bounds2D.Union(maskA.Bounds, maskB.Bounds);
			Scanline[] array = new Scanline[bounds2D.SizeY];
			int y = maskA.Bounds.Y1;
			int y2 = maskA.Bounds.Y2;
			int y3 = maskB.Bounds.Y1;
			int y4 = maskB.Bounds.Y2;
			int num = Math.Max(y, y3);
			int num2 = Math.Min(y2, y4);
			int y5 = bounds2D.Y1;
			// Index into the row array, counted from the united Y1.
			int num3 = 0;
			// On equal starts B is picked, but the first loop then runs zero times.
			RegionMask regionMask = ((y < y3) ? maskA : maskB);
			for (; y5 < num; y5++)
			{
				array[num3++] = regionMask.GetScanLineAt(y5);
			}
			for (; y5 <= num2; y5++)
			{
				array[num3++] = Union(maskA.GetScanLineAt(y5), maskB.GetScanLineAt(y5));
			}
			RegionMask regionMask2 = ((y2 < y4) ? maskB : maskA);
			for (; y5 <= bounds2D.Y2; y5++)
			{
				array[num3++] = regionMask2.GetScanLineAt(y5);
			}
			return new RegionMask(bounds2D, array);
		}

		/// <summary>
		/// Merges the two sorted run sequences by ascending X1 into the builder. On equal X1, b's
		/// run is added first.
		/// </summary>
		public static Scanline Union(Scanline a, Scanline b)
		{
			ScanlineIterator scanlineIterator = new ScanlineIterator(a);
			if (!scanlineIterator.Next())
			{
				return b;
			}
			ScanlineIterator scanlineIterator2 = new ScanlineIterator(b);
			if (!scanlineIterator2.Next())
			{
				return a;
			}
			ScanlineBuilder scanlineBuilder = new ScanlineBuilder();
			while (true)
			{
				if (scanlineIterator.X1 < scanlineIterator2.X1)
				{
					scanlineBuilder.Add(scanlineIterator.X1, scanlineIterator.X2);
					if (!scanlineIterator.Next())
					{
						// a is exhausted. The builder finishes with b's iterator, whose current
						// run has not been added yet.
						return scanlineBuilder.GetScanline(scanlineIterator2);
					}
					continue;
				}
				scanlineBuilder.Add(scanlineIterator2.X1, scanlineIterator2.X2);
				if (!scanlineIterator2.Next())
				{
					break;
				}
			}
			return scanlineBuilder.GetScanline(scanlineIterator);
		}

		/// <summary>
		/// Folds the masks pairwise starting from Empty. An empty sequence yields RegionMask.Empty.
		/// </summary>
		public static RegionMask Union(IEnumerable<RegionMask> masks)
		{
			RegionMask regionMask = RegionMask.Empty;
			foreach (RegionMask mask in masks)
			{
				regionMask = Union(regionMask, mask);
			}
			return regionMask;
		}

		/// <summary>
		/// Rebuilds the mask row by row through a builder, so the result does not share the
		/// source's row array.
		/// </summary>
		public static RegionMask Copy(RegionMask source)
		{
			if (source.Count == 0)
			{
				return RegionMask.Empty;
			}
			SimpleRegionMaskBuilder simpleRegionMaskBuilder = new SimpleRegionMaskBuilder();
			for (int i = source.Bounds.Y1; i <= source.Bounds.Y2; i++)
			{
				simpleRegionMaskBuilder.AddScanline(i, source.GetScanLineAt(i));
			}
			return simpleRegionMaskBuilder.GetRegionMask();
		}

		/// <summary>
		/// Subtracts maskWhat row by row over maskFrom's rows. When the bounds do not touch in X or
		/// Y, maskFrom itself is returned unchanged.
		/// </summary>
		public static RegionMask Difference(RegionMask maskFrom, RegionMask maskWhat)
		{
			if (maskFrom.Count == 0)
			{
				return RegionMask.Empty;
			}
			if (maskWhat.Count == 0)
			{
				return maskFrom;
			}
			if (maskFrom.Bounds.X2 < maskWhat.Bounds.X1 || maskFrom.Bounds.Y2 < maskWhat.Bounds.Y1 || maskWhat.Bounds.X2 < maskFrom.Bounds.X1 || maskWhat.Bounds.Y2 < maskFrom.Bounds.Y1)
			{
				return maskFrom;
			}
			SimpleRegionMaskBuilder simpleRegionMaskBuilder = new SimpleRegionMaskBuilder();
			for (int i = maskFrom.Bounds.Y1; i <= maskFrom.Bounds.Y2; i++)
			{
				simpleRegionMaskBuilder.AddScanline(i, Difference(maskFrom.GetScanLineAt(i), maskWhat.GetScanLineAt(i)));
			}
			return simpleRegionMaskBuilder.GetRegionMask();
		}

		/// <summary>
		/// Two-pointer sweep over sorted runs. num is the first column of the current from-run that
		/// has not yet been emitted or removed. Example: from [0,10], what [3,4],[7,12]: emit [0,2]
		/// and move num to 5. Then the next what-run starts after num, so emit [5,min(10,6)] =
		/// [5,6]. from is exhausted, giving [0,2],[5,6].
		/// </summary>
		public static Scanline Difference(Scanline from, Scanline what)
		{
			ScanlineIterator scanlineIterator = new ScanlineIterator(from);
			if (!scanlineIterator.Next())
			{
				return Scanline.Empty;
			}
			ScanlineIterator scanlineIterator2 = new ScanlineIterator(what);
			if (!scanlineIterator2.Next())
			{
				return from;
			}
			List<ScanlineItem> list = new List<ScanlineItem>();
			int num = scanlineIterator.X1;
			while (true)
			{
				// The gap before the current what-run starts at num.
				if (num < scanlineIterator2.X1)
				{
					// The what-run ends inside the from-run. Emit the part before it, skip past
					// it, and keep working on the same from-run.
					if (scanlineIterator2.X2 < scanlineIterator.X2)
					{
						list.Add(new ScanlineItem
						{
							X1 = num,
							X2 = scanlineIterator2.X1 - 1
						});
						num = scanlineIterator2.X2 + 1;
						if (scanlineIterator2.Next())
						{
							continue;
						}
						break;
					}
					// The what-run reaches past this from-run. Emit whatever precedes it, up to
					// the earlier of the from-run's end and the column before the what-run.
					int val = Math.Min(scanlineIterator.X2, scanlineIterator2.X1 - 1);
					if (num <= val)
					{
						list.Add(new ScanlineItem
						{
							X1 = num,
							X2 = Math.Min(scanlineIterator.X2, scanlineIterator2.X1 - 1)
						});
					}
					if (!scanlineIterator.Next())
					{
						return new Scanline(list.ToArray());
					}
					// The Max keeps a new from-run from restarting before columns already cut
					// away.
					num = Math.Max(num, scanlineIterator.X1);
				}
				else if (scanlineIterator.X2 < scanlineIterator2.X2)
				{
					if (!scanlineIterator.Next())
					{
						return new Scanline(list.ToArray());
					}
					num = scanlineIterator.X1;
				}
				else
				{
					num = Math.Max(num, scanlineIterator2.X2 + 1);
					if (!scanlineIterator2.Next())
					{
						break;
					}
				}
			}
			// what is exhausted. Emit the rest of the current from-run, then copy every remaining
			// from-run unchanged.
			if (scanlineIterator.X2 >= num)
			{
				list.Add(new ScanlineItem
				{
					X1 = num,
					X2 = scanlineIterator.X2
				});
			}
			while (scanlineIterator.Next())
			{
				list.Add(new ScanlineItem
				{
					X1 = scanlineIterator.X1,
					X2 = scanlineIterator.X2
				});
			}
			return new Scanline(list.ToArray());
		}

		/// <summary>
		/// Computed as (A − B) ∪ (B − A).
		/// </summary>
		public static RegionMask SymmetricDifference(RegionMask maskA, RegionMask maskB)
		{
			RegionMask maskA2 = Difference(maskA, maskB);
			RegionMask maskB2 = Difference(maskB, maskA);
			return Union(maskA2, maskB2);
		}

		public static Scanline SymmetricDifference(Scanline scanlineA, Scanline scanlineB)
		{
			Scanline a = Difference(scanlineA, scanlineB);
			Scanline b = Difference(scanlineB, scanlineA);
			return Union(a, b);
		}

		public static RegionMask Intersection(RegionMask maskA, RegionMask maskB)
		{
			if (maskA.Count == 0)
			{
				return RegionMask.Empty;
			}
			if (maskB.Count == 0)
			{
				return RegionMask.Empty;
			}
			SimpleRegionMaskBuilder simpleRegionMaskBuilder = new SimpleRegionMaskBuilder();
			int num = Math.Max(maskA.Bounds.Y1, maskB.Bounds.Y1);
			int num2 = Math.Min(maskA.Bounds.Y2, maskB.Bounds.Y2);
			for (int i = num; i <= num2; i++)
			{
				simpleRegionMaskBuilder.AddScanline(i, Intersection(maskA.GetScanLineAt(i), maskB.GetScanLineAt(i)));
			}
			return simpleRegionMaskBuilder.GetRegionMask();
		}

		/// <summary>
		/// Two-pointer sweep. Runs that end before the other starts are skipped. Each overlap is
		/// emitted, then the run that ends first advances. Example: [0,5],[8,9] with [3,8] gives
		/// [3,5],[8,8].
		/// </summary>
		public static Scanline Intersection(Scanline a, Scanline b)
		{
			ScanlineIterator scanlineIterator = new ScanlineIterator(a);
			if (!scanlineIterator.Next())
			{
				return Scanline.Empty;
			}
			ScanlineIterator scanlineIterator2 = new ScanlineIterator(b);
			if (!scanlineIterator2.Next())
			{
				return Scanline.Empty;
			}
			List<ScanlineItem> list = new List<ScanlineItem>();
			while (true)
			{
				if (scanlineIterator.X2 < scanlineIterator2.X1)
				{
					if (!scanlineIterator.Next())
					{
						break;
					}
					continue;
				}
				if (scanlineIterator2.X2 < scanlineIterator.X1)
				{
					if (!scanlineIterator2.Next())
					{
						break;
					}
					continue;
				}
				list.Add(new ScanlineItem
				{
					X1 = Math.Max(scanlineIterator.X1, scanlineIterator2.X1),
					X2 = Math.Min(scanlineIterator.X2, scanlineIterator2.X2)
				});
				if (scanlineIterator.X2 < scanlineIterator2.X2)
				{
					if (!scanlineIterator.Next())
					{
						break;
					}
					continue;
				}
				if (!scanlineIterator2.Next())
				{
					break;
				}
			}
			return new Scanline(list.ToArray());
		}

		/// <summary>
		/// True only when the masks share at least one pixel, since the edge-only connectivity
		/// counts no touching neighbours.
		/// </summary>
		public static bool Intersect(this RegionMask maskA, RegionMask maskB)
		{
			return Overlap(maskA, maskB, false);
		}

		/// <summary>
		/// The result covers exactly the pixels of bounds that are not in mask. mask is cropped
		/// first so the subtrahend lies inside the full rectangle. Non-positive sizes throw.
		/// </summary>
		public static RegionMask Invert(RegionMask mask, Bounds2D bounds)
		{
			if (bounds.SizeX <= 0)
			{
				throw new ArgumentOutOfRangeException("bounds", "SizeX cannot be negative or zero");
			}
			if (bounds.SizeY <= 0)
			{
				throw new ArgumentOutOfRangeException("bounds", "SizeY cannot be negative or zero");
			}
			RegionMask regionMask = RegionMask.Full(bounds);
			if (mask.Count == 0)
			{
				return regionMask;
			}
			RegionMask what = Crop(mask, bounds);
			if (what.Count == 0)
			{
				return regionMask;
			}
			return Difference(regionMask, what);
		}

		/// <summary>
		/// Returns the columns of x1..x2 not covered by scanline. The message renders as "x2 has to
		/// be equals to or larger than x1".
		/// </summary>
		public static Scanline Invert(Scanline scanline, int x1, int x2)
		{
			if (x2 < x1)
			{
				throw new ArgumentOutOfRangeException("x2", string.Format("{1} has to be equals to or larger than {0}", "x1", "x2"));
			}
			return Difference(Scanline.Full(x1, x2), scanline);
		}

		/// <summary>
		/// Clips every run to bounds. Empty or disjoint input yields Empty. If mask already lies
		/// fully inside bounds, the same instance is returned. Non-positive sizes throw.
		/// </summary>
		public static RegionMask Crop(RegionMask mask, Bounds2D bounds)
		{
			if (bounds.SizeX <= 0)
			{
				throw new ArgumentOutOfRangeException("bounds", "SizeX cannot be negative or zero");
			}
			if (bounds.SizeY <= 0)
			{
				throw new ArgumentOutOfRangeException("bounds", "SizeY cannot be negative or zero");
			}
			if (mask.Count == 0)
			{
				return RegionMask.Empty;
			}
			if (bounds.X2 < mask.Bounds.X1 || mask.Bounds.X2 < bounds.X1)
			{
				return RegionMask.Empty;
			}
			if (bounds.Y2 < mask.Bounds.Y1 || mask.Bounds.Y2 < bounds.Y1)
			{
				return RegionMask.Empty;
			}
			if (bounds.X1 <= mask.Bounds.X1 && mask.Bounds.X2 <= bounds.X2 && bounds.Y1 <= mask.Bounds.Y1 && mask.Bounds.Y2 <= bounds.Y2)
			{
				return mask;
			}
			SimpleRegionMaskBuilder simpleRegionMaskBuilder = new SimpleRegionMaskBuilder();
			int num = Math.Max(mask.Bounds.Y1, bounds.Y1);
			int num2 = Math.Min(mask.Bounds.Y2, bounds.Y2);
			for (int i = num; i <= num2; i++)
			{
				Scanline scanLineAt = mask.GetScanLineAt(i);
				if (scanLineAt.Items.Length == 0)
				{
					continue;
				}
				ScanlineItem[] items = scanLineAt.Items;
				foreach (ScanlineItem scanlineItem in items)
				{
					// Runs are sorted by X1, so once one starts right of bounds no later run can
					// intersect.
					if (bounds.X2 < scanlineItem.X1)
					{
						break;
					}
					if (scanlineItem.X2 >= bounds.X1)
					{
						simpleRegionMaskBuilder.AddScanlineItem(i, new ScanlineItem
						{
							X1 = Math.Max(bounds.X1, scanlineItem.X1),
							X2 = Math.Min(bounds.X2, scanlineItem.X2)
						});
					}
				}
			}
			return simpleRegionMaskBuilder.GetRegionMask();
		}

		/// <summary>
		/// With either size limit set, the selected inclusions are unioned with the mask. Without
		/// limits, all holes are filled. The mask is inverted inside its bounds grown by one pixel
		/// on every side. The first extracted component is removed from that complement and the
		/// rest is added back. The one-pixel frame is entirely background and forms a single
		/// edge-connected ring, so everything reachable from outside lands in that one component.
		/// </summary>
		public static RegionMask FillInclusions(RegionMask mask, long? minimumInclusionSize = null, long? maximumInclusionSize = null)
		{
			if (minimumInclusionSize.HasValue || maximumInclusionSize.HasValue)
			{
				return Union(GetInclusions(mask, minimumInclusionSize, maximumInclusionSize).Append(mask));
			}
			RegionMask mask2 = Invert(mask, new Bounds2D(mask.Bounds.X1 - 1, mask.Bounds.Y1 - 1, mask.Bounds.X2 + 1, mask.Bounds.Y2 + 1));
			RegionMask[] array = ExtractConnectedComponents(mask2, false);
			RegionMask what = Difference(mask2, array[0]);
			return Union(mask, what);
		}

		/// <summary>
		/// Extracts the edge-connected components of the complement inside the bounds grown by one
		/// pixel. The first component is skipped as the outside background, and the rest are the
		/// enclosed holes. With limits, a hole is kept when its voxel count lies in [minimum,
		/// maximum] inclusive. A missing minimum becomes 0 and a missing maximum becomes
		/// long.MaxValue.
		/// </summary>
		public static RegionMask[] GetInclusions(this RegionMask mask, long? minimumInclusionSize = null, long? maximumInclusionSize = null)
		{
			RegionMask[] array = ExtractConnectedComponents(Invert(mask, new Bounds2D(mask.Bounds.X1 - 1, mask.Bounds.Y1 - 1, mask.Bounds.X2 + 1, mask.Bounds.Y2 + 1)), false);
			if (minimumInclusionSize.HasValue || maximumInclusionSize.HasValue)
			{
				long minimum = ((!minimumInclusionSize.HasValue) ? 0 : minimumInclusionSize.Value);
				long maximum = ((!maximumInclusionSize.HasValue) ? long.MaxValue : maximumInclusionSize.Value);
				return array.Skip(1).Where((RegionMask c) =>
				{
					long voxelCount = c.GetVoxelCount();
					if (voxelCount < minimum)
					{
						return false;
					}
					if (voxelCount > maximum)
					{
						return false;
					}
					return true;
				}).ToArray();
			}
			return array.Skip(1).ToArray();
		}

		public static RegionMask Dilation(RegionMask mask, int steps = 1)
		{
			return Dilation(mask, steps, steps);
		}

		/// <summary>
		/// Dilates with a (2*stepsX+1) by (2*stepsY+1) rectangle. Each output row is the union of
		/// source rows within stepsY of it, widened by stepsX. The output grows by stepsY rows
		/// above and below. The mask is returned unchanged when either step is negative, when both
		/// are below 1, or when it is empty. With stepsX=0 only the vertical pass has an effect.
		/// </summary>
		public static RegionMask Dilation(RegionMask mask, int stepsX, int stepsY)
		{
			if ((stepsX < 1 && stepsY < 1) || stepsX < 0 || stepsY < 0 || mask.IsEmpty)
			{
				return mask;
			}
			SimpleRegionMaskBuilder simpleRegionMaskBuilder = new SimpleRegionMaskBuilder();
			for (int i = mask.Bounds.Y1 - stepsY; i <= mask.Bounds.Y2 + stepsY; i++)
			{
				Scanline scanline = Scanline.Empty;
				// Clamping to the mask's rows keeps the inner loop from reading rows outside its
				// bounds.
				int num = Math.Max(mask.Bounds.Y1, i - stepsY);
				int num2 = Math.Min(mask.Bounds.Y2, i + stepsY);
				for (int j = num; j <= num2; j++)
				{
					scanline = Union(scanline, mask.GetScanLineAt(j));
				}
				simpleRegionMaskBuilder.AddScanline(i, Dilation(scanline, stepsX));
			}
			return simpleRegionMaskBuilder.GetRegionMask();
		}

		/// <summary>
		/// Extends each run by amount on both sides. Runs that grow into each other are passed to
		/// the builder as overlapping ranges. Amounts below 1 return the input.
		/// </summary>
		public static Scanline Dilation(Scanline scanline, int amount = 1)
		{
			if (amount < 1 || scanline.IsEmpty())
			{
				return scanline;
			}
			ScanlineBuilder scanlineBuilder = new ScanlineBuilder();
			ScanlineItem[] items = scanline.Items;
			foreach (ScanlineItem scanlineItem in items)
			{
				scanlineBuilder.Add(scanlineItem.X1 - amount, scanlineItem.X2 + amount);
			}
			return scanlineBuilder.GetScanline();
		}

		/// <summary>
		/// Dilates each non-empty row of mask by a shape given as concave. Its Bounds.X2 and
		/// Bounds.Y2 are used as half-sizes around the origin. For offset j, the row's reach is the
		/// right end X2 of concave row j. That widened row is placed at both j rows above and j
		/// rows below the centre, so only concave rows 0..yHalfSize are read. Each row's box is
		/// unioned into the result one row at a time.
		/// </summary>
		internal static RegionMask CenteredConcaveDilation(RegionMask mask, RegionMask concave)
		{
			if (mask.IsEmpty || concave.IsEmpty)
			{
				return RegionMask.Empty;
			}
			int xHalfSize = concave.Bounds.X2;
			int yHalfSize = concave.Bounds.Y2;
			RegionMask regionMask = RegionMask.Empty;
			for (int i = mask.Bounds.Y1; i <= mask.Bounds.Y2; i++)
			{
				Scanline scanLineAt = mask.GetScanLineAt(i);
				if (scanLineAt.IsEmpty())
				{
					continue;
				}
				// The box spans the row's full X extent plus the half-width, and 2*yHalfSize+1
				// rows centred on row i.
				Bounds2D bounds = new Bounds2D(scanLineAt.X1 - xHalfSize, i - yHalfSize, scanLineAt.X2 + xHalfSize, i + yHalfSize);
				Scanline[] scanlines = (from index in Enumerable.Range(0, bounds.SizeY)
					select Scanline.Empty).ToArray();
				for (int j = 0; j <= yHalfSize; j++)
				{
					Scanline scanline = Dilation(scanLineAt, concave.GetScanLineAt(j).X2);
					scanlines[yHalfSize + j] = (scanlines[yHalfSize - j] = scanline);
				}
				regionMask = Union(regionMask, new RegionMask(bounds, scanlines));
			}
			return regionMask;
		}

		public static RegionMask Erosion(RegionMask mask, int steps = 1)
		{
			return Erosion(mask, steps, steps);
		}

		/// <summary>
		/// Erodes with a (2*stepsX+1) by (2*stepsY+1) rectangle. Each kept row is the intersection
		/// of source rows within stepsY of it, then shrunk by stepsX. Early exits mirror Dilation.
		/// A mask no larger than twice the step in either direction yields Empty; for example,
		/// SizeX 4 with stepsX 2 gives Empty, while SizeX 5 continues.
		/// </summary>
		public static RegionMask Erosion(RegionMask mask, int stepsX, int stepsY)
		{
			if ((stepsX < 1 && stepsY < 1) || stepsX < 0 || stepsY < 0 || mask.IsEmpty)
			{
				return mask;
			}
			if (mask.Bounds.SizeX <= stepsX * 2 || mask.Bounds.SizeY <= stepsY * 2)
			{
				return RegionMask.Empty;
			}
			SimpleRegionMaskBuilder simpleRegionMaskBuilder = new SimpleRegionMaskBuilder();
			// Only rows at least stepsY inside the bounds can keep pixels, so the rest are never
			// built.
			for (int i = mask.Bounds.Y1 + stepsY; i <= mask.Bounds.Y2 - stepsY; i++)
			{
				// Starting from a full row makes the first Intersection return just the first
				// source row.
				Scanline scanline = Scanline.Full(mask.Bounds.X1, mask.Bounds.X2);
				int num = Math.Max(mask.Bounds.Y1, i - stepsY);
				int num2 = Math.Min(mask.Bounds.Y2, i + stepsY);
				for (int j = num; j <= num2; j++)
				{
					scanline = Intersection(scanline, mask.GetScanLineAt(j));
				}
				simpleRegionMaskBuilder.AddScanline(i, Erosion(scanline, stepsX));
			}
			return simpleRegionMaskBuilder.GetRegionMask();
		}

		/// <summary>
		/// Shrinks each run by amount on both sides. Runs whose Count does not exceed 2*amount are
		/// dropped, since nothing would remain. Example with amount 1: [2,6] becomes [3,5].
		/// </summary>
		public static Scanline Erosion(Scanline scanline, int amount = 1)
		{
			if (amount < 1 || scanline.IsEmpty())
			{
				return scanline;
			}
			ScanlineBuilder scanlineBuilder = new ScanlineBuilder();
			int num = 2 * amount;
			ScanlineItem[] items = scanline.Items;
			foreach (ScanlineItem scanlineItem in items)
			{
				if (scanlineItem.Count > num)
				{
					scanlineBuilder.Add(scanlineItem.X1 + amount, scanlineItem.X2 - amount);
				}
			}
			return scanlineBuilder.GetScanline();
		}

		/// <summary>
		/// Erodes mask1 by the structuring element mask2, taken in mask2's own coordinates. Output
		/// row i and column x are kept when mask2, shifted by (x, i), fits inside mask1. Each row
		/// of mask2 accepts only a single run, otherwise the scanline overload throws.
		/// </summary>
		public static RegionMask Erosion(RegionMask mask1, RegionMask mask2)
		{
			if (mask1.IsEmpty)
			{
				return RegionMask.Empty;
			}
			if (mask2.IsEmpty)
			{
				return mask1;
			}
			// The element is too large to fit anywhere in mask1, so no offset survives.
			if (mask1.Bounds.SizeX <= mask2.Bounds.SizeX - 1 || mask1.Bounds.SizeY <= mask2.Bounds.SizeY - 1)
			{
				return RegionMask.Empty;
			}
			SimpleRegionMaskBuilder simpleRegionMaskBuilder = new SimpleRegionMaskBuilder();
			// Vertical offsets for which every row of mask2 lands inside mask1's rows.
			for (int i = mask1.Bounds.Y1 - mask2.Bounds.Y1; i <= mask1.Bounds.Y2 - mask2.Bounds.Y2; i++)
			{
				Scanline scanline = Scanline.Full(mask1.Bounds.X1 - mask2.Bounds.X1, mask1.Bounds.X2 - mask2.Bounds.X2);
				for (int j = mask2.Bounds.Y1; j <= mask2.Bounds.Y2; j++)
				{
					Scanline scanLineAt = mask1.GetScanLineAt(i + j);
					Scanline scanLineAt2 = mask2.GetScanLineAt(j);
					// Each element row narrows the allowed horizontal offsets. An empty element
					// row inside mask2's bounds gives an empty erosion and so empties the whole
					// output row.
					scanline = Intersection(scanline, Erosion(scanLineAt, scanLineAt2));
				}
				simpleRegionMaskBuilder.AddScanline(i, scanline);
			}
			return simpleRegionMaskBuilder.GetRegionMask();
		}

		/// <summary>
		/// For a single element run [x, x2], the shift t is allowed when [x+t, x2+t] fits inside a
		/// run [X1, X2], that is t in [X1−x, X2−x2]. Runs shorter than the element are dropped.
		/// Example: run [10,20] with element [−2,3] allows shifts [12,17].
		/// </summary>
		public static Scanline Erosion(Scanline scanline1, Scanline scanline2)
		{
			if (scanline1.IsEmpty() || scanline2.IsEmpty())
			{
				return Scanline.Empty;
			}
			if (scanline2.Items.Length > 1)
			{
				throw new NotImplementedException("Erosion is currently only supported with concave objects.");
			}
			ScanlineBuilder scanlineBuilder = new ScanlineBuilder();
			int x = scanline2.Items[0].X1;
			int x2 = scanline2.Items[0].X2;
			int num = x2 - x;
			ScanlineItem[] items = scanline1.Items;
			foreach (ScanlineItem scanlineItem in items)
			{
				if (scanlineItem.Count > num)
				{
					scanlineBuilder.Add(scanlineItem.X1 - x, scanlineItem.X2 - x2);
				}
			}
			return scanlineBuilder.GetScanline();
		}

		/// <summary>
		/// Erosion then dilation with the same square step, which removes parts narrower than the
		/// structuring element.
		/// </summary>
		public static RegionMask Opening(RegionMask mask, int steps)
		{
			return Dilation(Erosion(mask, steps), steps);
		}

		/// <summary>
		/// Dilation then erosion with the same square step, which closes gaps narrower than the
		/// structuring element.
		/// </summary>
		public static RegionMask Closing(RegionMask mask, int steps)
		{
			return Erosion(Dilation(mask, steps), steps);
		}

		/// <summary>
		/// A pixel is on the border when it starts or ends its run, or when the row above or the
		/// row below lacks it. Neighbour rows are inverted within the mask's X range before
		/// intersecting with the current row.
		/// </summary>
		public static RegionMask ExtractBorder(RegionMask mask)
		{
			if (mask.IsEmpty)
			{
				return RegionMask.Empty;
			}
			SimpleRegionMaskBuilder simpleRegionMaskBuilder = new SimpleRegionMaskBuilder();
			for (int i = mask.Bounds.Y1; i <= mask.Bounds.Y2; i++)
			{
				Scanline scanLineAt = mask.GetScanLineAt(i - 1);
				Scanline scanLineAt2 = mask.GetScanLineAt(i);
				Scanline scanLineAt3 = mask.GetScanLineAt(i + 1);
				Scanline line = Invert(scanLineAt, mask.Bounds.X1, mask.Bounds.X2);
				Scanline x = Invert(scanLineAt3, mask.Bounds.X1, mask.Bounds.X2);
				Scanline line2 = Intersection(Union(line, x), scanLineAt2);
				Scanline a = ExtractBorder(scanLineAt2);
				simpleRegionMaskBuilder.AddScanline(i, Union(a, line2));
			}
			return simpleRegionMaskBuilder.GetRegionMask();
		}

		/// <summary>
		/// Emits the first and last column of each run. A single-pixel run contributes the same
		/// column twice.
		/// </summary>
		public static Scanline ExtractBorder(Scanline scanline)
		{
			if (scanline.IsEmpty())
			{
				return Scanline.Empty;
			}
			ScanlineBuilder scanlineBuilder = new ScanlineBuilder();
			ScanlineItem[] items = scanline.Items;
			foreach (ScanlineItem scanlineItem in items)
			{
				scanlineBuilder.Add(scanlineItem.X1, scanlineItem.X1);
				scanlineBuilder.Add(scanlineItem.X2, scanlineItem.X2);
			}
			return scanlineBuilder.GetScanline();
		}

		/// <summary>
		/// With full connectivity, pixels that only touch, including diagonally, also count. The X
		/// gap test and the scanned rows are then widened by one, and each A row is compared with
		/// the B rows above, at and below it.
		/// </summary>
		public static bool Overlap(RegionMask maskA, RegionMask maskB, bool useFullConnectivity)
		{
			if (maskA.Count == 0 || maskB.Count == 0)
			{
				return false;
			}
			int num = (useFullConnectivity ? 1 : 0);
			if (maskA.Bounds.X2 < maskB.Bounds.X1 - num)
			{
				return false;
			}
			if (maskB.Bounds.X2 < maskA.Bounds.X1 - num)
			{
				return false;
			}
			int num2 = Math.Max(maskA.Bounds.Y1 - num, maskB.Bounds.Y1 - num);
			int num3 = Math.Min(maskA.Bounds.Y2 + num, maskB.Bounds.Y2 + num);
			for (int i = num2; i <= num3; i++)
			{
				Scanline lineA = maskA.GetScanLineAt(i);
				if (useFullConnectivity)
				{
					if (Overlap(lineA, maskB.GetScanLineAt(i - 1), useFullConnectivity))
					{
						return true;
					}
					if (Overlap(lineA, maskB.GetScanLineAt(i + 1), useFullConnectivity))
					{
						return true;
					}
				}
				if (Overlap(lineA, maskB.GetScanLineAt(i), useFullConnectivity))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Sweeps both sorted run lists and returns true at the first pair not separated by more
		/// than num. With num=1, a run ending at 4 and one starting at 5 count as overlapping.
		/// </summary>
		public static bool Overlap(Scanline lineA, Scanline lineB, bool useFullConnectivity)
		{
			int num = (useFullConnectivity ? 1 : 0);
			ScanlineIterator scanlineIterator = new ScanlineIterator(lineA);
			if (!scanlineIterator.Next())
			{
				return false;
			}
			ScanlineIterator scanlineIterator2 = new ScanlineIterator(lineB);
			if (!scanlineIterator2.Next())
			{
				return false;
			}
			while (true)
			{
				if (scanlineIterator.X2 < scanlineIterator2.X1 - num)
				{
					if (!scanlineIterator.Next())
					{
						return false;
					}
					continue;
				}
				if (scanlineIterator2.X2 < scanlineIterator.X1 - num)
				{
					if (!scanlineIterator2.Next())
					{
						return false;
					}
					continue;
				}
				return true;
			}
		}

		public static bool Overlap(ScanlineItem itemA, ScanlineItem itemB, bool useFullConnectivity)
		{
			int num = (useFullConnectivity ? 1 : 0);
			if (itemA.X2 < itemB.X1 - num)
			{
				return false;
			}
			if (itemA.X1 > itemB.X2 + num)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Defaults to sorting the components with SimpleRegionMaskBuilderComparer.
		/// </summary>
		public static RegionMask[] ExtractConnectedComponents(RegionMask mask, bool useFullConnectivity)
		{
			return ExtractConnectedComponents(mask, useFullConnectivity, true);
		}

		/// <summary>
		/// Sweeps rows top to bottom and hands each run to ExtractConnectedComponent against the
		/// open components. After each row, a component that received no run on that row can never
		/// grow again, because linking only looks one row up, so it moves to the finished list.
		/// Components still open after the last row are added at the end. Without maintainOrder the
		/// order is that of completion.
		/// </summary>
		public static RegionMask[] ExtractConnectedComponents(RegionMask mask, bool useFullConnectivity, bool maintainOrder)
		{
			List<SimpleRegionMaskBuilder> list = new List<SimpleRegionMaskBuilder>();
			List<SimpleRegionMaskBuilder> list2 = new List<SimpleRegionMaskBuilder>();
			for (int i = mask.Bounds.Y1; i <= mask.Bounds.Y2; i++)
			{
				ScanlineItem[] items = mask.GetScanLineAt(i).Items;
				foreach (ScanlineItem currentItem in items)
				{
					ExtractConnectedComponent(list, currentItem, i, useFullConnectivity);
				}
				List<SimpleRegionMaskBuilder> list3 = new List<SimpleRegionMaskBuilder>();
				foreach (SimpleRegionMaskBuilder item in list)
				{
					if (item.Y2 < i)
					{
						list2.Add(item);
					}
					else
					{
						list3.Add(item);
					}
				}
				list = list3;
			}
			list2.AddRange(list);
			if (maintainOrder)
			{
				list2.Sort(new SimpleRegionMaskBuilderComparer());
			}
			return (from comp in list2
				select comp.GetRegionMask()).ToArray();
		}

		/// <summary>
		/// Collects every open component with a run on row y−1 that overlaps currentItem under the
		/// chosen connectivity. The bounds check skips components that are too far away before
		/// their runs are scanned. With no match, currentItem starts a new component. With several
		/// matches, a run that bridges them merges all of them into the first match, and the others
		/// are removed from the open list.
		/// </summary>
		private static void ExtractConnectedComponent(List<SimpleRegionMaskBuilder> components, ScanlineItem currentItem, int y, bool useFullConnectivity)
		{
			int num = (useFullConnectivity ? 1 : 0);
			List<SimpleRegionMaskBuilder> list = new List<SimpleRegionMaskBuilder>();
			foreach (SimpleRegionMaskBuilder component in components)
			{
				if (component.Y2 < y - 1 || component.X2 + num < currentItem.X1 || currentItem.X2 + num < component.X1)
				{
					continue;
				}
				foreach (ScanlineItem item in component.GetScanline(y - 1))
				{
					if (Overlap(currentItem, item, useFullConnectivity))
					{
						list.Add(component);
						break;
					}
				}
			}
			if (list.Count > 0)
			{
				SimpleRegionMaskBuilder simpleRegionMaskBuilder = list[0];
				list.Remove(simpleRegionMaskBuilder);
				foreach (SimpleRegionMaskBuilder item2 in list)
				{
					simpleRegionMaskBuilder.Add(item2);
					components.Remove(item2);
				}
				simpleRegionMaskBuilder.AddScanlineItem(y, currentItem);
			}
			else
			{
				SimpleRegionMaskBuilder simpleRegionMaskBuilder2 = new SimpleRegionMaskBuilder();
				simpleRegionMaskBuilder2.AddScanlineItem(y, currentItem);
				components.Add(simpleRegionMaskBuilder2);
			}
		}

		/// <summary>
		/// Returns false, leaving both outputs Empty, when the line's point is invalid or its
		/// direction is zero. A line with zero Y direction splits by rows; any other line splits
		/// each row at a computed column.
		/// </summary>
		public static bool Split(RegionMask mask, Line2D splitLine, out RegionMask leftMask, out RegionMask rightMask)
		{
			leftMask = RegionMask.Empty;
			rightMask = RegionMask.Empty;
			if (splitLine.Point.IsInvalid || splitLine.Vector.IsZero)
			{
				return false;
			}
			if (splitLine.Vector.Y == 0.0)
			{
				SplitParallelToX(mask, splitLine.Y1, out leftMask, out rightMask);
			}
			else
			{
				SplitDiagonal(mask, splitLine, out leftMask, out rightMask);
			}
			return true;
		}

		/// <summary>
		/// Rows up to floor(splitY) go to the left mask and later rows go to the right one.
		/// Example: splitY=3.5 puts rows ≤3 left and rows ≥4 right. A mask lying wholly on one side
		/// is returned as that side's instance unchanged.
		/// </summary>
		private static void SplitParallelToX(RegionMask mask, double splitY, out RegionMask leftRegionMask, out RegionMask rightRegionMask)
		{
			leftRegionMask = RegionMask.Empty;
			rightRegionMask = RegionMask.Empty;
			Bounds2D bounds = mask.Bounds;
			int num = (int)Math.Floor(splitY);
			int num2 = num + 1;
			if (bounds.Y2 <= num)
			{
				leftRegionMask = mask;
				return;
			}
			if (num2 <= bounds.Y1)
			{
				rightRegionMask = mask;
				return;
			}
			SimpleRegionMaskBuilder simpleRegionMaskBuilder = new SimpleRegionMaskBuilder();
			SimpleRegionMaskBuilder simpleRegionMaskBuilder2 = new SimpleRegionMaskBuilder();
			for (int i = bounds.Y1; i <= num; i++)
			{
				simpleRegionMaskBuilder.AddScanline(i, mask.GetScanLineAt(i));
			}
			for (int j = num2; j <= bounds.Y2; j++)
			{
				simpleRegionMaskBuilder2.AddScanline(j, mask.GetScanLineAt(j));
			}
			leftRegionMask = simpleRegionMaskBuilder.GetRegionMask();
			rightRegionMask = simpleRegionMaskBuilder2.GetRegionMask();
		}

		/// <summary>
		/// Solves the line y = m·x + b for the split column of each row, x = (y − b)/m, rounded
		/// with Math.Round. Math.Round sends halves to even, so line (0,0)-(2,4) on row 5 gives
		/// 2.5, which rounds to 2. Columns up to the split go left and those after it go right, and
		/// runs that straddle it are cut in two.
		/// </summary>
		private static void SplitDiagonal(RegionMask mask, Line2D splitline, out RegionMask leftRegionMask, out RegionMask rightRegionMask)
		{
			Bounds2D bounds = mask.Bounds;
			double num = splitline.X2 - splitline.X1;
			double num2 = splitline.Y2 - splitline.Y1;
			double num3 = 0.0;
			double num4 = splitline.X1;
			// For a vertical line, num4 holds the line's X instead of an intercept and is used as
			// the split column on every row.
			bool flag = num == 0.0;
			if (!flag)
			{
				num3 = num2 / num;
				num4 = splitline.Y1 - num3 * splitline.X1;
			}
			SimpleRegionMaskBuilder simpleRegionMaskBuilder = new SimpleRegionMaskBuilder();
			SimpleRegionMaskBuilder simpleRegionMaskBuilder2 = new SimpleRegionMaskBuilder();
			for (int i = bounds.Y1; i <= bounds.Y2; i++)
			{
				Scanline scanLineAt = mask.GetScanLineAt(i);
				int val = (int)Math.Round((!flag) ? ((double)(i - num4) / num3) : num4);
				ScanlineItem[] items = scanLineAt.Items;
				foreach (ScanlineItem scanlineItem in items)
				{
					if (scanlineItem.X2 <= val)
					{
						simpleRegionMaskBuilder.AddScanlineItem(i, scanlineItem);
						continue;
					}
					if (val < scanlineItem.X1)
					{
						simpleRegionMaskBuilder2.AddScanlineItem(i, scanlineItem);
						continue;
					}
					simpleRegionMaskBuilder.AddScanlineItem(i, new ScanlineItem
					{
						X1 = scanlineItem.X1,
						X2 = val
					});
					simpleRegionMaskBuilder2.AddScanlineItem(i, new ScanlineItem
					{
						X1 = val + 1,
						X2 = scanlineItem.X2
					});
				}
			}
			leftRegionMask = simpleRegionMaskBuilder.GetRegionMask();
			rightRegionMask = simpleRegionMaskBuilder2.GetRegionMask();
		}

		/// <summary>
		/// Maps coordinates with target = targetOffset + zoom·(coord − sourceOffset). The identity
		/// mapping returns mask itself, and a zoom of 1 on both axes becomes a translation. When
		/// shrinking in Y, each target row is the union of the source rows that map onto it. When
		/// growing, each source row fills all the target rows it covers, and those entries share
		/// one Scanline instance.
		/// </summary>
		public static RegionMask Zoom(RegionMask mask, int sourceOffsetX, int sourceOffsetY, int targetOffsetX, int targetOffsetY, double zoomX, double zoomY)
		{
			if (mask.IsEmpty)
			{
				return mask;
			}
			if (sourceOffsetX == targetOffsetX && sourceOffsetY == targetOffsetY && zoomX == 1.0 && zoomY == 1.0)
			{
				return mask;
			}
			if (zoomX == 1.0 && zoomY == 1.0)
			{
				return RegionMask.Translate(mask, targetOffsetX - sourceOffsetX, targetOffsetY - sourceOffsetY);
			}
			Bounds2D bounds2D = new Bounds2D(Zoom(mask.Bounds.X1, sourceOffsetX, targetOffsetX, zoomX, left: true), Zoom(mask.Bounds.Y1, sourceOffsetY, targetOffsetY, zoomY, left: true), Zoom(mask.Bounds.X2, sourceOffsetX, targetOffsetX, zoomX, left: false), Zoom(mask.Bounds.Y2, sourceOffsetY, targetOffsetY, zoomY, left: false));
			Scanline[] array = new Scanline[bounds2D.SizeY];
			if (zoomY < 1.0)
			{
				double num = 1.0 / zoomY;
				for (int i = 0; i < bounds2D.SizeY; i++)
				{
					// The inverse mapping, with factor 1/zoomY and source and target swapped,
					// yields the source rows covered by target row i.
					int num2 = Zoom(i + bounds2D.Y1, targetOffsetY, sourceOffsetY, num, left: true);
					int num3 = Zoom(i + bounds2D.Y1, targetOffsetY, sourceOffsetY, num, left: false);
					Scanline scanline = Scanline.Empty;
					for (int j = num2; j <= num3; j++)
					{
						scanline = Union(scanline, mask.GetScanLineAt(j));
					}
					array[i] = Zoom(scanline, sourceOffsetX, targetOffsetX, zoomX);
				}
			}
			else
			{
				for (int k = mask.Bounds.Y1; k <= mask.Bounds.Y2; k++)
				{
					int num4 = Zoom(k, sourceOffsetY, targetOffsetY, zoomY, left: true);
					int num5 = Zoom(k, sourceOffsetY, targetOffsetY, zoomY, left: false);
					Scanline scanline2 = Zoom(mask.GetScanLineAt(k), sourceOffsetX, targetOffsetX, zoomX);
					for (int l = num4 - bounds2D.Y1; l <= num5 - bounds2D.Y1; l++)
					{
						array[l] = scanline2;
					}
				}
			}
			return new RegionMask(bounds2D, array);
		}

		/// <summary>
		/// Same scheme as the offset overload. The zoom factors are the size ratios of the two
		/// bounds, and equal sizes reduce to returning mask or translating it. The row array spans
		/// targetBounds and is passed with targetBounds.Y1 to RegionMask.Trim.
		/// </summary>
		public static RegionMask Zoom(RegionMask mask, Bounds2D sourceBounds, Bounds2D targetBounds)
		{
			if (mask.IsEmpty)
			{
				return mask;
			}
			if (sourceBounds.SizeX == targetBounds.SizeX && sourceBounds.SizeY == targetBounds.SizeY)
			{
				if (sourceBounds.X1 == targetBounds.X1 && sourceBounds.Y1 == targetBounds.Y1)
				{
					return mask;
				}
				return RegionMask.Translate(mask, targetBounds.X1 - sourceBounds.X1, targetBounds.Y1 - sourceBounds.Y1);
			}
			double zoomX = (double)targetBounds.SizeX / (double)sourceBounds.SizeX;
			double zoomY = (double)targetBounds.SizeY / (double)sourceBounds.SizeY;
			Scanline[] array = new Scanline[targetBounds.SizeY];
			if (zoomY < 1.0)
			{
				double num = 1.0 / zoomY;
				for (int i = 0; i < targetBounds.SizeY; i++)
				{
					int num2 = Zoom(i + targetBounds.Y1, targetBounds.Y1, sourceBounds.Y1, num, left: true);
					int num3 = Zoom(i + targetBounds.Y1, targetBounds.Y1, sourceBounds.Y1, num, left: false);
					Scanline scanline = Scanline.Empty;
					for (int j = num2; j <= num3; j++)
					{
						scanline = Union(scanline, mask.GetScanLineAt(j));
					}
					array[i] = Zoom(scanline, sourceBounds.X1, targetBounds.X1, zoomX);
				}
			}
			else
			{
				for (int k = mask.Bounds.Y1; k <= mask.Bounds.Y2; k++)
				{
					// Target rows are clamped to targetBounds, so writes stay inside the array.
					int num4 = Math.Max(targetBounds.Y1, Zoom(k, sourceBounds.Y1, targetBounds.Y1, zoomY, left: true));
					int num5 = Math.Min(targetBounds.Y2, Zoom(k, sourceBounds.Y1, targetBounds.Y1, zoomY, left: false));
					Scanline scanline2 = Zoom(mask.GetScanLineAt(k), sourceBounds.X1, targetBounds.X1, zoomX);
					for (int l = num4 - targetBounds.Y1; l <= num5 - targetBounds.Y1; l++)
					{
						array[l] = scanline2;
					}
				}
			}
			return RegionMask.Trim(targetBounds.Y1, array);
		}

		/// <summary>
		/// Maps both ends of each run. The left end uses floor rounding and the right end uses
		/// right-edge rounding. Mapped runs that land on the same or adjacent columns are passed to
		/// the builder as overlapping ranges.
		/// </summary>
		public static Scanline Zoom(Scanline scanline, int sourceOffsetX, int targetOffsetX, double zoomX)
		{
			if (scanline.IsEmpty())
			{
				return scanline;
			}
			ScanlineBuilder scanlineBuilder = new ScanlineBuilder();
			ScanlineItem[] items = scanline.Items;
			foreach (ScanlineItem scanlineItem in items)
			{
				int val = Zoom(scanlineItem.X1, sourceOffsetX, targetOffsetX, zoomX, left: true);
				int num = Zoom(scanlineItem.X2, sourceOffsetX, targetOffsetX, zoomX, left: false);
				scanlineBuilder.Add(val, num);
			}
			return scanlineBuilder.GetScanline();
		}

		/// <summary>
		/// Pixel coord spans [coord, coord+1). The left edge maps to floor(t + z·(c−s)); the right
		/// edge maps from the pixel's far side and subtracts one to stay inclusive. Examples with
		/// s=t=0: zoom 2 maps pixel 3 to [6,7]. Zoom 0.5 maps pixel 3 to left floor(1.5)=1 and
		/// right ceil(2−1)=1. For zoom ≥ 1 the right value is truncated by the int cast instead of
		/// ceiled.
		/// </summary>
		public static int Zoom(int coord, int sourceOffset, int targetOffset, double zoom, bool left)
		{
			if (left)
			{
				return (int)Math.Floor((double)targetOffset + zoom * (double)(coord - sourceOffset));
			}
			if (zoom >= 1.0)
			{
				return (int)((double)targetOffset + zoom * (double)(coord - sourceOffset + 1) - 1.0);
			}
			return (int)Math.Ceiling((double)targetOffset + zoom * (double)(coord - sourceOffset + 1) - 1.0);
		}

		public static bool FillInBuffer<PixelType>(RegionMask mask, Bounds2D bounds, PixelType[] array, int offset, PixelType value)
		{
			// Wraps the array from offset to its end as a span and forwards to the span overload.
			return FillInBuffer(mask, bounds, new Span<PixelType>(array, offset, array.Length - offset), value);
		}

		/// <summary>
		/// Writes value at every mask pixel inside bounds into a row-major buffer of width
		/// bounds.SizeX that starts at bounds' top-left. Returns true if at least one pixel was
		/// written.
		/// </summary>
		public static bool FillInBuffer<PixelType>(RegionMask mask, Bounds2D bounds, Span<PixelType> span, PixelType value)
		{
			int num = Math.Max(mask.Bounds.Y1, bounds.Y1);
			int num2 = Math.Min(mask.Bounds.Y2, bounds.Y2);
			bool result = false;
			int sizeX = bounds.SizeX;
			for (int i = num; i <= num2; i++)
			{
				// Precomputes (i − Y1)·SizeX − X1, so adding a column gives its buffer index.
				// Example: X1=10, Y1=20, SizeX=5, pixel (12,21) gives 5 − 10 + 12 = 7.
				int num3 = (i - bounds.Y1) * sizeX - bounds.X1;
				foreach (int roiX in mask.GetScanLineAt(i))
				{
					// Columns are enumerated in ascending order, so pixels left of bounds are
					// skipped and the first one right of bounds ends the row.
					if (roiX < bounds.X1)
					{
						continue;
					}
					if (roiX > bounds.X2)
					{
						break;
					}
					span[num3 + roiX] = value;
					result = true;
				}
			}
			return result;
		}

		/// <summary>
		/// Scans the buffer row by row from offset over bounds and turns each stretch of elements
		/// equal to value into a run. Resulting bounds are tight to the found pixels. Leading and
		/// trailing empty rows are dropped, while empty rows between found rows are stored as
		/// Scanline.Empty.
		/// </summary>
		public static RegionMask ReadFromBuffer<PixelType>(Bounds2D bounds, PixelType[] array, int offset, PixelType value)
		{
			List<Scanline> list = new List<Scanline>();
			// Extents start inverted (min X at X2, max X at X1) so that the first Min/Max calls
			// replace them with real values.
			int num = bounds.X2;
			int num2 = bounds.X1;
			int num3 = bounds.Y2;
			int num4 = bounds.Y1;
			int sizeX = bounds.SizeX;
			for (int i = bounds.Y1; i <= bounds.Y2; i++)
			{
				int num5 = offset + (i - bounds.Y1) * sizeX;
				List<ScanlineItem> list2 = new List<ScanlineItem>();
				bool flag = false;
				ScanlineItem current = default(ScanlineItem);
				for (int j = bounds.X1; j <= bounds.X2; j++)
				{
					if (array[num5].Equals(value))
					{
						if (flag)
						{
							current.X2 = j;
						}
						else
						{
							current = new ScanlineItem
							{
								X1 = j,
								X2 = j
							};
							flag = true;
						}
					}
					else if (flag)
					{
						// A non-matching element closes the open run. Its last column was already
						// recorded as X2 on the previous step.
						list2.Add(current);
						flag = false;
					}
					num5++;
				}
				if (flag)
				{
					list2.Add(current);
				}
				if (list2.Count <= 0)
				{
					continue;
				}
				if (list.Count == 0)
				{
					num3 = i;
				}
				else
				{
					// Fills rows skipped since the last non-empty row, so the list index stays
					// equal to row − first row.
					for (int k = num4 + 1; k < i; k++)
					{
						list.Add(Scanline.Empty);
					}
				}
				list.Add(new Scanline(list2.ToArray()));
				// Runs are found left to right, so the first and last runs give this row's X
				// extent.
				num = Math.Min(num, list2[0].X1);
				num2 = Math.Max(num2, list2[list2.Count - 1].X2);
				num4 = i;
			}
			if (list.Count == 0)
			{
				return RegionMask.Empty;
			}
			return new RegionMask(new Bounds2D
			{
				X1 = num,
				X2 = num2,
				Y1 = num3,
				Y2 = num4
			}, list.ToArray());
		}
	}
}
