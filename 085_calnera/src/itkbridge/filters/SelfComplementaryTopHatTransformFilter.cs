/*
 * Holds the settings for the self-complementary top-hat transform, a box flag and two radii, which
 * validateParameters checks. The radii start at 0 and fail validation until they are set.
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
  partial class SelfComplementaryTopHatTransformFilter : AbstractImageFilter
  {
    private bool m_UseBox;
    private int m_RadiusX;
    private int m_RadiusY;

    public SelfComplementaryTopHatTransformFilter()
    {
    }

    /// <summary>
    /// UseBox is not validated; any value is accepted.
    /// </summary>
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
        // Each radius must be between 1 and 128 inclusive, so 0 or 129 fails. Both axes are
        // checked, so two errors can be appended.
        if ((this.RadiusX <= 0.0) || (this.RadiusX > 128))
        {
          valid = false;
          errors.Append(ResourceStrings.GetString("SelfComplementaryTopHatTransformFilter_RadiusX_Error"));
        }

        if ((this.RadiusY <= 0.0) || (this.RadiusY > 128))
        {
          valid = false;
          errors.Append(ResourceStrings.GetString("SelfComplementaryTopHatTransformFilter_RadiusY_Error"));
        }
      }

      // Holds this instance alive through the checks.
      GC.KeepAlive(this);
      return valid;
    }
  }
}
