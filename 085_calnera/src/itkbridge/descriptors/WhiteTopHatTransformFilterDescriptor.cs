/*
 * Exposes the white top-hat filter as three settings, Use Box and the X and Y radii, and
 * createFilter copies them onto a new WhiteTopHatTransformFilter. Each constant is the property's
 * id and array slot in both methods, so the array given to createFilter must follow
 * createProperties' order and types.
 */
using System.Text;

using calnera.browser;
using calnera.browser.filter;
using calnera.itkbridge.core;
using calnera.itkbridge.filters;

namespace calnera.itkbridge.descriptors
{
  class WhiteTopHatTransformFilterDescriptor : ImageFilterDescriptor
  {
    private static int USE_BOX = 0;
    private static int RADIUS_X = 1;
    private static int RADIUS_Y = 2;

    public WhiteTopHatTransformFilterDescriptor()
      : base("calnera.itkbridge.filters.WhiteTopHatTransformFilter", "Preserve bright objects Filter", "Morphology")
    {
      this.Description = "The white top-hat transform is defined as the difference between the input image and its opening by some structuring element.\nThe operation is used to extract bright small elements and details from the input image.";
    }

    public override Property[] createProperties()
    {
      Property[] props = new Property[3];

      props[(int)USE_BOX] = new BoolProperty((int)USE_BOX, "Use Box", false);
      props[(int)USE_BOX].Description = ResourceStrings.GetString("WhiteTopHatTransformFilter_UseBox_Description");

      // Defaults of 4 fall inside the 1 to 128 radius range that the filter's validateParameters
      // allows.
      props[(int)RADIUS_X] = new IntegerProperty((int)RADIUS_X, "Radius X", 4);
      props[(int)RADIUS_X].Description = ResourceStrings.GetString("WhiteTopHatTransformFilter_RadiusX_Description");

      props[(int)RADIUS_Y] = new IntegerProperty((int)RADIUS_Y, "Radius Y", 4);
      props[(int)RADIUS_Y].Description = ResourceStrings.GetString("WhiteTopHatTransformFilter_RadiusY_Description");

      return props;
    }

    public override Filter createFilter(Property[] properties)
    {
      WhiteTopHatTransformFilter f = new WhiteTopHatTransformFilter();

      // If a slot holds another property type, as returns null and this line throws
      // NullReferenceException.
      f.UseBox = (properties[(int)USE_BOX] as BoolProperty).BoolValue;
      f.RadiusX = (properties[(int)RADIUS_X] as IntegerProperty).IntValue;
      f.RadiusY = (properties[(int)RADIUS_Y] as IntegerProperty).IntValue;

      return f;
    }
  }
}
