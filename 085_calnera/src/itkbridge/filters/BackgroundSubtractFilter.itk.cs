using calnera.itkadapter;

namespace calnera.itkbridge.filters
{
    partial class BackgroundSubtractFilter
    {
        /// <summary>BackgroundValue subtracted from each pixel, the rest stretched to the full range.</summary>
        protected override unsafe ItkFilterReference* createFilterReference(calnera.ImageAbstraction.PixelType pixelType, uint dimension)
        {
            return ItkFilterReference.CreateAdapterFilter("BackgroundSubtract", new double[] { BackgroundValue });
        }
    }
}
