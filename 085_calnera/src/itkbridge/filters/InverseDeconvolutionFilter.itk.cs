using calnera.itkadapter;

namespace calnera.itkbridge.filters;

partial class InverseDeconvolutionFilter
{
    /// <summary>
    /// The image divided by the kernel in the Fourier domain; frequencies where the kernel's
    /// magnitude is below ZeroMagnitudeThreshold (of its largest) are set to 0.
    /// </summary>
    protected override unsafe ItkFilterReference* createFilterReference(calnera.ImageAbstraction.PixelType pixelType, uint dimension)
    {
        return ItkFilterReference.CreateAdapterFilter("InverseDeconvolution", new double[] { ZeroMagnitudeThreshold }, Kernel.Kernel);
    }
}
