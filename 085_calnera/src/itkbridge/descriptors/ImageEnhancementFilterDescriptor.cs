/*
 * Describes the unsharp-mask enhancement filter. createProperties offers three values whose ids
 * equal their array positions, and createFilter reads them back by those positions onto a new
 * filter. The property names differ from the filter's: Smoothing Radius sets Radius and Amount
 * sets Scale.
 */
using calnera.browser;
using calnera.browser.filter;
using calnera.itkbridge.core;
using calnera.itkbridge.filters;
namespace calnera.itkbridge.descriptors;

internal class ImageEnhancementFilterDescriptor : ImageFilterDescriptor
{
    /// <summary>
    /// The smoothing radius
    /// </summary>
    private static int SMOOTHING_RADIUS = 0;
    /// <summary>
    /// The amount
    /// </summary>
    private static int AMOUNT = 1;
    /// <summary>
    /// The threshold
    /// </summary>
    private static int THRESHOLD = 2;
    /// <summary>
    /// Initializes a new instance of the <see cref="ImageEnhancementFilterDescriptor"/> class.
    /// </summary>
    public ImageEnhancementFilterDescriptor()
        : base("calnera.itkbridge.filters.ImageEnhancementFilter", "Improve Sharpness Filter", "Enhancement")
    {
        Description = "Enhance the image by using unsharp masking.";
    }

    /// <inheritdoc />
    public override Property[] createProperties()
    {
        // The defaults 5, 0.8 and 10.0 sit inside the filter's checks: radius 1 to 128, scale
        // above 0 up to 5, and a threshold that is not negative.
        Property[] propertyArray = {
                new IntegerProperty(SMOOTHING_RADIUS, "Smoothing Radius", 5) {
                    Description = ResourceStrings.GetString("ImageEnhancementFilter_SmoothingRadius_Description")
                },
                new DoubleProperty(AMOUNT, "Amount", 0.8) {
                    Description = ResourceStrings.GetString("ImageEnhancementFilter_Amount_Description")
                },
                new DoubleProperty(THRESHOLD, "Threshold", 10.0) {
                    Description = ResourceStrings.GetString("ImageEnhancementFilter_Threshold_Description")
                }
            };
        return propertyArray;
    }

    /// <inheritdoc />
    public override Filter createFilter(Property[] properties)
    {
        var filter = new ImageEnhancementFilter();
        // These literal indexes must stay in step with SMOOTHING_RADIUS, AMOUNT and THRESHOLD. If
        // the array were reordered without changing these reads, a DoubleProperty would reach the
        // IntegerProperty cast, which yields null and throws.
        filter.Radius = (properties[0] as IntegerProperty).IntValue;
        filter.Scale = (properties[1] as DoubleProperty).DoubleValue;
        filter.Threshold = (properties[2] as DoubleProperty).DoubleValue;
        return filter;
    }
}
