/*
 * Line-end styles, with Flat (0) as the default.
 */
namespace Zenlelio.Micro.Graphics
{
	public enum LineEndingsStyle
	{
		Flat = 0,
		Round = 1,
		SmallBar = 2,
		LargeBar = 3,
		OpenArrow = 4,
		ClosedArrow = 5,
		OpenReverseArrow = 6
	}
}
