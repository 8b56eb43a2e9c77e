/*
 * Shape group of points with one draw color and one width.
 */
using global::System.Windows.Media;

namespace Zenlelio.Micro.Graphics
{
	public interface IPointShapes : IShapes
	{
		IAccessElements<IPointShape> ShapeCollection { get; }

		Color DrawColor { get; }

		int DrawWidth { get; }
	}
}
