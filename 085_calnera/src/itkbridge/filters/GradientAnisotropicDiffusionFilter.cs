using System;
using System.Runtime.InteropServices;
using System.Text;
using calnera.itkbridge.core;
namespace calnera.itkbridge.filters;

/// <summary>
/// Class GradientAnisotropicDiffusionFilter.
/// Implements the <see cref="calnera.itkbridge.core.AbstractImageFilter" />
/// </summary>
/// <seealso cref="calnera.itkbridge.core.AbstractImageFilter" />
internal partial class GradientAnisotropicDiffusionFilter : AbstractImageFilter
{
    /// <summary>
    /// Gets or sets the time step.
    /// </summary>
    /// <value>The time step.</value>
    public double TimeStep { get; set; }

    /// <summary>
    /// Gets or sets the iterations.
    /// </summary>
    /// <value>The iterations.</value>
    public int Iterations { get; set; }

    /// <inheritdoc />
    [return:MarshalAs(UnmanagedType.U1)]
    public override bool validateParameters(StringBuilder errors)
    {
        // All checks run before returning so that every out-of-range setting adds its own message
        // to errors in one pass, not just the first one found.
        var valid = true;
        // The time step must lie in the open interval (0, 0.125); both ends are excluded, so 0.125
        // itself is rejected. The limit is passed into the message so the text and the check
        // always agree.
        if ((TimeStep <= 0) || (TimeStep >= 0.125))
        {
            valid = false;
            errors.Append(string.Format(ResourceStrings.GetString("GradientAnisotropicDiffusionFilter_TimeStep_Error"), 0.125));
        }
        // Iterations must be in 1..100. Zero or less and above 100 append different messages.
        if (Iterations <= 0)
        {
            valid = false;
            errors.Append(ResourceStrings.GetString("GradientAnisotropicDiffusionFilter_NumIterations_TooSmall_Error"));
        }
        if (Iterations > 100)
        {
            valid = false;
            errors.Append(ResourceStrings.GetString("GradientAnisotropicDiffusionFilter_NumIterations_TooBig_Error"));
        }
        // Keeps this instance reachable until validation has finished.
        GC.KeepAlive(this);
        return valid;
    }
}
