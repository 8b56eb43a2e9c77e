/*
 * Point styles; the numbering matches MarkerStyle member for member.
 */
namespace Zenlelio.Micro.Graphics
{
	public enum PointStyle
	{
		Cross = 0,
		Rect = 1,
		Triangle = 2,
		Circle = 3
	}
}
