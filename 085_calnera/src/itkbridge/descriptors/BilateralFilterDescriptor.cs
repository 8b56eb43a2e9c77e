using System;

namespace calnera.itkbridge.descriptors
{
    /// <summary>
    /// Describes the edge-preserving bilateral filter. Domain smoothing comes from a radius, and
    /// range smoothing from an intensity range.
    /// </summary>
    internal class BilateralFilterDescriptor : core.ImageFilterDescriptor
    {
        /// <summary>
        /// These ids are also array indices into the returned properties.
        /// </summary>
        private const int RADIUS          = (int)0;
        private const int INTENSITY_RANGE = (int)1;

        /// <summary>
        /// Constructor
        /// </summary>
        public BilateralFilterDescriptor()
		    : base("calnera.itkbridge.filters.BilateralFilter", "Bilateral Filter", "Denoising")
        {
            Description = "Blurs an image while preserving edges.\nThis filter blurs an image using both domain and range neighborhoods. Pixels that are close to a pixel in the image domain and similar to a pixel in the image range are used to calculate the filtered value.";
        }

        /// <summary>
        /// Creates an array of properties for the filter.
        /// Properties will be shown in the filter browser in the order defined here.
        /// </summary>
        /// <returns>List of properties for the filter</returns>
        public override browser.Property[] createProperties()
        {
            browser.Property[] properties = new browser.Property[2];

            // This is a radius, later converted to the domain sigma.
            properties[RADIUS]                  = new browser.FloatProperty(RADIUS, "Smoothing Radius", 4.0f);
            properties[RADIUS].Description      = ResourceStrings.GetString("BilateralFilter_SmoothingRadius_Description");
            
            // The intensity range is passed as the range sigma without conversion.
            properties[INTENSITY_RANGE]         = new browser.FloatProperty(INTENSITY_RANGE, "Intensity Range", 10.0f);
            properties[INTENSITY_RANGE].Description= ResourceStrings.GetString("BilateralFilter_IntensityRange_Description");
            return properties;
        }

        /// <summary>
        /// Creates an instance of a filter that uses the specified property values.
        /// </summary>
        /// <param name="properties">List of properies for te filter</param>
        /// <returns>Returns a Filter instance.</returns>
        public override browser.filter.Filter createFilter(browser.Property[] properties)
        {
            filters.BilateralFilter filter = new filters.BilateralFilter();
            float gaussianRadius = (properties[RADIUS] as browser.FloatProperty).FloatValue;
            // Uses the same (2r - 1) / 6 mapping as the Gaussian filters. The default r = 4 gives
            // 7/6 ≈ 1.167. The result is assigned to DomainSigma, not a variance field.
            filter.DomainSigma = (float)((((double)gaussianRadius * 2) - 1) / 6); // make variance from kernel width
            filter.RangeSigma = (properties[INTENSITY_RANGE] as browser.FloatProperty).FloatValue;
            return filter;
        }
    };
};
