/*
 * Describes the Gaussian gradient-magnitude edge filter to the browser. The base call registers
 * the filter's full type name, display name and category. createProperties offers one editable
 * Sigma float that defaults to 1.2, and createFilter copies that value onto a new filter object.
 */
using calnera.browser;
using calnera.browser.filter;
using calnera.itkbridge.core;
using calnera.itkbridge.filters;
namespace calnera.itkbridge.descriptors;

internal class GradientMagnitudeRecursiveGaussianFilterDescriptor : ImageFilterDescriptor
{
    /// <summary>
    /// Initializes a new instance of the <see cref="GradientMagnitudeRecursiveGaussianFilterDescriptor"/> class.
    /// </summary>
    public GradientMagnitudeRecursiveGaussianFilterDescriptor()
        : base("calnera.itkbridge.filters.GradientMagnitudeRecursiveGaussianFilter", "Gradient Magnitude Recursive Gaussian Filter", "Edge Detection")
    {
        Description = "This filter is an implementation of Gradient Magnitude edge detector using the recursive gaussian filter.";
    }

    /// <inheritdoc />
    public override Property[] createProperties()
    {
        return new Property[] {
                new FloatProperty(0, "Sigma", 1.2f) {
                    Description = ResourceStrings.GetString("GradientMagnitudeRecursiveGaussianFilter_Sigma_Description")
                }
            };
    }

    /// <inheritdoc />
    public override Filter createFilter(Property[] properties)
    {
        var filter = new GradientMagnitudeRecursiveGaussianFilter();
        // Reads position 0 through an as cast, so the array must come from createProperties. A
        // non-FloatProperty in that slot gives null, and the read then throws. The filter's
        // validation accepts 0 < Sigma ≤ 256.
        filter.Sigma = (properties[0] as FloatProperty).FloatValue;
        return filter;
    }
}
