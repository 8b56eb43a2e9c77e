using System;
using System.Text;
using calnera.browser.filter;
using calnera.itkbridge.descriptors;
using calnera.itkbridge.core;
using System.Runtime.InteropServices;
namespace calnera.itkbridge.filters;

/// <summary>
/// Class LocalThresholdFilter.
/// Implements the <see cref="calnera.itkbridge.core.AbstractImageFilter" />
/// </summary>
/// <seealso cref="calnera.itkbridge.core.AbstractImageFilter" />
internal partial class LocalThresholdFilter : AbstractImageFilter
{
    /// <summary>
    /// Gets or sets the radius.
    /// </summary>
    /// <value>The radius.</value>
    public int Radius { get; set; }

    /// <summary>
    /// Gets or sets K.
    /// </summary>
    /// <value>The k.</value>
    public float K { get; set; }

    /// <summary>
    /// Gets or sets the offset.
    /// </summary>
    /// <value>The offset.</value>
    public float Offset { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="LocalThresholdFilter"/> is binary.
    /// </summary>
    /// <value><c>true</c> if binary; otherwise, <c>false</c>.</value>
    public bool Binary { [return: MarshalAs(UnmanagedType.U1)] get; [param: MarshalAs(UnmanagedType.U1)] set; }

    /// <inheritdoc />
    [return:MarshalAs(UnmanagedType.U1)]
    public override bool validateParameters(StringBuilder errors)
    {
        // K and Radius are checked. Offset and Binary accept any value.
        var valid = true;
        // K is accepted in [-1, 1], so the descriptor default of -0.2 passes.
        if ((K < -1) || (K > 1))
        {
            errors.Append(ResourceStrings.GetString("LocalThresholdFilter_K_Error"));
            valid = false;
        }
        // The radius is accepted in 1..64, a tighter cap than the 128 used by the mean, median and
        // morphology filters.
        if ((Radius <= 0) || (Radius > 64))
        {
            errors.Append(ResourceStrings.GetString("LocalThresholdFilter_Radius_Error"));
            valid = false;
        }
        GC.KeepAlive(this);
        return valid;
    }
}
