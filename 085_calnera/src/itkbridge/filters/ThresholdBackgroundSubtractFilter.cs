/*
 * Keeps the background threshold calculator and the histogram bin count for automatic background
 * subtraction, and validates the bin count before the filter runs.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

using calnera.browser;
using calnera.browser.filter;
// using calnera.ImageAbstraction.Enumerations; // a namespace this code base lacks; nothing of it is used
using calnera.itkbridge.core;
using System.Runtime.CompilerServices;
// using calnera.ImageAbstraction.UnmanagedReferenceTypes.Threading; // a namespace this code base lacks; nothing of it is used

namespace calnera.itkbridge.filters
{
  partial class ThresholdBackgroundSubtractFilter : AbstractImageFilter
  {
    private ThresholdCalculator m_Calculator;
    private int m_HistogramBins;

    private double[] m_Thresholds;

    public ThresholdBackgroundSubtractFilter()
    {
      this.m_Thresholds = null;
    }

    public ThresholdCalculator Calculator
    {
      get { return m_Calculator; }
      set { m_Calculator = value; }
    }
    public int HistogramBins
    {
      get { return m_HistogramBins; }
      set { m_HistogramBins = value; }
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public override bool validateParameters(StringBuilder errors)
    {
      bool valid = true;

      // Bins must be between 16 and 2048 inclusive: 15 gives the too-small error and 2049 the
      // too-big one, and at most one of them can fire. The field starts at 0, so an unset count
      // fails.
      if (this.HistogramBins < 16)
      {
        valid = false;
        errors.Append(ResourceStrings.GetString("ThresholdBackgroundSubtractFilter_HistogramBins_TooSmall_Error"));
      }

      if (this.HistogramBins > 2048)
      {
        valid = false;
        errors.Append(ResourceStrings.GetString("ThresholdBackgroundSubtractFilter_HistogramBins_TooBig_Error"));
      }

      // Keeps this instance reachable until the checks complete.
      GC.KeepAlive(this);
      return valid;
    }
  }
}
