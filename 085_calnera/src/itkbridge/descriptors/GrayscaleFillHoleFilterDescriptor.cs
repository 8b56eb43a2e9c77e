/*
 * Describes the grayscale fill-hole filter. The base call gives its full type name, display name
 * and Morphology category. createProperties offers one Fully Connected flag that defaults to
 * false, and createFilter copies it to the filter's isConnected.
 */
using calnera.browser;
using calnera.browser.filter;
using calnera.itkbridge.core;
using calnera.itkbridge.filters;
using NativeFilter = calnera.itkbridge.filters.GrayscaleFillHoleFilter;
namespace calnera.itkbridge.descriptors;

internal class GrayscaleFillHoleFilterDescriptor : ImageFilterDescriptor
{
    /// <summary>
    /// The connected
    /// </summary>
    private static int CONNECTED = 0;

    /// <summary>
    /// Initializes a new instance of the <see cref="GrayscaleFillHoleFilterDescriptor"/> class.
    /// </summary>
    public GrayscaleFillHoleFilterDescriptor()
        : base("calnera.itkbridge.filters.GrayscaleFillHoleFilter", "Fill-Hole Filter", "Morphology")
    {
        Description = "Remove local minima not connected to the boundary of the image.\nThis filter is used to smooth over local minima without affecting the values of local maxima.";
    }

    /// <inheritdoc />
    public override Property[] createProperties()
    {
        return new Property[] {
                new BoolProperty(CONNECTED, "Fully Connected", false) {
                    Description = ResourceStrings.GetString("GrayscaleFillHoleFilter_FullyConnected_Description")
                }
            };
    }

    /// <inheritdoc />
    public override Filter createFilter(Property[] properties)
    {
        var filter = new NativeFilter();
        // Index 0 matches the CONNECTED id used in createProperties. The filter's
        // validateParameters returns true for any value of this flag, so no error can come from
        // it.
        filter.isConnected = (properties[0] as BoolProperty).BoolValue;
        return filter;
    }
}
