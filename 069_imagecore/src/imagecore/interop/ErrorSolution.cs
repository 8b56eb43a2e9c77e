/*
 * Flags for how an error is resolved; Fail is the empty set.
 */
using System;

namespace imagecore.interop
{
	[Flags]
	public enum ErrorSolution
	{
		Fail = 0,
		Ignore = 1,
		Retry = 2,
		Recover = 4
	}
}
