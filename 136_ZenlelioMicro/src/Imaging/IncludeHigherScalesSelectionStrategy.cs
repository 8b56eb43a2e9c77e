/*
 * Keeps sub blocks at or above the requested resolution and, when covering bounds, drops blocks
 * already covered by others. It works channel by channel when the filtered blocks span more than
 * one channel.
 */
#region Using Directives

using System;
using Zenlelio.Micro.Utilities;

#endregion //Using Directives

namespace Zenlelio.Micro.Imaging
{
	public class IncludeHigherScalesSelectionStrategy : ScaleSelectionStrategy
	{
		private const int LargeCollectionThreshold = 10000;


		public override void IncludeFilteredSubBlocksMatchingScale(ImageSubBlockCollection inputSubBlocks, ImageSubBlockCollection filteredSubBlocks, ImageSubBlockCollection lowerScaleSubBlocks, double scale, double actualScale)
		{
			// minScale is the lower of 95% of actualScale and scale; actualScale 0.5 and scale 0.4
			// give 0.4. Above 10000 inputs, a block must also have Scale below 1.
			double minScale = Math.Min(actualScale * 0.95, scale);
			bool isLargeCollection = inputSubBlocks.Count > LargeCollectionThreshold;

			if (isLargeCollection)
			{
				foreach (ImageSubBlock subBlock in inputSubBlocks)
				{
					if (subBlock.Scale < 1d && subBlock.Scale >= minScale)
						filteredSubBlocks.Add(subBlock);
				}
			}
			else
			{
				foreach (ImageSubBlock subBlock in inputSubBlocks)
				{
					if (subBlock.Scale >= minScale)
						filteredSubBlocks.Add(subBlock);
				}
			}
		}


		public override ImageSubBlockCollection InternalGetSubsetCoveringBounds(ImageSubBlockCollection filteredSubBlocks, ImageSubBlockCollection lowerScaleSubBlocks, SubsetBounds bounds, double scale, Predicate<ImageSubBlock> match)
		{
			if (filteredSubBlocks.Count > 1)
			{
				// Each channel gets its own sorted subset and a fresh coverage, so blocks of one
				// channel never hide blocks of another; kept blocks accumulate in result. StartC 0
				// with SizeC 3 processes channels 0, 1 and 2.
				if (filteredSubBlocks.Bounds.ValidC && filteredSubBlocks.Bounds.SizeC > 1)
				{
					ImageSubBlockCollection result = new ImageSubBlockCollection();
					int startC = filteredSubBlocks.Bounds.StartC;
					int endC = startC + filteredSubBlocks.Bounds.SizeC;
					// One bounds object is reused; only StartC changes on each pass.
					SubsetBounds channelBounds = new SubsetBounds() { SizeC = 1 };

					for (int c = startC; c < endC; c++)
					{
						channelBounds.StartC = c;
						ImageSubBlockCollection channelSubBlocks = filteredSubBlocks.GetSubset(channelBounds);

						if (channelSubBlocks.Count > 0)
						{
							channelSubBlocks.SortByScale();
							CoverageCalculatorRectangle coverage = new CoverageCalculatorRectangle();
							ScaleSelectionStrategy.IgnoreSubBlocksCoveredByLowerScales(channelSubBlocks, result, bounds, coverage, false);
						}
					}

					filteredSubBlocks = result;
				}
				else
				{
					CoverageCalculatorRectangle coverage = new CoverageCalculatorRectangle();
					filteredSubBlocks.SortByScale();
					filteredSubBlocks = ScaleSelectionStrategy.IgnoreSubBlocksCoveredByLowerScales(filteredSubBlocks, bounds, coverage, false);
				}
			}

			return filteredSubBlocks;
		}
	} //end of class IncludeHigherScalesSelectionStrategy
} //end of namespace Zenlelio.Micro.Imaging
