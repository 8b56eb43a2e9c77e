/*
 * Kinds of shape groups, Polygon (0) through CrackRegion (6).
 */
namespace Zenlelio.Micro.Graphics
{
	public enum ShapeType
	{
		Polygon = 0,
		Circle = 1,
		Line = 2,
		Point = 3,
		Text = 4,
		Rectangle = 5,
		CrackRegion = 6
	}
}
