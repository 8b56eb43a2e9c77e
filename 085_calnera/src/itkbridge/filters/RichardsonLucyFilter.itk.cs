using calnera.itkadapter;

namespace calnera.itkbridge.filters
{
    partial class RichardsonLucyFilter
    {
        /// <summary>Iterations of Richardson-Lucy deconvolution with the kernel as the point spread function.</summary>
        protected override unsafe ItkFilterReference* createFilterReference(calnera.ImageAbstraction.PixelType pixelType, uint dimension)
        {
            return ItkFilterReference.CreateAdapterFilter("RichardsonLucy", new double[] { Iterations }, Kernel.Kernel);
        }
    }
}
