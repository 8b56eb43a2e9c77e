/*
 * Carrier with a position name and a list of T sizes.
 */
using global::System.Collections.Generic;

namespace Zenlelio.Micro.Imaging
{
	public interface IMultiBlockGroupingCarrier
	{
		string PositionName { get; }

		IReadOnlyList<int> SizeT { get; }
	}
}
