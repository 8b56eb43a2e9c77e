/*
 * Interface that masks an image buffer with a boolean array, optionally inverted.
 */
using calnera.ImageAbstraction;

namespace calnera.analysisoperations.voxel
{
	internal interface IImageMasker
	{
		void MaskBuffer(ImageBuffer buffer, bool[] mask, bool invert);
	}
}
