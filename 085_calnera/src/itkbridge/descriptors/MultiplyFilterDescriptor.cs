/*
 * Describes the multiply filter. Its one Factor double defaults to 2 and is copied to the filter's
 * FactorValue.
 */
using calnera.browser;
using calnera.browser.filter;
using calnera.itkbridge.core;
using calnera.itkbridge.filters;
namespace calnera.itkbridge.descriptors;

internal class MultiplyFilterDescriptor : ImageFilterDescriptor
{
    /// <summary>
    /// The factor
    /// </summary>
    private static int FACTOR = 0;
    /// <summary>
    /// Initializes a new instance of the <see cref="MultiplyFilterDescriptor"/> class.
    /// </summary>
    public MultiplyFilterDescriptor()
        : base("calnera.itkbridge.filters.MultiplyFilter", "Multiply Filter", "Intensity")
    {
        Description = "Subtract a constant value (background) from the image and rescale the intensity!";
    }

    /// <inheritdoc />
    public override Property[] createProperties()
    {
        return new Property[] {
                new DoubleProperty(FACTOR, "Factor", 2) {
                    Description = ResourceStrings.GetString("MultiplyFilter_Factor_Description")
                }
            };
    }

    /// <inheritdoc />
    public override Filter createFilter(Property[] properties)
    {
        var filter = new MultiplyFilter();
        // The double is narrowed to float, so precision beyond float is lost. The filter rejects a
        // factor that is exactly zero after this cast, so a tiny double that rounds to 0f is
        // rejected as well.
        filter.FactorValue = (float)((properties[0] as DoubleProperty).DoubleValue);
        return filter;
    }
}
