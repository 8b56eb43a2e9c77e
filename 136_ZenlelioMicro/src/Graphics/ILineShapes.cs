/*
 * Shape group of lines with one draw color and one width.
 */
using global::System.Windows.Media;

namespace Zenlelio.Micro.Graphics
{
	public interface ILineShapes : IShapes
	{
		IAccessElements<ILineShape> ShapeCollection { get; }

		Color DrawColor { get; }

		int DrawWidth { get; }
	}
}
