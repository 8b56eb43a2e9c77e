using calnera.itkadapter;

namespace calnera.itkbridge.filters
{
    partial class SharpeningFilter
    {
        /// <summary>The image minus its Laplacian.</summary>
        protected override unsafe ItkFilterReference* createFilterReference(calnera.ImageAbstraction.PixelType pixelType, uint dimension)
        {
            return ItkFilterReference.CreateAdapterFilter("Sharpening", new double[0]);
        }
    }
}
