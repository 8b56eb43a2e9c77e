namespace calnera.itkbridge.descriptors
{
    /// <summary>
    /// Describes the Beucher morphological gradient filter. Its structuring element is set by a
    /// shape flag and two radii.
    /// </summary>
    internal class BeucherGradientFilterDescriptor : core.ImageFilterDescriptor
    {
        /// <summary>
        /// These ids are also array indices, shared by createProperties and createFilter.
        /// </summary>
        private const int USE_BOX    = (int)0;
        private const int RADIUS_X   = (int)1;
        private const int RADIUS_Y   = (int)2;

        /// <summary>
        /// Constructor
        /// </summary>
        public BeucherGradientFilterDescriptor()
		    : base("calnera.itkbridge.filters.BeucherGradientFilter", "Beucher Gradient Filter", "Morphology")
        {
            Description = "Morphological gradient filter which enhances the pixel intensity in a neighborhood defined by the structuring element.\nThe filter outputs the maximum variation of the grey level intensities within a defined neighborhood rather than the local slope.";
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
            properties[USE_BOX]                     = new browser.BoolProperty(USE_BOX, "Use Box", false);
            properties[USE_BOX].Description         = ResourceStrings.GetString("BeucherGradientFilter_UseBox_Description");
            
            // Radii are integers in pixels, with a default of 4 on each axis.
            properties[RADIUS_X]                    = new browser.IntegerProperty(RADIUS_X, "Radius X", 4);
            properties[RADIUS_X].Description        = ResourceStrings.GetString("BeucherGradientFilter_RadiusX_Description");

            properties[RADIUS_Y]                    = new browser.IntegerProperty(RADIUS_Y, "Radius Y", 4);
            properties[RADIUS_Y].Description        = ResourceStrings.GetString("BeucherGradientFilter_RadiusY_Description");

            return properties;
        }

        /// <summary>
        /// Creates an instance of a filter that uses the specified property values.
        /// </summary>
        /// <param name="properties">List of properies for te filter</param>
        /// <returns>Returns a Filter instance.</returns>
        public override browser.filter.Filter createFilter(browser.Property[] properties)
        {
            filters.BeucherGradientFilter filter         = new filters.BeucherGradientFilter();
            filter.UseBox                               = (properties[USE_BOX] as browser.BoolProperty).BoolValue;
            // The X and Y radii are passed separately, so the element can be anisotropic.
            filter.RadiusX                              = (properties[RADIUS_X] as browser.IntegerProperty).IntValue;
            filter.RadiusY                              = (properties[RADIUS_Y] as browser.IntegerProperty).IntValue;
            return filter;
        }
    };
};
