namespace calnera.itkbridge.descriptors
{
    /// <summary>
    /// Describes Perona-Malik gradient anisotropic diffusion. It has the same property layout as
    /// the other diffusion filters.
    /// </summary>
    internal class GradientAnisotropicDiffusionFilterDescriptor : core.ImageFilterDescriptor
    {
        /// <summary>
        /// These ids are also array indices.
        /// </summary>
        private const int ITERATIONS    = (int)0;
        private const int TIME_STEP     = (int)1;

        /// <summary>
        /// Constructor
        /// </summary>
        public GradientAnisotropicDiffusionFilterDescriptor()
		    : base("calnera.itkbridge.filters.GradientAnisotropicDiffusionFilter", "Gradient Anisotropic Diffusion Filter", "Denoising")
        {
            Description = "This filter performs anisotropic diffusion using the classic Perona-Malik, gradient magnitude based equation.\nThe equation is formulated to reduce noise (or unwanted detail) in images while preserving light-dark transitions.";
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

            // The default is 5 iterations.
            properties[ITERATIONS]              = new browser.IntegerProperty(ITERATIONS, "Num Iterations", 5);
            properties[ITERATIONS].Description  = ResourceStrings.GetString("GradientAnisotropicDiffusionFilter_NumIterations_Description");

            // The default time step is 0.1.
            properties[TIME_STEP]               = new browser.FloatProperty(TIME_STEP, "Time Step", 0.1f);
            properties[TIME_STEP].Description   = ResourceStrings.GetString("GradientAnisotropicDiffusionFilter_TimeStep_Description");
            
            return properties;
        }

        /// <summary>
        /// Creates an instance of a filter that uses the specified property values.
        /// </summary>
        /// <param name="properties">List of properies for te filter</param>
        /// <returns>Returns a Filter instance.</returns>
        public override browser.filter.Filter createFilter(browser.Property[] properties)
        {
            filters.GradientAnisotropicDiffusionFilter filter   = new filters.GradientAnisotropicDiffusionFilter();
            filter.Iterations                                   = (properties[ITERATIONS] as browser.IntegerProperty).IntValue;
            // The float value is assigned to the filter's TimeStep.
            filter.TimeStep                                     = (properties[TIME_STEP] as browser.FloatProperty).FloatValue;
            return filter;
        }
    };
};
