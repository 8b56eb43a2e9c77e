/*
 * Image with bounds, a pixel type and accessors for sub-bounds.
 */
namespace Zenlelio.Micro.Imaging
{
	public interface IImage
	{
		SubsetBounds Bounds { get; }

		PixelType PixelType { get; }

		ImageAccessor CreateAccessor(SubsetBounds bounds);
	}
}
