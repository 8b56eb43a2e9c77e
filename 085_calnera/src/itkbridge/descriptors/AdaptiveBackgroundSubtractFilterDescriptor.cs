/*
 * Describes the adaptive background subtraction filter. createProperties builds two properties: an
 * integer smoothing radius with default 5, and a double scale with default 0.1. createFilter
 * copies their values onto a new AdaptiveBackgroundSubtractFilter. Both methods use the same index
 * constants, so the slot each property fills must match the slot the filter is read from.
 */
using System.Linq;
using System.Text;
using calnera.browser;
using calnera.browser.filter;
using calnera.itkbridge.core;

namespace calnera.itkbridge.descriptors
{
    class AdaptiveBackgroundSubtractFilterDescriptor :  core.ImageFilterDescriptor
    {
        #region Property indices
        /// <summary>
        /// Array slot and property id in one value; createProperties and createFilter both index by
        /// these, so changing one moves the layout both rely on.
        /// </summary>
        private static int SMOOTHING_RADIUS = 0;
        private static int SCALE = 1;
        #endregion

        public AdaptiveBackgroundSubtractFilterDescriptor()
            : base("calnera.itkbridge.filters.AdaptiveBackgroundSubtractFilter", //Id
                   "Background Correction Filter (Adaptive)",                   //Name
                   "Background Correction")                                     //Category
        {
            Description = "Subtract a mean of the image.\n" +
                "The filter smoothes the input using a mean filter." +
                "The result is inverted, scaled and subtracted from the input. The result is rescaled to the minimum and maximum intensity.";
        }

        /// <summary>
        /// Creates properties for this filter.
        /// Property with index 0 is "Radius"
        /// Property with index 1 is "Scale"
        /// </summary>
        /// <returns>properties myself</returns>
        public override Property[] createProperties()
        {
            Property[] tmp = new Property[2];
            tmp[SMOOTHING_RADIUS] = new IntegerProperty(SMOOTHING_RADIUS, "Smoothing Radius", 5);
            tmp[SMOOTHING_RADIUS].Description = ResourceStrings.GetString("AdaptiveBackgroundSubtractFilter_SmoothingRadius_Description");

            tmp[SCALE] = new DoubleProperty(SCALE, "Scale", 0.1);
            tmp[SCALE].Description = ResourceStrings.GetString("AdaptiveBackgroundSubtractFilter_Scale_Description");
            return tmp;
        }

        /// <summary>
        /// Creates a AdaptiveBackgroundSubtractFilter and initiate it with the given 
        /// property values. 
        /// </summary>
        /// <param name="properties"></param>
        /// <returns>filter</returns>
        public override Filter createFilter(Property[] properties)
        {
            filters.AdaptiveBackgroundSubtractFilter f = new filters.AdaptiveBackgroundSubtractFilter();
            // The as casts give null if a slot holds another property type, so the array must
            // follow the createProperties layout. The defaults give radius 5 and scale 0.1, which
            // are inside the filter's accepted ranges of 1 to 128 and above 0 up to 1.
            f.Radius = (properties[SMOOTHING_RADIUS] as IntegerProperty).IntValue;
            f.Scale = (properties[SCALE] as DoubleProperty).DoubleValue;
            return f;
        }

    }
}
