using calnera.ImageAbstraction;

namespace calnera.analysisoperations.voxel
{

    /// <summary>
    /// Implementation of the ImageMasker interface (per type of underlying buffer)
    /// </summary>
    /// <typeparam name="T">underlying pixel of the buffer to mask</typeparam>
    class ImageMasker<T> : IImageMasker
        where T : unmanaged, IPixel<T>
    {
        /// <summary>
        /// Clears (sets to zero) every pixel whose mask entry is off, or on when inverted.
        /// </summary>
        public unsafe void MaskBuffer(ImageBuffer buffer, bool[] mask, bool invert)
        {
            var pixels = (T*)buffer.DataPtr;
            long count = System.Math.Min(buffer.PixelCount, mask.LongLength);
            for (long i = 0; i < count; i++)
            {
                if (mask[i] == invert)
                    pixels[i] = default;
            }
        }
    }
}
