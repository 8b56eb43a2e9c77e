namespace calnera.itkbridge.descriptors
{
    /// <summary>
    /// Describes the Canny filter with fixed thresholds shared by all channels. Unlike the
    /// automatic version, it has no named index constants.
    /// </summary>
    internal class CannyFilterDescriptor : core.ImageFilterDescriptor
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public CannyFilterDescriptor()
            : base("calnera.itkbridge.filters.CannyFilter", "Canny Filter", "Edge Detection")
        {
            Description = "This filter is an implementation of a Canny edge detector.\nThe threshold parameters are applied for all channels.";
        }

        /// <summary>
        /// Creates an array of properties for the filter.
        /// Properties will be shown in the filter browser in the order defined here.
        /// </summary>
        /// <returns>List of properties for the filter</returns>
        public override browser.Property[] createProperties()
        {
            // createFilter reads these three entries by array position 0, 1 and 2, not by the ids
            // given to the properties.
            browser.Property[] properties = new browser.Property[3];

            properties[0]                   = new browser.FloatProperty(0, "Smoothing Radius", 2.0f);
            properties[0].Description       = ResourceStrings.GetString("CannyFilter_SmoothingRadius_Description");

            // The property id (2) differs from the array slot (1). Lookups in createFilter use the
            // slot.
            properties[1]                   = new browser.FloatProperty(2, "Lower Threshold", 40.0f);
            properties[1].Description       = ResourceStrings.GetString("CannyFilter_LowerThreshold_Description");

            // The property id (3) differs from the array slot (2).
            properties[2]                   = new browser.FloatProperty(3, "Upper Threshold", 80.0f);
            properties[2].Description       = ResourceStrings.GetString("CannyFilter_UpperThreshold_Description");

            return properties;
        }

        /// <summary>
        /// Creates an instance of a filter that uses the specified property values.
        /// </summary>
        /// <param name="properties">List of properies for te filter</param>
        /// <returns>Returns a Filter instance.</returns>
        public override browser.filter.Filter createFilter(browser.Property[] properties)
        {
            filters.CannyFilter filter          = new filters.CannyFilter();
            float gaussianRadius                = (properties[0] as browser.FloatProperty).FloatValue;

            // Radius to variance is (2r - 1) / 6. The default r = 2 gives 0.5.
            filter.GaussianVariance             = (float)((((double)gaussianRadius * 2) - 1) / 6);
            filter.LowerThreshold               = (properties[1] as browser.FloatProperty).FloatValue;
            filter.UpperThreshold               = (properties[2] as browser.FloatProperty).FloatValue;
            // The Gaussian error is fixed and not user-editable.
            filter.GaussianError                = 0.01f;
            return filter;
        }
    };
};
