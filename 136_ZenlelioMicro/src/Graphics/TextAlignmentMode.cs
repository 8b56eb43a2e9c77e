/*
 * Text placement Inside (0), Outside (1) or Custom (2).
 */
using global::System;

namespace Zenlelio.Micro.Graphics
{
	public enum TextAlignmentMode
	{
		Inside = 0,
		Outside = 1,
		Custom = 2
	}
}
