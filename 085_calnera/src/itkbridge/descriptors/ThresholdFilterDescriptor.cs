/*
 * Exposes the simple threshold filter as three settings, binary mode plus lower and upper bounds,
 * and createFilter copies them onto a ThresholdFilter. Both methods index the array by the same
 * constants, so its order and property types must match what createProperties builds.
 */
using System.Text;

using calnera.browser;
using calnera.browser.filter;
using calnera.itkbridge.core;
using calnera.itkbridge.filters;

namespace calnera.itkbridge.descriptors
{
  class ThresholdFilterDescriptor : ImageFilterDescriptor
  {
    private static int BINARY_MODE = 0;
    private static int LOWER_THRESHOLD = 1;
    private static int UPPER_THRESHOLD = 2;

    public ThresholdFilterDescriptor()
      : base("calnera.itkbridge.filters.ThresholdFilter", "Threshold Filter", "Intensity")
    {
      this.Description = "Threshold an image using a simple threshold value.\nSet image values to the minimum intensity if they are outside the threshold values.";
    }

    public override Property[] createProperties()
    {
      Property[] props = new Property[3];

      props[(int)BINARY_MODE] = new BoolProperty((int)BINARY_MODE, "Binary Mode", false);
      props[(int)BINARY_MODE].Description = ResourceStrings.GetString("ThresholdFilter_BinaryMode_Description");

      // The defaults of 32 and 255 satisfy the filter's rule that the lower threshold be strictly
      // below the upper; equal bounds fail validation.
      props[(int)LOWER_THRESHOLD] = new FloatProperty((int)LOWER_THRESHOLD, "Lower-Threshold", 32.0f);
      props[(int)LOWER_THRESHOLD].Description = ResourceStrings.GetString("ThresholdFilter_LowerThreshold_Description");

      props[(int)UPPER_THRESHOLD] = new FloatProperty((int)UPPER_THRESHOLD, "Upper-Threshold", 255.0f);
      props[(int)UPPER_THRESHOLD].Description = ResourceStrings.GetString("ThresholdFilter_UpperThreshold_Description");

      return props;
    }

    public override Filter createFilter(Property[] properties)
    {
      ThresholdFilter f = new ThresholdFilter();

      // A wrong property type at a slot makes as give null, and this line then throws.
      f.Binary = (properties[(int)BINARY_MODE] as BoolProperty).BoolValue;
      f.LowerThreshold = (properties[(int)LOWER_THRESHOLD] as FloatProperty).FloatValue;
      f.UpperThreshold = (properties[(int)UPPER_THRESHOLD] as FloatProperty).FloatValue;

      return f;
    }
  }
}
