/*
 * Describes the normalize filter, which takes no settings. createProperties returns an empty
 * array, and createFilter returns a new filter without reading its argument.
 */
using calnera.browser;
using calnera.browser.filter;
using calnera.itkbridge.core;
using calnera.itkbridge.filters;
using Name = calnera.itkbridge.filters.NormalizeFilter;
namespace calnera.itkbridge.descriptors;

internal class NormalizeFilterDescriptor : ImageFilterDescriptor
{
    /// <summary>
    /// Initializes a new instance of the <see cref="NormalizeFilterDescriptor"/> class.
    /// </summary>
    public NormalizeFilterDescriptor()
        : base("calnera.itkbridge.filters.NormalizeFilter", "Normalize Filter", "Intensity")
    {
        Description = "Normalize an image (1) by setting its mean to zero and variance to one and (2) by rescaling the result to the intensity range.";
    }

    /// <inheritdoc />
    public override Property[] createProperties()
    {
        return new Property[] {
            };
    }

    /// <inheritdoc />
    public override Filter createFilter(Property[] properties)
    {
        // Name is the using alias declared above for the NormalizeFilter class.
        return new Name();
    }
}
