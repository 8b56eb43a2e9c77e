using System;
using System.Text;
using calnera.browser.filter;
using calnera.itkbridge.descriptors;
using calnera.itkbridge.core;
using System.Runtime.InteropServices;
namespace calnera.itkbridge.filters;

/// <summary>
/// Class GradientMagnitudeRecursiveGaussianFilter.
/// Implements the <see cref="calnera.itkbridge.core.AbstractImageFilter" />
/// </summary>
/// <seealso cref="calnera.itkbridge.core.AbstractImageFilter" />
internal partial class GradientMagnitudeRecursiveGaussianFilter : AbstractImageFilter
{
    /// <summary>
    /// Gets or sets the sigma.
    /// </summary>
    /// <value>The sigma.</value>
    public float Sigma { get; set; }

    /// <inheritdoc />
    [return:MarshalAs(UnmanagedType.U1)]
    public override bool validateParameters(StringBuilder errors)
    {
        // Flags a settings failure while still returning normally, so the caller can show the
        // appended message.
        var valid = true;
        // Sigma must be in (0, 256]: zero and negatives are rejected, and 256 itself is allowed. A
        // NaN sigma passes, because every comparison with NaN is false.
        if ((Sigma <= 0) || (Sigma > 256))
        {
            valid = false;
            errors.Append(ResourceStrings.GetString("GradientMagnitudeRecursiveGaussianFilter_Sigma_Error"));
        }
        GC.KeepAlive(this);
        return valid;
    }
}
