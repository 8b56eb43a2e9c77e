/*
 * Describes the inverse deconvolution filter. createProperties builds a normalized Gaussian kernel
 * and a zero-magnitude threshold, and createFilter moves both onto a new filter by array position.
 * Each createProperties call builds a fresh kernel, so separate property sets never share one
 * default kernel object.
 */
using calnera.browser;
using calnera.browser.filter;
using calnera.itkbridge.core;
using calnera.itkbridge.filters;
using Name = calnera.itkbridge.filters.InverseDeconvolutionFilter;
namespace calnera.itkbridge.descriptors;

internal class InverseDeconvolutionFilterDescriptor : ImageFilterDescriptor
{
    /// <summary>
    /// The kernel
    /// </summary>
    private static int KERNEL = 0;
    /// <summary>
    /// The zero magnitude threshold
    /// </summary>
    private static int ZERO_MAGNITUDE_THRESHOLD = 1;
    /// <summary>
    /// Initializes a new instance of the <see cref="InverseDeconvolutionFilterDescriptor"/> class.
    /// </summary>
    public InverseDeconvolutionFilterDescriptor()
        : base("calnera.itkbridge.filters.InverseDeconvolutionFilter", "Simple Deconvolution Filter", "Enhancement")
    {
        Description = "The direct linear inverse deconvolution filter.\nConsidering that convolution of two images in the spatial domain is equivalent to multiplying the Fourier transform of the two images, the inverse filter consists of inverting the multiplication.";
    }

    /// <inheritdoc />
    public override Property[] createProperties()
    {
        // The default kernel is a Gaussian with Normalize turned on. The filter's own constructor
        // starts with a 5 by 5 all-ones kernel, and createFilter replaces it with this property's
        // value.
        var kernel = new ConvolutionKernel();
        kernel.Normalize = true;
        kernel.CreateGaussian(1, 1);
        return new Property[] {
                new ConvolutionKernelProperty(KERNEL, "Kernel", kernel) {
                    Description = ResourceStrings.GetString("InverseDeconvolutionFilter_Kernel_Description")
                },
                new DoubleProperty(ZERO_MAGNITUDE_THRESHOLD, "Zero Magnitude Threshold", 0.1) {
                    Description = ResourceStrings.GetString("InverseDeconvolutionFilter_ZeroMagnitudeThreshold_Description")
                }
            };
    }

    /// <inheritdoc />
    public override Filter createFilter(Property[] properties)
    {
        var filter = new Name();
        filter.Kernel = (properties[0] as ConvolutionKernelProperty).ConvolutionKernelValue;
        // The default 0.1 lies within the filter's accepted range of 0 to 1 inclusive. The filter
        // checks the threshold only when its kernel is non-null and not empty.
        filter.ZeroMagnitudeThreshold = (properties[1] as DoubleProperty).DoubleValue;
        return filter;
    }
}
