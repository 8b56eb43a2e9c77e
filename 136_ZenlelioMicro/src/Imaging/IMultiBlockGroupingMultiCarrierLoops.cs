/*
 * Multi-carrier grouping: loop and one-to-one flags, carrier list, loop T per block and total T,
 * loop count per carrier.
 */
using global::System.Collections.Generic;

namespace Zenlelio.Micro.Imaging
{
	public interface IMultiBlockGroupingMultiCarrierLoops : IMultiBlockGroupingBase
	{
		bool HasMultipleLoops { get; }

		bool HasOneToOneRelations { get; }

		IReadOnlyList<IMultiBlockGroupingCarrier> Carriers { get; }

		int GetLoopT(int currentBlockIndex, int currentTotalT, int loopIndex);

		int GetLoopCountT(int carrierIndex);
	}
}
