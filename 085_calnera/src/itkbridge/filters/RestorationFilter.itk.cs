using calnera.itkadapter;

namespace calnera.itkbridge.filters;

partial class RestorationFilter
{
    /// <summary>The image convolved with the restoration kernel of Radius and Lambda.</summary>
    protected override unsafe ItkFilterReference* createFilterReference(calnera.ImageAbstraction.PixelType pixelType, uint dimension)
    {
        var kernel = CreateConvolutionKernel();
        return ItkFilterReference.CreateAdapterFilter("Convolution", new double[] { kernel.Normalize ? 1 : 0 }, kernel.Kernel);
    }
}
