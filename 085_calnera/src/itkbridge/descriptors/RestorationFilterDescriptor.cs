/*
 * Describes the restoration filter used for particle enhancement. createProperties offers an
 * integer radius and a double lambda. createFilter copies both by position onto a new filter,
 * where they are the two values CreateConvolutionKernel reads.
 */
using calnera.browser;
using calnera.browser.filter;
using calnera.itkbridge.core;
using calnera.itkbridge.filters;
using NativeFilter = calnera.itkbridge.filters.RestorationFilter;
namespace calnera.itkbridge.descriptors;

internal class RestorationFilterDescriptor : ImageFilterDescriptor
{
    /// <summary>
    /// The radius
    /// </summary>
    private static int RADIUS = 0;
    /// <summary>
    /// The lambda
    /// </summary>
    private static int LAMBDA = 1;
    /// <summary>
    /// Initializes a new instance of the <see cref="RestorationFilterDescriptor"/> class.
    /// </summary>
    public RestorationFilterDescriptor()
        : base("calnera.itkbridge.filters.RestorationFilter", "Particle Enhancement Filter (2D)", "Denoising")
    {
        Description = "Convolve a given image with an special restoration kernel.\nThe kernel takes two different effects into account: (a) the modulation of the background intensity and (b) the noise from the digital imaging.";
    }

    /// <inheritdoc />
    public override Property[] createProperties()
    {
        // The defaults 2 and 1.0 pass the filter's checks: radius 1 to 100, and lambda above 0 up
        // to 100. A radius of 2 gives a 5 by 5 kernel.
        return new Property[] {
                new IntegerProperty(RADIUS, "Radius", 2) {
                    Description = ResourceStrings.GetString("RestorationFilter_Radius_Description")
                },
                new DoubleProperty(LAMBDA, "Lambda", 1.0) {
                    Description = ResourceStrings.GetString("RestorationFilter_Lambda_Description")
                }
            };
    }

    /// <inheritdoc />
    public override Filter createFilter(Property[] properties)
    {
        var filter = new NativeFilter();
        // Positions 0 and 1 match RADIUS and LAMBDA. A property of another type in either slot
        // makes the as cast null, and the read then throws.
        filter.Radius = (properties[0] as IntegerProperty).IntValue;
        filter.Lambda = (properties[1] as DoubleProperty).DoubleValue;
        return filter;
    }
}
