/*
 * Bit-flag enum of the modes Inside, Intersecting and Close; each is a power of two, so any mix
 * combines with bitwise OR.
 */
using System;

namespace calnera.analysisoperations.coloc
{
	[Flags]
	public enum CompartmentMode
	{
		/// <summary>
		/// Zero means no mode is set.
		/// </summary>
		None = 0,
		Inside = 1,
		Intersecting = 2,
		Close = 4,
		InsideIntersecting = Inside | Intersecting, InsideClose = Inside | Close, IntersectingClose = Intersecting | Close, InsideIntersectingClose = Inside | Intersecting | Close, // the combinations the compartment editor names
	}
}
