namespace calnera.itkbridge.descriptors
{
    /// <summary>
    /// Describes the black top-hat transform, which extracts small dark details. Its parameters
    /// match the Beucher gradient descriptor.
    /// </summary>
    internal class BlackTopHatTransformFilterDescriptor : core.ImageFilterDescriptor
    {
        /// <summary>
        /// These ids are also array indices used by both methods.
        /// </summary>
        private const int USE_BOX    = (int)0;
        private const int RADIUS_X   = (int)1;
        private const int RADIUS_Y   = (int)2;

        /// <summary>
        /// Constructor
        /// </summary>
        public BlackTopHatTransformFilterDescriptor()
		    : base("calnera.itkbridge.filters.BlackTopHatTransformFilter", "Preserve dark objects Filter", "Morphology")
        {
            Description = "The black top-hat transform is defined as the difference between the input image and its closing by some structuring element.\nThe operation is used to extract dark small elements and details from the input image.";
        }

        /// <summary>
        /// Creates an array of properties for the filter.
        /// Properties will be shown in the filter browser in the order defined here.
        /// </summary>
        /// <returns>List of properties for the filter</returns>
        public override browser.Property[] createProperties()
        {
            // The size of 3 must match the ids 0 to 2.
            browser.Property[] properties = new browser.Property[3];

            // When false, the default, the structuring element is not a box.
            properties[USE_BOX]                 = new browser.BoolProperty(USE_BOX, "Use Box", false);
            properties[USE_BOX].Description     = ResourceStrings.GetString("BlackTopHatTransformFilter_UseBox_Description");

            // Integer pixel radii, with a default of 4 on each axis.
            properties[RADIUS_X]                = new browser.IntegerProperty(RADIUS_X, "Radius X", 4);
            properties[RADIUS_X].Description    = ResourceStrings.GetString("BlackTopHatTransformFilter_RadiusX_Description");

            properties[RADIUS_Y]                = new browser.IntegerProperty(RADIUS_Y, "Radius Y", 4);
            properties[RADIUS_Y].Description    = ResourceStrings.GetString("BlackTopHatTransformFilter_RadiusY_Description");
            return properties;
        }

        /// <summary>
        /// Creates an instance of a filter that uses the specified property values.
        /// </summary>
        /// <param name="properties">List of properies for te filter</param>
        /// <returns>Returns a Filter instance.</returns>
        public override browser.filter.Filter createFilter(browser.Property[] properties)
        {
            filters.BlackTopHatTransformFilter filter       = new filters.BlackTopHatTransformFilter();
            filter.UseBox                                   =     (properties[USE_BOX] as browser.BoolProperty).BoolValue;
            // The X and Y radii are applied independently.
            filter.RadiusX                                  =     (properties[RADIUS_X] as browser.IntegerProperty).IntValue;
            filter.RadiusY                                  =     (properties[RADIUS_Y] as browser.IntegerProperty).IntValue;

            return filter;
        }
    };
};
