/*
 * Describes the averaging filter. createProperties offers one Radius integer that defaults to 1,
 * and createFilter copies it onto a new filter.
 */
using calnera.browser;
using calnera.browser.filter;
using calnera.itkbridge.core;
using calnera.itkbridge.filters;
namespace calnera.itkbridge.descriptors;

internal class MeanFilterDescriptor : ImageFilterDescriptor
{
    /// <summary>
    /// The radius
    /// </summary>
    private static int RADIUS = 0;
    /// <summary>
    /// Initializes a new instance of the <see cref="MeanFilterDescriptor"/> class.
    /// </summary>
    public MeanFilterDescriptor()
        : base("calnera.itkbridge.filters.MeanFilter", "Mean Filter", "Denoising")
    {
        Description = "Applies an averaging filter to an image.\nComputes an image where a given pixel is the mean value of the the pixels in a neighborhood about the corresponding input pixel.";
    }

    /// <inheritdoc />
    public override Property[] createProperties()
    {
        return new Property[] {
                new IntegerProperty(RADIUS, "Radius", 1) {
                    Description = ResourceStrings.GetString("MeanFilter_Radius_Description")
                }
            };
    }

    /// <inheritdoc />
    public override Filter createFilter(Property[] properties)
    {
        var filter = new MeanFilter();
        // Position 0 matches RADIUS. The filter rejects radii below 1 or above 128, so the default
        // 1 is the smallest value it accepts.
        filter.Radius = (properties[0] as IntegerProperty).IntValue;
        return filter;
    }
}
