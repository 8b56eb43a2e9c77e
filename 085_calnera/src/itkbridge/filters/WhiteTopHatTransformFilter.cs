/*
 * Holds the settings for the white top-hat transform, a box flag and X and Y radii, which are
 * validated before a run. The radii default to 0, which fails until they are set.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

using calnera.browser;
using calnera.browser.filter;
// using calnera.ImageAbstraction.Enumerations; // a namespace this code base lacks; nothing of it is used
using calnera.itkbridge.core;

namespace calnera.itkbridge.filters
{
  partial class WhiteTopHatTransformFilter : AbstractImageFilter
  {
    private bool m_UseBox;
    private int m_RadiusX;
    private int m_RadiusY;

    public WhiteTopHatTransformFilter()
    {
    }

    public bool UseBox
    {
      get { return m_UseBox; }
      set { m_UseBox = value; }
    }

    public int RadiusX
    {
      get { return m_RadiusX; }
      set { m_RadiusX = value; }
    }

    public int RadiusY
    {
      get { return m_RadiusY; }
      set { m_RadiusY = value; }
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public override bool validateParameters(StringBuilder errors)
    {
      bool valid = true;
      {
        // Each radius must be between 1 and 128 inclusive; both are tested, so one call may append
        // both errors.
        if ((this.RadiusX <= 0.0) || (this.RadiusX > 128))
        {
          valid = false;
          errors.Append(ResourceStrings.GetString("WhiteTopHatTransformFilter_RadiusX_Error"));
        }

        if ((this.RadiusY <= 0.0) || (this.RadiusY > 128))
        {
          valid = false;
          errors.Append(ResourceStrings.GetString("WhiteTopHatTransformFilter_RadiusY_Error"));
        }
      }

      // Keeps this object alive through validation.
      GC.KeepAlive(this);
      return valid;
    }
  }
}
