namespace calnera.itkbridge.descriptors
{
    /// <summary>
    /// Describes curvature anisotropic diffusion (MCDE) denoising. The settings are an iteration
    /// count and a time step.
    /// </summary>
    internal class CurvatureAnisotropicDiffusionFilterDescriptor : core.ImageFilterDescriptor
    {
        /// <summary>
        /// These ids are also array indices for both methods.
        /// </summary>
        private const int ITERATIONS    = (int)0;
        private const int TIME_STEP     = (int)1;

        /// <summary>
        /// Constructor
        /// </summary>
        public CurvatureAnisotropicDiffusionFilterDescriptor()
		    : base("calnera.itkbridge.filters.CurvatureAnisotropicDiffusionFilter", "Curvature Anisotropic Diffusion Filter", "Denoising")
        {
            Description = "This filter performs anisotropic diffusion using the modified curvature diffusion equation (MCDE).\nMCDE is less sensitive to contrast than classic Perona-Malik style diffusion, and preserves finer detailed structures in images.";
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

            // The default of 5 iterations lies within the accepted range of 1 to 100.
            properties[ITERATIONS]              = new browser.IntegerProperty(ITERATIONS, "Num Iterations", 5);
            properties[ITERATIONS].Description  = ResourceStrings.GetString("CurvatureAnisotropicDiffusionFilter_NumIterations_Description");

            // The default time step of 0.1 is under this filter's limit of 0.125.
            properties[TIME_STEP]               = new browser.FloatProperty(TIME_STEP, "Time Step", 0.1f);
            properties[TIME_STEP].Description   = ResourceStrings.GetString("CurvatureAnisotropicDiffusionFilter_TimeStep_Description");
            
            return properties;
        }

        /// <summary>
        /// Creates an instance of a filter that uses the specified property values.
        /// </summary>
        /// <param name="properties">List of properies for te filter</param>
        /// <returns>Returns a Filter instance.</returns>
        public override browser.filter.Filter createFilter(browser.Property[] properties)
        {
            filters.CurvatureAnisotropicDiffusionFilter filter  = new filters.CurvatureAnisotropicDiffusionFilter();
            filter.Iterations                                   = (properties[ITERATIONS] as browser.IntegerProperty).IntValue;
            // The float value widens to the filter's double TimeStep.
            filter.TimeStep                                     = (properties[TIME_STEP] as browser.FloatProperty).FloatValue;
            return filter;
        }
    };
};
