/*
 * Grouping that lists acquisition blocks, each with a name and blocks.
 */
using global::System.Collections.Generic;

namespace Zenlelio.Micro.Imaging
{
	public interface IMultiBlockGroupingAcquisitionBlocks : IMultiBlockGroupingBase
	{
		IReadOnlyList<IMultiBlockGroupingAcquisitionBlock> AcqBlocks { get; }
	}
}
