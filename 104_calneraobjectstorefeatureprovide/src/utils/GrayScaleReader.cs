/*
 * Reads one z plane of a compound-pixel image and turns it into a Float32 gray block.
 * ProcessingEvaluator.ReadBlock creates this reader for the image's native pixel type through
 * CreateNativeInstance.
 */
using calnera.ImageAbstraction;
using calnera.processing.data;

namespace calnera.objectstore.featureprovider.utils;

class GrayScaleReader<TPixelType> : IGrayScaleReader where TPixelType : unmanaged, IPixel<TPixelType>
{
    public ProcessingBlock ReadGrayScale (IPixelReader2D pixelReader, BlockBounds bounds, Int32 channel)
    {
        var result = new ProcessingBlock
        {
            Bounds = bounds,
            Type = PixelType.Float32,
            Buffer = new Single [bounds.Volume]
        };

        // When Z1 falls outside the image's z range, the block is returned filled with zeros
        // instead of null.
        if (bounds.Z1 >= 0 && bounds.Z1 <= (pixelReader as IPixelAccessor).Bounds.MaxZ)
        {
            var buffer = new TPixelType [bounds.Volume];
            // A failed read returns null, and the caller treats that as no data.
            if (!pixelReader.ReadArray ((pixelReader as IPixelAccessor).Bounds.Bounds2D, new System.Drawing.Rectangle (bounds.X1, bounds.Y1, bounds.SizeX, bounds.SizeY), buffer, bounds.T, bounds.Z1, channel, Interpolation.Nearest))
                return null;

            var gray = result.Buffer as Single [];
            for (int i = 0; i < bounds.Volume; i++)
            {
                // Each compound pixel is reduced to its average gray value.
                gray [i] = (Single)buffer [i].AverageGrayValue;
            }
        }
        return result;
    }
}
