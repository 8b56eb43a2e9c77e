/*
 * Lines drawn straight (0) or as Bezier curves (1).
 */
namespace Zenlelio.Micro.Graphics
{
	public enum LineInterpolationStyle
	{
		Line = 0,
		Bezier = 1
	}
}
