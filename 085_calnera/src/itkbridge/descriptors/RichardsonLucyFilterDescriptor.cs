/*
 * Describes the Richardson-Lucy filter for the browser. createProperties builds the editable
 * settings with their defaults, and createFilter turns a property array back into a configured
 * RichardsonLucyFilter. Both use the same index constants, so createFilter expects the array in
 * the order and with the types that createProperties produces.
 */
using System.Text;

using calnera.browser;
using calnera.browser.filter;
using calnera.itkbridge.core;
using calnera.itkbridge.filters;
using calnera.ImageAbstraction;

namespace calnera.itkbridge.descriptors
{
  class RichardsonLucyFilterDescriptor : ImageFilterDescriptor
  {
    /// <summary>
    /// Each constant is both the property id and its array slot.
    /// </summary>
    private static int KERNEL = 0;
    private static int ITERATIONS = 1;

    public RichardsonLucyFilterDescriptor()
      : base("calnera.itkbridge.filters.RichardsonLucyFilter", "Richardson-Lucy Deconvolution Filter", "Enhancement")
    {
      this.Description = "Deconvolve an image using the Richardson-Lucy deconvolution algorithm.\nThe Richardson-Lucy algorithm assumes that noise in the image follows a Poisson distribution and that the distribution for each pixel is independent of the other pixels.";
    }

    public override Property[] createProperties()
    {
      Property[] props = new Property[2];

      ConvolutionKernel kernel = new ConvolutionKernel();
      kernel.Normalize = true;
      kernel.CreateGaussian(1, 1);

      props[(int)KERNEL] = new ConvolutionKernelProperty((int)KERNEL, "Kernel", kernel);
      props[(int)KERNEL].Description = ResourceStrings.GetString("RichardsonLucyFilter_Kernel_Description");

      // The default of 5 passes the filter's check that Iterations is above zero.
      props[(int)ITERATIONS] = new IntegerProperty((int)ITERATIONS, "Number of Iterations", 5);
      props[(int)ITERATIONS].Description = ResourceStrings.GetString("RichardsonLucyFilter_NumberOfIterations_Description");

      return props;
    }

    public override Filter createFilter(Property[] properties)
    {
      RichardsonLucyFilter f = new RichardsonLucyFilter();

      // An array in the wrong order or with the wrong types makes as return null, and this line
      // then throws NullReferenceException.
      f.Kernel = (properties[(int)KERNEL] as ConvolutionKernelProperty).ConvolutionKernelValue;
      f.Iterations = (properties[(int)ITERATIONS] as IntegerProperty).IntValue;

      return f;
    }
  }
}
