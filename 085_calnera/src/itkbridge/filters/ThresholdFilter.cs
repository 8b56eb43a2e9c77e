/*
 * Holds the binary flag and the lower and upper bounds for simple thresholding, and checks their
 * order before a run.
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
  partial class ThresholdFilter : AbstractImageFilter
  {
    private bool m_Binary;
    private float m_LowerThreshold;
    private float m_UpperThreshold;

    public ThresholdFilter()
    {
    }

    public bool Binary
    {
      get { return m_Binary; }
      set { m_Binary = value; }
    }
    public float LowerThreshold
    {
      get { return m_LowerThreshold; }
      set { m_LowerThreshold = value; }
    }
    public float UpperThreshold
    {
      get { return m_UpperThreshold; }
      set { m_UpperThreshold = value; }
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public override bool validateParameters(StringBuilder errors)
    {
      bool valid = true;
      {
        // Lower must be strictly below upper, so 100 and 100 fail while 32 and 255 pass. A fresh
        // instance has both at 0 and fails until they are set. Binary is not checked.
        if (this.LowerThreshold >= this.UpperThreshold)
        {
          valid = false;
          errors.Append(ResourceStrings.GetString("ThresholdFilter_LowerThreshold_Error"));
        }
      }

      GC.KeepAlive(this);
      return valid;
    }
  }
}
