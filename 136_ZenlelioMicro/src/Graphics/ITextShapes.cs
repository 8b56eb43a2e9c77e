/*
 * Filled or outlined text shapes with a point size, a text scaling switch and a min-max point
 * query.
 */
namespace Zenlelio.Micro.Graphics
{
	public interface ITextShapes : IFilledOutlineShapes, IShapes
	{
		IAccessElements<ITextShape> ShapeCollection { get; }

		bool ScaleTextSize { get; }

		float Points { get; }

		bool GetMinMaxPoints(ref float minPoints, ref float maxPoints);
	}
}
