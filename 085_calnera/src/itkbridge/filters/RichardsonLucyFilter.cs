/*
 * Holds the kernel and iteration count for Richardson-Lucy deconvolution and checks them before a
 * run. The constructor starts with a 5 x 5 kernel of ones and forces the in-place border strategy.
 * The descriptor's createFilter overwrites Kernel and Iterations.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

using calnera.browser;
using calnera.browser.filter;
// using calnera.ImageAbstraction.Enumerations; // a namespace this code base lacks; nothing of it is used
using calnera.itkbridge.core;
using System.Runtime.CompilerServices;

namespace calnera.itkbridge.filters
{
  partial class RichardsonLucyFilter : AbstractImageFilter
  {

    private ConvolutionKernel m_Kernel;
    /// <summary>
    /// Starts at 0, which validateParameters rejects until a positive count is set.
    /// </summary>
    private int m_Iterations;

    public RichardsonLucyFilter()
    {
      this.Kernel = new ConvolutionKernel(5, 5);
      this.Kernel.Fill(1.0);

      this.ForceInplaceBorderStrategy = true;
    }

    public ConvolutionKernel Kernel
    {
      get { return this.m_Kernel; }
      set { this.m_Kernel = value; }
    }
    public int Iterations
    {
      get { return this.m_Iterations; }
      set { this.m_Iterations = value; }
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public override bool validateParameters(StringBuilder errors)
    {
      bool valid = true;

      // A null or empty kernel appends one error and returns false at once, skipping the other
      // checks. Otherwise every failure is appended, so one call may report several.
      if (this.Kernel != null && !this.Kernel.Empty)
      {
        if (this.Kernel.ColumnCount < 1)
        {
          valid = false;
          errors.Append(ResourceStrings.GetString("RichardsonLucyFilter_Kernel_ColumnCount_Error"));
        }

        if (this.Kernel.RowCount < 1)
        {
          valid = false;
          errors.Append(ResourceStrings.GetString("RichardsonLucyFilter_Kernel_RowCount_Error"));
        }

        if (this.Iterations <= 0)
        {
          valid = false;
          errors.Append(ResourceStrings.GetString("RichardsonLucyFilter_NumberOfIterations_Error"));
        }
      }
      else
      {
        errors.Append(ResourceStrings.GetString("RichardsonLucyFilter_Kernel_Error"));
        return false;
      }
      // Keeps this object reachable until validation finishes.
      GC.KeepAlive(this);
      return valid;
    }
  }
}
