/*
 * Describes the local threshold filter. createProperties offers radius, K, offset and a binary
 * flag, with ids 0 to 3 matching their array positions, and createFilter copies each by position
 * onto a new filter. The filter's validation checks only Radius and K; Offset and Binary pass
 * unchecked.
 */
using calnera.browser;
using calnera.browser.filter;
using calnera.itkbridge.core;
using calnera.itkbridge.filters;
namespace calnera.itkbridge.descriptors;

internal class LocalThresholdFilterDescriptor : ImageFilterDescriptor
{
    /// <summary>
    /// The radius
    /// </summary>
    private static int RADIUS = 0;
    /// <summary>
    /// The k
    /// </summary>
    private static int K = 1;
    /// <summary>
    /// The offset
    /// </summary>
    private static int OFFSET = 2;
    /// <summary>
    /// The binary
    /// </summary>
    private static int BINARY = 3;
    /// <summary>
    /// Initializes a new instance of the <see cref="LocalThresholdFilterDescriptor"/> class.
    /// </summary>
    public LocalThresholdFilterDescriptor()
        : base("calnera.itkbridge.filters.LocalThresholdFilter", "Local Threshold Filter", "Intensity")
    {
        Description = "Sets a pixel to black if its brightness is lower than the local threshold, otherwise it is set to white. The local threshold is computed from the statistics of the surrounding pixels.";
    }

    /// <inheritdoc />
    public override Property[] createProperties()
    {
        // The defaults fit the filter's checks: radius 7 lies within 1 to 64, and K of -0.2 lies
        // within -1 to 1. That radius bound is tighter than the 128 used by the mean and median
        // filters.
        return new Property[] {
                new IntegerProperty(RADIUS, "Radius", 7) {
                    Description = ResourceStrings.GetString("LocalThresholdFilter_Radius_Description")
                },
                new FloatProperty(K, "K", -0.2f) {
                    Description = ResourceStrings.GetString("LocalThresholdFilter_K_Description")
                },
                new FloatProperty(OFFSET, "Offset", 10) {
                    Description = ResourceStrings.GetString("LocalThresholdFilter_Offset_Description")
                },
                new BoolProperty(BINARY, "Binary", true) {
                    Description = ResourceStrings.GetString("LocalThresholdFilter_Binary_Description")
                }
            };
    }

    /// <inheritdoc />
    public override Filter createFilter(Property[] properties)
    {
        var filter = new LocalThresholdFilter();
        filter.Radius = (properties[0] as IntegerProperty).IntValue;
        // Index 1 is K and index 2 is Offset, and both are FloatProperty. Swapping them in
        // createProperties would therefore not throw; it would silently exchange the two values.
        filter.K = (properties[1] as FloatProperty).FloatValue;
        filter.Offset = (properties[2] as FloatProperty).FloatValue;
        filter.Binary = (properties[3] as BoolProperty).BoolValue;
        return filter;
    }
}
