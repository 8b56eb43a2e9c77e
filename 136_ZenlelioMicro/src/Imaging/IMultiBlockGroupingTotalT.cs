/*
 * Grouping exposing per-item total T information as a read-only list.
 */
using global::System.Collections.Generic;

namespace Zenlelio.Micro.Imaging
{
	public interface IMultiBlockGroupingTotalT : IMultiBlockGroupingBase
	{
		IReadOnlyList<MbGrpTotalTInfoItem> TotalTInformation { get; }
	}
}
