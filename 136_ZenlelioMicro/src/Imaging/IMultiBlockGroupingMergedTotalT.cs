/*
 * Merged T grouping that converts between block-plus-time indices and one total T, with cumulative
 * sizes.
 */
using System;

namespace Zenlelio.Micro.Imaging
{
	public interface IMultiBlockGroupingMergedTotalT : IMultiBlockGroupingBase
	{
		int TotalTMax { get; }

		int GetTotalTFromBTIndex(int blockIndex, int timeIndex);

		Tuple<int, int> GetBTIndexFromTotalT(int totalTIndex);

		int GetCummulativeSizeT(int blockIndex);
	}
}
