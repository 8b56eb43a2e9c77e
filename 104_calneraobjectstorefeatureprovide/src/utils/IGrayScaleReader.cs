/*
 * Reads one channel of a 2D pixel source within block bounds into a grayscale block.
 */
using calnera.ImageAbstraction;
using calnera.processing.data;

namespace calnera.objectstore.featureprovider.utils
{
    internal interface IGrayScaleReader
    {
        ProcessingBlock ReadGrayScale(IPixelReader2D pixelReader, BlockBounds bounds, int channel);
    }
}
