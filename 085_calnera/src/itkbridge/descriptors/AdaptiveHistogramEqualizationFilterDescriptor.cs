/*
 * Describes the adaptive histogram equalization filter under the Intensity category.
 * createProperties fills slots 0 to 2 with an integer radius (default 2) and two float weights,
 * alpha and beta (each default 0.5). createFilter reads them back by the same indices and assigns
 * them to a new AdaptiveHistogramEqualizationFilter.
 */
using System.Text;
using calnera.browser;
using calnera.browser.filter;
using calnera.itkbridge.core;

namespace calnera.itkbridge.descriptors
{
    class AdaptiveHistogramEqualizationFilterDescriptor : ImageFilterDescriptor
    {
        #region Property indices

        /// <summary>
        /// Each value is both the property's slot in the array and the id passed to its
        /// constructor; createFilter reads the same slots.
        /// </summary>
        private static int RADIUS = 0;
        private static int ALPHA = 1;
        private static int BETA = 2;
        #endregion

        public AdaptiveHistogramEqualizationFilterDescriptor()
            : base("calnera.itkbridge.filters.AdaptiveHistogramEqualizationFilter", //Id
                   "Adaptive Histogram Equalization Filter",                           //Name
                   "Intensity" )                                                       //Category
        {
            Description = "Adaptive Histogram Equalization is a superset of many contrast enhancing filters.\n" +
                        "By modifying its parameters the filter can produce an adaptively equalized histogram or a version of unsharp mask (local mean subtraction).";
        }

        /// <summary>
        /// Creates properties for this filter.
        /// Property with index 0 is "Radius"
        /// Property with index 1 is "Alpha"
        /// Property with index 2 is "Beta"
        /// </summary>
        /// <returns>properties myself</returns>
        public override Property[] createProperties()
        {
            Property[] tmp = new Property[3];
            tmp[RADIUS] = new IntegerProperty(RADIUS, "Radius", 2);
            tmp[RADIUS].Description = ResourceStrings.GetString("AdaptiveHistogramEqualizationFilter_Radius_Description");

            // Alpha and Beta are FloatProperty values, so createFilter casts them to
            // FloatProperty. The filter's validation accepts 0 to 1 inclusive for both, and a
            // radius from 1 to 64.
            tmp[ALPHA] = new FloatProperty(ALPHA, "Alpha", 0.5f);
            tmp[ALPHA].Description = ResourceStrings.GetString("AdaptiveHistogramEqualizationFilter_Alpha_Description");

            tmp[BETA] = new FloatProperty(BETA, "Beta", 0.5f);
            tmp[BETA].Description = ResourceStrings.GetString("AdaptiveHistogramEqualizationFilter_Beta_Description");
            return tmp;
        }

        /// <summary>
        /// Creates a AdaptiveHistogramEqualizationFilter and initiate it with the given 
        /// property values. 
        /// </summary>
        /// <param name="properties"></param>
        /// <returns>filter</returns>
        public override Filter createFilter(Property[] properties)
        {
            filters.AdaptiveHistogramEqualizationFilter f = new filters.AdaptiveHistogramEqualizationFilter();
            // A null array, or a slot holding another property type, throws here, because the as
            // cast gives null before IntValue is read.
            f.Radius = (properties[RADIUS] as IntegerProperty).IntValue;
            f.Alpha = (properties[ALPHA] as FloatProperty).FloatValue;
            f.Beta = (properties[BETA] as FloatProperty).FloatValue;
            return f;
        }
    }
}
