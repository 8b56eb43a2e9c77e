using calnera.itkadapter;

namespace calnera.itkbridge.filters
{
    partial class ConvolutionFilter
    {
        /// <summary>The image convolved with the kernel (divided by its sum where it normalizes).</summary>
        protected override unsafe ItkFilterReference* createFilterReference(calnera.ImageAbstraction.PixelType pixelType, uint dimension)
        {
            return ItkFilterReference.CreateAdapterFilter("Convolution", new double[] { Kernel.Normalize ? 1 : 0 }, Kernel.Kernel);
        }
    }
}
