/*
 * Presents the sigmoid intensity filter with two float settings and builds the filter from them:
 * Intensity Window becomes SigmoidFilter.Alpha and Window Location becomes Beta. createProperties
 * and createFilter share the index constants, so the array must keep that order and those types.
 */
using System.Text;

using calnera.browser;
using calnera.browser.filter;
using calnera.itkbridge.core;
using calnera.itkbridge.filters;

namespace calnera.itkbridge.descriptors
{
  class SigmoidFilterDescriptor : ImageFilterDescriptor
  {
    private static int INTENSITY_WINDOW = 0;
    private static int WINDOW_LOCATION = 1;

    public SigmoidFilterDescriptor()
      : base("calnera.itkbridge.filters.SigmoidFilter", "Sigmoid Filter", "Intensity")
    {
      this.Description = "The filter transforms the intensity using the sigmoid function.\nIt maps a specific input range into the full output range by making a very smooth and continous transition in the border of the input range.";
    }

    public override Property[] createProperties()
    {
      Property[] props = new Property[2];

      // The default window of 10 clears the filter's check that Alpha's magnitude is at least
      // 1e-6; a window of 0 would be rejected.
      props[(int)INTENSITY_WINDOW] = new FloatProperty((int)INTENSITY_WINDOW, "Intensity Window", 10.0f);
      props[(int)INTENSITY_WINDOW].Description = ResourceStrings.GetString("SigmoidFilter_IntensityWindow_Description");

      props[(int)WINDOW_LOCATION] = new FloatProperty((int)WINDOW_LOCATION, "Window Location", 170.0f);
      props[(int)WINDOW_LOCATION].Description = ResourceStrings.GetString("SigmoidFilter_WindowLocation_Description");

      return props;
    }

    public override Filter createFilter(Property[] properties)
    {
      SigmoidFilter f = new SigmoidFilter();

      // Property types must match, or as returns null and this line throws.
      f.Alpha = (properties[(int)INTENSITY_WINDOW] as FloatProperty).FloatValue;
      f.Beta = (properties[(int)WINDOW_LOCATION] as FloatProperty).FloatValue;

      return f;
    }
  }
}
