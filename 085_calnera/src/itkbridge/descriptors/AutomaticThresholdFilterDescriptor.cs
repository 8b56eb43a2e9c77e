/*
 * Declares the four editable settings of the automatic threshold filter and copies their edited
 * values into a new filter instance. createProperties fixes which property type sits in each slot
 * and what its default is. createFilter casts each slot back to that same type, so the slot
 * constants are the contract between the two methods.
 */
namespace calnera.itkbridge.descriptors
{
    internal class AutomaticThresholdFilterDescriptor : core.ImageFilterDescriptor
    {
        /// <summary>
        /// Each constant is both the array slot and the id passed to the property stored in that
        /// slot.
        /// </summary>
        private const int BINARY_MODE       = (int)0;
        private const int THRESHOLD_CALCULATOR= (int)1;
        private const int THRESHOLD_BELOW   = (int)2;
        private const int HISTOGRAM_BINS    = (int)3;

        /// <summary>
        /// Constructor
        /// </summary>
        public AutomaticThresholdFilterDescriptor()
		    : base("calnera.itkbridge.filters.AutomaticThresholdFilter", "Threshold Filter (Auto)", "Intensity")
        {
            Description = "Threshold an image using estimated threshold values.\nSet image values to the minimum intensity if they are below or above simple threshold values. The Thresholds are computed from the histogram automatically.";
        }

        /// <summary>
        /// Creates an array of properties for the filter.
        /// Properties will be shown in the filter browser in the order defined here.
        /// </summary>
        /// <returns>List of properties for the filter</returns>
        public override browser.Property[] createProperties()
        {
            browser.Property[] properties               = new browser.Property[4];
            properties[BINARY_MODE]                     = new browser.BoolProperty(BINARY_MODE, "Binary Mode", false);
            properties[BINARY_MODE].Description         = ResourceStrings.GetString("AutomaticThresholdFilter_BinaryMode_Description");

            // Defaults to Otsu. ThresholdCalculatorProperty stores the choice in preferences as
            // the enum's integer value, so saved settings depend on the enum's numeric values.
            properties[THRESHOLD_CALCULATOR]            = new ThresholdCalculatorProperty(THRESHOLD_CALCULATOR, "Threshold Calculator", core.ThresholdCalculator.Otsu);
            properties[THRESHOLD_CALCULATOR].Description= ResourceStrings.GetString("AutomaticThresholdFilter_ThresholdCalculator_Description");

            properties[THRESHOLD_BELOW]                 = new browser.BoolProperty(THRESHOLD_BELOW, "Threshold Below", true);
            properties[THRESHOLD_BELOW].Description     = ResourceStrings.GetString("AutomaticThresholdFilter_ThresholdBelow_Description");

            // The default is 33 bins, and the value is copied unchanged into the filter without
            // any check here.
            properties[HISTOGRAM_BINS]                  = new browser.IntegerProperty(HISTOGRAM_BINS, "Histogram Bins", 33);
            properties[HISTOGRAM_BINS].Description      = ResourceStrings.GetString("AutomaticThresholdFilter_HistogramBins_Description");
            return properties;
        }

        /// <summary>
        /// Creates an instance of a filter that uses the specified property values.
        /// </summary>
        /// <param name="properties">List of properies for te filter</param>
        /// <returns>Returns a Filter instance.</returns>
        public override browser.filter.Filter createFilter(browser.Property[] properties)
        {
            filters.AutomaticThresholdFilter filter     = new filters.AutomaticThresholdFilter();
            // An as-cast to the wrong property type yields null and the following member access
            // throws, so each slot must keep the type that createProperties gave it.
            filter.Binary                               = (properties[BINARY_MODE] as browser.BoolProperty).BoolValue;
            // The calculator is read through the typed accessor as the enum value itself, not
            // through the object-typed Value.
            filter.Calculator                           = (properties[THRESHOLD_CALCULATOR] as ThresholdCalculatorProperty).ThresholdCalculatorValue;
            filter.ThresholdBelow                       = (properties[THRESHOLD_BELOW] as browser.BoolProperty).BoolValue;
            filter.HistogramBins                        = (properties[HISTOGRAM_BINS] as browser.IntegerProperty).IntValue;
            return filter;
        }
    };
};
