/*
 * Offers a single Radius setting and builds the filter from it.
 */
using System.Text;

using calnera.browser;
using calnera.browser.filter;
using calnera.itkbridge.core;
using calnera.itkbridge.filters;

namespace calnera.itkbridge.descriptors
{
  class UnsharpMaskingFilterDescriptor : ImageFilterDescriptor
  {
    private static int RADIUS = 0;

    public UnsharpMaskingFilterDescriptor()
      : base("calnera.itkbridge.filters.UnsharpMaskingFilter", "Unsharp Mask Filter (Local Mean Subtraction)", "Enhancement")
    {
      this.Description = "This filter sharpens an image using a unsharp mask.\nThe filter highlights regions of rapid intensity change and therefore highlights or enhances the edges.";
    }

    public override Property[] createProperties()
    {
      Property[] props = new Property[1];

      // Slot 0 is the only property, and createFilter reads it back by the same index.
      props[(int)RADIUS] = new IntegerProperty((int)RADIUS, "Radius", 2);
      props[(int)RADIUS].Description = ResourceStrings.GetString("UnsharpMaskingFilter_Radius_Description");

      return props;
    }

    public override Filter createFilter(Property[] properties)
    {
      // The object returned is an AdaptiveHistogramEqualizationFilter. Only Radius comes from the
      // properties; Alpha 1.0 and Beta 0.5 are fixed here and the user cannot change them. Radius
      // defaults to 2.
      AdaptiveHistogramEqualizationFilter f = new AdaptiveHistogramEqualizationFilter();
      f.Radius = (properties[(int)RADIUS] as IntegerProperty).IntValue;
      f.Alpha = 1.0f;
      f.Beta = 0.5f;

      return f;
    }
  }
}
