/*
 * Filled or outlined shapes whose elements are crack regions.
 */
namespace Zenlelio.Micro.Graphics
{
	public interface ICrackRegionShapes : IFilledOutlineShapes, IShapes
	{
		IAccessElements<ICrackRegionShape> ShapeCollection { get; }
	}
}
