/*
 * Finds the first unscaled sub block among a limited number of leading entries.
 */
#region Using Directives

using System.Collections.Generic;
using System.Linq;

#endregion //Using Directives

namespace Zenlelio.Micro.Imaging
{
	public static class ImageSubBlockCollectionExtensions
	{
		private const int MaxNumberSubBlocksToIterate = 10000;

		[return: System.Diagnostics.CodeAnalysis.MaybeNull]
		public static ImageSubBlock GetFirstUnscaledBlock(this IEnumerable<ImageSubBlock> blocks, int inspectAtMost = MaxNumberSubBlocksToIterate)
		{
			if (blocks == null) return null;

			// Null entries fail the == false test and are skipped; null results when none of the
			// first inspectAtMost entries qualify.
			return blocks.Take(inspectAtMost).FirstOrDefault(x => x?.IsScaled == false);
		}
	}
} //end of namespace Zenlelio.Micro.Imaging
