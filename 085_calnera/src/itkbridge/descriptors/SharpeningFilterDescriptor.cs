/*
 * Registers the Laplacian sharpening filter, which has no settings: createProperties returns an
 * empty array, and createFilter ignores its argument and returns a new SharpeningFilter.
 */
using calnera.browser;
using calnera.browser.filter;
using calnera.itkbridge.core;
using calnera.itkbridge.filters;

namespace calnera.itkbridge.descriptors
{
  class SharpeningFilterDescriptor : ImageFilterDescriptor
  {
    public SharpeningFilterDescriptor()
      : base("calnera.itkbridge.filters.SharpeningFilter", "Simple Sharpening Filter", "Enhancement")
    {
      this.Description = "This filter sharpens an image using a Laplacian.\nThe filter highlights regions of rapid intensity change and therefore highlights or enhances the edges.";
    }

    public override Property[] createProperties()
    {
      // This is a zero-length array, not null; SharpeningFilter.validateParameters likewise always
      // accepts.
      return new Property[0];
    }

    public override Filter createFilter(Property[] properties)
    {
      SharpeningFilter f = new SharpeningFilter();

      return f;
    }
  }
}
