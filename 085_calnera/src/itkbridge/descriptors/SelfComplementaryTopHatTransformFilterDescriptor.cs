/*
 * Exposes the self-complementary top-hat filter as three settings, Use Box and the X and Y radii,
 * and copies them into a new SelfComplementaryTopHatTransformFilter in createFilter. The constants
 * give each property's id and array slot, so createFilter reads the array by the same positions
 * that createProperties fills.
 */
using System.Text;

using calnera.browser;
using calnera.browser.filter;
using calnera.itkbridge.core;
using calnera.itkbridge.filters;

namespace calnera.itkbridge.descriptors
{
  class SelfComplementaryTopHatTransformFilterDescriptor : ImageFilterDescriptor
  {
    private static int USE_BOX = 0;
    private static int RADIUSX = 1;
    private static int RADIUSY = 2;

    public SelfComplementaryTopHatTransformFilterDescriptor()
      : base("calnera.itkbridge.filters.SelfComplementaryTopHatTransformFilter", "Preserve dark and bright objects Filter", "Morphology")
    {
      this.Description = "The filter extracts all structures that cannot contain the Structuring Element whatever their relative contrast is.\n The filter is defined as the arithmetic difference between the closing and opening of the input image.";
    }

    public override Property[] createProperties()
    {
      Property[] props = new Property[3];

      props[(int)USE_BOX] = new BoolProperty((int)USE_BOX, "Use Box", false);
      props[(int)USE_BOX].Description = ResourceStrings.GetString("SelfComplementaryTopHatTransformFilter_UseBox_Description");

      // Default radii of 4 lie inside the 1 to 128 range that the filter's validateParameters
      // accepts.
      props[(int)RADIUSX] = new IntegerProperty((int)RADIUSX, "Radius X", 4);
      props[(int)RADIUSX].Description = ResourceStrings.GetString("SelfComplementaryTopHatTransformFilter_RadiusX_Description");

      props[(int)RADIUSY] = new IntegerProperty((int)RADIUSY, "Radius Y", 4);
      props[(int)RADIUSY].Description = ResourceStrings.GetString("SelfComplementaryTopHatTransformFilter_RadiusY_Description");

      return props;
    }

    public override Filter createFilter(Property[] properties)
    {
      SelfComplementaryTopHatTransformFilter f = new SelfComplementaryTopHatTransformFilter();

      // A mismatched property type at any slot makes as yield null, and the member access then
      // throws NullReferenceException.
      f.UseBox = (properties[(int)USE_BOX] as BoolProperty).BoolValue;
      f.RadiusX = (properties[(int)RADIUSX] as IntegerProperty).IntValue;
      f.RadiusY = (properties[(int)RADIUSY] as IntegerProperty).IntValue;

      return f;
    }
  }
}
