/*
 * Read access to pyramid limits and whether pyramids are enabled.
 */
namespace Zenlelio.Micro.Imaging
{
	public interface IPyramidHandlerOptionsReader
	{
		int LowerLimitPixelSide { get; }

		int LowerLimitTileCount { get; }

		bool IsPyramidHandlerEnabled { get; }
	}
}
