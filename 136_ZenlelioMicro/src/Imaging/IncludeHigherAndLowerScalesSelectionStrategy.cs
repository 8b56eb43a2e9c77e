/*
 * Splits sub blocks into those at or above the requested resolution and those below it. When
 * covering bounds, it keeps the needed higher-scale blocks, then fills remaining gaps with
 * lower-scale blocks. A single CoverageCalculatorRectangle carries the covered area from the first
 * pass into the gap-filling pass.
 */
#region Using Directives

using System;
using System.Drawing;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Utilities;

#endregion //Using Directives

namespace Zenlelio.Micro.Imaging
{
	public class IncludeHigherAndLowerScalesSelectionStrategy : ScaleSelectionStrategy
	{
		private const int LargeCollectionThreshold = 10000;


		public override void IncludeFilteredSubBlocksMatchingScale(ImageSubBlockCollection inputSubBlocks, ImageSubBlockCollection filteredSubBlocks, ImageSubBlockCollection lowerScaleSubBlocks, double scale, double actualScale)
		{
			// With actualScale 0.25 and scale 0.3, minScale is 0.2375 and maxLowerScale is 0.3, so
			// a 0.5 block is filtered and a 0.125 block is lower. Since minScale ≤ scale ≤
			// maxLowerScale, every non-NaN scale below minScale also passes the lower check.
			double minScale = Math.Min(actualScale * 0.95, scale);
			double maxLowerScale = Math.Max(actualScale * 1.2, scale);
			bool isLargeCollection = inputSubBlocks.Count > LargeCollectionThreshold;

			// Above 10000 input blocks, blocks with Scale 1 or more are dropped entirely, neither
			// filtered nor kept as lower-scale blocks.
			if (isLargeCollection)
			{
				foreach (ImageSubBlock subBlock in inputSubBlocks)
				{
					if (subBlock.Scale >= minScale)
					{
						if (subBlock.Scale < 1d)
							filteredSubBlocks.Add(subBlock);
					}
					else if (subBlock.Scale <= maxLowerScale)
					{
						lowerScaleSubBlocks.Add(subBlock);
					}
				}
			}
			else
			{
				foreach (ImageSubBlock subBlock in inputSubBlocks)
				{
					if (subBlock.Scale >= minScale)
						filteredSubBlocks.Add(subBlock);
					else if (subBlock.Scale <= maxLowerScale)
						lowerScaleSubBlocks.Add(subBlock);
				}
			}
		}


		public override ImageSubBlockCollection InternalGetSubsetCoveringBounds(ImageSubBlockCollection filteredSubBlocks, ImageSubBlockCollection lowerScaleSubBlocks, SubsetBounds bounds, double scale, Predicate<ImageSubBlock> match)
		{
			// With at most one filtered block and no lower-scale blocks, the collection is
			// returned unsorted and unchanged.
			if (filteredSubBlocks.Count > 1 || lowerScaleSubBlocks.Count > 0)
			{
				CoverageCalculatorRectangle coverage = new CoverageCalculatorRectangle();
				bool hasLowerScales = lowerScaleSubBlocks.Count > 0;

				filteredSubBlocks.SortByScale();
				filteredSubBlocks = ScaleSelectionStrategy.IgnoreSubBlocksCoveredByLowerScales(filteredSubBlocks, bounds, coverage, hasLowerScales);

				if (hasLowerScales)
				{
					int countBefore = filteredSubBlocks.Count;

					AddNonCoveredLowerScaleSubBlocks(filteredSubBlocks, lowerScaleSubBlocks, bounds, coverage);

					// Resorting only when lower blocks were appended keeps the result ordered by
					// scale.
					if (filteredSubBlocks.Count > countBefore)
						filteredSubBlocks.SortByScale();
				}
			}

			return filteredSubBlocks;
		}


		private static void AddNonCoveredLowerScaleSubBlocks(ImageSubBlockCollection filteredSubBlocks, ImageSubBlockCollection lowerScaleSubBlocks, SubsetBounds bounds, CoverageCalculatorRectangle existingCoverage)
		{
			TimingSection timing = TraceSettings.GetSubset ? new TimingSection(typeof(ImageSubBlockCollection), 5, "AddNonCoveredLowerScaleSubBlocks", "Imaging") : null;

			Rectangle boundsRect = new Rectangle(bounds.StartX, bounds.StartY, bounds.SizeX, bounds.SizeY);
			int originalCount = filteredSubBlocks.Count;
			int lowerCount = lowerScaleSubBlocks.Count;

			// Walks lowerScaleSubBlocks from last to first, clipping each block to bounds. A block
			// is added, and its area recorded, only when less than 99% of it is already covered; a
			// block 40% covered is added.
			for (int i = lowerCount - 1; i >= 0; i--)
			{
				ImageSubBlock subBlock = lowerScaleSubBlocks[i];
				SubsetBounds subBlockBounds = subBlock.Bounds;
				Rectangle subBlockRect = new Rectangle(subBlockBounds.StartX, subBlockBounds.StartY, subBlockBounds.SizeX, subBlockBounds.SizeY);
				subBlockRect.Intersect(boundsRect);

				double coveredRatio = existingCoverage.CalcRatioOfAreaCovered(subBlockRect);

				if (coveredRatio < 0.99)
				{
					existingCoverage.AddRectangleWhichIsKnownToCoverALotOfExistingSplitters(subBlockRect);
					filteredSubBlocks.Add(subBlock);
				}
			}

			if (timing != null)
				timing.Stop(string.Format("AddNonCoveredLowerScaleSubBlocks: new {0} / org {1} / lower {2}", filteredSubBlocks.Count, originalCount, lowerCount));
		}
	} //end of class IncludeHigherAndLowerScalesSelectionStrategy
} //end of namespace Zenlelio.Micro.Imaging
