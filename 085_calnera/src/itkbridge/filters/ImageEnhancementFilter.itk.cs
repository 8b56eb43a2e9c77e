using calnera.itkadapter;

namespace calnera.itkbridge.filters;

partial class ImageEnhancementFilter
{
    /// <summary>
    /// Unsharp masking: Scale times the difference to a Gaussian smoothing of Radius added where
    /// the difference exceeds Threshold.
    /// </summary>
    protected override unsafe ItkFilterReference* createFilterReference(calnera.ImageAbstraction.PixelType pixelType, uint dimension)
    {
        return ItkFilterReference.CreateAdapterFilter("ImageEnhancement", new double[] { Radius, Scale, Threshold });
    }
}
