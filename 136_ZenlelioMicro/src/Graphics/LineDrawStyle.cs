/*
 * Line dash styles from None (0) through DashDotDot (5).
 */
namespace Zenlelio.Micro.Graphics
{
	public enum LineDrawStyle
	{
		None = 0,
		Solid = 1,
		Dash = 2,
		Dot = 3,
		DashDot = 4,
		DashDotDot = 5
	}
}
