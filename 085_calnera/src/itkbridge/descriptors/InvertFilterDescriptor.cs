/*
 * Describes the intensity invert filter, which has no settings. createProperties returns an empty
 * array, and createFilter ignores its argument and returns a new filter.
 */
using calnera.browser;
using calnera.browser.filter;
using calnera.itkbridge.core;
using calnera.itkbridge.filters;
using Name = calnera.itkbridge.filters.InvertFilter;
namespace calnera.itkbridge.descriptors;

internal class InvertFilterDescriptor : ImageFilterDescriptor
{
    /// <summary>
    /// Initializes a new instance of the <see cref="InvertFilterDescriptor"/> class.
    /// </summary>
    public InvertFilterDescriptor()
        : base("calnera.itkbridge.filters.InvertFilter", "Invert Filter", "Intensity")
    {
        Description = "Invert the intensity of an image.\nThe filter inverts intensity of pixels by subtracting pixel value to the maximum intensity value (defined by the color transfer).";
    }

    /// <inheritdoc />
    public override Property[] createProperties()
    {
        // An empty array rather than null gives callers nothing to read, and createFilter never
        // indexes into it.
        return new Property[] {
            };
    }

    /// <inheritdoc />
    public override Filter createFilter(Property[] properties)
    {
        return new Name();
    }
}
