/*
 * Polygon shape built from point sets, possibly with holes.
 */
namespace Zenlelio.Micro.Graphics
{
	public interface IPolygonShape : IShape
	{
		bool HasHoles { get; }

		IAccessElements<IPolygonPoints> PolygonPoints { get; }
	}
}
