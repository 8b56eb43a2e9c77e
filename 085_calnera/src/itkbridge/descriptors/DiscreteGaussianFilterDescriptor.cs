namespace calnera.itkbridge.descriptors
{
    /// <summary>
    /// Describes discrete Gaussian blurring from a single radius setting.
    /// </summary>
    internal class DiscreteGaussianFilterDescriptor : core.ImageFilterDescriptor
    {
        /// <summary>
        /// This id is also the only array index.
        /// </summary>
        private const int SMOOTHING_RADIUS = (int)0;

        /// <summary>
        /// Constructor
        /// </summary>
        public DiscreteGaussianFilterDescriptor()
		    : base("calnera.itkbridge.filters.DiscreteGaussianFilter", "Discrete Gaussian Filter", "Denoising")
        {
            Description = "Blurs an image by separable convolution with discrete gaussian kernels.\nThe standard deviation will be evaluated as physical units.";
        }

        /// <summary>
        /// Creates an array of properties for the filter.
        /// Properties will be shown in the filter browser in the order defined here.
        /// </summary>
        /// <returns>List of properties for the filter</returns>
        public override browser.Property[] createProperties()
        {
            browser.Property[] properties = new browser.Property[1];

            // The default radius of 2 maps to a variance of 0.5.
            properties[SMOOTHING_RADIUS]                    = new browser.FloatProperty(SMOOTHING_RADIUS, "Smoothing Radius", 2.0f);
            properties[SMOOTHING_RADIUS].Description       = ResourceStrings.GetString("DiscreteGaussianFilter_SmoothingRadius_Description");
            
            return properties;
        }

        /// <summary>
        /// Creates an instance of a filter that uses the specified property values.
        /// </summary>
        /// <param name="properties">List of properies for te filter</param>
        /// <returns>Returns a Filter instance.</returns>
        public override browser.filter.Filter createFilter(browser.Property[] properties)
        {
            filters.DiscreteGaussianFilter filter   = new filters.DiscreteGaussianFilter();
            float gaussianRadius                    = (properties[SMOOTHING_RADIUS] as browser.FloatProperty).FloatValue;
            // Variance is (2r - 1) / 6, and the filter accepts (0, 32]. That range corresponds to
            // radii above 0.5 up to 96.5. A radius of 0.5 gives 0 and is rejected.
            filter.Variance                         = (float)((((double)gaussianRadius * 2) - 1) / 6); // make variance from kernel width
            // A fixed MaxError of 0.01 satisfies the (0, 1] check.
            filter.MaxError                         = 0.01f;
            return filter;
        }
    };
};
