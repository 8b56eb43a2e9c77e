namespace calnera.itkbridge.descriptors
{
    /// <summary>
    /// Describes the constant background subtraction filter. It has a single property.
    /// </summary>
    internal class BackgroundSubtractFilterDescriptor : core.ImageFilterDescriptor
    {
        /// <summary>
        /// This id is also the only array index.
        /// </summary>
        private const int BACKGROUND    = (int)0;

        /// <summary>
        /// Constructor
        /// </summary>
        public BackgroundSubtractFilterDescriptor()
		    : base("calnera.itkbridge.filters.BackgroundSubtractFilter", "Background Correction Filter (Constant)", "Background Correction")
        {
            Description = "Subtract a constant value (background) from the image and rescale the intensity!";
        }

        /// <summary>
        /// Creates an array of properties for the filter.
        /// Properties will be shown in the filter browser in the order defined here.
        /// </summary>
        /// <returns>List of properties for the filter</returns>
        public override browser.Property[] createProperties()
        {
            browser.Property[] properties = new browser.Property[1];
            // The default background of 10 passes the filter's check, which requires a value
            // greater than zero.
            properties[BACKGROUND] = new browser.FloatProperty(BACKGROUND, "Background", 10.0f);
            properties[BACKGROUND].Description = ResourceStrings.GetString("BackgroundSubtractFilter_Background_Description");

            return properties;
        }

        /// <summary>
        /// Creates an instance of a filter that uses the specified property values.
        /// </summary>
        /// <param name="properties">List of properties for te filter</param>
        /// <returns>Returns a Filter instance.</returns>
        public override browser.filter.Filter createFilter(browser.Property[] properties)
        {
            filters.BackgroundSubtractFilter filter = new filters.BackgroundSubtractFilter();
            // The value is copied through unchanged. Its range is checked later in
            // BackgroundSubtractFilter.validateParameters.
            filter.BackgroundValue = (properties[BACKGROUND] as browser.FloatProperty).FloatValue;

            return filter;
        }
    };
};
