/*
 * Filled or outlined shapes whose elements are circles.
 */
namespace Zenlelio.Micro.Graphics
{
	public interface ICircleShapes : IFilledOutlineShapes, IShapes
	{
		IAccessElements<ICircleShape> ShapeCollection { get; }
	}
}
