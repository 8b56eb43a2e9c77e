using calnera.itkadapter;

namespace calnera.itkbridge.filters
{
    partial class AdaptiveBackgroundSubtractFilter
    {
        /// <summary>The local mean over Radius at Scale (Radius / Scale pixels) subtracted from each pixel.</summary>
        protected override unsafe ItkFilterReference* createFilterReference(calnera.ImageAbstraction.PixelType pixelType, uint dimension)
        {
            return ItkFilterReference.CreateAdapterFilter("AdaptiveBackgroundSubtract", new double[] { Radius, Scale });
        }
    }
}
