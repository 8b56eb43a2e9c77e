/*
 * Multi-block metadata holding its groupings as a read-only list.
 */
using global::System.Collections.Generic;

namespace Zenlelio.Micro.Imaging
{
	public interface IMultiBlockImageMetadata
	{
		IReadOnlyList<IMultiBlockGroupingBase> Groupings { get; }
	}
}
