using System.Text;
using System.Runtime.InteropServices;

using calnera.browser;
using calnera.browser.filter;
// using calnera.ImageAbstraction.Enumerations; // a namespace this code base lacks; nothing of it is used
using calnera.itkbridge.core;

namespace calnera.itkbridge.filters
{
  /// <summary>
  /// Sharpening filter with no parameters; validation always succeeds.
  /// </summary>
  partial class SharpeningFilter : AbstractImageFilter
  {
    public SharpeningFilter()
    {
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public override bool validateParameters(StringBuilder errors)
    {
      bool valid = true;

      return valid;
    }
  }
}
