/*
 * Filled or outlined shapes whose elements are rectangles.
 */
namespace Zenlelio.Micro.Graphics
{
	public interface IRectangleShapes : IFilledOutlineShapes, IShapes
	{
		IAccessElements<IRectangleShape> ShapeCollection { get; }
	}
}
