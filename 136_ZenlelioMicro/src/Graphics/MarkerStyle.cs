/*
 * Marker styles; the numbering matches PointStyle member for member.
 */
namespace Zenlelio.Micro.Graphics
{
	public enum MarkerStyle
	{
		Cross = 0,
		Rect = 1,
		Triangle = 2,
		Circle = 3
	}
}
