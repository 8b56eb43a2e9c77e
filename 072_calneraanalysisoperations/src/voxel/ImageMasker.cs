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
    }
}
