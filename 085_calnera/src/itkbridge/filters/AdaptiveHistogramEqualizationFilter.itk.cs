using calnera.itkadapter;

namespace calnera.itkbridge.filters
{
    partial class AdaptiveHistogramEqualizationFilter
    {
        /// <summary>
        /// ITK's adaptive histogram equalization over a window of Radius: Alpha 0 equalizes, Alpha
        /// 1 with Beta 0 subtracts the local mean (unsharp mask), Beta 1 keeps the image.
        /// </summary>
        protected override unsafe ItkFilterReference* createFilterReference(calnera.ImageAbstraction.PixelType pixelType, uint dimension)
        {
            return ItkFilterReference.CreateAdapterFilter("AdaptiveHistogramEqualization", new double[] { Radius, Alpha, Beta });
        }
    }
}
