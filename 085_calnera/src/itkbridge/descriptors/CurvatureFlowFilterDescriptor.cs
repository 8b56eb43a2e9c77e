namespace calnera.itkbridge.descriptors
{
    /// <summary>
    /// Describes curvature flow denoising. It has the same property layout as the diffusion
    /// filters.
    /// </summary>
    internal class CurvatureFlowFilterDescriptor : core.ImageFilterDescriptor
    {
        /// <summary>
        /// These ids are also array indices.
        /// </summary>
        private const int ITERATIONS    = (int)0;
        private const int TIME_STEP     = (int)1;

        /// <summary>
        /// Constructor
        /// </summary>
        public CurvatureFlowFilterDescriptor()
		    : base("calnera.itkbridge.filters.CurvatureFlowFilter", "Curvature Flow Filter", "Denoising")
        {
            Description = "Denoise an image using curvature driven flow.\nThe filter implements a curvature driven image denoising algorithm. Iso-brightness contours in the grayscale input image are viewed as a level set. The level set is then evolved using a curvature-based speed function.";
        }

        /// <summary>
        /// Creates an array of properties for the filter.
        /// Properties will be shown in the filter browser in the order defined here.
        /// </summary>
        /// <returns>List of properties for the filter</returns>
        public override browser.Property[] createProperties()
        {
            // The size of 2 must match ids 0 and 1.
            browser.Property[] properties = new browser.Property[2];

            // The default of 5 iterations lies within 1 to 100.
            properties[ITERATIONS]              = new browser.IntegerProperty(ITERATIONS, "Num Iterations", 5);
            properties[ITERATIONS].Description  = ResourceStrings.GetString("CurvatureFlowFilter_NumIterations_Description");

            // The default time step of 0.1 is under this filter's limit of 0.25.
            properties[TIME_STEP]               = new browser.FloatProperty(TIME_STEP, "Time Step", 0.1f);
            properties[TIME_STEP].Description   = ResourceStrings.GetString("CurvatureFlowFilter_TimeStep_Description");
            
            return properties;
        }

        /// <summary>
        /// Creates an instance of a filter that uses the specified property values.
        /// </summary>
        /// <param name="properties">List of properies for te filter</param>
        /// <returns>Returns a Filter instance.</returns>
        public override browser.filter.Filter createFilter(browser.Property[] properties)
        {
            filters.CurvatureFlowFilter filter  = new filters.CurvatureFlowFilter();
            filter.Iterations                   = (properties[ITERATIONS] as browser.IntegerProperty).IntValue;
            filter.TimeStep                     = (properties[TIME_STEP] as browser.FloatProperty).FloatValue;
            return filter;
        }
    };
};
