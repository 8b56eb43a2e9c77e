/*
 * Registers the Sobel edge-detection filter, which has no settings: createProperties returns an
 * empty array, and createFilter disregards its argument and returns a new SobelFilter.
 */
using calnera.browser;
using calnera.browser.filter;
using calnera.itkbridge.core;
using calnera.itkbridge.filters;

namespace calnera.itkbridge.descriptors
{
  class SobelFilterDescriptor : ImageFilterDescriptor
  {
    public SobelFilterDescriptor()
      : base("calnera.itkbridge.filters.SobelFilter", "Simple Edge-Detection Filter", "Edge Detection")
    {
      this.Description = "An edge detection using the Sobel operator.\nThis filter uses the Sobel operator to calculate the image gradient and then finds the magnitude of this gradient vector.";
    }

    public override Property[] createProperties()
    {
      // This is a zero-length array, not null; SobelFilter.validateParameters always returns true.
      return new Property[0];
    }

    public override Filter createFilter(Property[] properties)
    {
      SobelFilter f = new SobelFilter();

      return f;
    }
  }
}
