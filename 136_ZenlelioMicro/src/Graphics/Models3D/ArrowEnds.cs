/*
 * Arrow-end flags; Start and Begin share 1, and Both is Start|End (3).
 */
using global::System;

namespace Zenlelio.Micro.Graphics.Models3D
{
	[Flags]
	public enum ArrowEnds
	{
		None = 0,
		Start = 1,
		Begin = 1,
		End = 2,
		Both = 3
	}
}
