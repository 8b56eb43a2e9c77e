/*
 * Builds the property list for the Canny filter with automatic thresholds, and turns an edited
 * copy of that list back into a configured filter. createProperties fills five slots with default
 * values and resource-string descriptions. createFilter reads the same slots by index, casts each
 * one to its expected property type and copies the value into a new filter. The two methods share
 * only this slot layout, so a slot moved in one must be moved in the other.
 */
namespace calnera.itkbridge.descriptors
{
    internal class AutomaticCannyFilterDescriptor : core.ImageFilterDescriptor
    {
        /// <summary>
        /// RADIUS, USE_MEDIAN and NUM_HISTOGRAM_BINS each serve as both the array slot and the id
        /// given to the property placed there.
        /// </summary>
        private const int RADIUS                    = (int)0;
        private const int USE_MEDIAN                = (int)1;
        private const int UPPER_THRESHOLD_SCALE     = (int)2;
        private const int LOWER_THRESHOLD_SCALE     = (int)3;
        private const int NUM_HISTOGRAM_BINS        = (int)4;

        /// <summary>
        /// Constructor
        /// </summary>
        public AutomaticCannyFilterDescriptor()
		    : base("calnera.itkbridge.filters.AutomaticCannyFilter", "Canny Filter (Automatic Thresholding)", "Edge Detection")
        {
            Description = "This filter is an implementation of a Canny edge detector.\nThe threshold parameters are computed from the image histogram automatically for each channel.";
        }

        /// <summary>
        /// Creates an array of properties for the filter.
        /// Properties will be shown in the filter browser in the order defined here.
        /// </summary>
        /// <returns>List of properties for the filter</returns>
        public override browser.Property[] createProperties()
        {
            browser.Property[] properties = new browser.Property[5];

            // smoothing radius
            properties[ RADIUS ]                    = new browser.FloatProperty(RADIUS, "Smoothing Radius", 1.0f);
            properties[RADIUS].Description          = ResourceStrings.GetString("AutomaticCannyFilter_SmoothingRadius_Description");

            // use median calculator.
            properties[ USE_MEDIAN ]                = new browser.BoolProperty(USE_MEDIAN, "Use Median", true);
            properties[USE_MEDIAN].Description      = ResourceStrings.GetString("AutomaticCannyFilter_UseMedian_Description");

            // lower threshold scale
            properties[2]                           = new browser.FloatProperty(2, "Lower Threshold Scale", 0.66f);
            properties[2].Description               = ResourceStrings.GetString("AutomaticCannyFilter_LowerThresholdScale_Description");

            // upper threshold scale
            properties[3]                           = new browser.FloatProperty(3, "Upper Threshold Scale", 1.33f);
            properties[3].Description               = ResourceStrings.GetString("AutomaticCannyFilter_UpperThresholdScale_Description");

            properties[NUM_HISTOGRAM_BINS]          = new browser.IntegerProperty(NUM_HISTOGRAM_BINS, "Histogram Bins", 33);
            properties[NUM_HISTOGRAM_BINS].Description= ResourceStrings.GetString("AutomaticCannyFilter_HistogramBins_Description");

            return properties;
        }

        /// <summary>
        /// Creates an instance of a filter that uses the specified property values.
        /// </summary>
        /// <param name="properties">List of properies for te filter</param>
        /// <returns>Returns a Filter instance.</returns>
        public override browser.filter.Filter createFilter(browser.Property[] properties)
        {
            filters.AutomaticCannyFilter filter         = new filters.AutomaticCannyFilter();
            // If a slot does not hold a FloatProperty, the as-cast yields null and reading
            // FloatValue throws, so the array must keep the layout that createProperties built.
            float gaussianRadius                        = (properties[RADIUS] as browser.FloatProperty).FloatValue;
            
            // Maps the smoothing radius r to (2r - 1) / 6. The default r = 1.0 gives 1/6 ≈ 0.167,
            // r = 4 gives 7/6 ≈ 1.167, and any r at or below 0.5 gives zero or a negative value.
            filter.GaussianVariance                     = (float)((((double)gaussianRadius * 2)-1) / 6);
            filter.UseMedian                            = (properties[USE_MEDIAN] as browser.BoolProperty).BoolValue;
            filter.LowerThresholdScale                  = (properties[2] as browser.FloatProperty).FloatValue;
            filter.UpperThresholdScale                  = (properties[3] as browser.FloatProperty).FloatValue;
            filter.HistogramBins                        = (properties[NUM_HISTOGRAM_BINS] as browser.IntegerProperty).IntValue;
            // The Gaussian error is fixed at 0.01 and is not offered as a property.
            filter.GaussianError                        = 0.01f;
            return filter;
        }
    };
};
