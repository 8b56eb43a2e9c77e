/*
 * Named acquisition block with a list of block numbers.
 */
using global::System.Collections.Generic;

namespace Zenlelio.Micro.Imaging
{
	public interface IMultiBlockGroupingAcquisitionBlock
	{
		string Name { get; }

		IReadOnlyList<int> Blocks { get; }
	}
}
