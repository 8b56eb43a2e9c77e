/*
 * Filled or outlined shapes whose elements are polygons.
 */
namespace Zenlelio.Micro.Graphics
{
	public interface IPolygonShapes : IFilledOutlineShapes, IShapes
	{
		IAccessElements<IPolygonShape> ShapeCollection { get; }
	}
}
