/*
 * Keeps sub blocks whose scale lies within 10% of actualScale and returns that selection
 * unchanged; lowerScaleSubBlocks is left untouched.
 */
using System;

namespace Zenlelio.Micro.Imaging
{
	public class DefaultScalesSelectionStrategy : ScaleSelectionStrategy
	{
		public override void IncludeFilteredSubBlocksMatchingScale(ImageSubBlockCollection inputSubBlocks, ImageSubBlockCollection filteredSubBlocks, ImageSubBlockCollection lowerScaleSubBlocks, double scale, double actualScale)
		{
			// The band is strict on both sides: actualScale 0.5 gives tolerance 0.05, so only
			// scales strictly between 0.45 and 0.55 are kept.
			double tolerance = actualScale * 0.1;

			foreach (ImageSubBlock subBlock in inputSubBlocks)
			{
				if (Math.Abs(subBlock.Scale - actualScale) < tolerance)
					filteredSubBlocks.Add(subBlock);
			}
		}


		public override ImageSubBlockCollection InternalGetSubsetCoveringBounds(ImageSubBlockCollection filteredSubBlocks, ImageSubBlockCollection lowerScaleSubBlocks, SubsetBounds bounds, double scale, Predicate<ImageSubBlock> match)
		{
			return filteredSubBlocks;
		}
	} //end of class DefaultScalesSelectionStrategy
} //end of namespace Zenlelio.Micro.Imaging
