/*
 * Keeps sub blocks up to a maximum scale. When covering bounds, it drops each block whose part
 * inside the bounds is completely hidden by blocks that follow it in scale order, using
 * System.Drawing rectangles and regions.
 */
#region Using Directives

using System;
using System.Drawing;
using Zenlelio.Micro.Diagnostics;

#endregion //Using Directives

namespace Zenlelio.Micro.Imaging
{
	public class IncludeLowerScalesSelectionStrategy : ScaleSelectionStrategy
	{
		public override void IncludeFilteredSubBlocksMatchingScale(ImageSubBlockCollection inputSubBlocks, ImageSubBlockCollection filteredSubBlocks, ImageSubBlockCollection lowerScaleSubBlocks, double scale, double actualScale)
		{
			// maxScale is the higher of 120% of actualScale and scale; actualScale 0.25 and scale
			// 0.2 give 0.3.
			double maxScale = Math.Max(actualScale * 1.2, scale);

			foreach (ImageSubBlock subBlock in inputSubBlocks)
			{
				if (subBlock.Scale <= maxScale)
					filteredSubBlocks.Add(subBlock);
			}
		}


		public override ImageSubBlockCollection InternalGetSubsetCoveringBounds(ImageSubBlockCollection filteredSubBlocks, ImageSubBlockCollection lowerScaleSubBlocks, SubsetBounds bounds, double scale, Predicate<ImageSubBlock> match)
		{
			if (filteredSubBlocks.Count > 1)
			{
				filteredSubBlocks.SortByScale();
				filteredSubBlocks = IgnoreSubBlocksCoveredByHigherScales(filteredSubBlocks, bounds);
			}

			return filteredSubBlocks;
		}


		private static ImageSubBlockCollection IgnoreSubBlocksCoveredByHigherScales(ImageSubBlockCollection inputSubBlocks, SubsetBounds bounds)
		{
			TimingSection timing = TraceSettings.GetSubset ? new TimingSection(typeof(ImageSubBlockCollection), 2, "IgnoreSubBlocksCoveredByHigherScales", "Imaging") : null;

			Rectangle boundsRect = new Rectangle(bounds.StartX, bounds.StartY, bounds.SizeX, bounds.SizeY);
			ImageSubBlockCollection result = new ImageSubBlockCollection();
			int count = inputSubBlocks.Count;

			// Each block is compared with every later block, so the work grows with the square of
			// the count. A block outside bounds clips to an empty rectangle and is dropped. A
			// block fully covered by later ones, such as (0,0,100,100) followed by the same
			// rectangle, leaves an empty region and is dropped; the last block is kept whenever it
			// overlaps bounds.
			for (int i = 0; i < count; i++)
			{
				ImageSubBlock subBlock = inputSubBlocks[i];
				SubsetBounds subBlockBounds = subBlock.Bounds;
				Rectangle subBlockRect = new Rectangle(subBlockBounds.StartX, subBlockBounds.StartY, subBlockBounds.SizeX, subBlockBounds.SizeY);
				subBlockRect.Intersect(boundsRect);

				Region visibleRegion = new Region(subBlockRect);

				for (int j = i + 1; j < count; j++)
				{
					SubsetBounds otherBounds = inputSubBlocks[j].Bounds;
					Rectangle otherRect = new Rectangle(otherBounds.StartX, otherBounds.StartY, otherBounds.SizeX, otherBounds.SizeY);
					otherRect.Intersect(boundsRect);
					visibleRegion.Exclude(otherRect);
				}

				if (visibleRegion.IsVisible(boundsRect))
					result.Add(subBlock);

				// Region wraps a GDI+ handle, so it is disposed on every pass.
				visibleRegion.Dispose();
			}

			if (timing != null)
				timing.Stop(string.Format("IgnoreSubBlocksCoveredByHigherScales {0} of {1}", result.Count, inputSubBlocks.Count));

			return result;
		}
	} //end of class IncludeLowerScalesSelectionStrategy
} //end of namespace Zenlelio.Micro.Imaging
