using System;
using System.Text;
using calnera.browser.filter;
using calnera.itkbridge.descriptors;
using calnera.itkbridge.core;
using System.Runtime.InteropServices;
namespace calnera.itkbridge.filters;

/// <summary>
/// Class InverseDeconvolutionFilter.
/// Implements the <see cref="calnera.itkbridge.core.AbstractImageFilter" />
/// </summary>
/// <seealso cref="calnera.itkbridge.core.AbstractImageFilter" />
internal partial class InverseDeconvolutionFilter : AbstractImageFilter
{
    /// <summary>
    /// Initializes a new instance of the <see cref="InverseDeconvolutionFilter"/> class.
    /// </summary>
    public InverseDeconvolutionFilter()
        : base()
    {
        // The default kernel is a 5x5 kernel with every entry set to 1. It serves until a
        // descriptor assigns a kernel.
        Kernel = new ConvolutionKernel(5, 5);
        Kernel.Fill(1);
        GC.KeepAlive(this);
    }
    /// <summary>
    /// Gets or sets the kernel.
    /// </summary>
    /// <value>The kernel.</value>
    public ConvolutionKernel Kernel { get; set; }

    /// <summary>
    /// Gets or sets the zero magnitude threshold.
    /// </summary>
    /// <value>The zero magnitude threshold.</value>
    public double ZeroMagnitudeThreshold { get; set; }

    /// <inheritdoc />
    [return:MarshalAs(UnmanagedType.U1)]
    public override bool validateParameters(StringBuilder errors)
    {
        // A null or empty kernel skips every other check, including the threshold check, and
        // returns only the kernel message.
        var valid = true;
        if ((Kernel != null) && (!Kernel.Empty))
        {
            // Row and column counts below 1 are each reported separately. Both can fail together.
            if (Kernel.ColumnCount < 1)
            {
                valid = false;
                errors.Append(ResourceStrings.GetString("InverseDeconvolutionFilter_Kernel_ColumnCount_Error"));
            }
            if (Kernel.RowCount < 1)
            {
                valid = false;
                errors.Append(ResourceStrings.GetString("InverseDeconvolutionFilter_Kernel_RowCount_Error"));
            }
            // The zero magnitude threshold must be in [0, 1], with both ends included. It is only
            // checked when the kernel is present.
            if ((ZeroMagnitudeThreshold < 0) || (ZeroMagnitudeThreshold > 1))
            {
                errors.Append(ResourceStrings.GetString("InverseDeconvolutionFilter_ZeroMagnitudeThreshold_Error"));
                valid = false;
            }
            GC.KeepAlive(this);
            return valid;
        }
        else
        {
            // This branch always fails, whatever the threshold value is.
            errors.Append(ResourceStrings.GetString("InverseDeconvolutionFilter_Kernel_Error"));
            GC.KeepAlive(this);
            return false;
        }
    }
}
