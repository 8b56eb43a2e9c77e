/*
 * Stores the sigmoid's Alpha and Beta and rejects an Alpha too close to zero before the filter
 * runs.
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
  partial class SigmoidFilter : AbstractImageFilter
  {
    private float m_Alpha;
    private float m_Beta;

    public SigmoidFilter()
    {
    }

    public float Alpha
    {
      get { return m_Alpha; }
      set { m_Alpha = value; }
    }

    public float Beta
    {
      get { return m_Beta; }
      set { m_Beta = value; }
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public override bool validateParameters(StringBuilder errors)
    {
      bool valid = true;
      {
        // Only the magnitude is tested: -10 passes, while 0 or 5e-7 fails. Beta is never checked,
        // and a new instance fails until Alpha is set.
        if (Math.Abs(this.Alpha) < 1.0E-06)
        {
          valid = false;
          errors.Append(ResourceStrings.GetString("SigmoidFilter_IntensityWindow_Error"));
        }
      }

      GC.KeepAlive(this);
      return valid;
    }
  }
}
