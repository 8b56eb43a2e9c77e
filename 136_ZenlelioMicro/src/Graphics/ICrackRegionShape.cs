/*
 * Shape made of crack regions, possibly with holes.
 */
namespace Zenlelio.Micro.Graphics
{
	public interface ICrackRegionShape : IShape
	{
		bool HasHoles { get; }

		IAccessElements<ICrackRegion> CrackRegions { get; }
	}
}
