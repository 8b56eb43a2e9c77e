using System;
using System.Text;
using calnera.browser.filter;
using calnera.itkbridge.descriptors;
using calnera.itkbridge.core;
using System.Runtime.InteropServices;
namespace calnera.itkbridge.filters;

/// <summary>
/// Class ImageEnhancementFilter.
/// Implements the <see cref="calnera.itkbridge.core.AbstractImageFilter" />
/// </summary>
/// <seealso cref="calnera.itkbridge.core.AbstractImageFilter" />
internal partial class ImageEnhancementFilter : AbstractImageFilter
{
    /// <summary>
    /// Gets or sets the radius.
    /// </summary>
    /// <value>The radius.</value>
    public int Radius { get; set; }

    /// <summary>
    /// Gets or sets the scale.
    /// </summary>
    /// <value>The scale.</value>
    public double Scale { get; set; }

    /// <summary>
    /// Gets or sets the threshold.
    /// </summary>
    /// <value>The threshold.</value>
    public double Threshold { get; set; }

    /// <summary>
    /// The m gaussian maximums
    /// </summary>
    private double[] m_GaussianMaximums;

    /// <inheritdoc />
    [return:MarshalAs(UnmanagedType.U1)]
    public override bool validateParameters(StringBuilder errors)
    {
        // Each failing check appends its own message and clears valid. All three checks always
        // run.
        var valid = true;
        // The radius is accepted in 1..128 inclusive.
        if ((Radius <= 0) || (Radius > 128))
        {
            valid = false;
            errors.Append(ResourceStrings.GetString("ImageEnhancementFilter_SmoothingRadius_Error"));
        }
        // The scale is accepted in (0, 5]. Zero is rejected, and 5 is allowed.
        if ((Scale <= 0) || (Scale > 5))
        {
            valid = false;
            errors.Append(ResourceStrings.GetString("ImageEnhancementFilter_Amount_Error"));
        }
        // The threshold has only a lower bound. Zero and any positive value pass.
        if (Threshold < 0)
        {
            valid = false;
            errors.Append(ResourceStrings.GetString("ImageEnhancementFilter_Threshold_Error"));
        }
        GC.KeepAlive(this);
        return valid;
    }
}
