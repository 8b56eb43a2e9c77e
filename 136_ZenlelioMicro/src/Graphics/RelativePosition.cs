/*
 * Position flags; composites OR sides together, for example TopLeft 5 = Top 4 | Left 1, and
 * CenterRight 0x12 = Center | Right.
 */
using global::System;

namespace Zenlelio.Micro.Graphics
{
	[Flags]
	public enum RelativePosition
	{
		None = 0,
		Left = 1,
		Right = 2,
		Top = 4,
		Bottom = 8,
		Center = 0x10,
		TopLeft = 5,
		TopRight = 6,
		BottomLeft = 9,
		BottomRight = 0xA,
		CenterLeft = 0x11,
		CenterRight = 0x12,
		TopCenter = 0x14,
		BottomCenter = 0x18
	}
}
